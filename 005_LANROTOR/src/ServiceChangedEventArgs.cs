#region

using LANROTOR.Data;

#endregion

namespace LANROTOR
{
	/// <summary>
	/// Handler signature for events carrying ServiceChangedEventArgs.
	/// </summary>
	public delegate void ServiceChangedEventHandler(object sender, ServiceChangedEventArgs e);
}
