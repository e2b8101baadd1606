using System.Windows;
using System.Windows.Documents;
using RENVATRA.Documents;

namespace RENVATRA.Controls
{
    /// <summary>
    /// A XamlViewer that also loads documents in the XDML format, as text or as a package.
    /// </summary>
    public class XdmlViewer : XamlViewer
    {
        static XdmlViewer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(XdmlViewer), new FrameworkPropertyMetadata(typeof(XdmlViewer)));
        }

        public void LoadXdml(string xdml)
        {
            Document.LoadXdml(xdml);
        }

        public void LoadXdmlPackage(XdmlPackage package)
        {
            Document.LoadXdmlPackage(package);
        }
    }
}
