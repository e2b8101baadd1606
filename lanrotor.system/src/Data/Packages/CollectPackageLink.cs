/*
 * Stores a link to a collect as a Guid plus a module name, writes both as XML attributes and reads
 * them back, and finds the Collect object only when it is first read. The constructors that take a
 * collect fill the cache directly, so no lookup follows. An unresolved lookup is tried again on
 * every read of Collect.
 */
using System;
using System.Collections.Generic;
using RENVATRA.Data;
using RENVATRA.Xml;

namespace LANROTOR.Data.Packages
{
	/// <summary>
	/// A link to a collect by Guid and module name, resolved lazily against the loaded modules.
	/// </summary>
	public sealed class CollectPackageLink : PackageLinkBase<CollectPackageLink>
	{
		public CollectPackageLink()
		{
		}

		public CollectPackageLink(Collect collect)
			: base(collect)
		{
			// A null collect leaves an empty ID, so the Collect getter never searches and returns
			// null.
			if (collect == null)
			{
				this.collectID = Guid.Empty;
				this.moduleName = "";
				this.cachedCollect = null;
			}
			else
			{
				this.collectID = collect.id;
				this.moduleName = collect.Module.Name;
				this.cachedCollect = collect;
			}
		}

		/// <summary>
		/// A null collectPackage throws here, because its Collect is read before any check.
		/// </summary>
		public CollectPackageLink(CollectPackage collectPackage)
			: this(collectPackage.Collect)
		{
		}

		internal Guid collectID;
		internal string moduleName;

		private Collect cachedCollect;

		public Collect Collect
		{
			get
			{
				if (cachedCollect == null && collectID != Guid.Empty)
				{
					IEnumerable<IModule> modules = Globals.Modules;
					Predicate<IModule> moduleMatch = null;
					if (!String.IsNullOrEmpty(moduleName))
					{
						moduleMatch = module => module.Name.Equals(moduleName);
					}

					// The named module is searched first, then every module; the module name
					// follows the collect to where it was found.
					if (!modules.TryFinding<Collect, Collects>(moduleMatch, collectID, ref cachedCollect) && moduleMatch != null)
					{
						if (modules.TryFinding<Collect, Collects>(null, collectID, ref cachedCollect))
						{
							moduleName = cachedCollect.Module.Name;
						}
					}
				}
				return cachedCollect;
			}
		}

		public CollectPackage CollectPackage
		{
			get { return Package as CollectPackage; }
		}

		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection result = base.ToAttributes();
			// Empty values are left out, so reading the XML back leaves the fields at their
			// defaults.
			result.AddAttributeIf("CollectID", collectID, !collectID.Equals(Guid.Empty));
			result.AddAttributeIf("ModuleName", moduleName, (moduleName != null && moduleName.Length > 0));
			return result;
		}

		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case ("ModuleName"):
					moduleName = attribute.Value;
					return true;
				case ("CollectID"):
					return attribute.TryParseGuid(ref collectID);
				default:
					return base.TryReadingAttribute(attribute);
			}
		}

		#region PackageLinkBase abstract methods
		/// <summary>
		/// Clone goes through the resolved Collect. A link whose collect cannot be found is cloned
		/// with an empty ID and module name.
		/// </summary>
		public override IPackage Clone()
		{
			return new CollectPackageLink(Collect);
		}

		protected override IPackageProvider Provider
		{
			get { return Collect; }
		}
		#endregion
	}
}
