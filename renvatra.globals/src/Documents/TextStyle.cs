using System;
using System.Windows;
using System.Windows.Media;
using RENVATRA.Data;
using RENVATRA.Xml;

namespace RENVATRA.Documents
{
	/// <summary>
	/// A named text style: font, colour, alignment, indents (in inches), paragraph spacing (in
	/// points) and line spacing (in lines). The WPF-ready properties (WpfFontSize, Foreground,
	/// Margin, TextIndent, LineHeight, TextDecorations) are computed from these for binding and
	/// change with them. New styles are Times New Roman 12 pt, black, left-aligned, single-spaced.
	/// </summary>
	public class TextStyle : XmlObjectBase
	{
		private const double PixelsPerInch = 96.0;
		private const double PixelsPerPoint = 96.0 / 72.0;

		private string name = "";
		private FontFamily fontFamily = new FontFamily("Times New Roman");
		private double fontSize = 12.0;
		private FontStyle fontStyle = FontStyles.Normal;
		private FontWeight fontWeight = FontWeights.Normal;
		private Color color = Colors.Black;
		private bool isUnderlined;
		private TextAlignment textAlignment = TextAlignment.Left;
		private double leftIndent;
		private double rightIndent;
		private double firstLineIndent;
		private double spaceBeforeParagraph;
		private double spaceAfterParagraph;
		private double lineSpacing = 1.0;

		public string Name
		{
			get { return name; }
			set { if (name != value) { name = value; OnPropertyChanged("Name"); } }
		}

		public FontFamily FontFamily
		{
			get { return fontFamily; }
			set
			{
				if (!Equals(fontFamily, value))
				{
					fontFamily = value;
					OnPropertyChanged("FontFamily");
					OnPropertyChanged("LineHeight");
				}
			}
		}

		/// <summary>
		/// Size in points.
		/// </summary>
		public double FontSize
		{
			get { return fontSize; }
			set
			{
				if (fontSize != value)
				{
					fontSize = value;
					OnPropertyChanged("FontSize");
					OnPropertyChanged("WpfFontSize");
					OnPropertyChanged("LineHeight");
				}
			}
		}

		/// <summary>
		/// Size in device-independent pixels (1/96 inch), as WPF takes it: 12 pt gives 16.
		/// </summary>
		public double WpfFontSize { get { return fontSize * PixelsPerPoint; } }

		public FontStyle FontStyle
		{
			get { return fontStyle; }
			set { if (fontStyle != value) { fontStyle = value; OnPropertyChanged("FontStyle"); } }
		}

		public FontWeight FontWeight
		{
			get { return fontWeight; }
			set { if (fontWeight != value) { fontWeight = value; OnPropertyChanged("FontWeight"); } }
		}

		public Color Color
		{
			get { return color; }
			set
			{
				if (color != value)
				{
					color = value;
					OnPropertyChanged("Color");
					OnPropertyChanged("Foreground");
				}
			}
		}

		/// <summary>
		/// A frozen brush of Color.
		/// </summary>
		public Brush Foreground
		{
			get
			{
				SolidColorBrush brush = new SolidColorBrush(color);
				brush.Freeze();
				return brush;
			}
		}

		public bool IsUnderlined
		{
			get { return isUnderlined; }
			set
			{
				if (isUnderlined != value)
				{
					isUnderlined = value;
					OnPropertyChanged("IsUnderlined");
					OnPropertyChanged("TextDecorations");
				}
			}
		}

		/// <summary>
		/// Underline when IsUnderlined, otherwise none.
		/// </summary>
		public TextDecorationCollection TextDecorations
		{
			get { return isUnderlined ? System.Windows.TextDecorations.Underline : new TextDecorationCollection(); }
		}

		public TextAlignment TextAlignment
		{
			get { return textAlignment; }
			set { if (textAlignment != value) { textAlignment = value; OnPropertyChanged("TextAlignment"); } }
		}

		/// <summary>
		/// In inches.
		/// </summary>
		public double LeftIndent
		{
			get { return leftIndent; }
			set { if (leftIndent != value) { leftIndent = value; OnPropertyChanged("LeftIndent"); OnPropertyChanged("Margin"); } }
		}

		/// <summary>
		/// In inches.
		/// </summary>
		public double RightIndent
		{
			get { return rightIndent; }
			set { if (rightIndent != value) { rightIndent = value; OnPropertyChanged("RightIndent"); OnPropertyChanged("Margin"); } }
		}

		/// <summary>
		/// In inches, relative to the left indent.
		/// </summary>
		public double FirstLineIndent
		{
			get { return firstLineIndent; }
			set { if (firstLineIndent != value) { firstLineIndent = value; OnPropertyChanged("FirstLineIndent"); OnPropertyChanged("TextIndent"); } }
		}

		/// <summary>
		/// In points.
		/// </summary>
		public double SpaceBeforeParagraph
		{
			get { return spaceBeforeParagraph; }
			set { if (spaceBeforeParagraph != value) { spaceBeforeParagraph = value; OnPropertyChanged("SpaceBeforeParagraph"); OnPropertyChanged("Margin"); } }
		}

		/// <summary>
		/// In points.
		/// </summary>
		public double SpaceAfterParagraph
		{
			get { return spaceAfterParagraph; }
			set { if (spaceAfterParagraph != value) { spaceAfterParagraph = value; OnPropertyChanged("SpaceAfterParagraph"); OnPropertyChanged("Margin"); } }
		}

