/*
 * Carries one drop on a CustomTreeView: the dragged node read from the drag data, the drop target
 * and the action. A handler can finish the drop by handing a node back to the tree's InsertNode
 * with the stored target and action.
 */
using System;
using System.Windows;

namespace RENVATRA.Controls
{
	public sealed class CustomDragDropEventArgs : EventArgs
	{
        public readonly DropAction DropAction;
        public readonly INode DragNode;
        public readonly INode DropTarget;
        public bool Handled;
        private CustomTreeView tree;
        
        public CustomDragDropEventArgs( CustomTreeView tree, DragEventArgs e, DropAction action, INode dropTarget )
        {
            this.tree = tree;

            this.DragNode = CustomTreeView.GetDragNode(e);
            this.DropAction = action;
            this.DropTarget = dropTarget;
        }

        public void InsertNode()
        {
            tree.InsertNode(this.DragNode, this.DropTarget, this.DropAction);
        }

        public void InsertNode(INode newNode)
        {
            tree.InsertNode(newNode, this.DropTarget, this.DropAction);
        }
	}
}
