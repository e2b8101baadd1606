/*
 * Stands in for a hymn inside a package by storing the hymn's id and hymnal (module) name, which
 * are serialized as XML attributes. The Hymn property resolves the real hymn lazily through
 * Globals.Modules and caches it. It also serves as the link's package provider and as the source
 * when the link is cloned.
 */
using System;
using System.Collections.Generic;
using RENVATRA.IO;
using RENVATRA.Data;
using RENVATRA.Xml;
using LANROTOR.Data.Formats;

namespace LANROTOR.Data.Packages
{
	public sealed class HymnPackageLink : PackageLinkBase<HymnPackageLink>
	{
		public HymnPackageLink()
		{
		}

		public HymnPackageLink(Hymn hymn)
			: base(hymn)
		{
			if (hymn == null)
			{
				this.hymnID = Guid.Empty;
				this.moduleName = "";
				this.cachedHymn = null;
			}
			else
			{
				this.hymnID = hymn.id;
				this.moduleName = hymn.Module.Name;
				this.cachedHymn = hymn;
			}
		}

		public HymnPackageLink(HymnPackage hymnPackage)
			: this(hymnPackage.Hymn)
		{
		}

		/// <summary>
		/// moduleName stays null here, so the first lookup searches every hymnal.
		/// </summary>
		public HymnPackageLink(Guid hymnID)
		{
			this.hymnID = hymnID;
		}

		internal Guid hymnID;
		internal string moduleName;

		private Hymn cachedHymn;

		/// <summary>
		/// Tries the named hymnal first. If that fails, it searches all hymnals, and on a hit it
		/// records the hymnal where the hymn was found. A failed lookup leaves the cache null, so
		/// the search runs again on the next access. An empty id always yields null.
		/// </summary>
		public Hymn Hymn
		{
			get
			{
				if (cachedHymn == null && hymnID != Guid.Empty)
				{
					IEnumerable<IModule> modules = Globals.Modules;
					Predicate<IModule> moduleMatch;

					if (!String.IsNullOrEmpty(moduleName))
					{
						moduleMatch = module => module.Name.Equals(moduleName);
					}
					else
					{
						moduleMatch = null;
					}

					if (!modules.TryFinding<Hymn, Hymns>(moduleMatch, hymnID, ref cachedHymn))
					{
						if (moduleMatch != null)
						{
							if (modules.TryFinding<Hymn, Hymns>(null, hymnID, ref cachedHymn))
							{
								moduleName = cachedHymn.Module.Name;
							}
						}
					}
				}
				return cachedHymn;
			}
		}

		public HymnPackage HymnPackage
		{
			get { return Package as HymnPackage; }
		}

		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection result = base.ToAttributes();
			// Empty ids and empty hymnal names are left out of the XML rather than written blank.
			result.AddAttributeIf("HymnID", hymnID, !hymnID.Equals(Guid.Empty));
			result.AddAttributeIf("HymnalName", moduleName, (moduleName != null && moduleName.Length > 0));
			return result;
		}

		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case ("HymnalName"):
					moduleName = attribute.Value;
					return true;
				case ("HymnID"):
					return attribute.TryParseGuid(ref hymnID);
				default:
					return base.TryReadingAttribute(attribute);
			}
		}

		#region PackageLinkBase abstract methods
		public override IPackage Clone()
		{
			// Built from the resolved hymn. If the hymn cannot be found, the clone has Guid.Empty
			// and an empty hymnal name.
			return new HymnPackageLink(Hymn);
		}

		protected override IPackageProvider Provider
		{
			get { return Hymn; }
		}
		#endregion
	}
}
