/*
 * Holds the packages attached to one liturgy element. It can check whether a package is present
 * and can add every entry's associated records into one shared collection.
 */
using RENVATRA;
using RENVATRA.Data;
using LANROTOR.Data.Packages;
using System;

namespace LANROTOR.Data
{
	public class LiturgyElementPackageCollection
	: XmlObjectCollection<LiturgyElementPackage>
	{
		private ILiturgyElement owner;

		public LiturgyElementPackageCollection(ILiturgyElement owner)
		{
			this.owner = owner;
		}

		public bool Contains(IPackage package)
		{
			// A linear scan that calls Equals on each entry's package. An empty collection returns
			// false.
			foreach (LiturgyElementPackage lep in this)
			{
				if (lep.Package.Equals(package))
				{
					return true;
				}
			}

			return false;
		}

		public void GetAssociatedRecords(AssociatedRecordCollection associatedRecords)
		{
			foreach (LiturgyElementPackage elementPackage in this)
			{
				elementPackage.GetAssociatedRecords(associatedRecords);
			}
		}
	}
}
