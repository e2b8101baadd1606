/*
 * Searches, walks and sorts trees of INode held in INodeCollection. The flat lookups (IndexOf,
 * TryFindingNode, Find, Contains) look only at the given level and match on Text. The hierarchy
 * versions recurse depth-first through each node's Nodes, checking a node before its children and
 * its whole subtree before the next sibling. Sort reorders the collection in place with an
 * insertion sort built on RemoveAt and Insert.
 */
using System;
using System.ComponentModel;

namespace RENVATRA.Controls
{
	public static class _INodeCollectionExtensions
	{
		public static Boolean IsNodeInTree(this INodeCollection collection, INode node)
		{
			// A null node is never reported as present, even before the tree is walked.
			if (node == null)
				return false;

			for (Int32 i = 0; i < collection.Count; i++)
			{
				// A node's whole subtree is searched before its next sibling, so the first match
				// in pre-order ends the walk.
				if (collection[i].Equals(node))
					return true;
				else if (IsNodeInTree(collection[i].Nodes, node))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Pre-order walk: the action runs on a parent before any of its children, at every depth.
		/// </summary>
		public static void DoRecursive(this INodeCollection nodes, Action<INode> action)
		{
			for (Int32 i = 0; i < nodes.Count; i++)
			{
				INode node = nodes[i];
				action(node);
				DoRecursive(node.Nodes, action);
			}
		}


		public static INode Find(this INodeCollection collection, String text)
		{
			// Stays null when nothing matches, because TryFindingNode assigns only on success.
			INode node = null;
			TryFindingNode(collection, text, ref node);
			return node;
		}

		/// <summary>
		/// The ref value is written only on a match, so on failure the caller's value is left
		/// untouched.
		/// </summary>
		public static bool TryFindingNode(this INodeCollection collection, String text, ref INode node)
		{
			var index = IndexOf(collection, text);
			if (index < 0)
			{
				return false;
			}
			node = collection[index];
			return true;
		}

		public static Int32 IndexOf(this INodeCollection collection, String text)
		{
			for (int i = 0; i < collection.Count; i++)
			{
				var node = collection[i];
				// String.Equals is ordinal and case-sensitive, and the first matching index wins
				// when Text values repeat.
				if (node.Text.Equals(text))
					return i;
			}

			return -1;
		}

		public static Boolean Contains(this INodeCollection collection, String text)
		{
			INode node = null;
			return TryFindingNode(collection, text, ref node);
		}

		public static Boolean HierarchyContains(this INodeCollection collection, String text)
		{
			INode node = null;
			return TryFindingNodeInHierarchy(collection, text, ref node);
		}

		/// <summary>
		/// Returns the first match in pre-order, and node is only assigned when it returns true.
		/// </summary>
		public static Boolean TryFindingNodeInHierarchy(this INodeCollection collection, String text, ref INode node)
		{
			for (int i = 0; i < collection.Count; i++)
			{
				var childNode = collection[i];
				if (childNode.Text.Equals(text))
				{
					node = childNode;
					return true;
				}
				if (TryFindingNodeInHierarchy(childNode.Nodes, text, ref node))
					return true;
			}
			return false;
		}

		public static void Sort(this INodeCollection collection, Func<INode, INode, Int32> comparer)
		{
			_INodeCollectionExtensions.Sort(collection, comparer, ListSortDirection.Ascending);
		}
		public static void Sort(this INodeCollection collection, Func<INode, INode, Int32> comparer, ListSortDirection direction)
		{
			if (direction == ListSortDirection.Ascending)
			{
				_INodeCollectionExtensions.SortAscending(collection, comparer);
			}
			else
			{
				_INodeCollectionExtensions.SortDescending(collection, comparer);
			}
		}

		private static void SortAscending(INodeCollection collection, Func<INode, INode, Int32> comparer)
		{
			// Insertion sort: the prefix before j is already sorted. A node is moved only when its
			// predecessor compares greater or equal, and then it goes before the first earlier
			// element it is strictly less than. Example [3,1,2]: node 1 goes to index 0, giving
			// [1,3,2], then node 2 goes to index 1, giving [1,2,3]. With equal keys the inner loop
			// runs to i == j, so the node is reinserted where it was and ties keep their order.
			for (int j = 1; j < collection.Count; ++j)
			{
				INode node = collection[j];					
				if (comparer(collection[j - 1], node) >= 0)
				{
					var i = 0;
					for (; i < j; i++)
					{
						if (comparer(node, collection[i]) < 0)
							break;
					}
					collection.RemoveAt(j);
					collection.Insert(i, node);
				}
			}
		}
		/// <summary>
		/// Mirror of SortAscending: a node moves only when its predecessor compares less or equal,
		/// and it goes before the first earlier element it is strictly greater than. Example
		/// [1,3,2]: node 3 moves to index 0, giving [3,1,2], then node 2 goes to index 1, giving
		/// [3,2,1]. Equal keys stay in their original order.
		/// </summary>
		private static void SortDescending(INodeCollection collection, Func<INode, INode, Int32> comparer)
		{
			for (int j = 1; j < collection.Count; ++j)
			{
				INode node = collection[j];
				if (comparer(collection[j - 1], node) <= 0)
				{
					var i = 0;
					for (; i < j; i++)
					{
						if (comparer(node, collection[i]) > 0)
							break;
					}
					collection.RemoveAt(j);
					collection.Insert(i, node);
				}
			}
		}
	}
}
