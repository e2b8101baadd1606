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
        // Further styles a sheet may hold: the stylesheet editor's text, title and reading
        // styles and the bulletin's song text. A sheet without them gives null for them.
        Text,
        Subtitle,
        ScriptureReference,
        ScriptureTitle,
        ReadingText,
        ReadingVerseNumber,
        SongText,
    }
}
