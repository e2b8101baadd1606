/*
 * Stores the stanzas of rich text as an XML-serialized StanzaTextCollection under the
 * "xaml_stanzas" key. It also renders the stanzas the user selected as XAML markup. Read and Write
 * convert between stored bytes and the collection through DataUtilities string helpers.
 * ReadInternal and WriteInternal let the base class use them. ToXdml walks the selection in order
 * and appends each stanza's Xaml, with separators and optional number wrappers.
 * AppendToXdmlPackage passes that output to the package.
 */
using System;
using System.Linq;
using System.Text;
using RENVATRA.Data;
using RENVATRA.Documents;

namespace LANROTOR.Data.Formats
{
    public sealed class XdmlStanzasContentFormat : ContentFormatBase
    {
        internal XdmlStanzasContentFormat() : base("xaml_stanzas")
        {
        }

        public override string DisplayName
        { get { return "Rich text stanzas"; } }

        public override Boolean HasImages
        { get { return false; } }

        public override Boolean HasVisualContent
        { get { return true; } }

        public override Boolean SupportsStanzas
        { get { return true; } }

        public StanzaTextCollection Read(Byte[] bytes)
        {
            StanzaTextCollection obj =
                XmlObjectSerializer.ParseObject<StanzaTextCollection>(DataUtilities.PreLoadString(bytes), null);

            // Content that fails to parse, or is empty, yields an empty collection, so ToXdml can
            // call Find without a null check.
            if (obj == null)
                obj = new StanzaTextCollection();

            return obj;
        }

        public Byte[] Write(StanzaTextCollection slices)
        {
            return DataUtilities.PreSaveString(XmlObjectSerializer.WriteObject(slices));
        }

        public override String ToXdml(Byte[] content, FormattingProperties properties)
        {
            StanzaTextCollection slices = Read(content);
            StringBuilder builder = new StringBuilder();
            Stanza stanza;
            StanzaText text;
            // In a presentation, every stanza after the first emitted one begins with a page
            // break. Elsewhere, stanzas are divided by empty paragraphs.
            Boolean isPresentation = properties.FormattingToken is PresentationFormattingToken;
            Boolean newSlide = properties.SlideBreakBeforeFirstStanza && isPresentation;
            Boolean slideBreak = properties.SlideBreakBeforeFirstStanza;
            Boolean includeStanzaNumbers = properties.Format.IncludeStanzaNumbers;

            SelectedStanzaCollection stanzas = properties.SelectedStanzas;

            // With no selection, nothing is emitted and the result is an empty string.
            if (stanzas != null)
                for (int i = 0; i < stanzas.Count; i++)
                {
                    stanza = stanzas[i];
                    text = slices.Find(stanza.Id);

                    // Selected stanzas with no stored text are skipped, but i still advances. If
                    // stanza 0 is missing, stanza 1 is still preceded by an empty paragraph.
                    if (text != null)
                    {
                        // Example, not a presentation, with no break before the first stanza and
                        // three stanzas: text1, <Paragraph/>, text2, <Paragraph/>, text3. With
                        // SlideBreakBeforeFirstStanza set, an extra <Paragraph/> also comes before
                        // text1.
                        if (newSlide)
                            builder.Append("<Paragraph BreakPageBefore=\"True\"/>");
                        else if (i > 0 || slideBreak)
                            builder.Append("<Paragraph/>");

                        if (includeStanzaNumbers)
                        {
                            builder.Append("<CustomListItem Text=\"");
                            builder.Append(stanza.Number);
                            builder.Append("\">");
                        }

                        builder.Append(text.Xaml);

                        if (includeStanzaNumbers)
                            builder.Append("</CustomListItem>");

                        // After the first emitted stanza in a presentation, each later stanza
                        // takes the BreakPageBefore branch.
                        if (isPresentation)
                            newSlide = true;
                    }
                }

            return builder.ToString();
        }

        public override void AppendToXdmlPackage(XdmlPackage package, Byte[] content, FormattingProperties properties)
        {
            package.AppendXaml(ToXdml(content, properties));
        }

        protected override byte[] WriteInternal(object obj)
        { return Write(obj as StanzaTextCollection); }

        protected override object ReadInternal(byte[] bytes)
        { return Read(bytes); }
    }
}
