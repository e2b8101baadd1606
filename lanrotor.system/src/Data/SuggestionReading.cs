/*
 * Represents one reading on a suggestion as a field name with an optional count. It is persisted
 * as XML attributes, and a list of readings is packed into bytes for storage. Equality, hashing
 * and ToString use only field and count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RENVATRA.Xml;
using RENVATRA.Data;

namespace LANROTOR.Data
{
	public class SuggestionReading : XmlObjectBase
	{
		public string field = "";
		public string reference = "";
		public int count = 0;

		#region <PreLoad/PreSave />
		public static List<SuggestionReading> PreLoadSuggestionReadings(byte[] bytes)
		{
			List<SuggestionReading> readings = XmlObjectSerializer.ParseObjects<SuggestionReading>(DataUtilities.PreLoadString(bytes), null);
			// A null parse result becomes an empty list, so the Suggestion readings field never
			// loads as null.
			if (readings == null)
				readings = new List<SuggestionReading>();
			return readings;
		}
		public static byte[] PreSaveSuggestionReadings(IEnumerable<SuggestionReading> readings)
		{
			return DataUtilities.PreSaveString(XmlObjectSerializer.WriteObjects<SuggestionReading>(readings));
		}
		#endregion

		public override bool Equals(object obj)
		{
			SuggestionReading reading = obj as SuggestionReading;
			if (reading == null)
				return false;
			// Two readings are equal when both field and count match; reference is ignored.
			return field.Equals(reading.field)
				&& count.Equals(reading.count);
		}
		public override int GetHashCode()
		{
			return field.GetHashCode()
				^ count.GetHashCode();
		}
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Known field names map to short codes and any other name maps to R. For example,
			// field Gospel with count 2 gives G2, and an unknown field with count 0 gives R.
			switch (this.field)
			{
				case "Psalm":
					sb.Append("P");
					break;
				case "Gospel":
					sb.Append("G");
					break;
				case "Epistle":
					sb.Append("E");
					break;
				case "Old Testament":
					sb.Append("OT");
					break;
				default:
					sb.Append("R");
					break;
			}
			if (count != 0)
				sb.Append(count);
			return sb.ToString();
		}

		#region <XML />
		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection attributes = new XmlAttributeCollection();
			attributes.AddAttribute("Field", field);
			// Count is written only when it is positive. On reading, a missing attribute leaves
			// count at its initial 0, so a zero count survives the round trip.
			attributes.AddAttributeIf("Count", count, count > 0);
			return attributes;
		}
		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case "Field":
					this.field = attribute.Value;
					return true;
				case "Count":
					// The parse result is returned as the outcome of reading this attribute.
					return attribute.TryParseInt32(ref this.count);
			}
			return false;
		}
		#endregion
	}
}
