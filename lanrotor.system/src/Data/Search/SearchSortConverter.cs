using System.Collections.Generic;

namespace LANROTOR.Data.Search
{
	/// <summary>
	/// Converts SearchSort to its display label and back. Unrecognised text keeps the results in
	/// the order the search returned them.
	/// </summary>
	public class SearchSortConverter
		: EnumLabelConverter<SearchSort>
	{
		public SearchSortConverter()
			: base(new Dictionary<SearchSort, string> {
				{ SearchSort.None, "Default order" },
				{ SearchSort.ByRelevance, "By relevance" },
				{ SearchSort.Alphabetically, "Alphabetically" },
				{ SearchSort.ByNumber, "By number" },
			}, SearchSort.None)
		{
		}
	}
}
