using System;
using System.ComponentModel;

namespace LANROTOR.Data.Search
{
	/// <summary>
	/// Converts SearchSort to its display label and back. Both the labels and the enum names are
	/// accepted when reading.
	/// </summary>
	public class SearchSortConverter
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
					case "Default order": return SearchSort.None;
					case "By relevance": return SearchSort.ByRelevance;
					case "Alphabetically": return SearchSort.Alphabetically;
					case "By number": return SearchSort.ByNumber;
				}
				SearchSort sort;
				if (Enum.TryParse<SearchSort>(text, true, out sort))
				{
					return sort;
				}
				// Unrecognised text keeps the results in the order the search returned them.
				return SearchSort.None;
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is SearchSort)
			{
				switch ((SearchSort)value)
				{
					case SearchSort.None: return "Default order";
					case SearchSort.ByRelevance: return "By relevance";
					case SearchSort.Alphabetically: return "Alphabetically";
					case SearchSort.ByNumber: return "By number";
					default: return value.ToString();
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
