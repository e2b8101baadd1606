/*
 * Handler signature that receives only the PopupFrame, without sender or arguments.
 */
#region


#endregion

namespace LANROTOR.Controls
{
	public delegate void PopupEventHandler(PopupFrame popup);
}