		/// <summary>
		/// In lines: 1 is single spacing, 1.5 one and a half.
		/// </summary>
		public double LineSpacing
		{
			get { return lineSpacing; }
			set
			{
				if (lineSpacing != value)
				{
					lineSpacing = value;
					OnPropertyChanged("LineSpacing");
					OnPropertyChanged("LineHeight");
					OnPropertyChanged("LineStackingStrategy");
				}
			}
		}

		/// <summary>
		/// Indents and paragraph spacing in device-independent pixels.
		/// </summary>
		public Thickness Margin
		{
			get
			{
				return new Thickness(leftIndent * PixelsPerInch, spaceBeforeParagraph * PixelsPerPoint,
					rightIndent * PixelsPerInch, spaceAfterParagraph * PixelsPerPoint);
			}
		}

		/// <summary>
		/// First line indent in device-independent pixels.
		/// </summary>
		public double TextIndent { get { return firstLineIndent * PixelsPerInch; } }

		/// <summary>
		/// NaN (automatic) for single spacing, otherwise the font's line height times LineSpacing.
		/// </summary>
		public double LineHeight
		{
			get
			{
				if (lineSpacing == 1.0)
					return double.NaN;
				double fontLineSpacing = fontFamily == null ? 1.0 : fontFamily.LineSpacing;
				return WpfFontSize * fontLineSpacing * lineSpacing;
			}
		}

		public LineStackingStrategy LineStackingStrategy
		{
			get { return lineSpacing == 1.0 ? LineStackingStrategy.MaxHeight : LineStackingStrategy.BlockLineHeight; }
		}

		public override string ToString()
		{
			return name;
		}

		#region ICloneable

		public virtual TextStyle Clone()
		{
			TextStyle clone = new TextStyle();
			CopyTo(clone);
			return clone;
		}

		/// <summary>
		/// Copies every value through the target's setters, so the target raises its change
		/// notices.
		/// </summary>
		public virtual void CopyTo(TextStyle other)
		{
			other.Name = Name;
			other.FontFamily = FontFamily;
			other.FontSize = FontSize;
			other.FontStyle = FontStyle;
			other.FontWeight = FontWeight;
			other.Color = Color;
			other.IsUnderlined = IsUnderlined;
			other.TextAlignment = TextAlignment;
			other.LeftIndent = LeftIndent;
			other.RightIndent = RightIndent;
			other.FirstLineIndent = FirstLineIndent;
			other.SpaceBeforeParagraph = SpaceBeforeParagraph;
			other.SpaceAfterParagraph = SpaceAfterParagraph;
			other.LineSpacing = LineSpacing;
		}

		#endregion

		#region <Xml />

		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection attributes = base.ToAttributes();
			attributes.AddAttribute("Name", name);
			attributes.AddAttribute("FontFamily", fontFamily.Source);
			attributes.AddAttribute("FontSize", fontSize.ToString(System.Globalization.CultureInfo.InvariantCulture));
			attributes.AddAttribute("FontStyle", new FontStyleConverter().ConvertToInvariantString(fontStyle));
			attributes.AddAttribute("FontWeight", new FontWeightConverter().ConvertToInvariantString(fontWeight));
			attributes.AddAttribute("Color", DataUtilities.PreSaveColor(color));
			attributes.AddAttributeIf("IsUnderlined", isUnderlined, isUnderlined);
			attributes.AddAttribute("TextAlignment", textAlignment);
			attributes.AddAttribute("LeftIndent", Invariant(leftIndent));
			attributes.AddAttribute("RightIndent", Invariant(rightIndent));
			attributes.AddAttribute("FirstLineIndent", Invariant(firstLineIndent));
			attributes.AddAttribute("SpaceBeforeParagraph", Invariant(spaceBeforeParagraph));
			attributes.AddAttribute("SpaceAfterParagraph", Invariant(spaceAfterParagraph));
			attributes.AddAttribute("LineSpacing", Invariant(lineSpacing));
			return attributes;
		}

		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case "Name": name = attribute.Value; return true;
				case "FontFamily": fontFamily = new FontFamily(attribute.Value); return true;
				case "FontSize": return TryParseInvariant(attribute.Value, ref fontSize);
				case "FontStyle": fontStyle = (FontStyle)new FontStyleConverter().ConvertFromInvariantString(attribute.Value); return true;
				case "FontWeight": fontWeight = (FontWeight)new FontWeightConverter().ConvertFromInvariantString(attribute.Value); return true;
				case "Color": color = DataUtilities.PreLoadColor(attribute.Value); return true;
				case "IsUnderlined": return attribute.TryParseBoolean(ref isUnderlined);
				case "TextAlignment": return attribute.TryParseEnum(ref textAlignment);
				case "LeftIndent": return TryParseInvariant(attribute.Value, ref leftIndent);
				case "RightIndent": return TryParseInvariant(attribute.Value, ref rightIndent);
				case "FirstLineIndent": return TryParseInvariant(attribute.Value, ref firstLineIndent);
				case "SpaceBeforeParagraph": return TryParseInvariant(attribute.Value, ref spaceBeforeParagraph);
				case "SpaceAfterParagraph": return TryParseInvariant(attribute.Value, ref spaceAfterParagraph);
				case "LineSpacing": return TryParseInvariant(attribute.Value, ref lineSpacing);
			}
			return base.TryReadingAttribute(attribute);
		}

		private static string Invariant(double value)
		{
			return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		private static bool TryParseInvariant(string text, ref double value)
		{
			return double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
		}

		#endregion
	}
}
