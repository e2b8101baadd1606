namespace LANROTOR.Data.Search {
    
    
    /// <summary>
    /// Specifies how to prefer the given search results.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(SearchRecordsetFilterConverter))]
    public enum SearchRecordsetFilter {
        
        /// <summary>
        /// Search all recordsets with vague lookup on first result.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Prefer hymn results.
        /// </summary>
        Hymns = 1,
        
        /// <summary>
        /// Prefers creed, prayers, orders of service.
        /// </summary>
        Elements = 2,
        
        /// <summary>
        /// Prefers only collects, prayers.
        /// </summary>
        Collects = 4,

        /// <summary>
        /// Proper services
        /// </summary>
        Propers = 8,

        /// <summary>
        /// Scripture content.
        /// </summary>
        Scripture = 16,
        
        /// <summary>
        /// Prefers all. Vague first, but shows all.
        /// </summary>
        Everything = 31,
    }
}
