using System.Windows.Documents;

namespace RENVATRA.Documents.Serialization
{
    /// <summary>
    /// Serializes a flow document object into a string in some format
    /// </summary>
    public interface IFlowDocumentSerializer
    {
        /// <summary>
        /// Destination of WriteDocument; read it after writing.
        /// </summary>
        System.IO.Stream Stream { get; }

        /// <summary>
        /// Writes the whole document using the stylesheet, paper and metadata given.
        /// </summary>
        void WriteDocument(FlowDocument document,
            PrintTextStylesheet stylesheet, PaperSettings paperSettings,
            DocumentInfo documentInfo);
    }
}
