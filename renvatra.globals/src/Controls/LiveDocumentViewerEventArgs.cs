using System;

namespace RENVATRA.Controls
{
    /// <summary>
    /// Names the document node an event of the live document viewer is about, for example the
    /// node a context menu was opened on.
    /// </summary>
    public class LiveDocumentViewerEventArgs : EventArgs
    {
        public LiveDocumentViewerEventArgs(ILiveDocumentNode node)
        {
            Node = node;
        }

        public ILiveDocumentNode Node { get; private set; }
    }
}
