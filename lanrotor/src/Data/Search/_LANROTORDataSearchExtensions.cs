/*
 * Turns search results into a two-level tree with one non-selectable header node per distinct
 * Group value, in order of first appearance. Each header holds a SearchResultNode for every result
 * in its group, in input order. The dictionary finds an existing header, so a repeated group never
 * adds a second one.
 */
using System.Windows;
using System.Collections.Generic;

using RENVATRA;
using RENVATRA.Controls;
using LANROTOR.Data;
using LANROTOR.Controls;

namespace LANROTOR.Data.Search
{
    public static class _LANROTORDataSearchExtensions
    {
        public static TreeNodeCollection CreateNodes(this SearchResultCollection results)
        {
            var tRoot = new TreeNodeCollection();
            var d = new Dictionary<string, TreeNode>();

            foreach (var i in results)
            {
                var groupName = i.Group;
                TreeNode t;
                if (!d.TryGetValue(groupName, out t))
                {
                    t = new TreeNode(groupName);
                    t.IsSelectable = false;
                    tRoot.Add(t);
                    d.Add(groupName, t);
                }

                t.Nodes.Add(new SearchResultNode(i));
            }

            return tRoot;
        }
    }
}
