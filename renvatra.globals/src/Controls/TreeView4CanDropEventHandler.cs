/*
 * Handler type receiving TreeView4CanDropEventArgs with its sender.
 */
using System.Windows;

namespace RENVATRA.Controls
{
	public delegate void TreeView4CanDropEventHandler(object sender, TreeView4CanDropEventArgs e);
}
