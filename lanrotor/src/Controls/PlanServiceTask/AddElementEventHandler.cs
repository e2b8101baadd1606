/*
 * Handler signature for add-element events, carrying AddElementEventArgs from a sender.
 */
#region


#endregion

namespace LANROTOR.Controls.PlanServiceTask
{
	public delegate void AddElementEventHandler(
		object sender, AddElementEventArgs e);
}
