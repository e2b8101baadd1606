/*
 * Concrete tree node type that closes the generic base over itself and its collection;
 * constructors set its text and tag.
 */
using System.Windows;

namespace RENVATRA.Controls
{
	public class TreeNode : TreeNodeBase<TreeNode, TreeNodeCollection>
	{
		public TreeNode() { }

		public TreeNode(string text)
		{
			this.Text = text;
		}


		public TreeNode(object tag)
		{
			if (null != tag)
			{
				this.Text = tag.ToString();
				this.Tag = tag;
			}
		}


		public TreeNode(object tag, string text)
		{
			this.Text = text;
			this.Tag = tag;
		}
	}
}
