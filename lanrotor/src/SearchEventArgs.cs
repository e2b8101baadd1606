/*
 * Carries a search string and a recordset filter as public fields that the constructor sets.
 */
using System;

using LANROTOR.Data;
using LANROTOR.Data.Search;

namespace LANROTOR {
	public class SearchEventArgs : EventArgs {
		public string						SearchString;
		public SearchRecordsetFilter	SearchRecordsetFilter;

		public SearchEventArgs(string searchString, SearchRecordsetFilter filter) {
			this.SearchString = searchString;
			this.SearchRecordsetFilter = filter;
		}
	}
}
