/*
 * Shows search results for a scripture pericope as grouped lists of "View" links. A clicked link
 * is reported through CrossReferenceLinkClicked. Setting Pericope runs a global scripture search
 * at once, and an empty result collapses the control. Otherwise the panel is rebuilt with a bold
 * heading for each result group, followed by each result's title and link.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;

using LANROTOR;
using LANROTOR.Data;
using LANROTOR.Data.Search;
using LANROTOR.Data.Packages;

namespace LANROTOR.Controls
{
	/// <summary>
	/// Interaction logic for ScriptureLinks.xaml
	/// </summary>
	public partial class ScriptureLinks : System.Windows.Controls.UserControl
	{
		public ScriptureLinks()
		{
			InitializeComponent();
		}

		private Pericope pericope;

		public Pericope Pericope
		{
			get { return this.pericope; }
			set
			{
				// Every assignment reruns the search, even for the same pericope.
				this.pericope = value;
				SearchPericope(value);
			}
		}


		private void SearchPericope(Pericope pericope)
		{
			SearchResultCollection results = SearchUtilities.PerformGlobalScriptureSearch(pericope);

			if (results.Count == 0)
			{
				me.Visibility = System.Windows.Visibility.Collapsed;
			}
			else
			{
				me.Visibility = System.Windows.Visibility.Visible;

				// Results are bucketed by their Group string. For example, A(Hymns), B(Readings),
				// C(Hymns) gives Hymns:[A,C] and Readings:[B], with each bucket keeping the search
				// order.
				var groups = new Dictionary<string, SearchResultCollection>();

				SearchResultCollection groupResults;

				ISearchResult result;
				string group;
				for (int i = 0; i < results.Count; i++)
				{
					result = results[i];
					group = result.Group;
					if (groups.ContainsKey(group))
					{
						groupResults = groups[group];
					}
					else
					{
						groupResults = new SearchResultCollection();
						groups.Add(group, groupResults);
					}

					groupResults.Add(result);
				}

				// The panel is cleared only when there are results. With none, the old links stay
				// but the collapsed control hides them.
				panel.Children.Clear();

				StackPanel stackPanel;
				TextBlock textBlock;
				Hyperlink hyperlink;

				foreach (var groupName in groups.Keys)
				{
					stackPanel = new StackPanel();
					stackPanel.Margin = new Thickness(6);

					textBlock = new TextBlock();
					textBlock.FontWeight = FontWeights.Bold;
					textBlock.FontSize = 14;
					textBlock.Text = groupName;
					stackPanel.Children.Add(textBlock);

					foreach (ISearchResult searchResult in groups[groupName])
					{
						textBlock = new TextBlock();
						textBlock.Inlines.Add(searchResult.Title + " ");
						hyperlink = new Hyperlink(new Run("View"));
						// The result rides on the link's Tag so the click handler can recover it
						// without a lookup.
						hyperlink.Tag = searchResult;
						hyperlink.Click += new RoutedEventHandler(hyperlink_Click);
						textBlock.Inlines.Add(hyperlink);
						stackPanel.Children.Add(textBlock);
					}

					panel.Children.Add(stackPanel);

				}

			}
		}

		void hyperlink_Click(object sender, RoutedEventArgs e)
		{
			var hyperlink = sender as Hyperlink;
			var result = hyperlink == null ? null : hyperlink.Tag as ISearchResult;
			// A link without a search result in its Tag is ignored.
			if (result == null) return;

			OnCrossReferenceLinkClicked(new CrossReferenceLinkEventArgs(result));
		}

		public event CrossReferenceLinkEventHandler CrossReferenceLinkClicked;

		private void OnCrossReferenceLinkClicked(CrossReferenceLinkEventArgs e)
		{
			if (CrossReferenceLinkClicked != null) { CrossReferenceLinkClicked(this, e); }
		}
	}

	public class CrossReferenceLinkEventArgs : EventArgs
	{
		public ISearchResult SearchResult;
		public CrossReferenceLinkEventArgs(ISearchResult result)
		{
			SearchResult = result;
		}
	}
}
