/*
 * Exposes the button's drop-down menu as a tree of nodes, converting in both directions by
 * recursive copies between menu items and tree nodes. Header text and Tag travel each way, and
 * nested menu items become child nodes and back again.
 */
using System.Windows.Controls;
using static RENVATRA.AppUtilities;


namespace RENVATRA.Controls
{
    public sealed class DropDownTreeButton : DropDownButtonBase
    {
        public DropDownTreeButton()
        {
        }

        public ITreeNodeCollection Nodes
        {
            get
            {
                // Each get builds a fresh collection, so edits to the returned nodes do not reach
                // the menu unless assigned back.
                var nodes = new TreeNodeCollection();
                CopyMenuItemsToNodesRecursive(this.DropDownItems, nodes);
                return nodes;
            }
            set
            {
                // Items are appended to the existing drop-down items; nothing is cleared first.
                CopyNodesToMenuItemsRecursive(value, this.DropDownItems);
            }
        }

        static void CopyNodesToMenuItemsRecursive(ITreeNodeCollection nodes, ItemCollection items)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                var item = new MenuItem();
                item.Header = node.Text;
                item.Tag = node.Tag;
                items.Add(item);
                CopyNodesToMenuItemsRecursive(node.Nodes, item.Items);
            }
        }

        static void CopyMenuItemsToNodesRecursive(ItemCollection items, ITreeNodeCollection nodes)
        {
            for (int i = 0; i < items.Count; i++)
            {
                // Entries that are not MenuItem are skipped together with everything beneath them.
                var item = items[i] as MenuItem;
                if (item != null)
                {
                    var node = new TreeNode();
                    // A null header becomes an empty string; any other header uses its ToString.
                    node.Text = item.Header == null ? "" : item.Header.ToString();
                    node.Tag = item.Tag;
                    nodes.Add(node);
                    CopyMenuItemsToNodesRecursive(item.Items, node.Nodes);
                }
            }
        }



    }
}
