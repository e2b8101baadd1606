using System;
using System.ComponentModel;

namespace LANROTOR.Data.Search
{
	/// <summary>
	/// Converts SearchRecordsetFilter to its display label and back. Both the labels and the enum
	/// names (also comma-separated flag lists) are accepted when reading.
	/// </summary>
	public class SearchRecordsetFilterConverter
		: TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
			{
				return true;
			}
			return base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				return true;
			}
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			string text = value as string;
			if (text != null)
			{
				switch (text)
				{
					case "Nothing": return SearchRecordsetFilter.None;
					case "Hymns": return SearchRecordsetFilter.Hymns;
					case "Service elements": return SearchRecordsetFilter.Elements;
					case "Collects and prayers": return SearchRecordsetFilter.Collects;
					case "Propers": return SearchRecordsetFilter.Propers;
					case "Scripture": return SearchRecordsetFilter.Scripture;
					case "Everything": return SearchRecordsetFilter.Everything;
				}
				SearchRecordsetFilter filter;
				if (Enum.TryParse<SearchRecordsetFilter>(text, true, out filter))
				{
					return filter;
				}
				// Unrecognised text searches every recordset.
				return SearchRecordsetFilter.Everything;
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is SearchRecordsetFilter)
			{
				switch ((SearchRecordsetFilter)value)
				{
					case SearchRecordsetFilter.None: return "Nothing";
					case SearchRecordsetFilter.Hymns: return "Hymns";
					case SearchRecordsetFilter.Elements: return "Service elements";
					case SearchRecordsetFilter.Collects: return "Collects and prayers";
					case SearchRecordsetFilter.Propers: return "Propers";
					case SearchRecordsetFilter.Scripture: return "Scripture";
					case SearchRecordsetFilter.Everything: return "Everything";
					// Combinations of flags are written as the enum's own comma list.
					default: return value.ToString();
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
