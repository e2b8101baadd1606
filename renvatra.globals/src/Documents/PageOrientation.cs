namespace RENVATRA.Documents
{
    /// <summary>
    /// Indicates which portion of the page is horizontal
    /// </summary>
    public enum PageOrientation
    {
        /// <summary>
        /// Portrait is taller than wide; Landscape is wider than tall.
        /// </summary>
        Portrait,
        Landscape,
    }
}
