namespace RENVATRA.Documents
{
	/// <summary>
	/// The caption block of a service element: a section styled with the Caption print style.
	/// </summary>
	public class Caption : StyledSectionBase
	{
		public Caption()
		{
		}
	}
}
