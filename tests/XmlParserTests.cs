/*
 * Checks the tolerant XML tools. The parser turns loose markup into a tag tree and writes it back
 * well formed, and NormalizeXml repairs wrongly nested tags. XamlWriter wraps loose text into
 * paragraph, span and run, and the HTML to BML converter turns paragraphs into lines.
 */
using RENVATRA.Xml;
using Xunit;

namespace LANROTOR.Tests {
    // renvatra.globals: the XML parser (the tag tree XdmlDeserializer and XamlNormalizer read) and
    // the XAML writer that XdmlPackage writes a document's text through.
    public class XmlParserTests {
        [Fact]
        public void XmlParser_BuildsTheTagTreeAndClosesAnUnclosedTag() {
            // The input mixes double-quoted, single-quoted and unquoted attribute values, an
            // entity, a self-closed tag and a paragraph that is never closed.
            var tags = XmlParser.GetAllTagsHierarchical(
                "<Section Tag=\"a &amp; b\"><Paragraph TextAlignment='Center' FontWeight=Bold>Hi <Bold>there</Bold><LineBreak/></Paragraph>"
                + "<Paragraph>open");

            Assert.Single(tags);
            var section = tags[0];
            Assert.Equal("Section", section.Name);
            Assert.Equal("a & b", section.Attributes["Tag"]);
            Assert.Equal(2, section.Children.Count);

            var first = section.Children[0];
            // Attribute lookup ignores case, so textalignment finds TextAlignment.
            Assert.Equal("Center", first.Attributes["textalignment"]);
            Assert.Equal("Bold", first.Attributes["FontWeight"]);
            Assert.Equal(new[] { TagGate.Text, TagGate.Open, TagGate.StandAlone },
                new[] { first.Children[0].Gate, first.Children[1].Gate, first.Children[2].Gate });
            // A text node's Name holds its text.
            Assert.Equal("Hi ", first.Children[0].Name);
            Assert.Equal("there", first.Children[1].Children[0].Name);

            var unclosed = section.Children[1];
            Assert.Equal(TagGate.Open, unclosed.Gate);
            Assert.Equal("open", unclosed.Children[0].Name);

            // Writing back puts every value in double quotes, encodes the ampersand again, adds a
            // space before /> and closes the open Paragraph and Section.
            Assert.Equal(
                "<Section Tag=\"a &amp; b\"><Paragraph TextAlignment=\"Center\" FontWeight=\"Bold\">Hi <Bold>there</Bold><LineBreak /></Paragraph>"
                + "<Paragraph>open</Paragraph></Section>",
                tags.ToStringHierarchical());

            // A tag closed by its parent's end is reopened after it.
            Assert.Equal("<DIV><I>a</I></DIV><I>b</I>", XmlParser.NormalizeXml("<DIV><I>a</DIV>b</I>"));
            // A line break has no close tag, so it is neither closed nor opened again.
            Assert.Equal("<P>a<BR>b</P>", XmlParser.NormalizeXml("<P>a<BR>b</P>"));
        }

        [Fact]
        public void XamlWriter_WrapsTextInParagraphSpanAndRunAndRemovesEmptyTags() {
            var writer = new XamlWriter();
            // The handler asks for every empty tag to be removed, which drops the empty Paragraph.
            writer.CloseEmptyTag += (s, e) => e.RemoveEmptyTag = true;
            writer.BeginWrite();

            writer.AppendXml("Hi<Span FontWeight=\"Bold\">there</Span><Paragraph></Paragraph>");

            Assert.Equal(
                "<Paragraph><Span><Run>Hi</Run><Span FontWeight=\"Bold\"><Run>there</Run></Span></Span></Paragraph>",
                writer.EndWrite());
        }

        [Fact]
        public void HtmlToBml_KeepsAnAmpersandThatStartsNoEntity() {
            // The & followed by a space starts no entity and is kept as it is, and each P becomes
            // a Line.
            Assert.Equal("<Line>Tom & Jerry</Line><Line>here</Line>", RENVATRA.HtmlToBmlConverter.ToBml("<P>Tom & Jerry</P><P>here</P>", false, true));
        }
    }
}
