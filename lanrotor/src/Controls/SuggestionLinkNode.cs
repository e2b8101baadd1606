/*
 * A tree node shows a suggestion followed by a "View" hyperlink, and a matching visual class draws
 * it. Clicking the link in the visual calls back into its node, which raises SearchLinkClicked
 * with the node as sender. Listeners therefore subscribe on the node rather than on the visual.
 */
using RENVATRA.Controls;
using System.Windows;
using System.Windows.Documents;

namespace LANROTOR.Controls
{
    public class SuggestionLinkNodeVisual : RENVATRA.Controls.TreeNodeVisual
    {
        Hyperlink searchLink;

        public SuggestionLinkNodeVisual(SuggestionLinkNode linkNode)
            : base(linkNode)
        {
            searchLink = new Hyperlink(new Run("View"));
            searchLink.Click += new RoutedEventHandler(searchLink_Click);
        }

        public override void CreateAppearance()
        {
            // Clearing first keeps repeated calls from duplicating text and frees the single
            // reused Hyperlink, which can belong to only one inline collection.
            TextBlock.Inlines.Clear();
            TextBlock.Inlines.Add(this.Node.Text + " ");
            TextBlock.Inlines.Add(searchLink);
            this.Content = TextBlock;
        }

        void searchLink_Click(object sender, RoutedEventArgs e)
        {
            (this.Node as SuggestionLinkNode).OnSearchLinkClicked(e);
        }
    }

    public sealed class SuggestionLinkNode : RENVATRA.Controls.TreeNode
    {
        public SuggestionLinkNode(string suggestion)
            : base(suggestion)
        {
 
        }

        protected override UIElement CreateVisual()
        {
            return new SuggestionLinkNodeVisual(this);
        }

        public event RoutedEventHandler SearchLinkClicked;

        internal void OnSearchLinkClicked(RoutedEventArgs e)
        {
            if (SearchLinkClicked != null)
                SearchLinkClicked(this, e);
        }
    }
}
