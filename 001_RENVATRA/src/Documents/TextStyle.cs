using System;
using System.Windows;
using System.Windows.Media;
using RENVATRA.Data;
using RENVATRA.Xml;

namespace RENVATRA.Documents
{
	/// <summary>
	/// A named text style: font, colour, alignment and paragraph spacing. Sizes are kept in
	/// document units (font size and paragraph spacing in points, indents in inches, line
	/// spacing as a multiple); the Wpf* and Margin/TextIndent/LineHeight properties give the same
	/// values in WPF units for binding.
	/// </summary>
	public class TextStyle : XmlObjectBase
	{
		private string name = "";
		private FontFamily fontFamily = new FontFamily("Times New Roman");
		private double fontSize = 12.0;
		private FontWeight fontWeight = FontWeights.Normal;
		private FontStyle fontStyle = FontStyles.Normal;
		private Color color = Colors.Black;
		private bool isUnderlined;
		private TextAlignment textAlignment = TextAlignment.Left;
		private double leftIndent;
		private double rightIndent;
		private double firstLineIndent;
		private double spaceBeforeParagraph;
		private double spaceAfterParagraph;
		private double lineSpacing = 1.0;

		public TextStyle()
		{
		}

		public string Name
		{
			get { return name; }
			set { Set(ref name, value ?? "", "Name"); }
		}

		public FontFamily FontFamily
		{
			get { return fontFamily; }
			set { if (value != null && !value.Equals(fontFamily)) { fontFamily = value; OnPropertyChanged("FontFamily"); } }
		}

		/// <summary>
		/// Font size in points.
		/// </summary>
		public double FontSize
		{
			get { return fontSize; }
			set { if (fontSize != value) { fontSize = value; OnPropertyChanged("FontSize"); OnPropertyChanged("WpfFontSize"); OnPropertyChanged("LineHeight"); } }
		}

		/// <summary>
		/// Font size in WPF units (1/96 inch).
		/// </summary>
		public double WpfFontSize
		{
			get { return fontSize * Units.WpfPointsPerInch / Units.PointsPerInch; }
		}

		public FontWeight FontWeight
		{
			get { return fontWeight; }
			set { if (fontWeight != value) { fontWeight = value; OnPropertyChanged("FontWeight"); } }
		}

		public FontStyle FontStyle
		{
			get { return fontStyle; }
			set { if (fontStyle != value) { fontStyle = value; OnPropertyChanged("FontStyle"); } }
		}

		public Color Color
		{
			get { return color; }
			set { if (color != value) { color = value; OnPropertyChanged("Color"); OnPropertyChanged("Foreground"); } }
		}

		/// <summary>
		/// A new frozen brush of Color on each read.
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
			set { if (isUnderlined != value) { isUnderlined = value; OnPropertyChanged("IsUnderlined"); OnPropertyChanged("TextDecorations"); } }
		}

		/// <summary>
		/// Underline when IsUnderlined; otherwise none (null).
		/// </summary>
		public TextDecorationCollection TextDecorations
		{
			get { return isUnderlined ? System.Windows.TextDecorations.Underline : null; }
		}

		public TextAlignment TextAlignment
		{
			get { return textAlignment; }
			set { if (textAlignment != value) { textAlignment = value; OnPropertyChanged("TextAlignment"); } }
		}

		/// <summary>
		/// Indent of the paragraph's left edge, in inches.
		/// </summary>
		public double LeftIndent
		{
			get { return leftIndent; }
			set { if (leftIndent != value) { leftIndent = value; OnPropertyChanged("LeftIndent"); OnPropertyChanged("Margin"); } }
		}

		/// <summary>
		/// Indent of the paragraph's right edge, in inches.
		/// </summary>
		public double RightIndent
		{
			get { return rightIndent; }
			set { if (rightIndent != value) { rightIndent = value; OnPropertyChanged("RightIndent"); OnPropertyChanged("Margin"); } }
		}

		/// <summary>
		/// Extra indent of the first line, in inches (negative for a hanging indent).
		/// </summary>
		public double FirstLineIndent
		{
			get { return firstLineIndent; }
			set { if (firstLineIndent != value) { firstLineIndent = value; OnPropertyChanged("FirstLineIndent"); OnPropertyChanged("TextIndent"); } }
		}

		/// <summary>
		/// Space above the paragraph, in points.
		/// </summary>
		public double SpaceBeforeParagraph
		{
			get { return spaceBeforeParagraph; }
			set { if (spaceBeforeParagraph != value) { spaceBeforeParagraph = value; OnPropertyChanged("SpaceBeforeParagraph"); OnPropertyChanged("Margin"); } }
		}

		/// <summary>
		/// Space below the paragraph, in points.
		/// </summary>
		public double SpaceAfterParagraph
		{
			get { return spaceAfterParagraph; }
			set { if (spaceAfterParagraph != value) { spaceAfterParagraph = value; OnPropertyChanged("SpaceAfterParagraph"); OnPropertyChanged("Margin"); } }
		}

		/// <summary>
		/// Line spacing as a multiple of single spacing (1.0).
		/// </summary>
		public double LineSpacing
		{
			get { return lineSpacing; }
			set { if (lineSpacing != value) { lineSpacing = value; OnPropertyChanged("LineSpacing"); OnPropertyChanged("LineHeight"); OnPropertyChanged("LineStackingStrategy"); } }
		}

