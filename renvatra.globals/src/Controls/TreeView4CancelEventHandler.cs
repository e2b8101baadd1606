/*
 * Handler type receiving TreeView4CancelEventArgs with its sender.
 */
namespace RENVATRA.Controls
{
    public delegate void TreeView4CancelEventHandler(object sender, TreeView4CancelEventArgs e);
}
