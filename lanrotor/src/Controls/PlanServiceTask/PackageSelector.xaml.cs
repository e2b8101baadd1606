/*
 * A WPF control lets the user pick a package or element for a service, listing candidates in one
 * result tree under five radio-button tabs: elements, suggestions, search, browse and rites. Mode
 * switches between adding an element and editing a chosen ServiceElement, and each mode remembers
 * its own current tab through the private SearchMode property. Choosing a tab runs ShowSearchMode
 * and a Show method, which either puts a cached node collection into the tree or calls
 * treeResults.DoSearch; treeResults_Search, handling the tree's search event, then builds the
 * nodes for the current tab and keeps them in that tab's cache. Selecting a node sets
 * SelectedObject and raises ObjectSelected, while a double-click or the context menu item raises
 * ObjectDoubleClicked. For reading elements, a free-text box is parsed into a new reading package
 * on the element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RENVATRA;
using static RENVATRA.AppUtilities;
using RENVATRA.Controls;
using RENVATRA.Data;
using LANROTOR.Data;
using LANROTOR.Data.Indexing;
using LANROTOR.Data.Search;
using LANROTOR.Data.Packages;

namespace LANROTOR.Controls.PlanServiceTask {
    public sealed partial class PackageSelector : System.Windows.Controls.UserControl {
        
        public event EventHandler ObjectSelected;
        public event EventHandler ObjectDoubleClicked;
        /// <summary>
        /// Tab remembered while in add mode; it starts at the enum's default value. The edit-mode
        /// tab below starts at Suggestions, and the SearchMode property picks between the two by
        /// mode.
        /// </summary>
        private SearchMode _searchModeForAddMode;
        private SearchMode _searchModeForEditMode = SearchMode.Suggestions;
        private bool showElementsTab = true;
        private bool showSuggestionsTab;
        private bool showSearchTab = true;
        private bool showBrowseTab = true;
        private bool showRitesTab = true;
        private EditServiceTaskMode mode = EditServiceTaskMode.AddElement;
        private ServiceElement selectedElement;
        private ServiceElementEditorType editorType;
        /// <summary>
        /// Per-tab caches filled by treeResults_Search; a null cache makes the matching Show method
        /// run a fresh search instead of reusing nodes. The suggestions and browse caches are
        /// cleared when the element changes, and the browse cache also when the mode changes.
        /// </summary>
        private ITreeNodeCollection elementsNodes = null;
        private ITreeNodeCollection suggestionsNodes = null;
        private ITreeNodeCollection searchNodes = null;
        private ITreeNodeCollection browseNodes = null;
        private ITreeNodeCollection ritesNodes = null;
        /// <summary>
        /// Full hymn and collect trees, built once by GetAllHymns and GetAllCollects and never
        /// cleared, so every later browse reuses them without touching the progress bar.
        /// </summary>
        private TreeNodeCollection allHymns = null;
        private TreeNodeCollection allCollects = null;
        private SearchResultCollection searchResults = new SearchResultCollection();
        private object selectedObject = null;
        /// <summary>
        /// Set while the code itself writes to textOther, so that textOther_TextChanged skips
        /// CreateReading and leaves the element's selected package unchanged.
        /// </summary>
        private bool ignoreTextChange = false;
        
        public PackageSelector() {
            this.InitializeComponent();
            // Starts on the results panel; OnInitialized then selects the elements tab.
            togglePanel.ShowElement(panelResults);
			App.Preferences.PropertyChanged += new PropertyChangedEventHandler(Preferences_PropertyChanged);
        }
        
        public EditServiceTaskMode Mode {
            get {
                return mode;
            }
            // Runs only on a real change. The browse cache is dropped because what it holds
            // depends on the mode. Add mode forgets the element and shows every tab but
            // suggestions; edit mode shows suggestions and hides elements and rites, and
            // ConfigureForElement decides the browse tab. ShowSearchMode then redisplays the tab
            // remembered for the new mode.
            set {
                if (mode != value) {
                    browseNodes = null;
                    mode = value;
                    if (mode == EditServiceTaskMode.AddElement) {
                        selectedElement = null;
                        ShowElementsTab = true;
                        ShowSuggestionsTab = false;
                        ShowBrowseTab = true;
                        ShowRitesTab = true;
                    } else {
                        ShowElementsTab = false;
                        ShowSuggestionsTab = true;
                        ShowRitesTab = false;
                        ConfigureForElement();
                    } // else
                    ShowSearchMode();
                } // if
            } // set
        } // Mode
        
        public object SelectedObject {
            get {
                return selectedObject;
            }
            // The comparison is by reference because the property is typed object.
            // treeResults_AfterSelect wraps packages in a new LiturgyElementPackage on every
            // selection, so selecting the same package node twice still raises ObjectSelected both
            // times.
            set {
                if (selectedObject != value) {
                    selectedObject = value;
                    if (ObjectSelected != null) {
                        ObjectSelected(this, EventArgs.Empty);
                    } // if
                } // if
            } // set
        } // SelectedObject
        
        public ServiceElement ServiceElement {
            get {
                return selectedElement;
            }
            set {
                // A new element invalidates the suggestion and browse caches, since both are built
                // from the element and its editor type. GetEditorType is called on value, so a
                // null element cannot be assigned here.
                if (selectedElement != value) {
                    selectedElement = value;
                    suggestionsNodes = null;
                    browseNodes = null;
                    editorType = value.GetEditorType();
					if (editorType == ServiceElementEditorType.Reading) {
						// The box is cleared under the guard so that clearing it does not rebuild
						// the element's reading package.
						ignoreTextChange = true;
						textOther.SetText("");
						ignoreTextChange = false;
						LiturgyElementPackage pkg = selectedElement.SelectedPackage;
						// The passage is loaded into the box only when SelectedPackageIndex is
						// negative and the selected package wraps a ReadingPackage. This second
						// SetText runs without the ignoreTextChange guard.
						if (selectedElement.SelectedPackageIndex < 0 && pkg != null) {
							if (pkg.Package is ReadingPackage readingPackage) {
								textOther.SetText(readingPackage.Pericope.WellFormatedPassage);
							} // if
						} // if
					} // if
					// Reconfigures the reading group and browse tab for the new element before the
					// current tab is redisplayed.
					ConfigureForElement();
                    ShowSearchMode();
                } // if
            } // set
        } // ServiceElement
        
        public bool ShowElementsTab {
            get {
                return showElementsTab;
            }
            // Each Show…Tab setter only stores the flag and collapses or shows its radio button;
            // it does not change the current tab.
            set {
                showElementsTab = value;
                radioElements.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        } // ShowElementsTab
        
        public bool ShowSuggestionsTab {
            get {
                return showSuggestionsTab;
            }
            set {
                showSuggestionsTab = value;
                radioSuggestions.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        } // ShowSuggestionsTab
        
        public bool ShowSearchTab {
            get {
                return showSearchTab;
            }
            set {
                showSearchTab = value;
                radioSearch.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        } // ShowSearchTab
        
        public bool ShowBrowseTab {
            get {
                return showBrowseTab;
            }
            set {
                showBrowseTab = value;
                radioBrowse.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        } // ShowBrowseTab
        
        public bool ShowRitesTab {
            get {
                return showRitesTab;
            }
            set {
                showRitesTab = value;
                radioRites.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        } // ShowRitesTab
        
        /// <summary>
        /// Setting SearchMode may already redisplay the tab through ShowSearchMode; afterwards the
        /// cached nodes are shown, or a search is started when none exist yet. The null check on
        /// treeResults covers calls made before the named controls exist.
        /// </summary>
        public void ShowElements() {
            SearchMode = SearchMode.Elements;
            if (elementsNodes is null) {
                if (treeResults != null) {
                    treeResults.DoSearch();
                } // if
            } else {
                treeResults.Nodes = elementsNodes;
            } // else
        } // ShowElements
        
        public void ShowSuggestions() {
            SearchMode = SearchMode.Suggestions;
            if (suggestionsNodes is null) {
                if (treeResults != null) {
                    treeResults.DoSearch();
                } // if
            } else {
                treeResults.Nodes = suggestionsNodes;
            } // else
        } // ShowSuggestions
        
        /// <summary>
        /// Search never runs here; the tree just shows the last search result, which is null until
        /// the first search. searchBox_SearchClicked and Search call DoSearch afterwards.
        /// </summary>
        public void ShowSearch() {
            SearchMode = SearchMode.Search;
            treeResults.Nodes = searchNodes;
        } // ShowSearch
        
        /// <summary>
        /// In edit mode a cached browse tree is reused. Otherwise the tree is built through
        /// DoSearch. In add mode the liturgy drop-down is refilled from the modules on every call.
        /// </summary>
        public void ShowBrowse() {
            SearchMode = SearchMode.Browse;
            if (mode != EditServiceTaskMode.AddElement) {
                if (browseNodes is null) {
                    if (treeResults != null) {
                        treeResults.DoSearch();
                    } // if
                } else {
                    // The early return skips nothing here; the cached browse tree is reused as-is.
                    treeResults.Nodes = browseNodes;
                    return;
                } // else
            } else {
                // In add mode there is no browse tree; ShowSearchMode shows panelFindInLiturgy,
                // and the drop-down is rebuilt from the current modules.
                ResetLiturgies(comboLiturgy.Items);
            } // else
        } // ShowBrowse
        
        public void ShowRites() {
            SearchMode = SearchMode.Rites;
            if (ritesNodes is null) {
                if (treeResults != null) {
                    treeResults.DoSearch();
                } // if
            } else {
                treeResults.Nodes = ritesNodes;
            } // else
        } // ShowRites
        
        /// <summary>
        /// The text must be put into searchBox first, because GetSearchResultsForEditMode reads
        /// searchBox.SearchText during DoSearch. Switching SearchMode to Search only shows the
        /// results panel; DoSearch then fills the tree.
        /// </summary>
        public void Search(string searchText, SearchRecordsetFilter searchFilter) {
            searchBox.SearchText = searchText;
            SearchMode = SearchMode.Search;
            treeResults.DoSearch();
        } // Search
        
        /// <summary>
        /// Opens on the elements tab once the XAML has been loaded.
        /// </summary>
        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            ShowElements();
        } // OnInitialized
        
        /// <summary>
        /// Reads and writes the tab of the current mode. For example, after browsing in add mode
        /// and switching to edit mode, this returns Suggestions until edit mode picks another tab,
        /// and Browse comes back on returning to add mode.
        /// </summary>
        private SearchMode SearchMode {
            get {
                if (mode == EditServiceTaskMode.AddElement) {
                    return _searchModeForAddMode;
                } else {
                    return _searchModeForEditMode;
                }
            }
            set {
                // The equality guard stops endless recursion: ShowSearchMode calls the Show
                // methods, which set SearchMode again to the same value.
                if (SearchMode != value) {
                    if (mode == EditServiceTaskMode.AddElement) {
                        _searchModeForAddMode = value;
                    } else {
                        _searchModeForEditMode = value;
                    }
                    ShowSearchMode();
                }
            }
        }
        
        /// <summary>
        /// Shows the panel for the current tab, checks its radio button and loads its nodes.
        /// Setting IsChecked can also raise the radio's Checked handler, which calls the same Show
        /// method again.
        /// </summary>
        private void ShowSearchMode() {
            // Before InitializeComponent the named controls are still null, so nothing is shown
            // yet.
            if (togglePanel is null) {
                return;
            } // if
            switch (SearchMode) {
                case SearchMode.Elements:
                    togglePanel.ShowElement(panelResults);
                    radioElements.IsChecked = true;
                    ShowElements();
                    break;
                case SearchMode.Suggestions:
                    togglePanel.ShowElement(panelResults);
                    radioSuggestions.IsChecked = true;
                    ShowSuggestions();
                    break;
                case SearchMode.Search:
                    togglePanel.ShowElement(panelResults);
                    radioSearch.IsChecked = true;
                    // The Search tab loads nothing here; results appear only after a search is
                    // run.
                    break;
                case SearchMode.Browse:
                    // Browse uses the liturgy outline panel in add mode and the result tree in
                    // edit mode.
                    if (mode == EditServiceTaskMode.AddElement) {
                        togglePanel.ShowElement(panelFindInLiturgy);
                    } else {
                        togglePanel.ShowElement(panelResults);
                    }
                    radioBrowse.IsChecked = true;
                    ShowBrowse();
                    break;
                case SearchMode.Rites:
                    togglePanel.ShowElement(panelResults);
                    radioRites.IsChecked = true;
                    ShowRites();
                    break;
            } // switch
        } // ShowSearchMode
        
        private void Preferences_PropertyChanged(object sender, PropertyChangedEventArgs e) {
        } // Preferences_PropertyChanged
        
        private void radioElements_Checked(object sender, RoutedEventArgs e) {
            ShowElements();
        } // radioElements_Checked
        
        private void radioSuggestions_Checked(object sender, RoutedEventArgs e) {
            ShowSuggestions();
        } // radioSuggestions_Checked
        
        private void radioSearch_Checked(object sender, RoutedEventArgs e) {
            ShowSearch();
        } // radioSearch_Checked
        
        private void radioBrowse_Checked(object sender, RoutedEventArgs e) {
            ShowBrowse();
        } // radioBrowse_Checked
        
        private void radioRites_Checked(object sender, RoutedEventArgs e) {
            ShowRites();
        } // radioRites_Checked
        
        /// <summary>
        /// Search result nodes become a package named after the result's title, or null when the
        /// result has no package. Other nodes carrying a package in Tag are named by the node's
        /// text, and any other Tag is passed on unchanged.
        /// </summary>
        private void treeResults_AfterSelect(object sender, EventArgs e) {
            ITreeNode node = treeResults.SelectedNode;
            if (node is null) {
                return;
            } // if
            if (node is SearchResultNode) {
                IPackage package = null;
                SearchResultNode resultNode = (SearchResultNode)node;
                ISearchResult searchResult = resultNode.Result;
                if (searchResult != null) {
                    package = searchResult.Package;
                }
                SelectedObject = (package is null) ? null : new LiturgyElementPackage(searchResult.Title, package);
            } else if (node.Tag is IPackage package) {
                SelectedObject = new LiturgyElementPackage(node.Text, package);
            } else {
                SelectedObject = node.Tag;
            } // else
        } // treeResults_AfterSelect
        
        /// <summary>
        /// The outline's selected node itself, not its Tag, becomes the selection.
        /// </summary>
        private void serviceOutline_AfterSelect(object sender, EventArgs e) {
            SelectedObject = serviceOutline.SelectedNode;
        } // serviceOutline_AfterSelect
        
        /// <summary>
        /// Rebuilds the liturgy drop-down as one menu per module with up to three submenus, for its
        /// Liturgies, Rites and Services tables. Each submenu is added only when its table yields
        /// nodes, and a module only when it has at least one submenu; Tag keeps the module or
        /// recordset behind each item.
        /// </summary>
        private void ResetLiturgies(ItemCollection collection) {
            collection.Clear();
            foreach (IModule module in Globals.Modules) {
                MenuItem moduleItem = new MenuItem();
                moduleItem.Header = module.Name;
                moduleItem.Tag = module;
                if (module.ContainsTable<Liturgies>()) {
                    IModuleRecordset recordset = module.GetTable<Liturgies>();
                    MenuItem recordsetItem = new MenuItem();
                    recordsetItem.Header = recordset.Name;
                    recordsetItem.Tag = recordset;
                    ITreeNodeCollection nodes = recordset.ToNodes();
                    if (nodes.Count > 0) {
                        Globals.CopyNodesToMenuItemsRecursive(nodes, recordsetItem.Items);
                        moduleItem.Items.Add(recordsetItem);
                    }
                } // if
                if (module.ContainsTable<Rites>()) {
                    IModuleRecordset recordset = module.GetTable<Rites>();
                    MenuItem recordsetItem = new MenuItem();
                    recordsetItem.Header = recordset.Name;
                    recordsetItem.Tag = recordset;
                    ITreeNodeCollection nodes = recordset.ToNodes();
                    if (nodes.Count > 0) {
                        Globals.CopyNodesToMenuItemsRecursive(nodes, recordsetItem.Items);
                        moduleItem.Items.Add(recordsetItem);
                    }
                } // if
                if (module.ContainsTable<Services>()) {
                    IModuleRecordset recordset = module.GetTable<Services>();
                    MenuItem recordsetItem = new MenuItem();
                    recordsetItem.Header = recordset.Name;
                    recordsetItem.Tag = recordset;
                    ITreeNodeCollection nodes = recordset.ToNodes();
                    if (nodes.Count > 0) {
                        Globals.CopyNodesToMenuItemsRecursive(nodes, recordsetItem.Items);
                        moduleItem.Items.Add(recordsetItem);
                    }
                } // if
                if (moduleItem.Items.Count > 0) {
                    collection.Add(moduleItem);
                }
            } // foreach
        } // ResetLiturgies
        
        /// <summary>
        /// Does nothing without an element. Only reading elements show the free-text reading group,
        /// and the browse tab appears only for hymn or collect elements, the two types GetAllHymns
        /// and GetAllCollects can list.
        /// </summary>
        private void ConfigureForElement() {
            if (selectedElement != null) {
                if (selectedElement.FunctionalType.Equals(LiturgyElementTypes.Reading)) {
                    groupOtherReading.Visibility = Visibility.Visible;
                } else {
                    groupOtherReading.Visibility = Visibility.Collapsed;
                }
                ShowBrowseTab = selectedElement.FunctionalType.Equals(LiturgyElementTypes.Hymn) || 
                    selectedElement.FunctionalType.Equals(LiturgyElementTypes.Collect);
            } // if
        } // ConfigureForElement
        
        /// <summary>
        /// Builds the nodes for the current tab, stores them in that tab's cache and hands them to
        /// the tree through e.NewNodes. The event args also serve as the progress reporter for the
        /// long builds.
        /// </summary>
        private void treeResults_Search(object sender, ResultTreeSearchEventArgs e) {
            IProgress progress = e;
            switch (SearchMode) {
                case SearchMode.Elements:
                    elementsNodes = GetCommonElements(progress);
                    e.NewNodes = elementsNodes;
                    break;
                case SearchMode.Suggestions:
                    suggestionsNodes = GetSuggestions(progress);
                    e.NewNodes = suggestionsNodes;
                    break;
                case SearchMode.Search:
                    searchNodes = GetSearchResultsForEditMode(progress);
                    e.NewNodes = searchNodes;
                    break;
                case SearchMode.Browse:
                    // Browse is built only in edit mode, and only for hymn or collect editors. In
                    // any other case the tree gets whatever browseNodes already holds, which may
                    // be null.
                    if (mode != EditServiceTaskMode.AddElement) {
                        if (editorType == ServiceElementEditorType.Hymn) {
                            browseNodes = GetAllHymns(progress);
                        } else if (editorType == ServiceElementEditorType.Collect) {
                            browseNodes = GetAllCollects(progress);
                        }
                    } // if
                    e.NewNodes = browseNodes;
                    break;
                case SearchMode.Rites:
                    ritesNodes = GetRites(progress);
                    e.NewNodes = ritesNodes;
                    break;
            } // switch
        } // treeResults_Search
        
        /// <summary>
        /// ShowSearch switches the tab first, so the DoSearch that follows reaches the Search
        /// branch of treeResults_Search.
        /// </summary>
        private void searchBox_SearchClicked(object sender, SearchEventArgs e) {
            ShowSearch();
            treeResults.DoSearch();
        } // searchBox_SearchClicked
        
        /// <summary>
        /// Keeps the result set in the searchResults field and turns it into tree nodes. Any
        /// exception is logged and null is returned, which leaves the tree with no nodes.
        /// </summary>
        private ITreeNodeCollection GetSearchResultsForEditMode(IProgress e) {
            try {
                SearchCommand cmd = new SearchCommand(searchBox.SearchText);
                searchResults = cmd.Execute();
                return searchResults.CreateNodes();
            } catch (Exception ex) {
                AppLog.WriteLine("PackageSelector.DoSearch: " + ex.Message);
            }
            return null;
        } // GetSearchResultsForEditMode
        
        /// <summary>
        /// Builds groups of suggestions for the selected element; each group is a non-selectable
        /// heading added only when it has children, and with no element the collection is empty.
        /// The first group lists the element's own suggested packages, with the package stored in
        /// Tag.
        /// </summary>
        private ITreeNodeCollection GetSuggestions(IProgress e) {
            TreeNodeCollection nodes = new TreeNodeCollection();
            if (selectedElement is null) {
                return nodes;
            } // if
            TreeNode node = null;
            node = new TreeNode("Default " + selectedElement.Name);
            node.IsSelectable = false;
            foreach (LiturgyElementPackage suggested in selectedElement.SuggestedPackages) {
                TreeNode child = new TreeNode();
                child.Text = suggested.Name;
                child.Tag = suggested.Package;
                node.Nodes.Add(child);
            } // foreach
            if (node.Nodes.Count > 0) {
                nodes.Add(node);
            } // if
            // Only hymn editors get the day's hymns: the lectionary index for the service date
            // picks the suggestions of the service's holiday, split into three groups by
            // suggestion type. This needs both an owning service and a holiday.
            if (editorType == ServiceElementEditorType.Hymn) {
                Service service = selectedElement.Owner;
                if (service != null) {
                    Holiday holiday = service.Holiday;
                    if (holiday != null) {
                        int index = holiday.Lectionary.GetIndexForDate(service.Date);
                        List<Suggestion> suggestions = null;
                        suggestions = holiday.GetSuggestions(index, SuggestionType.HymnOfTheDay);
                        node = new TreeNode("Hymn of the day");
                        node.IsSelectable = false;
                        foreach (Suggestion suggestion in suggestions) {
                            node.Nodes.AddUsingPath(new TreeNode(new HymnPackageLink(suggestion.Hymn)), string.Empty);
                        } // foreach
                        if (node.Nodes.Count > 0) {
                            nodes.Add(node);
                        } // if
                        suggestions = holiday.GetSuggestions(index, SuggestionType.OtherHymnForDay);
                        node = new TreeNode("Hymns for the readings");
                        node.IsSelectable = false;
                        foreach (Suggestion suggestion in suggestions) {
                            node.Nodes.AddUsingPath(new TreeNode(new HymnPackageLink(suggestion.Hymn)), string.Empty);
                        } // foreach
                        if (node.Nodes.Count > 0) {
                            nodes.Add(node);
                        } // if
                        suggestions = holiday.GetSuggestions(index, SuggestionType.OtherSuggested);
                        node = new TreeNode("Other suggested hymns");
                        node.IsSelectable = false;
                        foreach (Suggestion suggestion in suggestions) {
                            node.Nodes.AddUsingPath(new TreeNode(new HymnPackageLink(suggestion.Hymn)), string.Empty);
                        } // foreach
                        if (node.Nodes.Count > 0) {
                            nodes.Add(node);
                        } // if
                    } // if
                } // if
            } // if
            // With a shared role, the catalogue is searched for the role name and only results
            // matching in the SharedRole field are kept. Packages already among the element's
            // suggestions are skipped so they are not listed twice.
            SharedRole sharedRole = selectedElement.SharedRole;
            if (sharedRole != null && sharedRole != SharedRole.Empty) {
                if (selectedElement.Type == LiturgyElementTypes.SharedRole) {
                    node = new TreeNode("Choose a " + sharedRole.Name);
                } else {
                    node = new TreeNode("Similar");
                }
                node.IsSelectable = false;
                SearchCommand search = new SearchCommand(sharedRole.Name);
                // This local collection hides the searchResults field, so the Search tab's stored
                // results stay unchanged.
                SearchResultCollection searchResults = search.Execute();
                for (int index = 0; index < searchResults.Count; index++) {
                    ObjectSearchResult searchResult = searchResults[index] as ObjectSearchResult;
                    if (searchResult != null) {
                        bool sharedRoleIsHit = false;
                        List<iHit> hits = searchResult.AllHits;
                        for (int j = 0; j < hits.Count; j++) {
                            if (hits[j].Field.Equals("SharedRole")) {
                                sharedRoleIsHit = true;
                                break;
                            } // if
                        } // for
                        if (sharedRoleIsHit) {
                            IPackage package = searchResult.Package;
                            if (!selectedElement.SuggestedPackages.Contains(package)) {
                                TreeNode n = new TreeNode();
                                // Labels show the package and the record it came from, for example
                                // a package printing as "A" from record "B" reads "A (B)".
                                n.Text = package.ToString() + " (" + searchResult.Record.Name + ")";
                                n.Tag = searchResult.Package;
                                node.Nodes.Add(n);
                            } // if
                        } // if
                    } // if
                } // for
                if (node.Nodes.Count > 0) {
                    nodes.Add(node);
                } // if
            } // if
            return nodes;
        } // GetSuggestions
        
        /// <summary>
        /// One non-selectable group per hymnal, named "Rites in" plus the hymnal name, added only
        /// when that hymnal has rites.
        /// </summary>
        private ITreeNodeCollection GetRites(IProgress progress) {
            ITreeNodeCollection nodes = new TreeNodeCollection();
            foreach (Hymnal hymnal in Globals.Hymnals) {
                ITreeNode node = new TreeNode("Rites in " + hymnal.Name);
                node.IsSelectable = false;
                node.Nodes = hymnal.Rites.ToNodes();
                if (node.Nodes.Count > 0) {
                    nodes.Add(node);
                }
            }
            return nodes;
        } // GetRites
        
        /// <summary>
        /// The first group always holds five fixed common elements. The system module's common
        /// elements and the user's custom elements follow, each group added only when it is not
        /// empty.
        /// </summary>
        private ITreeNodeCollection GetCommonElements(IProgress progress) {
            ITreeNodeCollection nodes = new TreeNodeCollection();
            ITreeNode node = new TreeNode("Common elements");
            node.IsSelectable = false;
            node.Nodes.Add(new TreeNode(CommonElement.Collect));
            node.Nodes.Add(new TreeNode(CommonElement.Heading));
            node.Nodes.Add(new TreeNode(CommonElement.Hymn));
            node.Nodes.Add(new TreeNode(CommonElement.Rubric));
            node.Nodes.Add(new TreeNode(CommonElement.Subheading));
            nodes.Add(node);
            node = new TreeNode("Other common elements");
            node.IsSelectable = false;
            node.Nodes = Globals.SystemModule.CommonElements.ToNodes();
            if (node.Nodes.Count > 0) {
                nodes.Add(node);
            } // if
            node = new TreeNode("Custom elements");
            node.IsSelectable = false;
            node.Nodes = Globals.User.CommonElements.ToNodes();
            if (node.Nodes.Count > 0) {
                nodes.Add(node);
            } // if
            return nodes;
        } // GetCommonElements
        
        /// <summary>
        /// The progress maximum is the hymn count across all hymnals, and the value rises by one
        /// per hymn. For example, hymnals of 600 and 400 hymns give a maximum of 1000, which the
        /// value reaches at the end. Hymnals with no hymns add no group.
        /// </summary>
        private ITreeNodeCollection GetAllHymns(IProgress e) {
            if (allHymns is null) {
                allHymns = new TreeNodeCollection();
                TreeNode node = null;
                int max = 0;
                foreach (Hymnal hymnal in Globals.Hymnals) {
                    max += hymnal.Hymns.Count;
                }
                e.Maximum = (double)max;
                e.Value = 0.0;
                e.IsVisible = true;
                foreach (Hymnal hymnal in Globals.Hymnals) {
                    node = new TreeNode(hymnal.Name);
                    node.IsSelectable = false;
                    foreach (Hymn hymn in hymnal.Hymns) {
                        e.Value += 1.0;
                        node.Nodes.AddUsingPath(new TreeNode(new HymnPackageLink(hymn)), string.Empty);
                    } // foreach
                    if ((node != null) && (node.Nodes.Count > 0)) {
                        allHymns.Add(node);
                    } // if
                } // foreach
            } // if
            return allHymns;
        } // GetAllHymns
        
        /// <summary>
        /// Built the same way as GetAllHymns, counting collects instead of hymns, and likewise
        /// cached after the first call.
        /// </summary>
        private ITreeNodeCollection GetAllCollects(IProgress e) {
            if (allCollects is null) {
                allCollects = new TreeNodeCollection();
                TreeNode node = null;
                int max = 0;
                foreach (Hymnal hymnal in Globals.Hymnals) {
                    max += hymnal.Collects.Count;
                }
                e.Maximum = (double)max;
                e.Value = 0.0;
                e.IsVisible = true;
                foreach (Hymnal hymnal in Globals.Hymnals) {
                    node = new TreeNode(hymnal.Name);
                    node.IsSelectable = false;
                    foreach (LANROTOR.Data.Collect collect in hymnal.Collects) {
                        e.Value += 1.0;
                        node.Nodes.AddUsingPath(new TreeNode(new CollectPackageLink(collect)), string.Empty);
                    } // foreach
                    if ((node != null) && (node.Nodes.Count > 0)) {
                        allCollects.Add(node);
                    } // if
                } // foreach
            } // if
            return allCollects;
        } // GetAllCollects

        /// <summary>
        /// A Service passes its own Elements collection to the outline; any other owner has its
        /// elements wrapped in a new ServiceElementCollection.
        /// </summary>
        private void comboLiturgy_ItemSelected(object sender, RoutedEventArgs e) {
            ILiturgyElementOwner owner = comboLiturgy.SelectedValue as ILiturgyElementOwner;
            ServiceElementCollection serviceElements = null;
            if (owner is Service) {
                serviceElements = ((Service)owner).Elements;
            } else {
                serviceElements = new ServiceElementCollection(owner.elements);
            }
            serviceOutline.ServiceElements = serviceElements;
        } // comboLiturgy_ItemSelected
        
        /// <summary>
        /// Every edit made by the user, not by the code, re-parses the box through CreateReading.
        /// </summary>
        private void textOther_TextChanged(object sender, TextChangedEventArgs e) {
            if (ignoreTextChange) {
                return;
            } // if
            CreateReading();
        } // textOther_TextChanged
        
        /// <summary>
        /// A valid reference replaces the element's selected package with a new reading package
        /// named by the normalized passage; an invalid one clears the selection. A valid reference
        /// with no element stores nothing.
        /// </summary>
        private void CreateReading() {
            Pericope pericope = Pericope.Parse(textOther.Text, false, true);
            if (pericope.IsValid) {
                ReadingPackage reading = new ReadingPackage();
                reading.Reference = pericope.WellFormatedPassage;
                if (selectedElement != null) {
                    LiturgyElementPackage elementPackage = new LiturgyElementPackage(reading);
                    elementPackage.Name = reading.Reference;
                    selectedElement.SelectedPackage = elementPackage;
                } // if
            } else if (selectedElement != null) {
                selectedElement.SelectedPackage = null;
            }
        } // CreateReading
        
        /// <summary>
        /// Double-clicking a node, and the context menu item below, both raise ObjectDoubleClicked.
        /// </summary>
        private void treeResults_DoubleClick(object sender, CustomTreeViewEventArgs e) {
            OnObjectDoubleClicked(EventArgs.Empty);
        } // treeResults_DoubleClick

        private void OnObjectDoubleClicked(EventArgs e) {
            if (ObjectDoubleClicked != null) {
                ObjectDoubleClicked(this, e);
            }
        } // OnObjectDoubleClicked
        
        private void miSelectPackage_Click(object sender, RoutedEventArgs e) {
            OnObjectDoubleClicked(EventArgs.Empty);
        } // miSelectPackage_Click
        
        /// <summary>
        /// Right-clicking first selects the node under the pointer, so the context menu acts on
        /// that node rather than on the earlier selection.
        /// </summary>
        private void treeResults_NodeContextMenu(object sender, CustomTreeViewEventArgs e) {
            treeResults.SelectedNode = e.Node;
        } // treeResults_NodeContextMenu
        
        /// <summary>
        /// In add mode the tree's context menu is suppressed by marking the opening event handled.
        /// </summary>
        private void treeResults_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            if (Mode == EditServiceTaskMode.AddElement) {
                e.Handled = true;
            }
        }
    }
}
