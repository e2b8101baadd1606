/*
 * Holds named packages and gives each one the collection's year, which is also read and written as
 * a "Year" XML attribute. GetDefault builds four proper packages and four reading packages.
 * GetReferences pulls the references from the reading ones. TryAppendingType creates and adds the
 * right package type while XML is read, so loaded items also pass through Assimilate.
 */
using System;

using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Xml;

namespace LANROTOR.Data.Packages
{
	public sealed class ProperPackageCollection:PackageCollection
	{
		private int year = 1;
		/// <summary>
		/// The first package whose name matches exactly wins, and the getter gives null when none
		/// does.
		/// </summary>
		public IPackage this[string name]
		{
			get
			{
				int index = IndexOf( name );
				if ( index != -1 )
					return Items[ index ];
				else
					return null;
			}
			set
			{
				this[ IndexOf( name ) ] = value;
			}
		}
		public int ForYear
		{
			get { return year; }
			set { year = value; }
		}
		public static ProperPackageCollection GetDefault( Holiday holiday )
		{
			ProperPackageCollection packages = new ProperPackageCollection();
			packages.Add( ProperPackage.Create( "Introit" ) );
			packages.Add( ProperPackage.Create( "Collect" ) );
			packages.Add( ProperPackage.Create( "Gradual" ) );
			packages.Add( ProperPackage.Create( "Verse" ) );			
			packages.Add( ReadingPackage.Create( "Psalm" ) );
			packages.Add( ReadingPackage.Create( "Old Testament" ) );
			packages.Add( ReadingPackage.Create( "Epistle" ) );
			packages.Add( ReadingPackage.Create( "Gospel" ) );
			return packages;
		}
		/// <summary>
		/// The first pass counts ReadingPackage items to size the array, and the second fills it in
		/// collection order; for the default set that is four references, Psalm through Gospel.
		/// </summary>
		public string[] GetReferences()
		{
			int count = 0;
			int i;
			for (i = 0; i < Count; i++)
			{
				if ( this[ i ] is ReadingPackage )
					count++;
			}
			string[] references = new string[ count ];
			count = 0;
			for ( i = 0; i < Count; i++ )
			{
				if ( this[ i ] is ReadingPackage )
				{
					references[ count ] = ( ( ReadingPackage )this[ i ] ).Reference;
					count++;
				}
			}
			return references;
		}
		public int IndexOf( string name )
		{
			for ( int i = 0; i < Count; i++ )
			{
				if ( this[ i ].Name.Equals( name ) )
					return i;
			}
			return -1;
		}
		/// <summary>
		/// ForYear's setter changes only the field, so packages already held keep the year they had
		/// when they were taken in.
		/// </summary>
		protected override void Assimilate( IPackage item )
		{
			base.Assimilate( item );
			( ( IProperPackage )item ).Year = ForYear;
		}
		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection attributes = base.ToAttributes();
			attributes.AddAttribute( "Year", year );
			return attributes;
		}
		protected override bool TryReadingAttribute( XmlAttribute attribute )
		{
			if ( base.TryReadingAttribute( attribute ) )
			{
				return true;
			}
			else if ( attribute.Name.Equals( "Year" ) )
			{
				// A value that is not an integer leaves year at 0 and reports the attribute as not
				// read.
				return int.TryParse( attribute.Value, out year );
			}
			return false;
		}
		protected override bool TryAppendingType( string typeName, object context, out IXmlObject newObject )
		{
			IPackage replacement = null;
			bool replaced = false;

			switch ( typeName )
			{
				case "ProperPackage":
					replacement = new ProperPackage();
					replaced = true;
					break;
				case "ReadingPackage":
					replacement = new ReadingPackage();
					replaced = true;
					break;
				case "PsalmPackage":
					replacement = new PsalmPackage();
					replaced = true;
					break;
				default:
					break;
			}
			if ( replaced )
			{
				Add( replacement );
			}
			newObject = replacement;
			return replaced;
		}
	}
}
