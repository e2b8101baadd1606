using System.Windows;
using System.Windows.Markup;

namespace RENVATRA.Documents
{
    /// <summary>Represents the body object in a WBO file.</summary>
    public class Body : StyledSectionBase
    {
        /// <summary>Gets the XAML for the open tag.</summary>
        public const string XamlOpen = "<RENVATRA.Documents:Body xmlns:RENVATRA.Documents=\"clr-namespace:RENVATRA.Documents;assembly=renvatra.globals\" Tag=\"Body\">";
        /// <summary>Gets the XAML for the close tag.</summary>
        public const string XamlClose = "</RENVATRA.Documents:Body>";
    }
}
