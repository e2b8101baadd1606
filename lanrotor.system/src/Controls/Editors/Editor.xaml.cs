/*
 * Hosts one open module at a time: a tab list of its recordsets on the left and a stack of record
 * editors on the right, of which at most one is visible. OpenModule closes the previous module
 * (possibly prompting to save), stores the new one and loads it, optionally under a progress
 * dialog. Loading opens the module's data, adds one tab per recordset and selects a starting tab.
 * Switching tabs routes through ShowRecordset, which picks an editor by recordset name. Selecting
 * a record in a tab's tree hands it to that editor. Bible modules skip tabs entirely and show a
 * full-width text editor instead. Save and revert act on both the shared Globals.SystemModule and
 * the open module.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Data;
using RENVATRA.Dialogs;
using LANROTOR.Data;

namespace LANROTOR.Controls.Editors {
	/// <summary>
	/// Interaction logic for Editor.xaml
	/// </summary>
	public partial class Editor : UserControl {
		#region Fields ==========

		/// <summary>
		/// Reduced element-type list given to the liturgy and service editors while
		/// HideAdvancedLiturgyElementTypes is true; otherwise they get
		/// LiturgyEditor.DefaultAllowedTypes.
		/// </summary>
		private readonly LiturgyElementType[] simpleAllowedTypes = new LiturgyElementType[] {
			LiturgyElementTypes.Caption,
			LiturgyElementTypes.CommonElement,
			LiturgyElementTypes.Collect,
			LiturgyElementTypes.Default,
			LiturgyElementTypes.Group,
			LiturgyElementTypes.Heading,
			LiturgyElementTypes.Hymn,
			LiturgyElementTypes.OptionGroup,
			LiturgyElementTypes.Proper,
			LiturgyElementTypes.Reading,
			LiturgyElementTypes.Rubric,
			LiturgyElementTypes.SharedRole
		};

		/// <summary>
		/// Each editor is created once in the constructor and kept for the control's lifetime;
		/// ShowRecordset switches which one is visible instead of creating new ones.
		/// </summary>
		private BibleTextEditor bibleTextEditor;
		private CollectEditor collectEditor;
		private ContentTypeEditor contentTypeEditor;
		private CopyrightHolderEditor copyrightEditor;
		private HolidayEditor holidayEditor;
		private HymnEditor hymnEditor;
		private HymnCompanionEditor hymnCompanionEditor;
		private LiturgyEditor liturgyEditor;
		private CommonElementEditor commonElementEditor;
		private PsalmToneEditor psalmToneEditor;
		private ServiceEditor serviceEditor;
		private SharedRoleEditor sharedRoleEditor;
		private TuneEditor tuneEditor;

		/// <summary>
		/// The open module, or null when none is open; CloseModule resets it and OpenModule sets
		/// it.
		/// </summary>
		private IModule module;
		private IModuleRecordset currentRecordset;
		/// <summary>
		/// The editor currently shown, one of the editor fields above, or null when the selected
		/// recordset has no matching editor.
		/// </summary>
		private IRecordEditor recordEditor;
		/// <summary>
		/// While true, AfterRecordsetChanged returns at once and neither swaps editors nor raises
		/// RecordsetChanged.
		/// </summary>
		private bool ignoreRecordsetChanged;
		/// <summary>
		/// Record tree of the selected tab, updated in AfterRecordsetChanged; the AppendNew,
		/// DeleteNode, Duplicate, NewCategory and SelectedRecord members all go through it.
		/// </summary>
		private RecordTree selectedRecordTree;
		private bool showProgressOnLoad = true;

		private bool hideAdvancedLiturgyElementTypes;
		/// <summary>
		/// Remembers the left column width while a Bible collapses it to zero, so the next
		/// non-Bible module gets it back; starts at 240.
		/// </summary>
		private double gridLeftWidth = 240;

		#endregion ==========

		#region Events ==========

		/// <summary>
		/// Raised after the tab list moves to a recordset different from the current one.
		/// </summary>
		public event RecordsetTabListEventHandler RecordsetChanged;
		/// <summary>
		/// Raised on every record selection, whether or not an editor is shown.
		/// </summary>
		public event RecordTreeEventHandler RecordChanged;

		#endregion ==========

		#region Methods ==========

		/// <summary>
		/// All thirteen editors are hidden and added to gridEditors up front, so showing one is
		/// only a matter of visibility.
		/// </summary>
		public Editor() {
			InitializeComponent();

			bibleTextEditor = new BibleTextEditor();
			collectEditor = new CollectEditor();
			contentTypeEditor = new ContentTypeEditor();
			copyrightEditor = new CopyrightHolderEditor();
			holidayEditor = new HolidayEditor();
			hymnEditor = new HymnEditor();
			hymnCompanionEditor = new HymnCompanionEditor();
			liturgyEditor = new LiturgyEditor();
			commonElementEditor = new CommonElementEditor();
			psalmToneEditor = new PsalmToneEditor();
			serviceEditor = new ServiceEditor();
			sharedRoleEditor = new SharedRoleEditor();
			tuneEditor = new TuneEditor();

			bibleTextEditor.Hide();
			gridEditors.Children.Add(bibleTextEditor);

			collectEditor.Hide();
			gridEditors.Children.Add(collectEditor);

			contentTypeEditor.Hide();
			gridEditors.Children.Add(contentTypeEditor);

			copyrightEditor.Hide();
			gridEditors.Children.Add(copyrightEditor);

			holidayEditor.Hide();
			gridEditors.Children.Add(holidayEditor);

			hymnEditor.Hide();
			gridEditors.Children.Add(hymnEditor);

			hymnCompanionEditor.Hide();
			gridEditors.Children.Add(hymnCompanionEditor);

			liturgyEditor.Hide();
			gridEditors.Children.Add(liturgyEditor);

			commonElementEditor.Hide();
			gridEditors.Children.Add(commonElementEditor);

			psalmToneEditor.Hide();
			gridEditors.Children.Add(psalmToneEditor);

			serviceEditor.Hide();
			gridEditors.Children.Add(serviceEditor);

			sharedRoleEditor.Hide();
			gridEditors.Children.Add(sharedRoleEditor);

			tuneEditor.Hide();
			gridEditors.Children.Add(tuneEditor);
		}

		/// <summary>
		/// Returns false only when the user cancels the save prompt; with saveChanges false the
		/// module is closed without applying edits or asking.
		/// </summary>
		public bool CloseModule(bool saveChanges) {
			if (module == null) {
				return true;
			}

			if (saveChanges) {
				// Pending edits in the visible editor are pushed into the record before the
				// prompt, so the HasChanges check and any save include them.
				if (recordEditor != null) {
					recordEditor.ApplyEdits();
				}

				var answer = PromptSave();
				if (answer == MessageBoxResult.Cancel) {
					return false;
				}
				if (answer == MessageBoxResult.Yes) {
					SaveChanges();
				}
			}

			if (recordEditor != null) {
				recordEditor.Hide();
				recordEditor = null;
			}
			currentRecordset = null;
			ClearTabsForModule();

			if (module != null) {
				// Detached so the closed module no longer calls back into this control.
				module.Properties.ValueChanged -= ModuleProperties_ValueChanged;

				// The system module is shared through Globals and stays open; only other modules
				// are closed.
				if (!(module is SystemModule)) {
					module.Close();
				}

				module = null;
			}

			return true;
		}

		/// <summary>
		/// Returns false when the module is already open, when null is passed, or when the user
		/// cancels closing the current module.
		/// </summary>
		public bool OpenModule(IModule value) {
			if (module == value) {
				return false;
			}

			if (value == null) {
				return false;
			}

			if (!CloseModule(true)) {
				return false;
			}

			module = value;

			LoadModule();

			return true;
		}

		public bool SaveChanges() {
			return SaveChanges(true);
		}

		/// <summary>
		/// With progress, the save runs through progress_DoSave inside a ProgressDialog, and the
		/// result is true only when the dialog returns true. Without it, the save runs directly
		/// with null arguments and the method reports true.
		/// </summary>
		public bool SaveChanges(bool showsProgress) {
			if (recordEditor != null) {
				recordEditor.ApplyEdits();
			}

			if (showsProgress) {
				var progress = new ProgressDialog(true);
				progress.Title = "Lutheran Service Builder Editor";
				progress.DoWork += progress_DoSave;
				var result = progress.ShowDialog();
				return result.GetValueOrDefault() && result.HasValue;
			}
			else {
				progress_DoSave(null, null);
				return true;
			}
		}

		/// <summary>
		/// Always runs under a progress dialog; the result is true only when the dialog returns
		/// true.
		/// </summary>
		public bool RevertChanges() {
			var progress = new ProgressDialog(true);
			progress.Title = "Lutheran Service Builder Editor";
			progress.DoWork += progress_DoRevert;
			var result = progress.ShowDialog();
			return result.GetValueOrDefault() && result.HasValue;
		}

		/// <summary>
		/// These members forward to the selected tab's record tree, so a tab must have been
		/// selected first.
		/// </summary>
		public void AppendNew(IModuleRecord record) {
			selectedRecordTree.AppendNew(record);
		}

		public void AppendNew(bool b) {
			selectedRecordTree.AppendNew(true);
		}

		public void DeleteNode() {
			selectedRecordTree.DeleteNode();
		}

		public void Duplicate() {
			selectedRecordTree.Duplicate();
		}

		public void NewCategory() {
			selectedRecordTree.NewCategory();
		}

		/// <summary>
		/// Handlers are detached before the tabs are cleared, so the dropped trees no longer reach
		/// this control.
		/// </summary>
		private void ClearTabsForModule() {
			foreach (RecordsetTab tab in tabListModule) {
				tab.RecordTree.RecordSelected -= RecordsetTab_RecordSelected;
			}

			tabListModule.ClearTabs();
		}

		private void LoadModule() {
			module.Properties.ValueChanged += ModuleProperties_ValueChanged;

			if (module is UserModule) {
				groupModule.Header = "My Worship Resources";
			}
			else {
				groupModule.Header = "Contents of " + module.GetType().Name;
			}

			// Bible: the current left width is saved only while the splitter is visible, so a
			// collapsed width of zero is never stored. For example, a 300-wide column is saved,
			// collapsed to 0, and restored to 300 when a hymnal is opened next.
			if (module is Bible) {
				if (gridSplitter.Visibility == Visibility.Visible) {
					gridLeftWidth = gridLeft.Width.Value;
				}
				gridLeft.Width = new GridLength(0);
				gridSplitter.Visibility = Visibility.Hidden;
				// With a null recordset, ShowRecordset falls to its default case, hiding and
				// dropping any record editor before the Bible text is shown.
				ShowRecordset(null, null);
				bibleTextEditor.BibleText = ((Bible)module).Text;
				bibleTextEditor.Show();
				return;
			}

			gridLeft.Width = new GridLength(gridLeftWidth);
			gridSplitter.Visibility = Visibility.Visible;
			bibleTextEditor.Hide();

			// LoadModule(IProgress) runs as the dialog's DoWork, or directly with null progress;
			// the tab methods it calls go through tabListModule.Dispatcher.
			if (showProgressOnLoad) {
				var progress = new ProgressDialog(true);
				progress.Title = "Lutheran Service Builder Editor";
				progress.DoWork += progress_DoLoadModule;
				progress.ShowDialog();
			}
			else {
				LoadModule(null);
			}

			// Selection handlers are attached only after all tabs exist.
			foreach (RecordsetTab tab in tabListModule) {
				tab.RecordSelected += RecordsetTab_RecordSelected;
				tab.RecordSelecting += RecordsetTab_RecordSelecting;
			}

			// Holds null for any module that is not a lectionary.
			holidayEditor.Lectionary = module as Lectionary;
		}

		private void progress_DoLoadModule(object sender, ProgressedMethodArgs e) {
			LoadModule(e);
		}

		/// <summary>
		/// e is null when no progress is shown, so every progress update is guarded. The maximum
		/// starts at module.Count + 3. For example, 50 records give 53, and if the system module
		/// still has to be opened with 20 records, it grows to 73.
		/// </summary>
		private void LoadModule(IProgress e) {
			if (e != null) {
				e.Maximum = module.Count + 3;
				e.Value = 0;
			}


			if (Globals.SystemModule.IsOpen) {
				if (e != null) {
					e.Value += module.Count;
				}
			}
			else if (!(module is SystemModule)) {
				if (e != null) {
					e.Maximum += Globals.SystemModule.Count;
				}
				Globals.SystemModule.Open(e, 1);
			}
			module.Open(e, 1);


			if (e != null) {
				e.Label = "Loading UI...";
			}

			// Chosen by concrete type; a module matching none of these branches gets no tabs.
			if (module is Hymnal) {
				LoadTabsForHymnal((Hymnal)module, e);
			}
			else if (module is HymnalCompanion) {
				LoadTabsForHymnalCompanion((HymnalCompanion)module, e);
			}
			else if (module is Lectionary) {
				LoadTabsForLectionary((Lectionary)module, e);
			}
			else if (module is ServiceCollection) {
				LoadTabsForServiceCollection((ServiceCollection)module, e);
			}
			else if (module is SystemModule) {
				LoadTabsForSystem(e);
			}
			else if (module is UserModule) {
				LoadTabsForUser((UserModule)module, e);
			}
		}

		/// <summary>
		/// SelectTab takes a zero-based position among the tabs just added (the companion's single
		/// tab is 0); here 1 selects Liturgies.
		/// </summary>
		private void LoadTabsForHymnal(Hymnal hymnal, IProgress e) {
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, hymnal.Collects);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, hymnal.Liturgies);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, hymnal.Rites);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, hymnal.Hymns);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.SelectTab, 1);
		}

		private void LoadTabsForHymnalCompanion(HymnalCompanion hymnalCompanion, IProgress e) {
			// Shows the companion's hymnal's Hymns; ShowRecordset then picks hymnCompanionEditor
			// because the module is a HymnalCompanion.
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, hymnalCompanion.Hymnal.Hymns);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.SelectTab, 0);
		}

		private void LoadTabsForLectionary(Lectionary lectionary, IProgress e) {
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, lectionary.Holidays);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.SelectTab, 0);
		}

		private void LoadTabsForServiceCollection(ServiceCollection collection, IProgress e) {
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, collection.Collects);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, collection.CommonElements);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, collection.CopyrightHolders);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, collection.Hymns);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, collection.Liturgies);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, collection.PsalmTones);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, collection.Services);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, collection.SharedRoles);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, collection.Tunes);
			// Index 5 selects PsalmTones, the sixth tab added.
			tabListModule.Dispatcher.InvokeSafe(tabListModule.SelectTab, 5);
		}

		private void LoadTabsForSystem(IProgress e) {
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, Globals.SystemModule.ContentTypes);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, Globals.SystemModule.SharedRoles);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, Globals.SystemModule.CopyrightHolders);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, Globals.SystemModule.PsalmTones);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, Globals.SystemModule.Tunes);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, Globals.SystemModule.CommonElements);
			// Index 5 selects CommonElements.
			tabListModule.Dispatcher.InvokeSafe(tabListModule.SelectTab, 5);
		}

		private void LoadTabsForUser(UserModule module, IProgress e) {
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, module.Collects);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, module.CommonElements);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, module.CopyrightHolders);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, module.Liturgies);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, module.Hymns);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, module.PsalmTones);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, module.Rites);
			tabListModule.Dispatcher.InvokeSafe(tabListModule.AddTab, module.Tunes);
			// Index 1 selects CommonElements.
			tabListModule.Dispatcher.InvokeSafe(tabListModule.SelectTab, 1);
		}

		/// <summary>
		/// Returns No without asking when neither the system module nor the open module has
		/// changes. Otherwise it asks Yes/No/Cancel, naming the module's type in lower case, such
		/// as "hymnal".
		/// </summary>
		private MessageBoxResult PromptSave() {
			if (!Globals.SystemModule.HasChanges) {
				if (module == null || !module.HasChanges) {
					return MessageBoxResult.No;
				}
			}

			return MessageBox.Show(
			    "Do you want to save your changes to the open " + module.GetType().Name.ToLower() + "?",
			    "Lutheran Service Builder Editor",
			    MessageBoxButton.YesNoCancel,
			    MessageBoxImage.Question
			);
		}

		private void progress_DoSave(object sender, ProgressedMethodArgs e) {
			if (e != null) {
				e.Label = "Saving...";
			}
			// The system module is saved first unless it is read-only; the open module is then
			// saved only when it is not the system module, so it is never saved twice.
			if (Globals.SystemModule!=null && !Globals.SystemModule.IsReadOnly) {
				Globals.SystemModule.Save(e);
			}
			if (module != null && !(module is SystemModule)) {
				module.Save(e);
			}
		}

		/// <summary>
		/// Follows progress_DoSave's order, but reverts the system module without a read-only
		/// check.
		/// </summary>
		private void progress_DoRevert(object sender, ProgressedMethodArgs e) {
			e.Label = "Reverting...";
			if (Globals.SystemModule!=null) {
				Globals.SystemModule.Revert(e);
			}
			if (module != null && !(module is SystemModule)) {
				module.Revert(e);
			}
		}

		private void ModuleProperties_ValueChanged(object sender, RecordFieldChangedEventArgs e) {
			switch (e.Field) {
				// Reassigning CurrentRecord to itself makes the editor take the record again, so
				// it can reflect the new series length; other fields are ignored.
				case "SeriesLength":
					recordEditor.CurrentRecord = recordEditor.CurrentRecord;
					break;
				case "Hymnal":
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// A failed validation cancels the tab switch, keeping the user on the current record.
		/// </summary>
		private void ModuleTabList_BeforeRecordsetChanged(object sender, RecordsetTabListCancelEventArgs e) {
			if (!ValidateEditor()) {
				e.Cancel = true;
			}
		}

		private void ModuleTabList_AfterRecordsetChanged(object sender, RecordsetTabListEventArgs e) {
			if (ignoreRecordsetChanged) {
				return;
			}

			// Reselecting the recordset already shown neither swaps editors nor raises
			// RecordsetChanged.
			if (currentRecordset == e.NewRecordset) {
				return;
			}

			var tab = tabListModule.SelectedTab;
			// Updated before ShowRecordset, so the tree-forwarding members already target the new
			// tab.
			selectedRecordTree = tab == null ? null : tab.RecordTree;


			ShowRecordset((RecordsetTabList)sender, e.NewRecordset);

			if (RecordsetChanged != null) {
				RecordsetChanged(this, e);
			}
		}

		private void ShowRecordset(RecordsetTabList sender, IModuleRecordset recordset) {
			currentRecordset = recordset;

			// Edits in the outgoing editor are applied before it is hidden, so switching tabs
			// keeps them.
			if (recordEditor != null) {
				recordEditor.ApplyEdits();
				recordEditor.Hide();
			}

			// A null recordset maps to the default case and leaves no editor. "Liturgies" and
			// "Rites" share liturgyEditor, and "Hymns" picks hymnCompanionEditor for a
			// HymnalCompanion module.
			switch (recordset == null ? "" : recordset.Name) {
				case "Collects":
					recordEditor = collectEditor;
					break;
				case "Common Elements":
					recordEditor = commonElementEditor;
					break;
				case "Content Types":
					recordEditor = contentTypeEditor;
					break;
				case "Copyright Holders":
					recordEditor = copyrightEditor;
					break;
				case "Holidays":
					recordEditor = holidayEditor;
					break;
				case "Hymns":
					if (module is HymnalCompanion) {
						recordEditor = hymnCompanionEditor;
					}
					else {
						recordEditor = hymnEditor;
					}
					break;
				case "Liturgies":
					recordEditor = liturgyEditor;
					break;
				case "Psalm Tones":
					recordEditor = psalmToneEditor;
					break;
				case "Rites":
					recordEditor = liturgyEditor;
					break;
				case "Services":
					recordEditor = serviceEditor;
					break;
				case "Shared Roles":
					recordEditor = sharedRoleEditor;
					break;
				case "Tunes":
					recordEditor = tuneEditor;
					break;
				default:
					recordEditor = null;
					break;
			}

			// The editor takes the selected tab's current record; with no record it stays hidden,
			// so an empty selection shows a blank area.
			if (recordEditor != null) {
				recordEditor.Show();
				if (sender != null && sender.SelectedTab != null && sender.SelectedTab.RecordTree != null) {
					recordEditor.Value = sender.SelectedTab.RecordTree.SelectedRecord;
				}

				if (recordEditor.CurrentRecord == null) {
					((Control)recordEditor).Visibility = Visibility.Hidden;
				}
				else {
					((Control)recordEditor).Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// Passes when no editor is shown.
		/// </summary>
		private bool ValidateEditor() {
			if (recordEditor == null) {
				return true;
			}
			return recordEditor.ValidateControl();
		}

		/// <summary>
		/// Cancels a record change while the visible editor's contents fail validation.
		/// </summary>
		private void RecordsetTab_RecordSelecting(object sender, RecordSelectingEventArgs e) {
			if (recordEditor != null) {
				if (!recordEditor.ValidateControl()) {
					e.Cancel = true;
				}
			}
		}

		private void RecordsetTab_RecordSelected(object sender, RecordTreeEventArgs e) {
			if (recordEditor != null) {
				recordEditor.CurrentRecord = e.Record;
				if (recordEditor.CurrentRecord == null) {
					((Control)recordEditor).Visibility = Visibility.Hidden;
				}
				else {
					((Control)recordEditor).Visibility = Visibility.Visible;
				}
			}


			// Raised even when no editor is shown.
			if (RecordChanged != null) {
				RecordChanged(this, e);
			}
		}

		#endregion ==========

		#region Properties ==========

		/// <summary>
		/// Setting applies at once to both the liturgy editor and the service editor.
		/// </summary>
		public bool HideAdvancedLiturgyElementTypes {
			get { return hideAdvancedLiturgyElementTypes; }
			set {
				hideAdvancedLiturgyElementTypes = value;
				if (value) {
					liturgyEditor.AllowedElementTypes = simpleAllowedTypes;
					serviceEditor.AllowedElementTypes = simpleAllowedTypes;
				}
				else {
					liturgyEditor.AllowedElementTypes = LiturgyEditor.DefaultAllowedTypes;
					serviceEditor.AllowedElementTypes = LiturgyEditor.DefaultAllowedTypes;
				}
			}
		}

		/// <summary>
		/// Read only when a module is loaded, so a change applies to the next module opened.
		/// </summary>
		public bool ShowProgressOnLoad {
			get { return showProgressOnLoad; }
			set { showProgressOnLoad = value; }
		}

		public IModule Module {
			get { return module; }
		}

		/// <summary>
		/// The setter only selects a tab; the getter's value changes once AfterRecordsetChanged
		/// runs, and BeforeRecordsetChanged may cancel the switch.
		/// </summary>
		public IModuleRecordset CurrentRecordset {
			get { return currentRecordset; }
			set { tabListModule.SelectedRecordset = value; }
		}

		/// <summary>
		/// Both accessors need a selected tab.
		/// </summary>
		public IModuleRecord SelectedRecord {
			get { return selectedRecordTree.SelectedRecord; }
			set { selectedRecordTree.SelectedRecord = value; }
		}

		/// <summary>
		/// The setter picks the first tab whose recordset's exact runtime type equals the value,
		/// without matching subclasses; with no match it passes null to CurrentRecordset.
		/// </summary>
		public Type CurrentRecordsetType {
			get { return CurrentRecordset?.GetType(); }
			set {
				IModuleRecordset found = null;
				IModuleRecordset check;


				for (int i = 0; i < tabListModule.Count; i++) {
					check = tabListModule[i].Recordset;
					if (check.GetType().Equals(value)) {
						found = check;
						break;
					}
				}

				CurrentRecordset = found;
			}
		}

		/// <summary>
		/// Matches names with case-sensitive string.Equals and takes the first hit; with no match,
		/// null is passed to CurrentRecordset.
		/// </summary>
		public string CurrentRecordsetName {
			get { return CurrentRecordset?.Name; }
			set {
				IModuleRecordset found = null;
				IModuleRecordset check;


				for (int i = 0; i < tabListModule.Count; i++) {
					check = tabListModule[i].Recordset;
					if (check.Name.Equals(value)) {
						found = check;
						break;
					}
				}

				CurrentRecordset = found;
			}
		}

		#endregion ==========
	}
}
