/*
 * Helpers for presentation serialization that pick a cue type for a service element and turn a
 * flow document into an RTF string.
 */
using System.IO;

using RENVATRA;

namespace LANROTOR.Presentations.Serialization
{
    internal static class _LANROTORPresentationsSerializationExtensions
    {
        public static CueType GetCueType(this Data.ServiceElement element)
        {
            // Any element with an actual selected package is treated as Scripture, and everything
            // else as Text.
            if (element.ActualSelectedPackage != null)
            {
                return CueType.Scripture;
            }
            else
            {
                return CueType.Text;
            }
        }

        public static string ToRtf(this System.Windows.Documents.FlowDocument document, RENVATRA.Documents.PrintTextStylesheet stylesheet)
        {
            string res;

            // The document is written into an in-memory stream with fonts at 0.75 scale, no
            // document info block, and default paper settings, then read back as text while the
            // stream is still open.
            using (MemoryStream ms = new MemoryStream())
            {
                var serializer = new RENVATRA.Documents.Serialization.RtfSerializer(ms);
                serializer.FontScale = 0.75;
                serializer.WritesDocumentInfo = false;

                serializer.WriteDocument(document, stylesheet, new RENVATRA.Documents.PaperSettings(), new RENVATRA.Documents.DocumentInfo());

                res = ms.ReadAllText();
            }

            return res;
        }
    }
}
