namespace RENVATRA.Documents
{
    /// <summary>
    /// Layout used to render responsorial text.
    /// </summary>
    public enum ResponsorialRenderMode
    {
        Tables,
        Indentation,
    }
}
