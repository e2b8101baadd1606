/*
 * Shows a node's text as a clickable hyperlink and passes clicks on to the owning LinkNode. The
 * constructor builds the TextBlock, Hyperlink and Run once. CreateAppearance only refreshes the
 * Run's text and installs the block as content.
 */
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows;
using RENVATRA.Controls;

namespace LANROTOR.Controls
{
	public class LinkNodeVisual : NodeVisual
	{
		private Hyperlink hyperlink;
		private Run runText;
		private TextBlock block;

		public LinkNodeVisual(LinkNode linkNode)
			: base(linkNode)
		{
			runText = new Run();
			hyperlink = new Hyperlink(runText);
			hyperlink.Click += new RoutedEventHandler(hyperlink_Click);
			block = new TextBlock(hyperlink);
		}

		public override void CreateAppearance()
		{
			this.runText.Text = this.Node.Text;
			this.Content = block;
		}

		void hyperlink_Click(object sender, RoutedEventArgs e)
		{
			((LinkNode)this.Node).OnLinkClicked(e);
		}
	}
}
