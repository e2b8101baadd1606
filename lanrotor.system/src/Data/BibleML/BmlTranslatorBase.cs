/*
 * Translates BibleML markup, tag by tag, into XAML or plain text. The base class overrides
 * TranslateTag, filters each BibleML tag name through the include options, and hands the tag to
 * one abstract handler per tag name. The returned TranslateTagAction tells the inherited
 * XmlTranslatorBase whether to continue, skip the tag with its content, or fail.
 * BmlToXamlTranslator renames each tag and replaces its attributes in place before appending it to
 * its XamlWriter, and reads the writer's stack of open tags so a closing span gets the same name
 * as its opening one. BmlToTextTranslator keeps only text, chant marks and contextualization text,
 * and passes CRLF after lines, paragraphs and headings.
 */
using RENVATRA.Data;
using RENVATRA.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LANROTOR.Data.BibleML
{
    /// <summary>
    /// An object that translates BibleML into something else.
    /// </summary>
    public abstract class BmlTranslatorBase<T> : XmlTranslatorBase<T> where T : IXmlWriter
    {
        /// <summary>
        /// Defaults to On, so a Contextualization tag's Text attribute replaces its content in the
        /// XAML translator unless this is changed. The text translator does not read this value.
        /// </summary>
        private ContextualizationMode contextualizationMode = ContextualizationMode.On;
        /// <summary>
        /// Consulted only when the mode is Specific. Entries are compared with List.Contains
        /// against the raw class attribute, so matching is exact and case-sensitive. Setting this
        /// to null makes List.Contains throw when a Contextualization tag is handled in Specific
        /// mode.
        /// </summary>
        private List<string> contextualizationTags = new List<string>();
        private bool includeChantPointing = true;
        /// <summary>
        /// Starts false and has no public property. TranslateTag reads the field directly, so
        /// ChapterNumber tags take the SkipTagAndContent branch unless this field is set.
        /// </summary>
        private bool includeChapterNumbers;
        private bool includeHeadings = true;
        private bool includeSelahs = true;
        private bool includeVerseNumbers = true;
        /// <summary>
        /// Used by the XAML translator for Span and VerseNumber tags whose class is "woc"; when
        /// false those tags are still written, just without the red foreground.
        /// </summary>
        private bool includeWordsOfChristInRed = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="BmlTranslatorBase"/> class.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected BmlTranslatorBase(T writer)
            : base(writer)
        {
        }

        /// <summary>
        /// Gets or sets the contextualization mode.
        /// </summary>
        /// <value>The contextualization mode.</value>
        public ContextualizationMode ContextualizationMode
        {
            get { return contextualizationMode; }
            set { contextualizationMode = value; }
        }

        /// <summary>
        /// Gets or sets the contextualization tags, used if
        /// <see cref="ContextualizationMode"/> is specific.
        /// </summary>
        /// <value>The contextualization tags.</value>
        public List<string> ContextualizationTags
        {
            get { return contextualizationTags; }
            set { contextualizationTags = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include chant pointing.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if include chant pointing; otherwise, <c>false</c>.
        /// </value>
        public bool IncludeChantPointing
        {
            get { return includeChantPointing; }
            set { includeChantPointing = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include headings.
        /// </summary>
        /// <value><c>true</c> if to include headings; otherwise, <c>false</c>.</value>
        public bool IncludeHeadings
        {
            get { return includeHeadings; }
            set { includeHeadings = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include selahs.
        /// </summary>
        /// <value><c>true</c> if selahs; otherwise, <c>false</c>.</value>
        public bool IncludeSelahs
        {
            get { return includeSelahs; }
            set { includeSelahs = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include the verse numbers on translation
        /// </summary>
        /// <value>
        /// 	<c>true</c> if to include the verse numbers on translation; otherwise, <c>false</c>.
        /// </value>
        public bool IncludeVerseNumbers
        {
            get { return includeVerseNumbers; }
            set { includeVerseNumbers = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include words of Christ in red.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if include words of Christ in red; otherwise, <c>false</c>.
        /// </value>
        public bool IncludeWordsOfChristInRed
        {
            get { return includeWordsOfChristInRed; }
            set { includeWordsOfChristInRed = value; }
        }

        /// <summary>
        /// Tag names are matched exactly and case-sensitively, so "paragraph" in lower case reaches
        /// the default Continue, not TranslateParagraph. Each option is checked here before its
        /// handler is called, so a handler runs only when its option is on.
        /// </summary>
        protected override TranslateTagAction TranslateTag(XmlTag tag)
        {
            // Each tag name maps to one abstract handler. A name with no case, and a ChantLine or
            // Selah whose option is off, falls through to Continue, so its children are
            // still translated. A disabled ChapterNumber, Heading, Subheading or VerseNumber
            // returns SkipTagAndContent instead, which drops its content as well.
            switch (tag.Name)
            {
                case "BlockIndent":
                    return TranslateBlockIndent(tag);

                case "Bold":
                    return TranslateBold(tag);

                // With pointing off, the break lets the marker fall through to Continue.
                // Nothing is written for it, but any child content still passes through.
                case "ChantLine":
                    if (IncludeChantPointing)
                        return TranslateChantLine(tag);
                    else
                        break;

                case "ChapterNumber":
                    // Reads the field instead of a property, because chapter numbers have no
                    // public switch.
                    if (includeChapterNumbers)
                        return TranslateChapterNumber(tag);
                    else
                        return TranslateTagAction.SkipTagAndContent;

                case "Context":
                    return TranslateContext(tag);

                case "Contextualization":
                    return TranslateContextualization(tag);

                case "Heading":
                    if (IncludeHeadings)
                        return TranslateHeading(tag);
                    else
                        return TranslateTagAction.SkipTagAndContent;

                case "Italic":
                    return TranslateItalic(tag);

                case "Line":
                    return TranslateLine(tag);

                case "LineBreak":
                    return TranslateLineBreak(tag);

                case "Paragraph":
                    return TranslateParagraph(tag);

                // With selahs off, the break lets the tag fall through to Continue
                // instead of SkipTagAndContent, so only the "Selah" word written by the handler is left out.
                case "Selah":
                    if (IncludeSelahs)
                        return TranslateSelah(tag);
                    else
                        break;

                case "Span":
                    return TranslateSpan(tag);

                case "Subheading":
                    if (IncludeHeadings)
                        return TranslateSubheading(tag);
                    else
                        return TranslateTagAction.SkipTagAndContent;

                case "VerseNumber":
                    if (IncludeVerseNumbers)
                        return TranslateVerseNumber(tag);
                    else
                        return TranslateTagAction.SkipTagAndContent;
            }
            // Returning Continue neither writes the tag nor stops its children, so an unknown
            // BibleML element is reduced to the text inside it.
            return TranslateTagAction.Continue;
        }

        #region Abstract Methods

        /// <summary>
        /// Each handler gets the tag as parsed and returns the action for the base translator.
        /// Implementations check tag.Gate to tell an opening tag from a closing one.
        /// </summary>
        protected abstract TranslateTagAction TranslateBlockIndent(XmlTag tag);

        protected abstract TranslateTagAction TranslateBold(XmlTag tag);

        protected abstract TranslateTagAction TranslateChantLine(XmlTag tag);

        protected abstract TranslateTagAction TranslateChapterNumber(XmlTag tag);

        protected abstract TranslateTagAction TranslateContext(XmlTag tag);

        protected abstract TranslateTagAction TranslateContextualization(XmlTag tag);

        protected abstract TranslateTagAction TranslateHeading(XmlTag tag);

        protected abstract TranslateTagAction TranslateItalic(XmlTag tag);

        protected abstract TranslateTagAction TranslateLine(XmlTag tag);

        protected abstract TranslateTagAction TranslateLineBreak(XmlTag tag);

        protected abstract TranslateTagAction TranslateParagraph(XmlTag tag);

        protected abstract TranslateTagAction TranslateSelah(XmlTag tag);

        protected abstract TranslateTagAction TranslateSpan(XmlTag tag);

        protected abstract TranslateTagAction TranslateSubheading(XmlTag tag);

        protected abstract TranslateTagAction TranslateVerseNumber(XmlTag tag);

        #endregion Abstract Methods
    }

    /// <summary>
    /// Produces XAML by rewriting BibleML tags into Section, Paragraph, Span, Superscript and
    /// SmallCaps elements. An opening tag gets the styling attributes and its closing tag gets an
    /// empty collection, so only the opening tag carries attributes.
    /// </summary>
    public class BmlToXamlTranslator : BmlTranslatorBase<XamlWriter>
    {
        /// <summary>
        /// Thickness takes left, top, right and bottom, so a block indent is 12 from the left with
        /// 8 above and below. The value is turned into a string once, when the translator is built.
        /// </summary>
        private string blockIndentMargin = DataUtilities.PreSaveThickness(new Thickness(12.0, 8.0, 0.0, 8.0));
        /// <summary>
        /// One indent step. Line uses it as a left margin of 12 or 24, and Paragraph as a
        /// first-line TextIndent of 12.
        /// </summary>
        private const double indentSize = 12.0;
        /// <summary>
        /// Headings get 8 of space above and 4 below, with no horizontal margin.
        /// </summary>
        private string headingMargin = DataUtilities.PreSaveThickness(new Thickness(0.0, 8.0, 0.0, 4.0));
        /// <summary>
        /// Parsed into a fresh XmlTag for each chant mark and closed with SPAN_CLOSE, so each mark
        /// is written as its own bold red span.
        /// </summary>
        private const string SPAN_FOR_CHANT_LINE = "<Span FontWeight=\"Bold\" Foreground=\"Red\">";
        private const string SPAN_CLOSE = "</Span>";

        public BmlToXamlTranslator()
            : base(new XamlWriter())
        {
        }

        /// <summary>
        /// The incoming tag is changed in place: its name becomes Section for both gates, so
        /// opening and closing tags match, and its attributes are replaced.
        /// </summary>
        protected override TranslateTagAction TranslateBlockIndent(XmlTag tag)
        {
            XmlAttributeCollection attrs = new XmlAttributeCollection();
            if (tag.Gate == TagGate.Open)
            {
                attrs.AddAttribute("Margin", blockIndentMargin);
            }
            tag.Name = "Section";
            tag.Attributes = attrs;
            // The writer's action is passed back, so a Fail from the writer reaches the base
            // translator.
            return Writer.AppendTag(tag);
        }

        protected override TranslateTagAction TranslateBold(XmlTag tag)
        {
            XmlAttributeCollection attrs = new XmlAttributeCollection();
            if (tag.Gate == TagGate.Open)
            {
                attrs.AddAttribute("FontWeight", "Bold");
            }
            tag.Name = "Span";
            tag.Attributes = attrs;
            return Writer.AppendTag(tag);
        }

        protected override TranslateTagAction TranslateChantLine(XmlTag tag)
        {
            string classifier;
            // The class is trimmed and lowercased, so " Point " and "point" are treated alike. Any
            // other value is written as an asterisk.
            classifier = tag.Attributes["class"].Trim().ToLower();
            if (classifier.Equals("point"))
            {
                string breaksWord;
                breaksWord = tag.Attributes["breaksWord"].Trim().ToLower();
                // A pointing mark that splits a word gets a hyphen before the red bar and a space
                // after it. For example, "glo" + mark + "ry" gives "glo- | ry" with only the bar
                // in red.
                if (breaksWord.Equals("true"))
                {
                    Writer.AppendText("- ");
                    Writer.AppendTag(XmlTag.Parse(SPAN_FOR_CHANT_LINE));
                    Writer.AppendText("|");
                    Writer.AppendTag(XmlTag.Parse(SPAN_CLOSE));
                    Writer.AppendText(" ");
                }
                else
                {
                    // A mark between whole words puts the space before the red bar, giving "word
                    // |" with the next word's own spacing following.
                    Writer.AppendText(" ");
                    Writer.AppendTag(XmlTag.Parse(SPAN_FOR_CHANT_LINE));
                    Writer.AppendText("|");
                    Writer.AppendTag(XmlTag.Parse(SPAN_CLOSE));
                }
            }
            else
            {
                // A mark whose class is not "point" is written as a red bold asterisk.
                Writer.AppendTag(XmlTag.Parse(SPAN_FOR_CHANT_LINE));
                Writer.AppendText("*");
                Writer.AppendTag(XmlTag.Parse(SPAN_CLOSE));
            }
            // The results of the appends above are not checked; the handler always returns
            // Continue.
            return TranslateTagAction.Continue;
        }

        protected override TranslateTagAction TranslateChapterNumber(XmlTag tag)
        {
            XmlAttributeCollection attrs;
            attrs = new XmlAttributeCollection();
            if (tag.Gate == TagGate.Open)
            {
                // Typography.Variants="Superscript" raises the chapter number inside a Span, not
                // in a separate element.
                attrs.AddAttribute("Typography.Variants", "Superscript");
            }
            tag.Name = "Span";
            tag.Attributes = attrs;
            return Writer.AppendTag(tag);
        }

        protected override TranslateTagAction TranslateContext(XmlTag tag)
        {
            XmlAttributeCollection attrs;
            attrs = new XmlAttributeCollection();
            if (tag.Gate == TagGate.Open)
            {
                // Context text is shown as a gray Span, with its content translated normally.
                attrs.AddAttribute("Foreground", "Gray");
            }
            tag.Name = "Span";
            tag.Attributes = attrs;
            return Writer.AppendTag(tag);
        }

        protected override TranslateTagAction TranslateContextualization(XmlTag tag)
        {
            // Off returns Continue, so the inline content of the Contextualization tag is
            // translated and the Text attribute is ignored.
            if (ContextualizationMode == ContextualizationMode.Off)
            {
                return TranslateTagAction.Continue;
            }
            else if (ContextualizationMode == ContextualizationMode.Specific)
            {
                // Example: with ContextualizationTags holding "lord", class "lord" has its Text
                // attribute written, while class "Lord" or " lord" falls back to Continue. Unlike
                // the other handlers, this class value is not trimmed or lowercased.
                if (!ContextualizationTags.Contains(tag.Attributes["class"]))
                    return TranslateTagAction.Continue;
            }
            // The Text attribute takes the place of the element. SkipTagAndContent keeps its
            // inline content from being written as well.
            Writer.AppendText(tag.Attributes["Text"]);
            return TranslateTagAction.SkipTagAndContent;
        }

        protected override TranslateTagAction TranslateHeading(XmlTag tag)
        {
            XmlAttributeCollection attrs;
            attrs = new XmlAttributeCollection();
            if (tag.Gate == TagGate.Open)
            {
                attrs.AddAttribute("Margin", headingMargin);
                attrs.AddAttribute("FontWeight", "Bold");
            }
            // A heading becomes a whole bold Paragraph with headingMargin, unlike Subheading,
            // which stays an inline Span.
            tag.Name = "Paragraph";
            tag.Attributes = attrs;
            return Writer.AppendTag(tag);
        }

        protected override TranslateTagAction TranslateItalic(XmlTag tag)
        {
            XmlAttributeCollection attrs;
            attrs = new XmlAttributeCollection();
            if (tag.Gate == TagGate.Open)
            {
                attrs.AddAttribute("FontStyle", "Italic");
            }
            tag.Name = "Span";
            tag.Attributes = attrs;
            return Writer.AppendTag(tag);
        }

        protected override TranslateTagAction TranslateLine(XmlTag tag)
        {
            XmlAttributeCollection attrs;
            string classifier;
            attrs = new XmlAttributeCollection();
            // The class is read for both gates, although only the opening tag uses it.
            classifier = tag.Attributes["class"].Trim().ToLower();
            if (tag.Gate == TagGate.Open)
            {
                if (classifier.Equals("indent"))
                {
                    // "indent" gives a margin of "12,0,0,0" and "indent-2" gives "24,0,0,0". Any
                    // other class gets no margin, and the line is still written as a Paragraph.
                    attrs.AddAttribute("Margin", indentSize.ToString() + ",0,0,0");
                }
                else if (classifier.Equals("indent-2"))
                {
                    attrs.AddAttribute("Margin", (indentSize * 2).ToString() + ",0,0,0");
                }
            }
            tag.Name = "Paragraph";
            tag.Attributes = attrs;
            return Writer.AppendTag(tag);
        }

        protected override TranslateTagAction TranslateLineBreak(XmlTag tag)
        {
            // The line break is written as an empty Paragraph, opened and closed. A Fail from
            // either append is passed on so translation stops.
            if (Writer.AppendTag(new XmlTag("Paragraph", TagGate.Open)) == TranslateTagAction.Fail)
                return TranslateTagAction.Fail;
            if (Writer.AppendTag(new XmlTag("Paragraph", TagGate.Close)) == TranslateTagAction.Fail)
                return TranslateTagAction.Fail;
            return TranslateTagAction.Continue;
        }

        protected override TranslateTagAction TranslateParagraph(XmlTag tag)
        {
            XmlAttributeCollection attrs;
            string classifier;
            attrs = new XmlAttributeCollection();
            classifier = tag.Attributes["class"].Trim().ToLower();
            if (tag.Gate == TagGate.Open)
            {
                // Every paragraph's first line is indented by 12 unless its class is
                // "same-paragraph", which marks text that carries on from the previous paragraph
                // without a new indent.
                if (!classifier.Equals("same-paragraph"))
                {
                    attrs.AddAttribute("TextIndent", indentSize);
                }
            }
            tag.Name = "Paragraph";
            tag.Attributes = attrs;
            return Writer.AppendTag(tag);
        }

        protected override TranslateTagAction TranslateSelah(XmlTag tag)
        {
            // AppendText reports success as a bool, which is turned into Continue or Fail here.
            if (Writer.AppendText("Selah"))
                return TranslateTagAction.Continue;
            else
                return TranslateTagAction.Fail;
        }

        protected override TranslateTagAction TranslateSpan(XmlTag tag)
        {
            XmlAttributeCollection attrs;
            string classifier;
            attrs = new XmlAttributeCollection();
            classifier = tag.Attributes["class"].Trim().ToLower();
            // Span is the default name for both gates; the switches below change it only for
            // small-caps classes.
            tag.Name = "Span";
            if (tag.Gate == TagGate.Open)
            {
                switch (classifier)
                {
                    // These three classes all become a SmallCaps element; any other class, "woc"
                    // included, stays a Span.
                    case "divine-name":
                    case "us-time":
                    case "small-caps":
                        tag.Name = "SmallCaps";
                        break;

                    case "woc":
                        {
                            // With the option off, a "woc" span is still written, just without a
                            // foreground colour.
                            if (IncludeWordsOfChristInRed)
                            {
                                attrs.AddAttribute("Foreground", "Red");
                            }
                            break;
                        }
                }
            }
            else
            {
                // A closing tag carries no class, so its name comes from the most recently opened
                // tag. Last() throws if no tag is open.
                string tagName = Writer.OpenTagStack.Last().Name;
                if (tagName.Equals("Run"))
                {
                    // When text has left a Run open on top, the element below it is the one this
                    // tag closes. This index needs at least two open tags.
                    tagName = Writer.OpenTagStack[Writer.OpenTagStack.Count - 2].Name;
                }
                switch (tagName)
                {
                    case "Span":
                        {
                            break;
                        }

                    // Example: an opening tag with class "small-caps" was written as SmallCaps, so
                    // the matching closing tag is renamed SmallCaps. Any other name, Span
                    // included, keeps the default Span.
                    case "SmallCaps":
                        {
                            tag.Name = tagName;
                            break;
                        }
                }
            }

            tag.Attributes = attrs;
            return Writer.AppendTag(tag);
        }

        protected override TranslateTagAction TranslateSubheading(XmlTag tag)
        {
            XmlAttributeCollection attrs;
            attrs = new XmlAttributeCollection();
            if (tag.Gate == TagGate.Open)
            {
                // Only bold is applied; no margin or block element, so the subheading flows inline
                // with the text around it.
                attrs.AddAttribute("FontWeight", "Bold");
            }
            tag.Name = "Span";
            tag.Attributes = attrs;
            return Writer.AppendTag(tag);
        }

        protected override TranslateTagAction TranslateVerseNumber(XmlTag tag)
        {
            XmlAttributeCollection attrs;
            string classifier;
            attrs = new XmlAttributeCollection();
            classifier = tag.Attributes["class"].Trim().ToLower();
            if (tag.Gate == TagGate.Open)
            {
                // Only the "woc" class is coloured, and only while IncludeWordsOfChristInRed is
                // on. Other verse numbers get a plain Superscript.
                if (classifier.Equals("woc"))
                {
                    if (IncludeWordsOfChristInRed)
                    {
                        attrs.AddAttribute("Foreground", "Red");
                    }
                }
            }
            tag.Name = "Superscript";
            tag.Attributes = attrs;
            return Writer.AppendTag(tag);
        }
    }

    /// <summary>
    /// Produces plain text. Formatting and inline handlers return Continue so only their inner text
    /// passes through. Line-level tags add CRLF after their closing tag, and chapter and verse
    /// numbers are dropped even when their include options are on.
    /// </summary>
    public class BmlToTextTranslator : BmlTranslatorBase<TextWriter>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BmlToTextTranslator"/> class.
        /// </summary>
        public BmlToTextTranslator()
            : base(new TextWriter())
        {
        }

        protected override TranslateTagAction TranslateBlockIndent(XmlTag tag)
        {
            return TranslateTagAction.Continue;
        }

        protected override TranslateTagAction TranslateBold(XmlTag tag)
        {
            return TranslateTagAction.Continue;
        }

        protected override TranslateTagAction TranslateChantLine(XmlTag tag)
        {
            string classifier;
            classifier = tag.Attributes["class"].Trim().ToLower();
            if (classifier.Equals("point"))
            {
                string breaksWord;
                breaksWord = tag.Attributes["breaksWord"].Trim().ToLower();
                if (breaksWord.Equals("true"))
                {
                    // A pointing mark inside a word becomes "- | ", so "glo" + mark + "ry" gives
                    // "glo- | ry"; between words it becomes " |", giving "word |".
                    Writer.AppendText("- | ");
                }
                else
                {
                    Writer.AppendText(" |");
                }
            }
            else
            {
                Writer.AppendText("*");
            }
            return TranslateTagAction.Continue;
        }

        protected override TranslateTagAction TranslateChapterNumber(XmlTag tag)
        {
            // Dropped with its content, so TranslateTag's option check has no effect on text
            // output.
            return TranslateTagAction.SkipTagAndContent;
        }

        protected override TranslateTagAction TranslateContext(XmlTag tag)
        {
            return TranslateTagAction.Continue;
        }

        protected override TranslateTagAction TranslateContextualization(XmlTag tag)
        {
            // ContextualizationMode and ContextualizationTags are not consulted here: every
            // Contextualization tag is replaced by its Text attribute.
            Writer.AppendText(tag.Attributes["Text"]);
            return TranslateTagAction.SkipTagAndContent;
        }

        protected override TranslateTagAction TranslateHeading(XmlTag tag)
        {
            // Only the closing tag adds the line end, so a heading's text ends its own line.
            if (tag.Gate == TagGate.Close)
                TranslateText("\r\n");
            return TranslateTagAction.Continue;
        }

        protected override TranslateTagAction TranslateItalic(XmlTag tag)
        {
            return TranslateTagAction.Continue;
        }

        protected override TranslateTagAction TranslateLine(XmlTag tag)
        {
            if (tag.Gate == TagGate.Close)
                TranslateText("\r\n");
            return TranslateTagAction.Continue;
        }

        /// <summary>
        /// The gate is not checked, so CRLF is passed for every LineBreak tag this handler gets.
        /// </summary>
        protected override TranslateTagAction TranslateLineBreak(XmlTag tag)
        {
            TranslateText("\r\n");
            return TranslateTagAction.Continue;
        }

        protected override TranslateTagAction TranslateParagraph(XmlTag tag)
        {
            // Each paragraph ends with CRLF; the first-line indent used in XAML has no text
            // counterpart.
            if (tag.Gate == TagGate.Close)
                TranslateText("\r\n");
            return TranslateTagAction.Continue;
        }

        protected override TranslateTagAction TranslateSelah(XmlTag tag)
        {
            // Nothing is written, so the plain text gets no "Selah" word even when IncludeSelahs
            // is on; any content inside the tag still passes through.
            return TranslateTagAction.Continue;
        }

        protected override TranslateTagAction TranslateSpan(XmlTag tag)
        {
            return TranslateTagAction.Continue;
        }

        protected override TranslateTagAction TranslateSubheading(XmlTag tag)
        {
            return TranslateTagAction.Continue;
        }

        protected override TranslateTagAction TranslateVerseNumber(XmlTag tag)
        {
            // Verse numbers and their content are always dropped from plain text.
            return TranslateTagAction.SkipTagAndContent;
        }
    }
}
