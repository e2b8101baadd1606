using System.Windows;


namespace RENVATRA.Documents
{
   /// <summary>
   /// Represents a reusable subcaption run
   /// </summary>
   public class Subcaption : StyledSpanBase
   {
      /// <summary>
      /// Xml string for subcaption open tag
      /// </summary>
      public const string XamlOpen = "<RENVATRA.Documents:Subcaption xmlns:RENVATRA.Documents=\"clr-namespace:RENVATRA.Documents;assembly=renvatra.globals\" Tag=\"Subcaption\">";

      /// <summary>
      /// Xml string for subcaption close tag
      /// </summary>
      public const string XamlClose = "</RENVATRA.Documents:Subcaption>";

      /// <summary>
      /// Create an instance of Subcaption
      /// </summary>
      public Subcaption()
      {
      }
   }
}
