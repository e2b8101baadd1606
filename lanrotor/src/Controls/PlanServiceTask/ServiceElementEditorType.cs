/*
 * Element editor kinds, with None as the zero default value.
 */
#region


#endregion

namespace LANROTOR.Controls.PlanServiceTask
{
	public enum ServiceElementEditorType
	{
		None,
		HeadingRubric,
		Default,
		Collect,
		Hymn,
		Proper,
		Reading,
	}
}
