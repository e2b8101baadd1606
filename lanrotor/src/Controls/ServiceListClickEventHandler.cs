/*
 * Handler signature used by the calendar's ServiceClicked and ServiceCreated events.
 */
#region


#endregion

namespace LANROTOR.Controls
{
	public delegate void ServiceListClickEventHandler(
		object sender, ServiceListClickEventArgs e);
}
