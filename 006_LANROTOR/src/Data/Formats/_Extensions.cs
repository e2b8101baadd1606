using System.Security.Cryptography;

using RENVATRA;
using static RENVATRA.AppUtilities;
using RENVATRA.Data;

using LANROTOR.Data;


namespace LANROTOR.Data.Formats
{
    public static class _Extensions
    {
        public static void LoadContent(this RENVATRA.Controls.XdmlViewer viewer, LANROTOR.Data.Formats.IContentFormat format,
            byte[] content, FormattingProperties properties)
        {
            // Formats with images need the package form so the images travel with the markup.
            if (format.HasImages)
                viewer.LoadXdmlPackage(format.ToXdmlPackage(content, properties));
            else viewer.LoadXdml(format.ToXdml(content, properties));
        }

        public static void LoadContent(this RENVATRA.Controls.XdmlEditor editor, LANROTOR.Data.Formats.IContentFormat format,
            byte[] content, FormattingProperties properties)
        {
            if (format.HasImages)
                editor.LoadXdmlPackage(format.ToXdmlPackage(content, properties));
            else editor.LoadXdml(format.ToXdml(content, properties));
        }
    }
}
