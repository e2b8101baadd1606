using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LANROTOR.Data.Search
{
	/// <summary>
	/// Converts an enum to its display label and back. Both the labels and the enum names are
	/// accepted when reading; a value without a label is written as the enum's own text.
	/// </summary>
	public abstract class EnumLabelConverter<T>
		: TypeConverter where T : struct
	{
		private readonly Dictionary<T, string> labels;
		private readonly T fallback;

		/// <param name="fallback">what text that is neither a label nor an enum name reads as</param>
		protected EnumLabelConverter(Dictionary<T, string> labels, T fallback)
		{
			this.labels = labels;
			this.fallback = fallback;
		}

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
				foreach (KeyValuePair<T, string> label in labels)
				{
					if (label.Value == text)
					{
						return label.Key;
					}
				}
				T parsed;
				if (Enum.TryParse<T>(text, true, out parsed))
				{
					return parsed;
				}
				return fallback;
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is T)
			{
				string label;
				return labels.TryGetValue((T)value, out label) ? label : value.ToString();
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
