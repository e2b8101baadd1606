/*
 * Event data for a package change that a handler can veto. It carries the old and new package, and
 * Cancel is a plain field that handlers may set.
 */
using System;

namespace LANROTOR.Data
{
	public class PackageCancelEventArgs: EventArgs
	{
		LiturgyElementPackage oldPackage;
		LiturgyElementPackage newPackage;
		public bool Cancel;
		
		public PackageCancelEventArgs(LiturgyElementPackage oldPackage,
			LiturgyElementPackage newPackage, bool cancel)
		{
			this.oldPackage = oldPackage;
			this.newPackage = newPackage;
			this.Cancel = cancel;
		}
		
		public LiturgyElementPackage OldPackage
		{
			get { return oldPackage; }
		}
		
		public LiturgyElementPackage NewPackage
		{
			get { return newPackage; }
		}
	}
}
