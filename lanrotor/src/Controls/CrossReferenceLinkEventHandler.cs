/*
 * Handler signature for cross-reference link events, carrying CrossReferenceLinkEventArgs.
 */
#region


#endregion

namespace LANROTOR.Controls
{
	public delegate void CrossReferenceLinkEventHandler(
		object sender, CrossReferenceLinkEventArgs e);
}
