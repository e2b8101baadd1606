/*
 * Letter case choices; Normal is zero, so it is the default.
 */
namespace RENVATRA.Documents
{
    public enum LetterCase
    {
        Normal,
        Upper,
        Lower,
    }
}
