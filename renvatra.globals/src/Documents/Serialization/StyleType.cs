/*
 * Whether a style applies to a paragraph or to a run.
 */
namespace RENVATRA.Documents.Serialization
{
    public enum StyleType
    {
        Paragraph,
        Run,
    }
}
