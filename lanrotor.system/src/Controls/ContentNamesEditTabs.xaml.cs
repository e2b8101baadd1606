using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANROTOR.Data;
using LANROTOR.Data.Packages;
using LANROTOR.Dialogs;
using RENVATRA;

namespace LANROTOR.Controls
{
    /// <summary>
    /// Interaction logic for ContentNamesEditTabs.xaml
    /// </summary>
    public partial class ContentNamesEditTabs : UserControl
    {
        // INSTANCE VARIABLES
        private IPackage package;
        /// <summary>
        /// The package as an IContentPackage, or null when ToContentPackage gives none; every
        /// capability check and the create and delete actions depend on it.
        /// </summary>
        private IContentPackage contentPackage;
        private bool allowsEditingAuthors;
        private bool allowsEditingCopyrights;
        /// <summary>
        /// Starts true, so LoadPackage shows the Create and Delete buttons unless a caller turns
        /// this off or the content package does not allow changing names.
        /// </summary>
        private bool allowsEditingNames = true;
        private bool isReadOnly;
        /// <summary>
        /// The selection as listeners see it: a tab's name, one of the three pseudo-names, or null.
        /// While a pseudo-name is selected it differs from contentNameTabs.SelectedName, which is
        /// then null.
        /// </summary>
        private ContentName selectedName;
        /// <summary>
        /// Set only around changes this control makes to the tabs and radios itself, so the
        /// handlers those changes trigger return early instead of updating selectedName or raising
        /// events again.
        /// </summary>
        private bool ignoreEvents;

        // INSTANCE EVENTS
        public event SelectedNameChangingEventHandler SelectedNameChanging;
        public event EventHandler SelectedNameChanged;

        static ContentNamesEditTabs()
        {
        }

        public ContentNamesEditTabs()
        {
            this.InitializeComponent();
        }

        public bool IsEmpty
        {
            get { return this.contentNameTabs.IsEmpty; }
        }

        public ContentName SelectedName
        {
            get { return this.selectedName; }
            set 
            {
                // the ContentNamesTabs can't be selected non-quietly for these names
                if (value == ContentName.Stanzas || value == ContentName.Authors || value == ContentName.Copyrights)
                {
                    this.SetContentNameQuietly(value);
                    return;
                }
                // Any other name, null included, goes to the tab control; selectedName is updated
                // afterwards in contentNameTabs_SelectedNameChanged, not here.
                this.contentNameTabs.SelectedName = value;
            }
        }

        public int TabCount
        {
            get { return this.contentNameTabs.TabCount; }
        }

        public bool AllowsEditingAuthors
        {
            get { return this.allowsEditingAuthors; }
            set
            {
                // Only a real change touches the radio; turning authors off also unchecks its
                // radio so a hidden radio is not left checked.
                if (this.allowsEditingAuthors != value)
                {
                    this.allowsEditingAuthors = value;
                    this.radioAuthors.Visibility = value?
                        Visibility.Visible:
                        Visibility.Collapsed;
                    if (!value) this.IsAuthorsChecked = false;
                }
            }
        }

        public bool AllowsEditingCopyrights
        {
            get { return this.allowsEditingCopyrights; }
            set
            {
                if (this.allowsEditingCopyrights != value)
                {
                    this.allowsEditingCopyrights = value;
                    this.radioCopyrights.Visibility = value ? 
                        Visibility.Visible : 
                        Visibility.Collapsed;
                    if (!value) this.IsCopyrightsChecked = false;
                }
            }
        }

        public bool AllowsEditingNames
        {
            get { return this.allowsEditingNames; }
            set
            {
                if (this.allowsEditingNames != value)
                {
                    this.allowsEditingNames = value;
                    // The buttons appear here only once a package is loaded. As in LoadPackage,
                    // the content package must also allow changing names.
                    if (value && this.contentPackage != null && this.contentPackage.AllowsChangingContentNames)
                    {
                        this.AddEditNamesButtons();   
                    }
                    else this.RemoveEditNamesButtons();
                }
            }
        }

        public bool IsAuthorsChecked
        {
            get { return this.radioAuthors.IsChecked.Value; }
            set { this.radioAuthors.IsChecked = value; }
        }

        public bool IsCopyrightsChecked
        {
            get { return this.radioCopyrights.IsChecked.Value; }
            set { this.radioCopyrights.IsChecked = value; }
        }

