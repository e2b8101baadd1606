/*
 * Service element event data with a Cancel field that a handler can set to veto the change.
 */
namespace LANROTOR.Data
{
	public sealed class ServiceElementCancelEventArgs: ServiceElementEventArgs
	{
		public bool Cancel;
		
		public ServiceElementCancelEventArgs(ServiceElement element, bool cancel)
			: base(element)
		{
			this.Cancel = cancel;
		}
	}
}
