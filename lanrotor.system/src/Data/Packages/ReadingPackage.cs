/*
 * Describes a scripture reading whose identity is its passage reference. The reference is stored
 * as a dynamic property and parsed on demand into a cached Pericope, and equality, hashing and
 * ToString all go through that Pericope. It offers a single Bml text content, generated from the
 * default Bible without context. It also adds its passage to scripture indexes and search-hit
 * summaries, and records in XML whether a service supplied it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Xml;

namespace LANROTOR.Data.Packages
{
	public class ReadingPackage : PackageBase<ReadingPackage>, IProperPackage
	{
		#region constructors
		/// <summary>
		/// Each instance has exactly one content name, and GetContent matches against it.
		/// </summary>
		public ReadingPackage()
		{
			contentNames = new List<ContentName>();
			contentNames.Add(new ContentName(ContentType.Text, LANROTOR.Data.Formats.ContentFormats.Bml, "Text"));
		}

		public new static ReadingPackage Create(string name)
		{
			ReadingPackage result = PackageBase<ReadingPackage>.Create() as ReadingPackage;
			result.Name = name;
			return result;
		}

		public new static ReadingPackage Create(string name, string reference)
		{
			ReadingPackage result = PackageBase<ReadingPackage>.Create() as ReadingPackage;
			result.Name = name;
			result.Reference = reference;
			return result;
		}

		public static ReadingPackage Create(Pericope pericope)
		{
			ReadingPackage result = PackageBase<ReadingPackage>.Create() as ReadingPackage;
			result.Name = pericope.WellFormatedPassage;
			result.Pericope = pericope;
			return result;
		}
		#endregion

		#region fields
		private Pericope pericope;
		private List<ContentName> contentNames;
		private bool wasSuppliedByService;
		/// <summary>
		/// -1 is the value used when no year has been set.
		/// </summary>
		private int year = -1;
		#endregion

		#region properties
		public override bool IsEmpty
		{
			get { return !Pericope.IsValid; }
		}

		/// <summary>
		/// The parse is cached until Reference changes. A reference that fails to parse makes the
		/// getter return null.
		/// </summary>
		public Pericope Pericope
		{
			get
			{
				try
				{
					if (pericope == null)
						pericope = Pericope.Parse(Reference);

					return pericope;
				}
				catch (Exception)
				{
					return null;
				}
			}
			set
			{
				// Reference is set first because its setter clears the cache; the new pericope is
				// stored after that so it survives.
				Reference = (value == null ? "" : value.WellFormatedPassage);
				pericope = value;
			}
		}

		public string Reference
		{
			get
			{
				try
				{
					return GetDynamicProperty("Reference");
				}
				catch (Exception)
				{
					return null;
				}
			}
			set
			{
				SetDynamicProperty("Reference", value);
				// Clearing the cache forces the next Pericope read to parse the new reference.
				pericope = null;
			}
		}

		public bool WasSuppliedByService
		{
			get { return wasSuppliedByService; }
			set { wasSuppliedByService = value; }
		}

		public int Year
		{
			get { return year; }
			set { year = value; }
		}

		public override string LongName
		{
			get
			{
				IModuleRecord parent = Record as IModuleRecord;
				if (parent == null)
					return base.LongName;

				// When the owning record is a module record, the text reads, for example, "John
				// 3:16 is read on" followed by that record's name.
				return Name + " is read on " + parent.Name;
			}
		}
		#endregion

		#region overrides
		#region System.Object
		public override bool Equals(object value)
		{
			return Equals(value as ReadingPackage);
		}

		/// <summary>
		/// Two readings are equal when their pericopes are equal, whatever their names.
		/// </summary>
		public bool Equals(ReadingPackage that)
		{
			if (that == null)
				return false;

			return Pericope.Equals(that.Pericope);
		}

		public override int GetHashCode()
		{
			return Pericope.GetHashCode();
		}

		public override string ToString()
		{
			return Pericope.WellFormatedPassage;
		}
		#endregion

		#region IPackage
		public override IList<ContentName> QueryContentNames()
		{
			// Returns a copy so callers cannot change the internal list.
			List<ContentName> result = new List<ContentName>();
			foreach (ContentName name in contentNames)
				result.Add(name);
			return result;
		}

		public override byte[] GetContent(ContentName name)
		{
			// Only the single Bml text name yields content. Any other name, or null, gets an empty
			// array.
			if (name != null && name.Equals(contentNames[0]))
			{
				string text = Globals.DefaultBible.GetTextOfPassage(Pericope, false);
				return Encoding.UTF8.GetBytes(text);
			}
			return new byte[0];
		}

		public override string GetPericopesIndicated(LANROTOR.Data.Indexing.iHit hit)
		{
			string result = base.GetPericopesIndicated(hit);
			result += this.Pericope.WellFormatedPassage + "\r\n";
			return result;
		}

		public override void PopulateScriptureIndex(LANROTOR.Data.Indexing.ScriptureIndex index)
		{
			base.PopulateScriptureIndex(index);
			index.Add(Pericope, this);
		}

		public override AssociatedRecordCollection GetAssociatedRecords()
		{
			return new AssociatedRecordCollection();
		}
		#endregion

		#region XmlObjectBase
		protected override RENVATRA.Xml.XmlAttributeCollection ToAttributes()
		{
			RENVATRA.Xml.XmlAttributeCollection result = base.ToAttributes();
			// Written only when true, as "True"; when the attribute is absent, the field keeps
			// false.
			result.AddAttributeIf("WasSuppliedByService", "True", WasSuppliedByService);
			return result;
		}

		protected override bool TryReadingAttribute(RENVATRA.Xml.XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case ("WasSuppliedByService"):
					return attribute.TryParseBoolean(ref wasSuppliedByService);
			}
			return base.TryReadingAttribute(attribute);
		}
		#endregion
		#endregion
	}
}
