/*
 * Tree node that supplies a LinkNodeVisual as its visual and exposes LinkClicked, raised through
 * the internal OnLinkClicked with this node as sender, and only when a handler is attached.
 */
using System.Windows;

using RENVATRA.Controls;

namespace LANROTOR.Controls
{
    public sealed class LinkNode : TreeNode
    {
        public LinkNode(string text)
            : base(text)
        {
        }

        public event RoutedEventHandler LinkClicked;

        protected override System.Windows.UIElement CreateVisual()
        {
            return new LinkNodeVisual(this);
        }

        internal void OnLinkClicked(RoutedEventArgs e)
        {
            if (LinkClicked != null)
            {
                LinkClicked(this, e);
            }
        }
    }
}
