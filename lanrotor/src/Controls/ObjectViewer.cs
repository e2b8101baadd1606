using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LANROTOR.Data;
using LANROTOR.Data.Search;
using RENVATRA.Controls;

namespace LANROTOR.Controls
{
	/// <summary>
	/// Shows the text of one object (a package, an element, a search result) as a document. A
	/// hyperlink in the text is a cross reference: clicking it asks for a search on its text. A
	/// holiday result is shown as its HolidayLinks above the document; clicking one of them raises
	/// CrossReferenceLinkClicked2 with that link's result.
	/// IsXamlVisible tells whether a document is shown, which is when copy, print and save
	/// have something to act on.
	/// </summary>
	public class ObjectViewer : UserControl
	{
		private static readonly DependencyPropertyKey IsXamlVisiblePropertyKey =
			DependencyProperty.RegisterReadOnly("IsXamlVisible", typeof(bool), typeof(ObjectViewer),
				new PropertyMetadata(false, OnIsXamlVisibleChanged));
		public static readonly DependencyProperty IsXamlVisibleProperty = IsXamlVisiblePropertyKey.DependencyProperty;

		private readonly XdmlViewer viewer = new XdmlViewer();
		private readonly HolidayLinks holidayLinks = new HolidayLinks { Visibility = Visibility.Collapsed };
		private IContent content;
		private ISearchResult searchResult;

		public event EventHandler ObjectSelected;
		public event SearchEventHandler CrossReferenceLinkClicked;
		public event CrossReferenceLinkEventHandler CrossReferenceLinkClicked2;
		public event DependencyPropertyChangedEventHandler IsXamlVisibleChanged;

		public ObjectViewer()
		{
			var panel = new DockPanel();
			DockPanel.SetDock(this.holidayLinks, Dock.Top);
			panel.Children.Add(this.holidayLinks);
			panel.Children.Add(this.viewer);
			this.Content = panel;
			this.holidayLinks.CrossReferenceLinkClicked += (sender, e) => { if (this.CrossReferenceLinkClicked2 != null) this.CrossReferenceLinkClicked2(this, e); };
			this.viewer.AddHandler(Hyperlink.ClickEvent, new RoutedEventHandler(hyperlink_Click));
		}

		public bool IsXamlVisible
		{
			get { return (bool)GetValue(IsXamlVisibleProperty); }
			private set { SetValue(IsXamlVisiblePropertyKey, value); }
		}

		/// <summary>
		/// The object shown; null clears the viewer.
		/// </summary>
		public IContent Object
		{
			get { return this.content; }
			set
			{
				this.content = value;
				if (value == null)
				{
					this.viewer.Clear();
					this.IsXamlVisible = false;
				}
				else
				{
					this.viewer.LoadXdmlPackage(value.ToXamlPackage());
					this.IsXamlVisible = true;
				}
				if (this.ObjectSelected != null)
					this.ObjectSelected(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// A search result, shown through its package; a holiday result, which has none, through
		/// its links.
		/// </summary>
		public ISearchResult SearchResult
		{
			get { return this.searchResult; }
			set
			{
				this.searchResult = value;
				this.Object = value == null || value.Package == null ? null : new LiturgyElementPackageEx(value.Package);
				var holidayResult = value as HolidayInstanceSearchResult;
				if (holidayResult != null)
					this.holidayLinks.HolidayInstance = holidayResult.HolidayInstance;
				this.holidayLinks.Visibility = holidayResult != null ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		private void hyperlink_Click(object sender, RoutedEventArgs e)
		{
			var link = e.OriginalSource as Hyperlink;
			if (link == null || this.CrossReferenceLinkClicked == null)
				return;
			string text = new TextRange(link.ContentStart, link.ContentEnd).Text;
			this.CrossReferenceLinkClicked(this, new SearchEventArgs(text, SearchRecordsetFilter.None));
			e.Handled = true;
		}

		private static void OnIsXamlVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var viewer = (ObjectViewer)d;
			if (viewer.IsXamlVisibleChanged != null)
				viewer.IsXamlVisibleChanged(viewer, e);
		}
	}
}
