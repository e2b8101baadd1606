using System;

namespace RENVATRA.Controls
{
	/// <summary>Represents a collection of nodes within a tree.</summary>
	public sealed class TreeNodeCollection : TreeNodeCollectionBase<TreeNode, TreeNodeCollection>
	{
		/// <summary>A new empty instance of the TreeNodeCollection.</summary>
		public TreeNodeCollection() { }
		/// <summary>A new instance of the TreeNodeCollection.</summary>
		/// <param name="nodes">The initial nodes to set for the collection.</param>
		public TreeNodeCollection(params TreeNode[] nodes)
		{
			foreach (TreeNode node in nodes)
				base.Add(node);
		}

		/// <summary>Add a node to the collection using a comparer function to determine the order.</summary>
		/// <param name="node">The node to use for the comparison function.</param>
		/// <param name="nodeComparer">The comparison function.</param>
		public void Add(TreeNode node, Func<ITreeNode, ITreeNode, int> nodeComparer)
		{
			// Inserted before the first existing node that compares greater; on ties it goes after
			// equal nodes, and with an empty collection it is simply appended.
			for (int i = 0; i < Count; i++)
			{
				if (nodeComparer.Invoke(node, this[i]) < 0)
				{
					this.Insert(i, node);
					return;
				}
			}
			Add(node);
		}

		/// <summary>Creates a new TreeNode with the specified text and appends it to the parent TreeView.</summary>
		/// <param name="text">The text to display.</param>
		public TreeNode Append(string text)
		{
			TreeNode node = new TreeNode(text);
			Add(node);
			return node;
		}

		/// <summary>Creates a new TreeNode with the specified tag and appends it to the parent TreeView.</summary>
		/// <param name="tag">An object that represents the underlying tag.</param>
		public TreeNode Append(object tag)
		{
			TreeNode node = new TreeNode(tag);
			Add(node);
			return node;
		}

		/// <summary>Passes the child nodes of the parent TreeView a collection of nodes that represent the hierachy of the specified path.</summary>
		/// <param name="text">The text to display.</param>
		/// <param name="path">The Windows directory path of the user document/setting.</param>
		/// <example>\User\Default\Path</example>
		public TreeNode AddUsingPath(string text, string path)
		{
			TreeNode node = new TreeNode(text);
			AddUsingPath(node, path);
			return node;
		}

		/// <summary>Passes the child nodes of the parent TreeView a collection of nodes that represent the hierachy of the specified path.</summary>
		/// <param name="tag">An object that represents the underlying tag.</param>
		/// <param name="path">The Windows directory path of the user document/setting.</param>
		/// <example>\User\Default\Path</example>
		public TreeNode AddUsingPath(object tag, string path)
		{
			TreeNode node = new TreeNode(tag);
			AddUsingPath(node, path);
			return node;
		}

		/// <summary>Passes the child nodes of the parent TreeView a collection of nodes that represent the hierachy of the specified path.</summary>
		/// <param name="tag">An object that represents the underlying tag.</param>
		/// <param name="path">The Windows directory path of the user document/setting.</param>
		/// <example>\User\Default\Path</example>
		/// <param name="headingsSelectable">Whether a tag node, if created, can be selected.</param>
		public TreeNode AddUsingPath(object tag, string path, bool headingsSelectable)
		{
			TreeNode node = new TreeNode(tag);
			AddUsingPath(node, path, null, headingsSelectable);
			return node;
		}

		/// <summary>Passes the child nodes of the parent TreeView a collection of nodes that represent the hierachy of the specified path.</summary>
		/// <param name="node">The tree node to add.</param>
		/// <param name="path">The Windows directory path of the user document/setting.</param>
		/// <example>\User\Default\Path</example>
		public void AddUsingPath(TreeNode node, string path)
		{
			AddUsingPath(node, path, null, true);
		}

		/// <summary>Passes the child nodes of the parent TreeView a collection of nodes that represent the hierachy of the specified path.</summary>
		/// <param name="node">The tree node to add.</param>
		/// <param name="path">The Windows directory path of the user document/setting.</param>
		/// <example>\User\Default\Path</example>
		/// <param name="reserved">Arbitrary data that can be passed to a TreeNode, if created.</param>
		/// <param name="headingsSelectable">Whether a tag node, if created, can be selected.</param>
		public void AddUsingPath(TreeNode node, string path, object reserved, bool headingsSelectable)
		{
			// Traverse the path to locate where the node should be added.
			TreeNode temp;
			TreeNodeCollection tnc = this;
			// Empty segments are dropped, so leading, trailing or doubled backslashes do not
			// create blank heading nodes.
			string[] parts = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

			for (int i = 0; i < parts.Length; i++)
			{
				temp = null;
				for (int j = 0; j < tnc.Count; j++)
				{
					// The first existing node whose Text matches exactly (case-sensitive) is
					// reused, so repeated paths share their heading nodes.
					if (tnc[j].Text == parts[i])
					{
						temp = tnc[j];
						break;
					}
				}

				// Only newly created heading nodes get headingsSelectable; reused ones keep their
				// current setting.
				if (temp == null)
				{
					temp = new TreeNode(parts[i]);
					temp.IsSelectable = headingsSelectable;
					tnc.Add(temp);
				}

				tnc = temp.Nodes;
			}

			// An empty path adds the node directly to this collection.
			tnc.Add(node);
		}
	}
}
