/*
 * Builds trees of CustomNode by path. AddUsingPath splits a backslash-separated path and walks
 * down from this collection, reusing a child whose Text equals each segment or creating a heading
 * node for it, then adds the node to the last level's Nodes. The text and tag overloads construct
 * the CustomNode, hand it to that walk or to Add, and return it to the caller.
 */
#pragma warning disable 1591

using System;
using RENVATRA.Controls;

namespace RENVATRA.Controls
{
    public sealed class CustomNodeCollection
        : NodeCollectionBase<CustomNode, CustomNodeCollection>
    {
        public CustomNode Append(string text)
        {
            CustomNode node = new CustomNode(text);

            this.Add(node);

            return node;
        }

        public CustomNode Append(object tag)
        {
            CustomNode node = new CustomNode(tag);

            this.Add(node);

            return node;
        }

        public CustomNode AddUsingPath(string text, string path)
        {
            CustomNode node = new CustomNode(text);

            this.AddUsingPath(node, path);

            return node;
        }

        public CustomNode AddUsingPath(object tag, string path)
        {
            CustomNode node = new CustomNode(tag);

            this.AddUsingPath(node, path);

            return node;
        }

        public CustomNode AddUsingPath(object tag, string path, bool headingsSelectable)
        {
            CustomNode node = new CustomNode(tag);

            this.AddUsingPath(node, path, null, headingsSelectable);

            return node;
        }

        /// <summary>
        /// Headings created along the path are selectable.
        /// </summary>
        public void AddUsingPath(CustomNode node, string path)
        {
            this.AddUsingPath(node, path, null, true);
        }

        /// <summary>
        /// Example: on an empty collection, path "A\B" creates heading A, then heading B in
        /// A.Nodes, and adds node to B.Nodes; a later "A\C" reuses A. Empty segments are dropped,
        /// so an empty path or "\\" adds node straight to this collection. Only the first child
        /// with matching Text is taken, and headingsSelectable applies only to headings created by
        /// this call.
        /// </summary>
        public void AddUsingPath(CustomNode node, string path, object reserved, bool headingsSelectable)
        {
            CustomNode sn;
            CustomNodeCollection nodes = this;
            string[] parts = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < parts.Length; i++)
            {
                sn = null;

                for (int j = 0; j < nodes.Count; j++)
                    if (nodes[j].Text == parts[i])
                    {
                        sn = nodes[j];
                        break;
                    }

                if (sn == null)
                {
                    sn = new CustomNode(parts[i]);
                    sn.IsSelectable = headingsSelectable;
                    nodes.Add(sn);
                }

                nodes = sn.Nodes;
            }

            nodes.Add(node);
        }
    }
}

#pragma warning restore 1591
