/*
 * Extension methods that navigate and edit a tree of INode. Each node's Family is the sibling list
 * that holds it, and Family.Parent is its parent. A node with no Family has no parent or siblings.
 * GetNext and GetPrevious walk the tree in pre-order.
 */
namespace RENVATRA
{
	public static class _INodeExtensions
	{
		#region Extension Methods

		/// <summary>
		/// Places newNode right after node among its siblings and returns its index, or -1 when
		/// node has no Family.
		/// </summary>
		public static int Insert(this INode node, INode newNode)
		{
			var index = node.GetIndex() + 1;

			if (node.Family != null)
				node.Family.Insert(index, newNode);
			else
				return -1;
			return index;
		}

		public static void Remove(this INode node)
		{
			if (node.Family != null)
				node.Family.Remove(node);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Counts ancestors, so a root gives 0 and its child gives 1.
		/// </summary>
		public static int GetDepth(this INode node)
		{
			int depth = 0;
			var parent = node.GetParent();
			while (parent != null)
			{
				depth++;
				parent = parent.GetParent();
			}
			return depth;
		}

		public static int GetIndex(this INode node)
		{
			if (node.Family == null)
				return -1;
			return node.Family.IndexOf(node);
		}

		/// <summary>
		/// Pre-order successor: the first child, else the next sibling, else the next sibling of
		/// the nearest ancestor that has one. It is declared without this, so it is called as a
		/// plain static method.
		/// </summary>
		public static INode GetNext(INode node)
		{
			if (node.Family == null)
				return null;

			if (node.Nodes.Count > 0)
				return node.Nodes[0];

			int index = node.Family.IndexOf(node) + 1;
			var parent = node;

			while (index >= parent.Family.Count)
			{
				parent = parent.GetParent();
				if (parent == null)
					return null;
				index = parent.Family.IndexOf(parent) + 1;
			}
			
			return parent.Family[index];
		}

		public static INode GetNextSibling(this INode node)
		{
			if (node.Family == null)
				return null;

			int index = node.GetIndex();
			index++;
			if (index >= node.Family.Count)
				return null;
			return node.Family[index];
		}

		public static INode GetParent(this INode node)
		{
			if (node.Family == null)
				return null;
			return node.Family.Parent;
		}

		/// <summary>
		/// Mirror of GetNext: returns the deepest last descendant of the previous sibling, or the
		/// parent when node is the first child.
		/// </summary>
		public static INode GetPrevious(this INode node)
		{
			if (node.Family == null)
				return null;

			int index = node.GetIndex();
			if (index > 0)
			{
				var child = node.Family[index - 1];
				while (child.Nodes.Count > 0)
					child = child.Nodes[child.Nodes.Count - 1];
				return child;
			}
			else
				return node.GetParent();
		}

		public static INode GetPreviousSibling(this INode node)
		{
			if (node.Family == null)
				return null;

			int index = node.GetIndex();
			index--;
			if (index < 0)
				return null;
			return node.Family[index];
		}

		#endregion
	}
}
