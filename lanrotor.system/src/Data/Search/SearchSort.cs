namespace LANROTOR.Data.Search {
    
    
    /// <summary>
    /// Lists the different search emphases
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(SearchSortConverter))]
    public enum SearchSort {
        
        /// <summary>
        /// Use whatever order comes back from search, use default sort
        /// </summary>
        None,
        
        /// <summary>
        /// Orders results by relevance.
        /// </summary>
        ByRelevance,

        /// <summary>
        /// Orders results alphabetically.
        /// </summary>
        Alphabetically,

        /// <summary>
        /// Orders results by number.
        /// </summary>
        ByNumber,
    }
}
