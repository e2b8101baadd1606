using System.Windows.Documents;

namespace RENVATRA.Controls
{
    /// <summary>
    /// The base of the document sections that carry a style of their own (Body, Heading,
    /// Rubric): a Section the serializers walk through without writing a tag for it.
    /// </summary>
    public abstract class ExtendedSection : Section
    {
        protected ExtendedSection()
        {
        }
    }
}
