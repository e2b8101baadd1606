using System.Windows.Documents;

namespace RENVATRA.Documents
{
	/// <summary>
	/// Base of this library's own block sections (Body, Heading, Rubric), so they can be told
	/// apart from plain Sections.
	/// </summary>
	public abstract class ExtendedSection : Section
	{
		protected ExtendedSection()
		{
		}
	}
}
