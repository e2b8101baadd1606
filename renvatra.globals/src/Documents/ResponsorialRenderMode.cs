namespace RENVATRA.Documents
{
    /// <summary>
    /// Layout used to render responsorial text.
    /// </summary>
    public enum ResponsorialRenderMode
    {
        Tables,
        Indentation,
        /// <summary>The marker as a plain-text paragraph of its own, the content unindented below it (for editing).</summary>
        Text,
        /// <summary>Laid out for print and slides: the two-column table.</summary>
        Printing,
    }
}
