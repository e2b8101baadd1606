/*
 * Package-change event data that also names the ServiceElement involved. It copies the old
 * package, the new package and Cancel from an existing PackageCancelEventArgs; a later change to
 * Cancel on either object does not reach the other.
 */
namespace LANROTOR.Data
{
	public sealed class StaticPackageCancelEventArgs: PackageCancelEventArgs
	{
		ServiceElement element;
		
		public ServiceElement ServiceElement { get { return element; } }
		
		public StaticPackageCancelEventArgs(ServiceElement element,
			PackageCancelEventArgs e)
			: base(e.OldPackage, e.NewPackage, e.Cancel)
		{
			this.element = element;
		}
	}
}
