namespace RENVATRA.Documents
{
    /// <summary>
    /// Name/valuepair designed to reproduce a valid CSS style rule for
    /// paragraphs, runs, and documents.  CssAttributes are nSpace-free,
    /// colon-free, and curly-brace-free, ex
    ///  * "text-align", "justify"
    ///  * "font-weight", "bold"
    /// </summary>
    public struct CssAttribute
    {
        /// <summary>
        /// Case sensitive, nSpace-free, colon-free, and curly-brace-free to protect
        /// against
        /// Examples: "color", "text-align", etc
        /// </summary>
        public string Name;

        /// <summary>
        /// Non-null, case-sensitive value.  Outer nSpace is trimmed but character
        /// internal is retained; nSpace- and colon- and curly-brace-free to protect
        /// Examples: "#ffc4c4", "justify", etc
        /// </summary>
        public string Value;
    }
}
