namespace RENVATRA.Documents
{
    /// <summary>
    /// Gift for non-API-savvy S&D artists--tells us whether they are talking about
    /// the Responsorial icon, which looks very similar, or their associated text
    /// </summary>
    public enum ResponsorialWhich
    {
        /// <summary>
        /// Icon and text look alike; this says which one is meant.
        /// </summary>
        Icon,
        Text,
    }
}
