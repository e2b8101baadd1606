using System.Windows.Documents;

namespace RENVATRA.Documents
{
	public abstract class StyledSpanBase : Span
	{
		protected StyledSpanBase()
		{
		}
	}
}
