namespace RENVATRA.Documents
{
    /// <summary>
    /// Named print styles in a stylesheet.
    /// </summary>
    public enum PrintStyleNames
    {
        Body,
        Heading,
        Caption,
        Rubric,
        Subcaption,
        Copyright,
    }
}
