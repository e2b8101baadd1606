/*
 * Provides a search box whose button or Enter key raises SearchClicked with the current text and
 * the Everything filter. The advanced popup reports its search back through DoSearch, which copies
 * the string into the box and raises the same event. The mouse and keyboard-focus handlers share
 * two flags so that the box's text gets selected when it gains focus.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANROTOR.Data.Search;

namespace LANROTOR.Controls
{
	/// <summary>
	/// Interaction logic for SearchBox2.xaml
	/// </summary>
	public sealed partial class SearchBox2 : UserControl
	{
		/// <summary>
		/// Set on mouse down and cleared on mouse up. Focus gained while it is set waits for the
		/// mouse up before selecting, through isFocusing.
		/// </summary>
		private bool isMouseDown;
		/// <summary>
		/// Marks a focus gain that happened during a mouse press, so that PreviewMouseUp does the
		/// SelectAll once and then clears the mark.
		/// </summary>
		private bool isFocusing;

		public SearchBox2()
		{
			InitializeComponent();
		}
		
		private bool ignoreEvent = true;
		private string searchText = "";
		public event SearchEventHandler SearchClicked;

		public string SearchText
		{
			get { return searchText; }
			set {
				searchText = value;
				textSearch.Text = value;
			}
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			ignoreEvent = false; //ok to handle events now
		}

		private void btnSearch_Click(object sender, RoutedEventArgs e)
		{
			OnSearchClicked(EventArgs.Empty);
		}

		private void OnSearchClicked(EventArgs e)
		{
			// The event arguments are built on every call, but they are raised only when
			// SearchClicked has subscribers.
			var args = new SearchEventArgs(this.SearchText, SearchRecordsetFilter.Everything);
			if (SearchClicked != null)
				SearchClicked(this, args);
		}

		private void textSearch_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
				this.OnSearchClicked(EventArgs.Empty);
		}

		private void btnAdvanced_Click(object sender, RoutedEventArgs e)
		{
			App.Instance.ShowPopupAdvancedSearch(new SearchEventHandler(DoSearch));
		}
		internal void DoSearch(object sender, SearchEventArgs e)
		{
			// OnSearchClicked reads SearchText, which returns the searchText field. The new string
			// is sent only if textSearch_TextChanged has already copied it there.
			this.textSearch.Text = e.SearchString;
			this.OnSearchClicked(EventArgs.Empty);
		}

		private void textSearch_TextChanged(object sender, TextChangedEventArgs e)
		{
			searchText = textSearch.Text;
		}

		private void btnAdvancedSearch2_Click(object sender, RoutedEventArgs e)
		{

		}

		private void btnAdvanced_Click_1(object sender, RoutedEventArgs e)
		{

		}

		private void textSearch_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			((TextBox)sender).SelectAll();
			e.Handled = true;
		}

		private void textSearch_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (this.isMouseDown)
			{
				this.isFocusing = true;
				return;
			}
			((TextBox)sender).SelectAll();
		}

		private void textSearch_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (this.isFocusing)
			{
				((TextBox)sender).SelectAll();
				this.isFocusing = false;
			}
			this.isMouseDown = false;
		}

		private void textSearch_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			this.isMouseDown = true;
		}
	}
}
