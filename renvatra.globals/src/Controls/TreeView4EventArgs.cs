/*
 * Event argument types for a tree view's drag-and-drop, selection change, cancellable node
 * actions, reordering and label editing, plus a small holder for tree state.
 * CustomDragDrop4EventArgs reads the dragged node from the DragEventArgs through
 * TreeView4.GetDragNode. It also keeps an insert delegate bound to the tree that raised the drop,
 * so a handler can call InsertNode to place the dragged node, or a node of its own, at the drop
 * target. The label-edit arguments form a chain: BeforeNodeLabelEditEventArgs extends
 * AfterNodeLabelEditEventArgs, which extends TreeView4CancelEventArgs, so each adds to the Cancel
 * flag and Handled.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;


using RENVATRA.Data;
using System.ComponentModel;

#endregion

namespace RENVATRA.Controls
    {
    /// <summary>
    /// Holds a node collection, a selected node and a scroll value in public mutable fields, with
    /// no logic of its own.
    /// </summary>
    public sealed class TreeState
        {
        public ITreeNodeCollection Nodes;
        public ITreeNode SelectedNode;
        public double scroll;
        }

    #region EventArgs

    public sealed class CustomDragDrop4EventArgs : EventArgs
        {
        // Inserts a node at the drop target with the drop action, in whichever tree raised the drop.
        private readonly Func<ITreeNode, ITreeNodeCollection> insert;

        public readonly DropAction DropAction;
        public readonly ITreeNode DragNode;
        public readonly ITreeNode DropTarget;

        /// <summary>
        /// Starts false; handlers set it, and nothing in these args reads it.
        /// </summary>
        public bool Handled;

        /// <summary>
        /// The delegate calls TreeView4.InsertNode, and the collection that call returns is what
        /// InsertNode on these args reports.
        /// </summary>
        public CustomDragDrop4EventArgs(TreeView4 tree, DragEventArgs e, DropAction action, ITreeNode dropTarget)
            : this(e, action, dropTarget, node => tree.InsertNode(node, dropTarget, action))
            {
            }

        /// <summary>
        /// For a CustomTreeView4, whose InsertNode returns nothing: the collection reported is the
        /// one the node landed in.
        /// </summary>
        public CustomDragDrop4EventArgs(CustomTreeView4 tree, DragEventArgs e, DropAction action, ITreeNode dropTarget)
            : this(e, action, dropTarget, node => { tree.InsertNode(node, dropTarget, action); return node.Family; })
            {
            }

        /// <summary>
        /// Both public constructors end here, so DragNode is read from the drag data once, when the
        /// args are built.
        /// </summary>
        private CustomDragDrop4EventArgs(DragEventArgs e, DropAction action, ITreeNode dropTarget, Func<ITreeNode, ITreeNodeCollection> insert)
            {
            this.insert = insert;
            this.DragNode = TreeView4.GetDragNode(e);
            this.DropAction = action;
            this.DropTarget = dropTarget;
            }

        /// <summary>
        /// Each call runs the tree's insert again, so calling it twice inserts twice.
        /// </summary>
        public ITreeNodeCollection InsertNode()
            {
            return insert(DragNode);
            }

        /// <summary>
        /// Same target and drop action as the dragged node, but for a node the handler supplies
        /// instead of DragNode.
        /// </summary>
        public ITreeNodeCollection InsertNode(ITreeNode newNode)
            {
            return insert(newNode);
            }

        #endregion
        }

    /// <summary>
    /// The same node event args as CustomTreeViewEventArgs, under the name the TreeView4 events
    /// use; a handler written for CustomTreeViewEventArgs takes these too.
    /// </summary>
    public sealed class TreeView4EventArgs : CustomTreeViewEventArgs
        {
        #region properites

        public TreeView4EventArgs(ITreeNode node)
            : base(node)
            {
            }

        #endregion
        }

    public sealed class ITreeNodeChangedEventArgs : EventArgs
        {
        /// <summary>
        /// The flag is stored as given, to tell handlers whether the selection changed while nodes
        /// were being set.
        /// </summary>
        public ITreeNodeChangedEventArgs(ITreeNode newNode, ITreeNode oldNode, bool duringSetNodes)
            {
            this.NewNode = newNode;
            this.OldNode = oldNode;
            this.SelectedDuringSetNodes = duringSetNodes;
            }

        #region nodes

        public ITreeNode NewNode { get; private set; }

        public ITreeNode OldNode { get; private set; }
        #endregion

        public bool SelectedDuringSetNodes { get; private set; }
        }

    /// <summary>
    /// Not derived from EventArgs; CanDrop defaults to false, so a drop is refused unless a handler
    /// sets it, while ShowInsertionPoint starts true.
    /// </summary>
    public class TreeView4CanDropEventArgs
        {
        private ITreeNode dragNode;
        private ITreeNode dropTarget;

        public bool CanDrop;
        public bool ShowInsertionPoint = true;

        public TreeView4CanDropEventArgs(DragEventArgs e, ITreeNode dropTarget)
            {
            this.dragNode = TreeView4.GetDragNode(e);
            this.dropTarget = dropTarget;
            }

        #region TreeNodes

        public ITreeNode DragNode
            {
            get { return dragNode; }
            }

        public ITreeNode DropTarget
            {
            get { return dropTarget; }
            }
        }
    #endregion
    #region treecancel

    public class TreeView4CancelEventArgs : CancelEventArgs
        {
        /// <summary>
        /// Handled always starts false, whatever Cancel value goes to the base.
        /// </summary>
        public TreeView4CancelEventArgs(ITreeNode node, bool cancel)
            : base(cancel)
            {
            this.Node = node;
            this.Handled = false;
            }

        #region Node

        public ITreeNode Node { get; private set; }
        #endregion
        #region Handled

        public bool Handled { get; set; }
        #endregion
        }

    /// <summary>
    /// Carries the collection the node was dragged from and the one it was dropped into, which may
    /// be the same collection.
    /// </summary>
    public class ReorderTreeNodeEventArgs : EventArgs
        {
        public ReorderTreeNodeEventArgs(ITreeNodeCollection dragFamily, ITreeNodeCollection dropFamily, ITreeNode dragNode)
            {
            this.DragNode = dragNode;
            this.DragFamily = dragFamily;
            this.DropFamily = dropFamily;
            }

        #region nodes

        public ITreeNode DragNode { get; private set; }

        public ITreeNodeCollection DragFamily { get; private set; }

        public ITreeNodeCollection DropFamily { get; private set; }
        #endregion
        }

    public class AfterNodeLabelEditEventArgs : TreeView4CancelEventArgs
        {
        private string label;

        /// <summary>
        /// A null label is stored as an empty string; the setter has no such check, so Label can
        /// still become null later.
        /// </summary>
        public AfterNodeLabelEditEventArgs(ITreeNode node, string label, bool cancel)
            : base(node, cancel)
            { this.label = label == null ? "" : label; }

        #region Label

        public string Label
            {
            get { return label; }
            set { label = value; }
            }
        #endregion
        }

    public sealed class BeforeNodeLabelEditEventArgs : AfterNodeLabelEditEventArgs
        {
        /// <summary>
        /// Default limit of 32767; the setter stores any value with no range check.
        /// </summary>
        private int maxLength = 32767;

        public BeforeNodeLabelEditEventArgs(ITreeNode node, string label, bool cancel)
            : base(node, label, cancel) { }

        #region MaxLength

        public int MaxLength
            {
            get { return maxLength; }
            set { maxLength = value; }
            }
        }
    #endregion
    #endregion
    }
