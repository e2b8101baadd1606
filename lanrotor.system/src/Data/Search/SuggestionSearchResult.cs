using LANROTOR.Data;

namespace LANROTOR.Data.Search {
   /// <summary>
   /// A hymn suggested for a holiday, shown as a search result that opens the hymn; the title is
   /// the suggestion's text (the hymn and the readings it fits).
   /// </summary>
   public class SuggestionSearchResult : ObjectSearchResult {
      public SuggestionSearchResult(Suggestion suggestion)
         : base(suggestion.Hymn.Module, new ObjectReference(suggestion.Hymn.Package), suggestion.ToString(), "Suggested Hymns") {
      }
   }
}