        public bool IsReadOnly
        {
            get { return this.isReadOnly; }
            set
            {
                if (this.isReadOnly != value)
                {
                    this.isReadOnly = value;
                    // Read-only turns off tab reordering and hides every radio and both buttons.
                    // Leaving read-only works out each visibility again from the flags and the
                    // loaded package, because the visibilities in place before read-only are not
                    // stored.
                    this.contentNameTabs.AllowReorder = !value;
                    if (this.isReadOnly)
                    {
                        this.radioAuthors.Visibility = Visibility.Collapsed;
                        this.radioCopyrights.Visibility = Visibility.Collapsed;
                        this.radioStanzas.Visibility = Visibility.Collapsed;
                        this.btnCreate.Visibility = Visibility.Collapsed;
                        this.btnDelete.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.radioAuthors.Visibility = this.allowsEditingAuthors ? Visibility.Visible : Visibility.Collapsed;
                        this.radioCopyrights.Visibility = this.allowsEditingCopyrights ? Visibility.Visible : Visibility.Collapsed;
                        this.radioStanzas.Visibility = this.contentPackage != null && this.contentPackage.AllowsEditingStanzas ?
                            Visibility.Visible :
                            Visibility.Collapsed;
                        if (this.allowsEditingNames && this.contentPackage != null && this.contentPackage.AllowsChangingContentNames)
                        {
                            this.AddEditNamesButtons();
                        }
                        else this.RemoveEditNamesButtons();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the package, works out which radios and buttons show, and reloads the tabs
        /// while keeping the earlier selection where it still applies. For example, with Stanzas
        /// selected and a new package that does not allow editing stanzas, the selection is dropped
        /// and the tabs reload through the one-argument overload.
        /// </summary>
        public void LoadPackage(IPackage package)
        {
            this.package = package;
            this.contentPackage = package.ToContentPackage();
            if (this.contentPackage == null)
            {
                this.AllowsEditingAuthors = false;
                this.AllowsEditingCopyrights = false;
                this.radioStanzas.Visibility = Visibility.Collapsed;
                this.RemoveEditNamesButtons();
            }
            else
            {
                this.AllowsEditingAuthors = this.contentPackage.Authors != null;
                this.AllowsEditingCopyrights = this.contentPackage.Copyrights != null;
                this.radioStanzas.Visibility = this.contentPackage.AllowsEditingStanzas?
                    Visibility.Visible:
                    Visibility.Collapsed;
                if (this.allowsEditingNames && this.contentPackage.AllowsChangingContentNames)
                {
                    this.AddEditNamesButtons();
                }
                else this.RemoveEditNamesButtons();
            }
            // the name may have changed; we have to restore this selection
            ContentName cachedName = this.SelectedName;
            // A pseudo-name whose tab is now hidden is dropped rather than restored.
            if ((cachedName == ContentName.Authors && !this.allowsEditingAuthors) || (cachedName == ContentName.Copyrights && !this.allowsEditingCopyrights) ||
                (cachedName == ContentName.Stanzas && (this.contentPackage == null || !this.contentPackage.AllowsEditingStanzas)))
            {
                cachedName = null;
                // The field is cleared directly, so no change event is raised for the dropped
                // pseudo-name.
                this.selectedName = null;
            }
            if (cachedName == ContentName.Authors || cachedName == ContentName.Copyrights || cachedName == ContentName.Stanzas)
            {
                // The tabs load with no selection, the null second argument, so the pseudo-name
                // stays the only selection; SetContentNameQuietly then checks its radio again and
                // raises the change events with the same old and new name.
                this.contentNameTabs.LoadPackage(package, null);
                this.SetContentNameQuietly(cachedName);
            }
            else this.contentNameTabs.LoadPackage(package);
        }

        private void AddEditNamesButtons()
        {
            this.btnCreate.Visibility = Visibility.Visible;
            this.btnDelete.Visibility = Visibility.Visible;
        }

        private void RemoveEditNamesButtons()
        {
            this.btnCreate.Visibility = Visibility.Collapsed;
            this.btnDelete.Visibility = Visibility.Collapsed;
        }

        private void contentNameTabs_SelectedNameChanged(object sender, EventArgs e)
        {
            // This runs before the ignoreEvents check, so Delete is also disabled when
            // SetContentNameQuietly clears the tabs for a pseudo-name; Delete therefore acts only
            // on a real tab name.
            this.btnDelete.IsEnabled = this.contentNameTabs.SelectedName != null;
            if (this.ignoreEvents) return;
            this.selectedName = this.contentNameTabs.SelectedName;
            // A real tab choice replaces any pseudo-name, so all three radios are unchecked and
            // the Delete tooltip names the chosen content.
            if (this.selectedName != null)
            {
                this.radioAuthors.IsChecked = false;
                this.radioCopyrights.IsChecked = false;
                this.radioStanzas.IsChecked = false;
                this.btnDelete.ToolTip = "Delete " + this.selectedName.Name;
            }
            this.OnSelectedNameChanged(e);
        }

        private void contentNameTabs_SelectedNameChanging(object sender, SelectedNameChangingEventArgs e)
        {
            if (this.ignoreEvents) return;
            // Listeners see this control's own previous selection, which can be a pseudo-name, not
            // the tab control's; a cancel is passed back so the tabs keep their current tab.
            SelectedNameChangingEventArgs temp = new SelectedNameChangingEventArgs(this.selectedName, e.NewName);
            this.OnSelectedNameChanging(temp);
            if (temp.Cancel) e.Cancel = true;
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until LoadPackage has given a content package.
            if (this.contentPackage == null) return;
            AddContentNameDialog dialog = new AddContentNameDialog(this.contentPackage.AttachedModule, this.contentPackage);
            dialog.Owner = Window.GetWindow(this);
            // we call refresh on the content names
            if (dialog.ShowDialog().Value)
            {
                // The tabs are refreshed first so the new name already has a tab when it is
                // selected.
                this.contentNameTabs.Refresh();
                this.SelectedName = dialog.NewContentName;
            }
        }
        
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.package == null || this.contentPackage == null) return;
            ContentName cn = this.SelectedName;
            if (cn == null) return;
            MessageBoxResult result = MessageBox.Show("The content called \"" + cn.Name + "\" will be deleted permanently.", "Lutheran Service Builder", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.Cancel);
            if (result == MessageBoxResult.OK)
            {
                // find the proper select to set after the item is deleted
                IList<ContentName> all = this.package.QueryContentNames();
                // The neighbour is picked before RemoveContent, while the name is still in the
                // list: the previous name, or the next one when the first is deleted, or null when
                // it was the only name. With names A, B, C, deleting B selects A and deleting A
                // selects B.
                int index = all.IndexOf(cn);
                ContentName newSelect;
                if (index > 0)
                {
                    newSelect = all[index - 1];
                }
                else if (all.Count > 1)
                {
                    newSelect = all[index + 1];
                }
                else newSelect = null;
                // The refresh comes after removal so the deleted tab is gone before the new
                // selection is set.
                this.contentPackage.RemoveContent(cn);
                this.contentNameTabs.Refresh();
                // now set selected again!
                this.SelectedName = newSelect;
                // default to something .. better to default to authors or copyrights
                if (newSelect == null)
                {
                    if (this.allowsEditingAuthors) this.radioAuthors.IsChecked = true;
                    else if (this.allowsEditingCopyrights) this.radioCopyrights.IsChecked = true;
                }
            }
        }

        private void OnSelectedNameChanged(EventArgs e)
        {
            // Listeners always get EventArgs.Empty, whatever e holds.
            if (this.SelectedNameChanged != null) this.SelectedNameChanged(this, EventArgs.Empty);
        }

        private void OnSelectedNameChanging(SelectedNameChangingEventArgs e)
        {
            if (this.SelectedNameChanging != null) this.SelectedNameChanging(this, e);
        }

        /// <summary>
        /// Each pseudo-name radio goes through SetContentNameQuietly, so listeners can cancel it
        /// like a tab change.
        /// </summary>
        private void radioAuthors_Checked(object sender, RoutedEventArgs e)
        {
            this.SetContentNameQuietly(ContentName.Authors);
        }

        private void radioCopyrights_Checked(object sender, RoutedEventArgs e)
        {
            this.SetContentNameQuietly(ContentName.Copyrights);
        }

        private void radioStanzas_Checked(object sender, RoutedEventArgs e)
        {
            this.SetContentNameQuietly(ContentName.Stanzas);
        }

        /// <summary>
        /// Selects a pseudo-name, which has no tab. It raises SelectedNameChanging first, then
        /// clears the tab selection with ignoreEvents set so the tab handlers neither overwrite
        /// selectedName nor raise events, then stores the name, sets the radios to match and raises
        /// SelectedNameChanged.
        /// </summary>
        private void SetContentNameQuietly(ContentName selectedName)
        {
            // Returns at once during a change this control is making, which keeps radio Checked
            // handlers from re-entering while the radios are reset.
            if (this.ignoreEvents) return;
            // Listeners may cancel. In that case the tabs do not change and the radios are set
            // back to the current selection.
            SelectedNameChangingEventArgs temp = new SelectedNameChangingEventArgs(this.selectedName, selectedName);
            this.OnSelectedNameChanging(temp);
            if (temp.Cancel)
            {
                // ignoreEvents is held while the radios are reset so their Checked handlers do not
                // start a new selection.
                this.ignoreEvents = true;
                this.radioAuthors.IsChecked = this.selectedName == ContentName.Authors;
                this.radioCopyrights.IsChecked = this.selectedName == ContentName.Copyrights;
                this.radioStanzas.IsChecked = this.selectedName == ContentName.Stanzas;
                this.ignoreEvents = false;
                return;
            }

            this.ignoreEvents = true;
            this.contentNameTabs.SelectedName = null;
            this.ignoreEvents = false;
            // The field is set before the radios, so anything that reads SelectedName during their
            // events sees the new name.
            this.selectedName = selectedName;
            this.radioAuthors.IsChecked = selectedName == ContentName.Authors;
            this.radioCopyrights.IsChecked = selectedName == ContentName.Copyrights;
            this.radioStanzas.IsChecked = selectedName == ContentName.Stanzas;
            this.OnSelectedNameChanged(EventArgs.Empty);
        }

        private void contentNameTabs_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MessageBox.Show(this.selectedName == null ? "null" : this.selectedName.Name);
        }
    }
}
