using System.Windows.Documents;
using RENVATRA.Controls;

namespace RENVATRA.Documents
{
    /// <summary>
    /// The part of a live document that one node fills: a LiveDocumentViewer puts each node's
    /// content into its own section, so it can find, mark and replace it. The serializers walk
    /// through it without writing a tag.
    /// </summary>
    public class LiveDocumentSection : Section
    {
        public LiveDocumentSection(ILiveDocumentNode node)
        {
            Node = node;
        }

        public ILiveDocumentNode Node { get; private set; }
    }
}
