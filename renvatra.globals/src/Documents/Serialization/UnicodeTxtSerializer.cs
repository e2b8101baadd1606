/*
 * Writes a FlowDocument as plain text: run text is copied unchanged, each line break and each
 * paragraph end becomes CRLF, and every other element, style and formatting is dropped.
 * WriteDocument creates the writer, walks the document and closes the writer in a finally block,
 * which also closes the stream passed in.
 */
using System.IO;
using System.Windows.Documents;

namespace RENVATRA.Documents.Serialization
{
    public class UnicodeTxtSerializer : FlowDocumentSerializerBase
    {
        /// <summary>
        /// No encoding is passed, so StreamWriter's default UTF-8 is used.
        /// </summary>
        StreamWriter writer;

        public UnicodeTxtSerializer(Stream stream) : base(stream)
        {
        }

        public override void WriteDocument(FlowDocument document)
        {
            try
            {
                writer = new StreamWriter(Stream);
                WalkFlowDocument(document);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        #region Writing CPO

        /// <summary>
        /// Type names not listed, such as SmallCaps or Figure, fall out of the switch and write
        /// nothing.
        /// </summary>
        protected override void BeginWriteObject(FlowDocumentObject o)
        {
            switch (o.TypeName)
            { // the serializer keeps track of state
                case "LineBreak":
                    writer.Write("\r\n");
                    break;

                case "Run":
                    writer.Write(((Run)o.DependencyObject).Text);
                    break;

                case "BlockUIContainer":
                case "InlineUIContainer":
                case "Paragraph":
                case "Span":
                case "Section":
                case "TableRowGroup":
                case "Table":
                case "TableCell":
                case "TableRow":
                    // ignore structural containers
                    break;
            }
        }

        protected override void EndWriteObject(FlowDocumentObject o)
        {
            switch (o.TypeName)
            { // the serializer keeps track of state
                case "BlockUIContainer":
                case "InlineUIContainer":
                case "LineBreak":
                case "Run":
                case "Span":
                case "Table":
                case "TableCell":
                case "TableRow":
                case "TableRowGroup":
                    // ignore
                    break;

                // A paragraph's CRLF comes after its contents, so paragraphs A and B come out as
                // A, CRLF, B, CRLF.
                case "Paragraph":
                    writer.Write("\r\n");
                    break;
            }
        }

        protected override void BeginStyle(string styleName, StyleType type)
        {
            //ignore styles in txt
        }

        protected override void EndStyle(string styleName, StyleType type)
        {
            //ignore styles in txt
        }
        #endregion
    }
}
