namespace RENVATRA.IO.Packaging.OpenXml
{
    /// <summary>
    /// Specifies content type of a font part.
    /// </summary>
    public enum FontPartType
    {
        /// <summary>
        /// Part contains a font in an arbitrary format.
        /// </summary>
        FontData = 0,
        /// <summary>
        /// Part contains a TrueType font.
        /// </summary>
        FontTtf = 1,
        /// <summary>
        /// Part contains a TrueType font obfuscated according to the algorithm specified in ISO/IEC 29500-1:2008.
        /// </summary>
        FontOdttf = 2,
    }
}
