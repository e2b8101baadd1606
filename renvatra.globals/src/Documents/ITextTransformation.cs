/*
 * Text transformation settings: a letter case plus prefix and suffix strings.
 */
namespace RENVATRA.Documents
{
    public interface ITextTransformation
    {
        #region Properties

        LetterCase LetterCase { get; set; }
        string Prefix { get; set; }
        string Suffix { get; set; }

        #endregion
    }
}
