using System.Windows;
using RENVATRA.Controls;

namespace LANROTOR.Data.Search
{
	/// <summary>
	/// A node of the search results tree showing one search result under its title. Its tooltip
	/// is the result's own tooltip, built when the mouse rests on the node.
	/// </summary>
	public class SearchResultNode : TreeNode
	{
		private ISearchResult result;

		public SearchResultNode(ISearchResult result)
			: base(result, result.Title)
		{
			this.result = result;
		}

		public ISearchResult Result
		{
			get { return this.result; }
		}

		protected override UIElement CreateVisual()
		{
			return new ResultVisual(this);
		}

		private sealed class ResultVisual : TreeNodeVisual
		{
			private SearchResultNode node;

			public ResultVisual(SearchResultNode node)
				: base(node)
			{
				this.node = node;
			}

			protected override object CreateTooltip()
			{
				return this.node.Result.CreateTooltip();
			}
		}
	}
}
