/*
 * Two values, EditElement and AddElement; EditElement is the zero default.
 */
#region


#endregion

namespace LANROTOR.Controls.PlanServiceTask
{
	public enum EditServiceTaskMode
	{
		EditElement,
		AddElement,
	}
}