		/// <summary>
		/// The paragraph margin in WPF units: indents on the sides, spacing above and below.
		/// </summary>
		public Thickness Margin
		{
			get
			{
				return new Thickness(
					leftIndent * Units.WpfPointsPerInch,
					spaceBeforeParagraph * Units.WpfPointsPerInch / Units.PointsPerInch,
					rightIndent * Units.WpfPointsPerInch,
					spaceAfterParagraph * Units.WpfPointsPerInch / Units.PointsPerInch);
			}
		}

		/// <summary>
		/// The first-line indent in WPF units.
		/// </summary>
		public double TextIndent
		{
			get { return firstLineIndent * Units.WpfPointsPerInch; }
		}

		/// <summary>
		/// Single spacing leaves the line height to the font (NaN); other spacings fix it to that
		/// multiple of the font's usual line height (1.15 of its size).
		/// </summary>
		public double LineHeight
		{
			get { return lineSpacing == 1.0 ? double.NaN : WpfFontSize * 1.15 * lineSpacing; }
		}

		public LineStackingStrategy LineStackingStrategy
		{
			get { return lineSpacing == 1.0 ? LineStackingStrategy.MaxHeight : LineStackingStrategy.BlockLineHeight; }
		}

		/// <summary>
		/// Creates an independent copy of this style.
		/// </summary>
		public virtual TextStyle Clone()
		{
			TextStyle clone = new TextStyle();
			CopyTo(clone);
			return clone;
		}

		/// <summary>
		/// Copies every value through the target's setters, so its change notices are raised.
		/// </summary>
		public virtual void CopyTo(TextStyle otherStyle)
		{
			otherStyle.Name = Name;
			otherStyle.FontFamily = FontFamily;
			otherStyle.FontSize = FontSize;
			otherStyle.FontWeight = FontWeight;
			otherStyle.FontStyle = FontStyle;
			otherStyle.Color = Color;
			otherStyle.IsUnderlined = IsUnderlined;
			otherStyle.TextAlignment = TextAlignment;
			otherStyle.LeftIndent = LeftIndent;
			otherStyle.RightIndent = RightIndent;
			otherStyle.FirstLineIndent = FirstLineIndent;
			otherStyle.SpaceBeforeParagraph = SpaceBeforeParagraph;
			otherStyle.SpaceAfterParagraph = SpaceAfterParagraph;
			otherStyle.LineSpacing = LineSpacing;
		}

		public override string ToString()
		{
			return name;
		}

		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection attributes = base.ToAttributes();
			attributes.AddAttribute("Name", name);
			attributes.AddAttribute("FontFamily", fontFamily.Source);
			attributes.AddAttribute("FontSize", fontSize.ToString(System.Globalization.CultureInfo.InvariantCulture));
			attributes.AddAttribute("FontWeight", new FontWeightConverter().ConvertToInvariantString(fontWeight));
			attributes.AddAttribute("FontStyle", new FontStyleConverter().ConvertToInvariantString(fontStyle));
			attributes.AddAttribute("Color", DataUtilities.PreSaveColor(color));
			attributes.AddAttributeIf("IsUnderlined", true, isUnderlined);
			attributes.AddAttribute("TextAlignment", textAlignment);
			attributes.AddAttribute("LeftIndent", leftIndent.ToString(System.Globalization.CultureInfo.InvariantCulture));
			attributes.AddAttribute("RightIndent", rightIndent.ToString(System.Globalization.CultureInfo.InvariantCulture));
			attributes.AddAttribute("FirstLineIndent", firstLineIndent.ToString(System.Globalization.CultureInfo.InvariantCulture));
			attributes.AddAttribute("SpaceBeforeParagraph", spaceBeforeParagraph.ToString(System.Globalization.CultureInfo.InvariantCulture));
			attributes.AddAttribute("SpaceAfterParagraph", spaceAfterParagraph.ToString(System.Globalization.CultureInfo.InvariantCulture));
			attributes.AddAttribute("LineSpacing", lineSpacing.ToString(System.Globalization.CultureInfo.InvariantCulture));
			return attributes;
		}

		/// <summary>
		/// Attribute reads set the fields directly, so no change notices fire while loading.
		/// </summary>
		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case "Name": name = attribute.Value; return true;
				case "FontFamily": fontFamily = new FontFamily(attribute.Value); return true;
				case "FontSize": return TryParse(attribute.Value, ref fontSize);
				case "FontWeight":
					try { fontWeight = (FontWeight)new FontWeightConverter().ConvertFromInvariantString(attribute.Value); return true; }
					catch (FormatException) { return false; }
				case "FontStyle":
					try { fontStyle = (FontStyle)new FontStyleConverter().ConvertFromInvariantString(attribute.Value); return true; }
					catch (FormatException) { return false; }
				case "Color": color = DataUtilities.PreLoadColor(attribute.Value); return true;
				case "IsUnderlined": return attribute.TryParseBoolean(ref isUnderlined);
				case "TextAlignment": return attribute.TryParseEnum(ref textAlignment);
				case "LeftIndent": return TryParse(attribute.Value, ref leftIndent);
				case "RightIndent": return TryParse(attribute.Value, ref rightIndent);
				case "FirstLineIndent": return TryParse(attribute.Value, ref firstLineIndent);
				case "SpaceBeforeParagraph": return TryParse(attribute.Value, ref spaceBeforeParagraph);
				case "SpaceAfterParagraph": return TryParse(attribute.Value, ref spaceAfterParagraph);
				case "LineSpacing": return TryParse(attribute.Value, ref lineSpacing);
			}
			return base.TryReadingAttribute(attribute);
		}

		private static bool TryParse(string text, ref double value)
		{
			return double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
		}

		private void Set(ref string field, string value, string propertyName)
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged(propertyName);
			}
		}
	}
}
