using System.IO.Packaging;
using System.Xml.Xsl;

namespace RENVATRA.Documents
{
    /// <summary>
    /// Content that can be displayed in a FlowDocumentScrollViewer
    /// </summary>
    public interface IXamlProvider
    {
        /// <summary>
        /// Builds a package that a flow document viewer can load.
        /// </summary>
        XdmlPackage ToXamlPackage();
    }
}
