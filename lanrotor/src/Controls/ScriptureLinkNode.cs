/*
 * Tree node for a scripture reference that supplies a ScriptureLinkNodeVisual as its visual and
 * raises search-link and view-link clicks as events on the node.
 */
using System.Windows;

namespace LANROTOR.Controls {
	public sealed class ScriptureLinkNode: RENVATRA.Controls.TreeNode {
		public ScriptureLinkNode(string reference): base(reference) {
		}
		#region Public methods
		protected override object CreateVisual() {
			return new ScriptureLinkNodeVisual(this);
		}
		#endregion
		#region Events
		#region SearchLinkClicked
		public event RoutedEventHandler SearchLinkClicked;
		internal void OnSearchLinkClicked(RoutedEventArgs e) {
			// Raises with the node as sender and does nothing when no handler is subscribed.
			if(SearchLinkClicked != null) SearchLinkClicked(this, e);
		}
		#endregion
		#region ViewLinkClicked
		public event RoutedEventHandler ViewLinkClicked;
		internal void OnViewLinkClicked(RoutedEventArgs e) {
			if(ViewLinkClicked != null) ViewLinkClicked(this, e);
		}
		#endregion
		#endregion
	}
}
