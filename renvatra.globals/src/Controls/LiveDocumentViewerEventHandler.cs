/*
 * Handler type for events that carry a LiveDocumentViewerEventArgs.
 */
using System.Windows.Controls.Primitives;
using RENVATRA.Data;

namespace RENVATRA.Controls
{
    public delegate void LiveDocumentViewerEventHandler(object sender, LiveDocumentViewerEventArgs e);
}
