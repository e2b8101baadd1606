/*
 * Defines the delegates and event argument types a custom tree view uses for three things:
 * reporting a node, asking whether a dragged node may be dropped on a target, and letting a
 * handler cancel an action on a node.
 */
using System.Windows;

namespace RENVATRA.Controls {
	public delegate void CustomTreeViewCanDropEventHandler(object sender, CustomTreeViewCanDropEventArgs e);

	public delegate void CustomTreeViewCancelEventHandler(object sender, CustomTreeViewCancelEventArgs e);

	public delegate void CustomTreeViewEventHandler(object sender, CustomTreeViewEventArgs e);

	public class CustomTreeViewEventArgs : System.EventArgs {
		private ITreeNode node;

		public CustomTreeViewEventArgs(ITreeNode node) {
			this.node = node;
		}

		public ITreeNode Node {
			get { return node; }
		}
	}

	public class CustomTreeViewCanDropEventArgs {
		private ITreeNode dragNode;
		private ITreeNode dropTarget;

		/// <summary>
		/// CanDrop starts false, so a drop is refused unless a handler sets it to true.
		/// </summary>
		public bool CanDrop;
		/// <summary>
		/// The insertion point is shown unless a handler turns it off.
		/// </summary>
		public bool ShowInsertionPoint = true;

		public CustomTreeViewCanDropEventArgs(DragEventArgs e, ITreeNode dropTarget) {
			// The dragged node is read out of the drag data by CustomTreeView4.GetDragNode.
			dragNode = CustomTreeView4.GetDragNode(e);
			this.dropTarget = dropTarget;
		}

		public ITreeNode DragNode {
			get { return dragNode; }
		}

		public ITreeNode DropTarget {
			get { return dropTarget; }
		}
	}

	public class CustomTreeViewCancelEventArgs : CustomTreeViewEventArgs {
		private bool cancel;

		public CustomTreeViewCancelEventArgs(ITreeNode node, bool cancel)
		    : base(node) {
			this.cancel = cancel;
		}

		/// <summary>
		/// The value starts as the one passed to the constructor, and any handler may overwrite it.
		/// </summary>
		public bool Cancel {
			get { return cancel; }
			set { cancel = value; }
		}
	}
}
