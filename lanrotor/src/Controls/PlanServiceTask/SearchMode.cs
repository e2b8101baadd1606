/*
 * Five search modes; Elements, the first, is the zero default.
 */
#region


#endregion

namespace LANROTOR.Controls.PlanServiceTask
{
	public enum SearchMode
	{
		Elements,
		Suggestions,
		Search,
		Browse,
		Rites
	}
}
