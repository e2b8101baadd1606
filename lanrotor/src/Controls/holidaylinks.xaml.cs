/*
 * Shows grouped links to the propers and suggestions for one holiday instance, taken from one year
 * of the holiday's lectionary series. Setting HolidayInstance rebuilds the panel at once. Propers
 * and suggestions are gathered as search results, grouped by each result's Group text, and drawn
 * as a bold heading per group with one line per result ending in a View hyperlink. Clicking a link
 * raises CrossReferenceLinkClicked with the result stored in that link's Tag.
 */
namespace LANROTOR.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using LANROTOR.Data;
	using LANROTOR.Data.Search;
	using LANROTOR.Data.Packages;

	public partial class HolidayLinks : UserControl
	{
		/// <summary>
		/// Starts as HolidayInstance.Empty rather than null, and is assigned again only through the
		/// property setter.
		/// </summary>
		private HolidayInstance holidayInstance = HolidayInstance.Empty;

		public HolidayLinks()
		{
			this.InitializeComponent();
		}

		public event CrossReferenceLinkEventHandler CrossReferenceLinkClicked;

		public HolidayInstance HolidayInstance
		{
			get
			{
				return this.holidayInstance;
			}
			set
			{
				// Nothing checks for an unchanged value, so assigning the same instance again
				// rebuilds the whole panel.
				this.holidayInstance = value;
				this.SearchHoliday( value );
			}
		}

		private void SearchHoliday( HolidayInstance holidayInstance )
		{
			SearchResultCollection result = new SearchResultCollection();
			Holiday holiday = holidayInstance.Holiday;
			// The lectionary turns the date into a series index, and that same index selects both
			// the propers and the suggestions below.
			int index = holiday.Lectionary.GetIndexForDate( holidayInstance.Date );
			int seriesLength = holiday.Lectionary.SeriesLength;
			String moduleName = holiday.Module.Name;

			String str;
			String holidayTitle = holidayInstance.Title;
			// A reading package gets a "read on" sentence and any other proper gets a "for"
			// sentence, each built from the package's ToString and the holiday name.
			foreach( IProperPackage package in holiday.PropersForYear[index] ) {
				if( package is ReadingPackage ) {
					str = package + " is read on " + holiday.Name;
				} else {
					str = package + " for " + holiday.Name;
				}
				result.Add( new ObjectSearchResult( holiday.Module, new ObjectReference( package ), str, holidayTitle ) );
			}

			foreach( Suggestion suggestion in holiday.GetSuggestions( index ) ) {
				result.Add( new SuggestionSearchResult( suggestion ) );
			}

			// When there are no propers and no suggestions, the control is collapsed and the panel
			// keeps its earlier children, because the Clear below is never reached.
			if( result.Count == 0 ) {
				this.me.Visibility = Visibility.Collapsed;
				return;
			}
			this.me.Visibility = Visibility.Visible;

			// Gathers the results into one collection per distinct Group string, keeping each
			// group's results in their original order.
			Dictionary<String, SearchResultCollection> dict = new Dictionary<String, SearchResultCollection>();
			SearchResultCollection groupResult;
			String group;

			for( int i = 0; i < result.Count; i++ ) {
				ISearchResult r = result[i];
				group = r.Group;
				if( dict.ContainsKey( group ) ) {
					groupResult = dict[group];
				} else {
					groupResult = new SearchResultCollection();
					dict.Add( group, groupResult );
				}
				groupResult.Add( r );
			}

			this.panel.Children.Clear();
			StackPanel stackPanel;
			TextBlock textBlock;
			Hyperlink hyperlink;

			foreach( string key in dict.Keys ) {
				stackPanel = new StackPanel();
				stackPanel.Margin = new Thickness( 6 );

				textBlock = new TextBlock();
				textBlock.FontWeight = FontWeights.Bold;
				textBlock.FontSize = 14;
				textBlock.Text = key;
				stackPanel.Children.Add( textBlock );

				foreach( var sr in dict[key] ) {
					textBlock = new TextBlock();
					textBlock.Inlines.Add( sr.Title + " " );

					hyperlink = new Hyperlink( new Run( "View" ) );
					// The result travels in Tag so the single shared click handler can tell which
					// link was clicked.
					hyperlink.Tag = sr;
					hyperlink.Click += new RoutedEventHandler( hyperlink_Click );
					textBlock.Inlines.Add( hyperlink );

					stackPanel.Children.Add( textBlock );
				}

				this.panel.Children.Add( stackPanel );
			}
		}

		private void hyperlink_Click( object sender, RoutedEventArgs e )
		{
			var hyperlink = sender as Hyperlink;
			// A click from anything other than a Hyperlink whose Tag holds an ISearchResult is
			// ignored.
			var sr = hyperlink == null ? null : hyperlink.Tag as ISearchResult;
			if( sr == null ) {
				return;
			}

			this.OnCrossReferenceLinkClicked( new CrossReferenceLinkEventArgs( sr ) );
		}

		private void OnCrossReferenceLinkClicked( CrossReferenceLinkEventArgs e )
		{
			// The event is raised only when a handler is attached, so a click with no subscribers
			// does nothing.
			if( this.CrossReferenceLinkClicked != null ) {
				this.CrossReferenceLinkClicked( this, e );
			}
		}
	}
}
