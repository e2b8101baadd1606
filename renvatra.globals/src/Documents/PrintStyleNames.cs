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
        // The font the bulletin toolbar shows each stylesheet's name in.
        SongText,
    }
}
