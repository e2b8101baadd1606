/*
 * Search status control that shows a report line and two combo boxes, one for the record set to
 * search and one for the sort order. Property setters only move the combo selection, and the
 * selection handlers copy it into the backing fields and re-raise it as SearchFilterChanged or
 * SearchSortChanged. The ignore flags start true and are cleared at the end of the constructor, so
 * selection changes made during setup update the fields without raising the public events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LANROTOR.Data.Search;
using LANROTOR.Data;
using System.ComponentModel;

namespace LANROTOR.Controls
{
    /// <summary>
    /// Interaction logic for SearchStatus.xaml
    /// </summary>
    public partial class SearchStatus : System.Windows.Controls.UserControl
    {
        public SearchStatus()
        {
            InitializeComponent();
            comboSearchFilter.ItemsSource = new SearchRecordsetFilter[] { SearchRecordsetFilter.All, SearchRecordsetFilter.Hymns, SearchRecordsetFilter.Media, SearchRecordsetFilter.Scriptures, SearchRecordsetFilter.Songs, SearchRecordsetFilter.Services };
            comboSortFilter.ItemsSource = new SearchSort[] { SearchSort.DateAdded, SearchSort.Artist, SearchSort.Relevance };
            ((App.Preferences as RENVATRA.IO.RenvatraApplicationPreferences)).PropertyChanged += Preferences_PropertyChanged;
            // The field is assigned directly as well as through the setter, so the getter returns
            // the preference value even when setting SelectedItem raises no selection change, as
            // happens when that value is already selected.
            this.SearchFilter = filter = LANROTOR.App.Preferences.SearchFilter;
            this.SearchSort = sort = LANROTOR.App.Preferences.SearchSort;
            // Only from here on do selection changes reach SearchFilterChanged and
            // SearchSortChanged subscribers.
            ignoreFilterChanged = false;
            ignoreSortChanged = false;
        }

        #region Preferences Changed Handlers

        /// <summary>
        /// Keeps the combos in step with preferences changed elsewhere; it goes through the
        /// setters, so it changes the combo selection rather than the fields directly.
        /// </summary>
        void Preferences_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("SearchFilter"))
                this.SearchFilter = LANROTOR.App.Preferences.SearchFilter;
            else if (e.PropertyName.Equals("SearchSort"))
                this.SearchSort = LANROTOR.App.Preferences.SearchSort;
        }

        #endregion
        #region Events

        public event SelectionChangedEventHandler SearchFilterChanged;
        public event SelectionChangedEventHandler SearchSortChanged;
        
        #endregion
        #region Properties (11)

        public SearchRecordsetFilter SearchFilter 
        {
            get
            {
                return filter;
            }

            set
            { 
                comboSearchFilter.SelectedItem = value;
            }
        }
        private SearchRecordsetFilter filter;

        public SearchSort SearchSort 
        {
            get
            {
                return sort;
            }

            set
            { 
                comboSortFilter.SelectedItem = value;
            }
        }
        private SearchSort sort;

        public bool ShowCombos
        {
            get
            {
                // Reports false for Hidden as well as Collapsed, though the setter only ever uses
                // Visible or Collapsed.
                return this.panelCombos.Visibility == Visibility.Visible;
            }
            
            set
            {
                this.panelCombos.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string StatusText
        {
            get
            {
                return textSearchReport.Text;
            }
            set
            {
                textSearchReport.Text = value;
            }
        }

        #endregion
        #region Members (3)

        bool ignoreFilterChanged = true;
        bool ignoreSortChanged = true;

        #endregion

        #region UI Events

        private void comboSearchFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = comboSearchFilter.SelectedItem;
            // A selection that is not a SearchRecordsetFilter, such as null after the selection is
            // cleared, reads back as All; the field is updated before the ignore check so the
            // getter stays current during construction too.
            this.filter = selected is SearchRecordsetFilter ? (SearchRecordsetFilter)selected : SearchRecordsetFilter.All;

            if (this.ignoreFilterChanged)
                return;

            // The combo's own event arguments are passed on unchanged, with this control as
            // sender.
            if (this.SearchFilterChanged != null)
                this.SearchFilterChanged(this, e);
        }

        private void comboSortFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = comboSortFilter.SelectedItem;
            // Non-SearchSort selections fall back to DateAdded.
            this.sort = selected is SearchSort ? (SearchSort)selected : SearchSort.DateAdded;

            if (this.ignoreSortChanged)
                return;

            if (this.SearchSortChanged != null)
                this.SearchSortChanged(this, e);
        }

        #endregion
    }
}
