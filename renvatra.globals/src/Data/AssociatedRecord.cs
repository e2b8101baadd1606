/*
 * Pairs an exportable record with its Association and the LinkedTo string.
 */
using Microsoft.Win32;


namespace RENVATRA.Data
{
   public class AssociatedRecord
   {
      public Association Association { get; set; }
      public string LinkedTo { get; set; }
      public IExportable Record { get; set; }
   }
}
