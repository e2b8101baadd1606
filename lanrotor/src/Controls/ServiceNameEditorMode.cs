/*
 * Two values, Create and Edit; Create is the zero default.
 */
#region


#endregion

namespace LANROTOR.Controls
{
	public enum ServiceNameEditorMode
	{
		Create,
		Edit
	}
}
