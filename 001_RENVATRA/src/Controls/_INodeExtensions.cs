using System;

namespace RENVATRA.Controls
{
	public static class _INodeExtensions
	{
		public static void Collapse( this INode node )
		{
			node.IsExpanded = false;
		}

		public static void Expand( this INode node )
		{
			node.IsExpanded = true;
		}

		/// <summary>
		/// Puts newNode directly after node in the same collection and returns its index. It
		/// returns -1 and inserts nothing when node has no family.
		/// </summary>
		public static int Insert( this INode node, INode newNode )
		{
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

		/// <summary>
		/// Moves node one step up in tree order. At the top of its family it moves out of its
		/// family to just before its parent. If the previous sibling has or allows children, it
		/// becomes that sibling's last child. Otherwise it swaps places with that sibling. It
		/// returns false only when there is no family, or the node is first at the root.
		/// </summary>
		public static bool MoveUp( this INode node )
		{
			INodeCollection family = node.Family;
			if( family == null ) { return false; }

			int index = node.Index;
			index --;

			if( index < 0 )
			{
				INode parent = family.Parent;

				if( parent == null )
				{
					return false;
				}

				family = parent.Family;
				index = parent.Index;
			}
			else
			{
				INode upNode = family[index];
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

		/// <summary>
		/// This mirrors MoveUp. As the last child, the node goes just after its parent. Otherwise
		/// it either becomes the first child of the next sibling or swaps with that sibling.
		/// Removing it first shifts the next sibling to the node's index, so inserting at index+1
		/// lands after it.
		/// </summary>
		public static bool MoveDown( this INode node )
		{
			INodeCollection family = node.Family;
			if( family == null ) { return false; }

			int index = node.Index;
			index++;

			if( index == family.Count )
			{
				INode parent = family.Parent;

				if( parent == null )
				{
					return false;
				}

				family = parent.Family;
				index = parent.Index + 1;
			}
			else
			{
				INode downNode = family[index];
				if( downNode.Nodes.Count > 0 || downNode.AllowsChildren )
				{
					family = downNode.Nodes;
					index = 0;
				}
			}

			Remove( node );
			family.Insert( index, node );

			return true;
		}

		public static void Remove( this INode node )
		{
			if( node.Family != null )
			{
				node.Family.Remove( node );
			}
		}

		public static void Toggle( this INode node )
		{
			node.IsExpanded = !node.IsExpanded;
		}
	}
}
