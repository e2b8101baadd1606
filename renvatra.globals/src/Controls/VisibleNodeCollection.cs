using System.Collections.ObjectModel;

namespace RENVATRA.Controls
{
    /// <summary>
    /// The rows a tree view shows: the nodes of Nodes that are ever visible and whose ancestors
    /// are all expanded, in tree order, as one flat list for the view's list box. It follows expanding and collapsing
    /// (NodeToggled) and changes of the tree (CollectionChanged), both of which the root collection
    /// hears for the whole tree. Swap puts another object (the label edit box) in a node's row.
    /// </summary>
    public class VisibleNodeCollection : ObservableCollection<object>
    {
        private ITreeNodeCollection nodes;

        public ITreeNodeCollection Nodes
        {
            get { return nodes; }
            set
            {
                if (nodes != null)
                {
                    nodes.NodeToggled -= nodes_NodeToggled;
                    nodes.CollectionChanged -= nodes_CollectionChanged;
                }
                nodes = value;
                if (nodes != null)
                {
                    nodes.NodeToggled += nodes_NodeToggled;
                    nodes.CollectionChanged += nodes_CollectionChanged;
                }
                Rebuild();
            }
        }

        /// <summary>
        /// Puts newItem in the row of oldItem; nothing happens when oldItem is not shown.
        /// </summary>
        public void Swap(object oldItem, object newItem)
        {
            int index = IndexOf(oldItem);
            if (index >= 0)
                this[index] = newItem;
        }

        /// <summary>
        /// Lists the visible nodes again from the top.
        /// </summary>
        public void Rebuild()
        {
            Clear();
            if (nodes == null)
                return;
            int index = 0;
            foreach (ITreeNode node in nodes)
                index = InsertVisible(node, index);
        }

        /// <summary>
        /// Inserts the node at index, then its visible descendants after it; returns the index
        /// after the last row inserted.
        /// </summary>
        private int InsertVisible(ITreeNode node, int index)
        {
            // A node that is never shown still shows its children when it is expanded.
            if (node.IsEverVisible)
                Insert(index++, node);
            if (node.IsExpanded && node.Nodes != null)
            {
                foreach (ITreeNode child in node.Nodes)
                    index = InsertVisible(child, index);
            }
            return index;
        }

        /// <summary>
        /// An expanded node gets its visible descendants inserted after it; a collapsed one has the
        /// rows below it removed down to the next row of its level or higher.
        /// </summary>
        private void nodes_NodeToggled(object sender, TreeView4EventArgs e)
        {
            ITreeNode node = e.Node;
            int index = IndexOf(node);
            if (index < 0)
            {
                // A node without a row of its own (never shown, or under a collapsed node):
                // its rows, if any, are worked out again from the top.
                Rebuild();
                return;
            }

            int level = node.Level;
            while (index + 1 < Count)
            {
                ITreeNode below = this[index + 1] as ITreeNode;
                if (below != null && below.Level <= level)
                    break;
                RemoveAt(index + 1);
            }

            if (node.IsExpanded && node.Nodes != null)
            {
                int next = index + 1;
                foreach (ITreeNode child in node.Nodes)
                    next = InsertVisible(child, next);
            }
        }

        private void nodes_CollectionChanged(object sender, CollectionChangedEventArgs e)
        {
            Rebuild();
        }
    }
}
