/*
 * A tree node for a topic that draws itself with a TopicLinkNodeVisual, which calls back into the
 * node to raise SearchLinkClicked with the node as sender.
 */
using RENVATRA.Controls;

using System.Windows;

namespace LANROTOR.Controls {
	public sealed class TopicLinkNode : TreeNode {
		public event RoutedEventHandler SearchLinkClicked;

		public TopicLinkNode(string topic) : base(topic) {
		}

		protected override object CreateVisual() {
			return new TopicLinkNodeVisual(this);
		}

		internal void OnSearchLinkClicked(RoutedEventArgs e) {
			if (this.SearchLinkClicked != null) this.SearchLinkClicked(this, e);
		}
	}
}
