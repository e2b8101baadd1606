/*
 * Extension methods for ITreeNode that change expansion and position through the node's Family,
 * the collection that holds it. MoveUp and MoveDown step one place at a time. They enter a
 * neighbour that has or allows children, and at either end of a family they leave it through the
 * parent.
 */
using System;

namespace RENVATRA.Controls
{
	public static class _INodeExtensions
	{
		public static void Collapse( this ITreeNode node )
		{
			node.IsExpanded = false;
		}

		public static void Expand( this ITreeNode node )
		{
			node.IsExpanded = true;
		}

		/// <summary>
		/// Expands every ancestor, so the node has a row in the tree.
		/// </summary>
		public static void EnsureVisible( this ITreeNode node )
		{
			for( ITreeNode parent = node.Parent; parent != null; parent = parent.Parent )
			{
				parent.IsExpanded = true;
			}
		}

		public static int Insert( this ITreeNode node, ITreeNode newNode )
		{
			// The new node goes right after this one; with no family nothing is inserted and -1 is
			// returned.
			int index = node.Index + 1;

			if( node.Family != null )
			{
				node.Family.Insert( index, newNode );
			}
			else
			{
				return -1;
			}

			return index;
		}

		public static bool MoveUp( this ITreeNode node )
		{
			ITreeNodeCollection family = node.Family;
			if( family == null ) { return false; }

			int index = node.Index;
			index --;

			// At the top of a family the node leaves it and is inserted at the parent's index,
			// just before the parent.
			if( index < 0 )
			{
				ITreeNode parent = family.Parent;

				if( parent == null )
				{
					return false;
				}

				family = parent.Family;
				index = parent.Index;
			}
			else
			{
				ITreeNode upNode = family[index];
				// A neighbour that has or allows children takes the node as its last child.
				// Otherwise removing the node leaves the neighbour at index, so inserting there
				// puts the node just above it.
				if( upNode.Nodes.Count > 0 || upNode.AllowsChildren )
				{
					family = upNode.Nodes;
					index = upNode.Nodes.Count;
				}
			}

			Remove( node );
			family.Insert( index, node );

			return true;
		}

		public static bool MoveDown( this ITreeNode node )
		{
			ITreeNodeCollection family = node.Family;
			if( family == null ) { return false; }

			int index = node.Index;
			index++;

			if( index == family.Count )
			{
				ITreeNode parent = family.Parent;

				if( parent == null )
				{
					return false;
				}

				family = parent.Family;
				// At the bottom of a family the node is inserted right after its parent, at
				// parent.Index + 1 in the parent's family.
				index = parent.Index + 1;
			}
			else
			{
				ITreeNode downNode = family[index];
				if( downNode.Nodes.Count > 0 || downNode.AllowsChildren )
				{
					family = downNode.Nodes;
					// Otherwise, after removal the neighbour shifts down to the node's old index,
					// so inserting at index places the node just below it. For example, node 2 of
					// 5 ends at index 3, after its former neighbour.
					index = 0;
				}
			}

			Remove( node );
			family.Insert( index, node );

			return true;
		}

		public static void Remove( this ITreeNode node )
		{
			if( node.Family != null )
			{
				node.Family.Remove( node );
			}
		}

		public static void Toggle( this ITreeNode node )
		{
			node.IsExpanded = !node.IsExpanded;
		}
	}
}
