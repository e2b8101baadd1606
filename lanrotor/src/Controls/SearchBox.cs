/*
 * Provides a search bar that tells its owner about two things: a search request and a change of
 * record category. A search request comes from the button, from Enter in the text box, or from the
 * advanced-search popup's callback. The category is chosen by radio buttons or set in code. The
 * SearchRecordsetFilter property is the one place where the category is stored, the matching radio
 * is checked and FilterChanged is raised, and every radio handler goes through it. The typed text
 * is copied into a field on each change, so SearchText reads it without touching the text box.
 */
using RENVATRA.Controls;
using LANROTOR;
using LANROTOR.Data;
using LANROTOR.Data.Search;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANROTOR.Controls {
    public sealed partial class SearchBox : UserControl {
        public SearchBox() {
            InitializeComponent();
        }

		public event EventHandler SearchClicked;
		public event EventHandler FilterChanged;

        #region Properties

        /// <summary>
        /// Starts as Everything, so assigning Everything before any other value changes nothing and
        /// raises no event.
        /// </summary>
        SearchRecordsetFilter filter = SearchRecordsetFilter.Everything;
        bool ignoreEvent = true;
        public SearchRecordsetFilter SearchRecordsetFilter {
            get {
                return this.filter;
            }
            set {
                // The field is assigned before a radio is checked, so when that radio's Checked
                // handler calls back into this setter with the same value, the nested call sees no
                // change and returns, and FilterChanged is raised once per real change. A value
                // outside the listed cases still updates the field and raises the event but checks
                // no radio.
                if (this.filter != value) {
                    this.filter = value;
                    this.ignoreEvent = true;
                    switch (value) {
					case SearchRecordsetFilter.Hymns:
                        this.radioHymns.IsChecked = true;
                        break;

					case SearchRecordsetFilter.Elements:
                        this.radioElements.IsChecked = true;
                        break;

                    case SearchRecordsetFilter.Collects:
                        this.radioCollects.IsChecked = true;
                        break;

                    case SearchRecordsetFilter.Propers:
                        this.radioPropers.IsChecked = true;
                        break;

					case SearchRecordsetFilter.Scripture:
						this.radioScripture.IsChecked = true;
						break;
                        
                    case SearchRecordsetFilter.Everything:
                        this.radioEverything.IsChecked = true;
                        break;
                    }
                    this.ignoreEvent = false;
                    this.OnFilterChanged(EventArgs.Empty);
                }
            }
        }
        string searchText = "";
        public string SearchText {
            get {
                return this.searchText;
            }
            set {
                // Setting the text box raises TextChanged, whose handler stores the same text
                // again, so both paths leave the field equal to the box.
                this.searchText = value;
                this.textSearch.Text = value;
            }
        }
        public bool ShowSearchFields {
            get {
                return this.panelSearchFields.Visibility == Visibility.Visible;
            }
            set {
                if (value) {
                    this.panelSearchFields.Visibility = Visibility.Visible;
                } else {
                    // Collapsed rather than Hidden, so the hidden panel gives up its layout space.
                    this.panelSearchFields.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region Event Handlers

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            this.ignoreEvent = false;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e) {
            this.OnSearchClicked(EventArgs.Empty);
        }
        private void OnFilterChanged(EventArgs e) {
            if(this.FilterChanged != null) {
                FilterChanged(this, e);
            }
        }
        private void OnSearchClicked(EventArgs e) {
            if (this.SearchClicked != null) {
                SearchClicked(this, e);
            }
        }
        private void textSearch_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                this.OnSearchClicked(EventArgs.Empty);
            }
        }
        private void btnAdvanced_Click(object sender, RoutedEventArgs e) {
            // The popup calls DoSearch back when the user runs an advanced search from it.
            App.Instance.ShowPopupAdvancedSearch(new SearchEventHandler(this.DoSearch));
        }
        private void DoSearch(object sender, SearchEventArgs e) {
            // The text and category are stored first, so a FilterChanged raised by the category
            // change and the SearchClicked that follows both see the new values.
            this.textSearch.Text = e.SearchString;
            this.SearchRecordsetFilter = e.SearchRecordsetFilter;
            this.OnSearchClicked(EventArgs.Empty);
        }
        private void radioEverything_Checked(object sender, RoutedEventArgs e) {
            this.SearchRecordsetFilter = SearchRecordsetFilter.Everything;
        }
        private void radioHymns_Checked(object sender, RoutedEventArgs e) {
            this.SearchRecordsetFilter = SearchRecordsetFilter.Hymns;
        }
        private void radioElements_Checked(object sender, RoutedEventArgs e) {
            this.SearchRecordsetFilter = SearchRecordsetFilter.Elements;
        }
        private void radioCollects_Checked(object sender, RoutedEventArgs e) {
            this.SearchRecordsetFilter = SearchRecordsetFilter.Collects;
        }
        private void radioPropers_Checked(object sender, RoutedEventArgs e) {
            this.SearchRecordsetFilter = SearchRecordsetFilter.Propers;
        }
        private void radioScripture_Checked(object sender, RoutedEventArgs e) {
            this.SearchRecordsetFilter = SearchRecordsetFilter.Scripture;
        }

        private void textSearch_TextChanged(object sender, TextChangedEventArgs e) {
            this.searchText = this.textSearch.Text;
        }
        #endregion

        private void btnAdvancedSearch2_Click(object sender, RoutedEventArgs e) {
        }

        private bool isMouseDown;
        private bool isFocusing;

        /// <summary>
        /// Focus that arrives during a mouse press only sets a flag, and the select-all waits for
        /// mouse-up so the click's own caret placement does not undo it; focus from the keyboard
        /// selects everything at once.
        /// </summary>
        private void textSearch_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            if(this.isMouseDown) {
                this.isFocusing = true;
            } else {
                this.textSearch.SelectAll();
            }
        }
        private void textSearch_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
            // Only the first mouse-up after a click that gave focus selects all; later clicks
            // inside the focused box place the caret normally.
            if(this.isFocusing) {
                this.textSearch.SelectAll();
                this.isFocusing = false;
            }
            this.isMouseDown = false;
        }
        private void textSearch_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            this.isMouseDown = true;
        }
    }
}
