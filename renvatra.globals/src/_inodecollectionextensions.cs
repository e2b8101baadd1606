/*
 * Walks a tree of nodes. One method visits every node depth-first, each parent before its
 * children. The other follows the last node downward until it reaches one with no children, and
 * returns null for an empty collection.
 */
namespace RENVATRA {
	using System;
	
	public static class _INodeCollectionExtensions {
		public static void DoRecursive(this INodeCollection nodes, Action<INode> action) {
			INode node;
			for (int i = 0; i < nodes.Count; i++) {
				node = nodes[i];
				action(node);
				DoRecursive(node.Nodes, action);
			}
		}

		/// <summary>
		/// Returns the last child node, recursively, under the supplied nodes
		/// </summary>
		public static INode GetLastChild(this INodeCollection nodes) {
			if (nodes.Count == 0) {
				return null;
			}

			INode lastChild = nodes[nodes.Count - 1];
			INodeCollection childChildren = lastChild.Nodes;
			if (childChildren.Count == 0) {
				return lastChild;
			}

			// Only the last child at each level is followed, so earlier siblings' subtrees are
			// never visited.
			return GetLastChild(childChildren);
		}
	}
}
