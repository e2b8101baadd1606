/*
 * Extends TextStyle for slides with a letter case, a prefix, a suffix, a vertical alignment and a
 * tag width. The constructor sets the font defaults to Verdana, 24, bold. Each public setter
 * raises a property change only when the value actually changes. The two ApplyStyle methods push
 * the font and colour onto WPF text, either directly onto an element or as a reusable Style. The
 * XML methods write only values that differ from their defaults and read them back, passing any
 * other attribute on to the base. CopyTo carries the slide-specific values onto another
 * SlideTextStyle, or a subset of them onto a PrintTextStyle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using RENVATRA.Documents;
using RENVATRA.Xml;
using LANROTOR.Presentations;

namespace LANROTOR.Presentations
{
	public sealed class SlideTextStyle : TextStyle, ITextTransformation
    {
        /// <summary>
        /// Starts at the enum's default value, which is also the value that ToAttributes omits.
        /// </summary>
        private LetterCase letterCase;
        private string prefix = "";
        private string suffix = "";
        private VerticalAlignment verticalAlignment = VerticalAlignment.Center;
        /// <summary>
        /// Only code in the same assembly can change this field, and TagWidth exposes it read-only.
        /// Neither the XML methods nor CopyTo carry it, so a clone starts at 0.5.
        /// </summary>
        internal double tagWidth = 0.5;

        public SlideTextStyle()
        {
            // These defaults are set through the base properties; reading XML or CopyTo can
            // overwrite them afterwards.
            base.FontFamily = new FontFamily("Verdana");
            base.FontSize = 24.0;
            base.FontWeight = FontWeights.Bold;
        }

        public LetterCase LetterCase
        {
            get { return this.letterCase; }
            set
            {
                // The comparison stops a notification from firing when the same value is assigned
                // again.
                if (this.letterCase != value)
                {
                    this.letterCase = value;
                    base.OnPropertyChanged("LetterCase");
                }
            }
        }
        public string Prefix
        {
            get
            {
                return prefix;
            }
            set
            {
                // String != compares contents, so assigning equal text raises no notification.
                if (this.prefix != value)
                {
                    this.prefix = value;
                    base.OnPropertyChanged("Prefix");
                }
            }
        }
        public string Suffix
        {
            get
            {
                return suffix;
            }
            set
            {
                if (this.suffix != value)
                {
                    this.suffix = value;
                    base.OnPropertyChanged("Suffix");
                }
            }
        }
        public VerticalAlignment VerticalAlignment
        {
            get { return this.verticalAlignment; }
            set
            {
                if (this.verticalAlignment != value)
                {
                    this.verticalAlignment = value;
                    base.OnPropertyChanged("VerticalAlignment");
                }
            }
        }
        public double TagWidth
        {
            get { return this.tagWidth; }
        }
        /// <summary>
        /// Sets this style's font, colour and (for blocks) alignment on the element; indents and
        /// line height are left to the caller.
        /// </summary>
        public void ApplyStyle(System.Windows.Documents.TextElement element)
        {
            element.FontFamily = FontFamily;
            element.FontSize = WpfFontSize;
            element.FontStyle = FontStyle;
            element.FontWeight = FontWeight;
            element.Foreground = Foreground;
            // TextAlignment applies only to Block elements; TextDecorations is set only on a
            // Paragraph, which this overload does and the Style overload does not.
            System.Windows.Documents.Block block = element as System.Windows.Documents.Block;
            if (block != null)
                block.TextAlignment = TextAlignment;
            System.Windows.Documents.Paragraph paragraph = element as System.Windows.Documents.Paragraph;
            if (paragraph != null)
                paragraph.TextDecorations = TextDecorations;
        }

        /// <summary>
        /// A WPF style for elements of the given type carrying this style's font, colour and,
        /// for blocks, alignment.
        /// </summary>
        public Style ApplyStyle(Type targetType)
        {
            // Line height, indents and decorations are not included, so callers set those
            // themselves.
            Style style = new Style(targetType);
            style.Setters.Add(new Setter(System.Windows.Documents.TextElement.FontFamilyProperty, FontFamily));
            style.Setters.Add(new Setter(System.Windows.Documents.TextElement.FontSizeProperty, WpfFontSize));
            style.Setters.Add(new Setter(System.Windows.Documents.TextElement.FontStyleProperty, FontStyle));
            style.Setters.Add(new Setter(System.Windows.Documents.TextElement.FontWeightProperty, FontWeight));
            style.Setters.Add(new Setter(System.Windows.Documents.TextElement.ForegroundProperty, Foreground));
            // Alignment is added only when targetType is Block or a subclass of it, because a
            // Block property setter does not belong on inline elements.
            if (typeof(System.Windows.Documents.Block).IsAssignableFrom(targetType))
                style.Setters.Add(new Setter(System.Windows.Documents.Block.TextAlignmentProperty, TextAlignment));
            return style;
        }

        #region <Xml />
        protected override XmlAttributeCollection ToAttributes()
        {
            XmlAttributeCollection attributes = base.ToAttributes();
            // Each extra value is written only when it differs from its field default (letter case
            // default, empty prefix and suffix, Center alignment). On reading, a missing attribute
            // leaves the same default in place, so the round trip is exact. A null prefix is also
            // omitted and reads back as "".
            attributes.AddAttributeIf("LetterCase",
                this.letterCase.ToString(), this.letterCase != default(LetterCase));
            attributes.AddAttributeIf("Prefix",
                this.prefix, this.prefix != null && this.prefix.Length > 0);
            attributes.AddAttributeIf("Suffix",
                this.suffix, this.suffix != null && this.suffix.Length > 0);
            attributes.AddAttributeIf("VerticalAlignment",
                this.verticalAlignment.ToString(), this.verticalAlignment != VerticalAlignment.Center);
            return attributes;
        }
        protected override bool TryReadingAttribute(XmlAttribute attribute)
        {
            switch (attribute.Name)
            {
                case "LetterCase":
                    // A value that fails to parse returns false here, and the base is not
                    // consulted for this attribute name.
                    return attribute.TryParseEnum<LetterCase>(ref this.letterCase);
				case "Prefix":
					this.prefix = attribute.Value;
					return true;
				case "Suffix":
					this.suffix = attribute.Value;
					return true;
				case "VerticalAlignment":
					return attribute.TryParseEnum<VerticalAlignment>(ref this.verticalAlignment);
            }
            // Any attribute not handled here goes to the base, which covers the inherited font and
            // colour values.
            return base.TryReadingAttribute(attribute);
        }
        #endregion

        #region <ICloneable />
        public override TextStyle Clone()
        {
            // The new style starts with the constructor defaults, which CopyTo then overwrites.
            SlideTextStyle clone = new SlideTextStyle();
            CopyTo(clone);
            return clone;
        }
        public override void CopyTo(TextStyle otherStyle)
        {
            // The base values are copied first. The extra values go through the target's public
            // setters, so the target raises its own change notifications.
            base.CopyTo(otherStyle);
            if (otherStyle is SlideTextStyle)
            {
                SlideTextStyle clone = (SlideTextStyle)otherStyle;
                clone.LetterCase = this.LetterCase;
                clone.Prefix = this.Prefix;
                clone.Suffix = this.Suffix;
                clone.VerticalAlignment = this.VerticalAlignment;
            }
            else if (otherStyle is PrintTextStyle)
            {
                // A PrintTextStyle receives letter case, prefix and suffix, but not vertical
                // alignment.
                PrintTextStyle clone = (PrintTextStyle)otherStyle;
                clone.LetterCase = this.LetterCase;
                clone.Prefix = this.Prefix;
                clone.Suffix = this.Suffix;
            }
        }
        #endregion
    }
}
