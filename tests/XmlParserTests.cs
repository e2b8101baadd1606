using RENVATRA.Xml;
using Xunit;

namespace LANROTOR.Tests {
    // renvatra.globals: the XML and HTML parsers and the XAML writer that the normalizer and
    // the document packages write through (Bulletin task, pasting, exports).
    public class XmlParserTests {
        [Fact]
        public void XmlParser_BuildsTheTagTreeAndClosesAnUnclosedTag() {
            var tags = XmlParser.GetAllTagsHierarchical(
                "<Section Tag=\"a &amp; b\"><Paragraph TextAlignment='Center' FontWeight=Bold>Hi <Bold>there</Bold><LineBreak/></Paragraph>"
                + "<Paragraph>open");

            Assert.Single(tags);
            var section = tags[0];
            Assert.Equal("Section", section.Name);
            Assert.Equal("a & b", section.Attributes["Tag"]);
            Assert.Equal(2, section.Children.Count);

            var first = section.Children[0];
            Assert.Equal("Center", first.Attributes["textalignment"]);
            Assert.Equal("Bold", first.Attributes["FontWeight"]);
            Assert.Equal(new[] { TagGate.Text, TagGate.Open, TagGate.StandAlone },
                new[] { first.Children[0].Gate, first.Children[1].Gate, first.Children[2].Gate });
            Assert.Equal("Hi ", first.Children[0].Name);
            Assert.Equal("there", first.Children[1].Children[0].Name);

            var unclosed = section.Children[1];
            Assert.Equal(TagGate.Open, unclosed.Gate);
            Assert.Equal("open", unclosed.Children[0].Name);

            Assert.Equal(
                "<Section Tag=\"a &amp; b\"><Paragraph TextAlignment=\"Center\" FontWeight=\"Bold\">Hi <Bold>there</Bold><LineBreak /></Paragraph>"
                + "<Paragraph>open</Paragraph></Section>",
                tags.ToStringHierarchical());
        }

        [Fact]
        public void HtmlParser_TurnsHtmlIntoTextWithLineBreaksAndCharacters() {
            string html = "<HTML><BODY><P class=x>Caf&#233; &amp; tea<BR>line</P>"
                + "<TABLE><TR><TD>a</TD><TD>b</TD></TR></TABLE><STYLE>P { color:red }</STYLE><P>open";

            Assert.Equal("Caf\u00e9 & tea\r\nline\r\na b open", HtmlParser.HtmlToUnicode(html));
        }

        [Fact]
        public void XamlWriter_WrapsTextInParagraphSpanAndRunAndRemovesEmptyTags() {
            var writer = new XamlWriter();
            writer.CloseEmptyTag += (s, e) => e.RemoveEmptyTag = true;
            writer.BeginWrite();

            writer.AppendXml("Hi<Span FontWeight=\"Bold\">there</Span><Paragraph></Paragraph>");

            Assert.Equal(
                "<Paragraph><Span><Run>Hi</Run><Span FontWeight=\"Bold\"><Run>there</Run></Span></Span></Paragraph>",
                writer.EndWrite());
        }

        [Fact]
        public void XmlWriter_DropsACloseTagThatClosesNothing() {
            var writer = new XmlWriter();
            CloseUnopenTagEventArgs reported = null;
            writer.CloseUnopenTag += (s, e) => reported = e;
            writer.BeginWrite();

            writer.AppendXml("<a><b>x</c></b></a>");

            Assert.Equal("c", reported.Tag.Name);
            Assert.Equal("<a><b>x</b></a>", writer.EndWrite());
        }
    }
}
