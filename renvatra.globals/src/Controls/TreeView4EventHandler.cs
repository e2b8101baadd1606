namespace RENVATRA.Controls
{
	/// <summary>
	/// Delegate type for the events of type TreeView4EventArgs.
	/// </summary>
	public delegate void TreeView4EventHandler(object sender, TreeView4EventArgs e);
}
