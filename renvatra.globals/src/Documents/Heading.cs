using System.Windows;


namespace RENVATRA.Documents
{
   /// <summary>
   /// Represents a reusable heading par
   /// </summary>
   public class Heading : StyledSectionBase
   {
      /// <summary>
      /// Xaml string for header open tag
      /// </summary>
      public const string XamlOpen = "<RENVATRA.Documents:Heading xmlns:RENVATRA.Documents=\"clr-namespace:RENVATRA.Documents;assembly=renvatra.globals\" Tag=\"Heading\">";

      /// <summary>
      /// Xml string for header close tag
      /// </summary>
      public const string XamlClose = "</RENVATRA.Documents:Heading>";

      /// <summary>
      /// Create an instance of Heading
      /// </summary>
      public Heading()
      {
      }
   }
}
