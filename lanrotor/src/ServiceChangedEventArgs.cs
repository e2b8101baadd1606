#region

using System;
using LANROTOR.Data;

#endregion

namespace LANROTOR
{
	/// <summary>
	/// Handler signature for events carrying ServiceChangedEventArgs.
	/// </summary>
	public delegate void ServiceChangedEventHandler(object sender, ServiceChangedEventArgs e);

	/// <summary>
	/// Carries the service that was open before the change and the one open after it; either may
	/// be null, and both are the same service when the open service was reloaded.
	/// </summary>
	public class ServiceChangedEventArgs : EventArgs
	{
		public ServiceChangedEventArgs(Service oldService, Service newService)
		{
			this.OldService = oldService;
			this.NewService = newService;
		}

		public Service OldService { get; private set; }

		public Service NewService { get; private set; }
	}
}
