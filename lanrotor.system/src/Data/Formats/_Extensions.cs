/*
 * Extension helpers that turn the raw content bytes of an IContentFormat into Xdml, either as a
 * markup string or as a package. When no FormattingProperties are given, the defaults are used.
 * LoadContent takes the package route only when the format reports images; otherwise it loads a
 * plain Xdml string. The viewer and editor overloads behave the same way.
 */
using System.Security.Cryptography;

using RENVATRA;
using static RENVATRA.AppUtilities;
using RENVATRA.Data;

using LANROTOR.Data;


namespace LANROTOR.Data.Formats
{
    public static class _Extensions
    {
        /// <summary>
        /// Converts the content to Xdml with the default formatting properties.
        /// </summary>
        public static string ToXdml(this IContentFormat format, byte[] content)
        {
            return format.ToXdml(content, new FormattingProperties());
        }

        public static RENVATRA.Documents.XdmlPackage ToXdmlPackage(this IContentFormat format, byte[] content)
        {
            // Goes through the three-argument overload below, so the package is built inside a
            // change batch.
            return format.ToXdmlPackage(content, new FormattingProperties());
        }

        /// <summary>
        /// Writes the content into a new package, images included.
        /// </summary>
        public static RENVATRA.Documents.XdmlPackage ToXdmlPackage(this IContentFormat format, byte[] content, FormattingProperties properties)
        {
            // AppendToXdmlPackage writes between BeginChanges and CommitChanges, so the content is
            // committed as one batch before the package is returned.
            RENVATRA.Documents.XdmlPackage package = RENVATRA.Documents.XdmlPackage.Create(true);
            package.BeginChanges();
            format.AppendToXdmlPackage(package, content, properties);
            package.CommitChanges();
            return package;
        }

        public static void LoadContent(this RENVATRA.Controls.XdmlViewer viewer, LANROTOR.Data.Formats.IContentFormat format,
            byte[] content, FormattingProperties properties)
        {
            // Content with images needs the package form; text-only content loads as a plain Xdml
            // string.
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
