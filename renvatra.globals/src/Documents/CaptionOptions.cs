/*
 * Caption content choices; HideCaption is zero, so it is the default.
 */
namespace RENVATRA.Documents
{
    public enum CaptionOptions
    {
        HideCaption,
        ElementName,
        ContentName,
        ElementNameAndContentName,
    }
}
