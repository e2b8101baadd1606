using System.Collections.Generic;

namespace LANROTOR.Data.Search
{
	/// <summary>
	/// Converts SearchRecordsetFilter to its display label and back; enum names (also
	/// comma-separated flag lists) are read too, and combinations of flags are written as the
	/// enum's own comma list. Unrecognised text searches every recordset.
	/// </summary>
	public class SearchRecordsetFilterConverter
		: EnumLabelConverter<SearchRecordsetFilter>
	{
		public SearchRecordsetFilterConverter()
			: base(new Dictionary<SearchRecordsetFilter, string> {
				{ SearchRecordsetFilter.None, "Nothing" },
				{ SearchRecordsetFilter.Hymns, "Hymns" },
				{ SearchRecordsetFilter.Elements, "Service elements" },
				{ SearchRecordsetFilter.Collects, "Collects and prayers" },
				{ SearchRecordsetFilter.Propers, "Propers" },
				{ SearchRecordsetFilter.Scripture, "Scripture" },
				{ SearchRecordsetFilter.Everything, "Everything" },
			}, SearchRecordsetFilter.Everything)
		{
		}
	}
}
