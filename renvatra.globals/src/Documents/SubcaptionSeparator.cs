namespace RENVATRA.Documents
{
    /// <summary>
    /// Indicates what generic separator character should appear between the Number
    /// and Title components of a subcaption to seperate them
    /// </summary>
    public enum SubcaptionSeparator
    {
        /// <summary>
        /// Separator placed between a subcaption's number and title.
        /// </summary>
        Colon,
        EmDash,
        Tab,
        LineBreak,
        /// <summary>
        /// The subcaption stands apart, before the caption text, at the right of its line.
        /// </summary>
        BeforeText,
    }
}
