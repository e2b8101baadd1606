/*
 * A module record that suggests a hymn for a holiday in a given year, tagged with a suggestion
 * type and a list of short reading references. Scalar fields are read through the record indexer
 * and fall back to Guid.Empty, 0 or UserSuggested when they are unset or hold a value of the wrong
 * type. Holiday and Hymn are looked up by stored ID from global catalogs on first access and then
 * cached. Readings are held in memory as a list and converted to and from bytes by PreLoadField
 * and PreSaveField through SuggestionReading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RENVATRA.Data;
using System.ComponentModel;

namespace LANROTOR.Data
{
	public sealed class Suggestion
		: ModuleRecordBase<Suggestion, Suggestions>
	{
		/// <summary>
		/// Caches for the Holiday and Hymn properties, filled on first read or by their setters.
		/// </summary>
		private Holiday holiday;
		private Hymn hymn;

		#region <Schema>
		private static RecordFieldSchema[] _schema = new RecordFieldSchema[] 
        {  
             new RecordFieldSchema("id", typeof(Guid), true, false)
            ,new RecordFieldSchema("created3", typeof(long))
			,new RecordFieldSchema("createdBy", typeof(string), 50)
			,new RecordFieldSchema("modified3", typeof(long))
			,new RecordFieldSchema("modifiedBy", typeof(string), 50)
			,new RecordFieldSchema("position", typeof(int))

			,new RecordFieldSchema("holidayID", typeof(Guid))
			,new RecordFieldSchema("year", typeof(int))
			,new RecordFieldSchema("hymnID", typeof(Guid))
			,new RecordFieldSchema("type", typeof(string), 50)
			,new RecordFieldSchema("readings", typeof(byte[]))
		};
		protected override RecordFieldSchema[] schema
		{
			get { return _schema; }
		}
		#endregion

		protected override void OnInstantiateNew()
		{
			base.OnInstantiateNew();
			// Gives a new record an empty readings list rather than null.
			readings = new List<SuggestionReading>();
		}

		/// <summary>
		/// The ID can be written only from inside this class; the Holiday setter stores it here
		/// together with the cached object, while holidayID exposes it read-only.
		/// </summary>
		[Browsable(false)]
		private Guid _holidayID
		{
			get
			{
				object value = this["holidayID"];
				if (value is Guid)
					return (Guid)value;
				return Guid.Empty;
			}
			set
			{
				this["holidayID"] = value;
			}
		}
		public Guid holidayID
		{
			get
			{
				return _holidayID;
			}
		}
		[Browsable(false)]
		public int year
		{
			get
			{
				object value = this["year"];
				if (value is int)
					return (int)value;
				return 0;
			}
			set
			{
				this["year"] = value;
			}
		}
		[Browsable(false)]
		private Guid _hymnID
		{
			get
			{
				object value = this["hymnID"];
				if (value is Guid)
					return (Guid)value;
				return Guid.Empty;
			}
			set
			{
				this["hymnID"] = value;
			}
		}
		public Guid hymnID
		{
			get
			{
				return _hymnID;
			}
		}
		[Browsable(false)]
		public SuggestionType type
		{
			get
			{
				string value = this["type"] as string;
				// A missing or unparsable type string reads as UserSuggested.
				return DataUtilities.ParseEnum(value, SuggestionType.UserSuggested);
			}
			set
			{
				// Stored as the enum member name, which the getter parses back.
				this["type"] = value.ToString();
			}
		}
		[Browsable(false)]
		public List<SuggestionReading> readings
		{
			get
			{
				return this["readings"] as List<SuggestionReading>;
			}
			set
			{
				this["readings"] = value;
			}
		}

		public override int Position
		{
			get
			{
				object value = this["position"];
				if (value is int)
					return (int)value;
				return 0;
			}
			set
			{
				this["position"] = value;
			}
		}

		public Holiday Holiday
		{
			get
			{
				if (holiday == null)
				{
					string holidayID = "";
					// The ref string is passed in empty, and whatever it holds after the call is
					// not used. If the lookup returns null, nothing is cached and the next read
					// repeats the lookup.
					holiday = Globals.Lectionaries.FindHoliday(this.holidayID, ref holidayID);
				}
				return holiday;
			}
			set
			{
				holiday = value;
				// The setter dereferences value, so a null holiday throws NullReferenceException.
				_holidayID = value.id;
			}
		}
		
		public Hymn Hymn
		{
			get
			{
				if (hymn == null)
				{
					hymn = Globals.Modules.FindHymn(_hymnID);
				}
				return hymn;
			}
			set
			{
				hymn = value;
				_hymnID = value.id;
			}
		}

		public HolidayInstance HolidayInstance
		{
			get
			{
				// Builds a new instance on each read from the current holiday and year.
				return new HolidayInstance(this.Holiday, this.year);
			}
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			if (this.Hymn != null)
			{
				sb.Append(this.Hymn.ToString());
			}
			List<SuggestionReading> readings = this.readings;
			if (readings != null && readings.Count > 0)
			{
				// Despite its name, first turns true once an item has been appended, so a
				// separator goes before every item after the first. For a hymn "X" with readings P
				// and G2 the result is "X (P, G2)"; with no hymn the text begins with " (".
				bool first = false;
				sb.Append(" (");
				for (int i = 0; i < readings.Count; i++)
				{
					if (first)
						sb.Append(", ");
					sb.Append(readings[i].ToString());
					first = true;
				}
				sb.Append(")");
			}
			return sb.ToString();
		}

		protected override object PreLoadField(string field, object value)
		{
			value = base.PreLoadField(field, value);
			switch (field)
			{
				case "readings":
					// The base conversion runs first; the readings bytes are then parsed into a
					// list, and that list is never null.
					return SuggestionReading.PreLoadSuggestionReadings(value as byte[]);
			}
			return value;
		}

		protected override object PreSaveField(string field, object value)
		{
			value = base.PreSaveField(field, value);
			switch (field)
			{
				case "readings":
					// Packs the list back into bytes so that it matches the byte[] field in the
					// schema.
					return SuggestionReading.PreSaveSuggestionReadings(value as List<SuggestionReading>);
			}
			return value;
		}
	}
}
