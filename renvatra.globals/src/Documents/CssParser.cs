using System;
using System.Globalization;
using System.Text;
using System.Security;
using System.Collections.Generic;
using RENVATRA.Xml;

namespace RENVATRA.Documents
{
	/// <summary>
	/// Utilities for extracting HTML element CSS attribute values into <see cref="CssAttributeCollection"/> objects
	/// </summary>
	public static class CssParser
	{
		/// <summary>
		/// Gets the CSS names and values associated with an XmlAttribute STYLE value.
		/// </summary>
		/// <param name="htmlAttribute">An HTML XmlAttribute that refers to a STYLE attribute</param>
		/// <returns>A CssAttributeCollection array of the set of names and values associated with a STYLE attributes value</returns>
		public static CssAttributeCollection GetCssAttributes( XmlAttribute htmlAttribute )
		{
			CssAttributeCollection attributes = new CssAttributeCollection();
			if( htmlAttribute.Name != "STYLE" && htmlAttribute.Name.ToUpper() != "STYLE" )
				throw new ArgumentException( "'htmlAttribute' must refer to a STYLE attribute" );

			string attr = htmlAttribute.Value;
			int pos;
			CssAttribute item;

			string[] split = attr.Split( ';' );
			string obj;
			foreach( string str in split )
			{
				obj = str.Trim();
				item = new CssAttribute();
				// Either ':' or '=' separates name from value, and the first of them wins, so
				// "a=b:c" gives name "a" and value "b:c". A segment that starts with a separator
				// has pos 0 and is kept whole as a name.
				pos = obj.IndexOfAny(new char[] {':', '='});
				if(pos > 0)
				{
					item.Name = obj.Substring(0, pos).Replace("'", "").Trim();
					item.Value = obj.Substring( pos + 1 ).Replace("'", "").Trim();
				}
				else
				{
					// A segment without a separator becomes a name with a null value. Quotes are
					// not stripped here.
					item.Name = obj;
					item.Value = null;
				}

				// Empty segments, such as the one after a trailing ';', are dropped here.
				if(item.Name.Length > 0)
					attributes.Add( item );
			}

			return attributes;
		}

		/// <summary>
		/// Converts CSS units to Twips
		/// </summary>
		/// <remarks>
		/// Twips and CSS units are sourced from the following Microsoft documentation:
		/// Unit	Description				Conversion factor
		/// cm		centimeter				1 cm = 567 twp (based on 1 in = 1440 twp)
		/// mm		millimeter				10 mm = 1 cm
		/// in		inch					1 in = 2.54 cm
		/// pt		point					1 pt = 20 twp
		/// pc		pica					1 pc = 12 pt
		/// em		-						
		/// </remarks>
		/// <param name="measurement">A value and units to convert</param>
		/// <returns>The measurement in twips.</returns>
		public static int ConvertCSSUnitsToTwips( string measurement, int pageWidth )
		{
			// The leading run of digits, '-' and '.' is the number, and everything after it is the
			// unit, taken verbatim. So "12 pt" has unit " pt" and gives 0, as do a bare number,
			// "em" and unknown units. An empty number makes double.Parse throw. Examples: "1in" →
			// 1440, "2.54cm" → 1440, "1pc" → 240, "96px" → 1440, "50%" with pageWidth 10000 →
			// 5000.
			StringBuilder valueString = new StringBuilder();
			string units = "";
			char ch;
			int position;
			int result;
			measurement = measurement.Trim();
			measurement = measurement.ToLower();

			for( position = 0 ; position < measurement.Length ; ++position )
			{
				ch = measurement[position];
				if((ch >= '0' && ch <= '9') || ch == '-' || ch == '.')
					valueString.Append(ch);
				else
					break;
			}

			if(position < measurement.Length)
				units = measurement.Substring( position );

			double value = double.Parse(valueString.ToString(), CultureInfo.InvariantCulture);
			double inchValue;
			switch(units)
			{
				case "cm":
					inchValue = value / Units.CentimetersPerInch;
					result = (int)Math.Round(inchValue * Units.TwipsPerInch);
					break;
				case "mm":
					inchValue = value / Units.MillimetersPerInch;
					result = (int)Math.Round(inchValue * Units.TwipsPerInch);
					break;
				case "in":
					result = (int)Math.Round(value * Units.TwipsPerInch);
					break;
				case "pt":
					// pt truncates instead of rounding: "0.99pt" → 19.
					result = (int)(value * Units.TwipsPerPoint);
					break;
				case "pc":
					inchValue = value / 6;
					result = (int)Math.Round(inchValue * Units.TwipsPerInch);
					break;
				case "%":
					result = (int)Math.Round(pageWidth * (value / 100.0));
					break;
				case "px":
					inchValue = value / Units.WpfPointsPerInch;
					result = (int)Math.Round(inchValue * Units.TwipsPerInch);
					break;
				case "em":
					result = 0;
					break;
				default:
					result = 0;
					break;
			}

			return result;
		}

