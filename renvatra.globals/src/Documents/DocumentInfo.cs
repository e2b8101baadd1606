namespace RENVATRA.Documents
{
    /// <summary>
    /// Meta data about a document, especially title and author
    /// </summary>
    public struct DocumentInfo
    {
        /// <summary>
        /// Written into document metadata by serializers.
        /// </summary>
        public string title;
        public string author;
    }
}
