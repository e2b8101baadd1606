/*
 * Points at a static package stored inside another module record, by recordset name, record ID and
 * package ID, and resolves it lazily. Owner maps the recordset name to a lookup in Globals.Modules
 * and caches the record. Package asks that record for the package and caches it, and IsEmpty and
 * Name read through Package. Only the three IDs go to XML, and equality rests on the package ID
 * alone.
 */
using System;

using RENVATRA;
using static RENVATRA.AppUtilities;
using RENVATRA.Data;
using RENVATRA.Xml;

namespace LANROTOR.Data.Packages
{
	public sealed class StaticPackageLink : PackageLinkBase<StaticPackageLink>
	{
		internal string recordsetName;
		internal Guid recordID;
		internal Guid packageID;
		private IModuleRecord cachedRecordOwner;
		private StaticPackage cachedPackage;
		private int attemptsToLoadPackage;

		public StaticPackageLink()
		{
		}
		public StaticPackageLink( StaticPackage package )
			:
			this( package.Record as IModuleRecord, package )
		{
		}
		/// <summary>
		/// A null record or package becomes an empty name or Guid.Empty, and ToAttributes then
		/// leaves that value out of the XML.
		/// </summary>
		public StaticPackageLink( IModuleRecord record, StaticPackage package )
			:
			this(
				record == null ? "" : record.RecordsetName,
				record == null ? Guid.Empty : record.id,
				package == null ? Guid.Empty : package.PackageID )
		{
			cachedRecordOwner = record;
		}
		public StaticPackageLink( string recordsetName, Guid recordID, Guid packageID )
		{
			this.recordsetName = recordsetName;
			this.recordID = recordID;
			this.packageID = packageID;
		}
		public override bool IsEmpty
		{
			get
			{
				if ( Package == null )
					return true;
				else
					return Package.IsEmpty;
			}
		}
		public override string Name
		{
			get
			{
				if ( Package == null )
					return "";
				else
					return Package.Name;
			}
			set { }
		}
		/// <summary>
		/// Gives up after three failed loads, since attempt counts 0, 1 and 2 pass the check, and
		/// then returns null without calling Owner again; a package that is found but is not a
		/// StaticPackage also leaves the cache null and counts as a failed try.
		/// </summary>
		public override IContentPackage Package
		{
			get
			{
				if ( cachedPackage == null )
				{
					if ( attemptsToLoadPackage > 2 )
						return null;
					attemptsToLoadPackage++;
					IModuleRecord rec = Owner;
					if ( rec != null )
					{
						IPackage package = null;
						bool loaded = false;
						rec.TryFindingPackage( packageID, out loaded, ref package );
						if ( package != null )
						{
							cachedPackage = package as StaticPackage;
						}
					}
				}
				return cachedPackage;
			}
		}

		/// <summary>
		/// Two links to the same package ID are equal even if their recordset names or record IDs
		/// differ, and GetHashCode follows the same rule.
		/// </summary>
		public override bool Equals( object value )
		{
			return Equals( value as StaticPackageLink );
		}
		public bool Equals( StaticPackageLink that )
		{
			if ( that == null ) return false;
			return packageID.Equals( that.packageID );
		}
		public override int GetHashCode()
		{
			return packageID.GetHashCode();
		}

		/// <summary>
		/// The copy carries only the three IDs, so it starts with empty caches and a fresh attempt
		/// count.
		/// </summary>
		public override IPackage Clone()
		{
			return new StaticPackageLink(
				recordsetName,
				recordID,
				packageID );
		}

		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection attributes = base.ToAttributes();
			attributes.AddAttributeIf( "RecordName", recordsetName, recordsetName != null && recordsetName.Length > 0 );
			attributes.AddAttributeIf( "RecordID", recordID, !recordID.Equals( Guid.Empty ) );
			attributes.AddAttributeIf( "PackageID", packageID, !packageID.Equals( Guid.Empty ) );
			return attributes;
		}
		protected override bool TryReadingAttribute( XmlAttribute attribute )
		{
			switch ( attribute.Name )
			{
				case "RecordName":
					recordsetName = attribute.Value;
					return true;
				case "RecordID":
					return attribute.TryParseGuid( ref recordID );
				case "PackageID":
					return attribute.TryParseGuid( ref packageID );
				default:
					return base.TryReadingAttribute( attribute );
			}
		}
		/// <summary>
		/// The record is cached only when found; an unknown recordset name logs and returns null on
		/// every call, and "Common Elements" and "CommonElements" both select the common-element
		/// lookup.
		/// </summary>
		private IModuleRecord Owner
		{
			get
			{
				if ( cachedRecordOwner == null )
				{
					switch ( recordsetName )
					{
						case "Common Elements":
						case "CommonElements":
							cachedRecordOwner = Globals.Modules.FindCommonElement( recordID );
							break;
						case "Liturgies":
							cachedRecordOwner = Globals.Modules.FindLiturgy( recordID );
							break;
						case "Rites":
							cachedRecordOwner = Globals.Modules.FindRite( recordID );
							break;
						case "Services":
							cachedRecordOwner = Globals.Modules.FindService( recordID );
							break;
						default:
							AppLog.WriteLine( "StaticPackageLink.Owner: unrecognized recordset name: '" + ( recordsetName == null ? "null" : recordsetName ) + "'." );
							return null;
					}
					if ( cachedRecordOwner == null )
						AppLog.WriteLine( "StaticPackageLink.Owner: record not found in '" + recordsetName + "'." );
				}
				return cachedRecordOwner;
			}
		}
	}
}