		/// <summary>
		/// ConvertCSSUnitsToPixels converts a measurement value to pixels.
		/// </summary>
		/// <remarks>
		/// Pixels per inch of a device depend on its output resolution (dots / pixels per inch).
		/// The current code defaults the resolution to 96 dpi.
		/// </remarks>
		/// <param name="measurement">A value and units to convert</param>
		public static double ConvertCSSUnitsToPixels( string measurement )
		{
			// Assumes 96 pixels per inch: "72pt" → 96, "1in" → 96. px, a bare number and unknown
			// units return the number unchanged. pc, % and em throw NotImplementedException.
			StringBuilder valueString = new StringBuilder();
			string units = "";
			char ch;
			int position;

			measurement = measurement.Trim();
			measurement = measurement.ToLower();

			for( position = 0 ; position < measurement.Length ; ++position )
			{
				ch = measurement[position];

				if((ch >= '0' && ch <= '9') || ch == '-' || ch == '.')
					valueString.Append(ch);
				else
					break;
			}

			if(position < measurement.Length)
				units = measurement.Substring( position );

			double value = double.Parse(valueString.ToString(), CultureInfo.InvariantCulture);
			double inchValue;

			switch(units)
			{
				case "cm":
					inchValue = value / Units.CentimetersPerInch;
					break;
				case "mm":
					inchValue = value / Units.MillimetersPerInch;
					break;
				case "in":
					inchValue = value;
					break;
				case "pt":
					inchValue = value / Units.PointsPerInch;
					break;
				case "pc":
					throw new NotImplementedException();
				case "%":
					throw new NotImplementedException();
				case "em":
					throw new NotImplementedException();
				case "px":
					return value;
				default:
					return value;
			}

			return inchValue * Units.WpfPointsPerInch;
		}
	}
	/// <summary>
	/// Strongly-typed collection of CSS properties.
	/// </summary>
	public sealed class CssAttributeCollection : List<CssAttribute>
	{
		/// <summary>
		/// Gets or sets the value of an attribute.
		/// </summary>
		/// <param name="name">The name of an existing attribute.</param>
		/// <returns>If the attribute exists, its value.</returns>
		public string this[string name]
		{
			get
			{
				// The name match is exact and case-sensitive, and the first match wins. A missing
				// name gives "", while an entry stored without a value gives null.
				for( int i = 0 ; i < Count ; ++i )
					if( this[i].Name == name )
						return this[i].Value;

				return "";
			}
			set
			{
				CssAttribute item;
				for( int i = 0 ; i < Count ; ++i )
					if( this[i].Name == name )
					{
						// The entry is written back into the list, so the update holds whether
						// CssAttribute is a struct or a class.
						item = this[i];
						item.Value = value;
						this[i] = item;
						return;
					}

				item = new CssAttribute();
				item.Name = name;
				item.Value = value;
				Add( item );
			}
		}

		public XmlAttribute ToAttribute()
		{
			return ToAttribute( "STYLE" );
		}
		/// <summary>
		/// The value is wrapped in literal double quotes, with a space before every entry after the
		/// first. [color=red, bold=null] → "color: red; bold;" inside the quotes.
		/// </summary>
		public XmlAttribute ToAttribute( string name )
		{
			XmlAttribute result = new XmlAttribute();
			result.Name = name;
			StringBuilder valueSb = new StringBuilder();
			valueSb.Append("\"");
			bool isFirst = false;
			foreach( CssAttribute prop in this )
			{
				if( isFirst )
					valueSb.Append(" ");

				valueSb.Append( prop.Name );
				if( prop.Value != null )
				{
					valueSb.Append(": ");
					valueSb.Append( prop.Value );
				}
				valueSb.Append(";");
				isFirst = true;
			}
			valueSb.Append("\"");
			result.Value = valueSb.ToString();
			return result;
		}
	}
}
