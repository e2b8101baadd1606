/*
 * Converts SuggestionType to and from display strings for component-model use. Incoming strings
 * are accepted either as the display label or as the enum member name, and outgoing strings are
 * always the display label.
 */
using System;
using System.ComponentModel;

namespace LANROTOR.Data
{
	public class SuggestionTypeTypeConverter
		: TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// The check compares only the type's short name, so any type named String passes, not
			// just System.String.
			if (sourceType.Name.Equals("String"))
			{
				return true;
			}
			return base.CanConvertFrom(context, sourceType);
		}
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType.Name.Equals("String"))
			{
				return true;
			}
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (value is string)
			{
				switch ((string)value)
				{
					case "Hymn of the day":
					case "HymnOfTheDay": return SuggestionType.HymnOfTheDay;
					case "Hymns for the readings":
					case "OtherHymnForDay": return SuggestionType.OtherHymnForDay;
					case "Other suggested hymns":
					case "OtherSuggested": return SuggestionType.OtherSuggested;
					case "User suggested hymns":
					case "UserSuggested": return SuggestionType.UserSuggested;
					// An unrecognised string never throws; it falls back to UserSuggested.
					default: return SuggestionType.UserSuggested;
				}
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType.Name.Equals("String"))
			{
				// The value must be a SuggestionType, or the cast throws. An enum value without a
				// label is returned as its own ToString text.
				switch ((SuggestionType)value)
				{
					case SuggestionType.HymnOfTheDay: return "Hymn of the day";
					case SuggestionType.OtherHymnForDay: return "Hymns for the readings";
					case SuggestionType.OtherSuggested: return "Other suggested hymns";
					case SuggestionType.UserSuggested: return "User suggested hymns";
					default: return value.ToString();
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

}
