/*
 * Shows a record that owns liturgy elements as an editable tree, with tabs for a live preview
 * (index 0), notes, and the elements as XML (index 2). DisplayValue reads the elements from the
 * record, sets each option's radio-button state, and hands them to the tree. The buttons and tree
 * events add, edit, move and delete elements, and keep the enabled state of the move buttons in
 * step. After a change, UpdateLive refreshes only the tab being shown. _ApplyEdits writes the page
 * number and notes back to the record. The chosen stylesheet is stored in preferences and applied
 * to both the viewer and the record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml.Linq;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Data;
using RENVATRA.Dialogs;
using RENVATRA.Documents;
using RENVATRA.Xml;
using LANROTOR.Data;
using LANROTOR.Data.Packages;
using LANROTOR.Dialogs;
using LANROTOR.Controls;
using LANROTOR.Controls.Editors;

namespace LANROTOR.Controls.Editors {
	public sealed partial class LiturgyEditor : RecordEditorBase {

		#region Public Static Fields
		
		/// <summary>
		/// Default element types offered by the element dialog; each editor starts with this array
		/// and can swap it through AllowedElementTypes.
		/// </summary>
		public static readonly LiturgyElementType[] DefaultAllowedTypes = new LiturgyElementType[] { 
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
			LiturgyElementTypes.SharedRole };

		#endregion

		#region Private Fields

		/// <summary>
		/// Passed to every LiturgyElementEditorDialog in EditLiturgyElement; the setter stores the
		/// array reference as given, with no null check.
		/// </summary>
		LiturgyElementType[] allowedTypes = DefaultAllowedTypes;
		/// <summary>
		/// Set from Value in DisplayValue; null when Value is not an ILiturgyElementOwner, in which
		/// case btnNew_Click and _ApplyEdits do nothing.
		/// </summary>
		ILiturgyElementOwner liturgy;
		bool showAdvancedOptions = true;
		bool showPageNumber = true;
		/// <summary>
		/// Last tab index handled by tabControl_SelectionChanged, so repeated events for the same
		/// tab don't refresh again; starts at 0, the preview tab.
		/// </summary>
		int selectedTabIndex = 0;

		#endregion

		#region Public Constructors


		public LiturgyEditor() {
			InitializeComponent();
		}

		#endregion

		#region Public Properties

		public LiturgyElementType[] AllowedElementTypes {
			get { return allowedTypes; }
			set {
				allowedTypes = value;
			}
		}

		public bool ShowAdvancedOptions {
			get { return showAdvancedOptions; }
			set { showAdvancedOptions = value; }
		}

		public bool ShowPageNumber {
			get { return showPageNumber; }
			set { showPageNumber = value; }
		}

		/// <summary>
		/// Backed directly by the tab's Visibility instead of a field; false collapses the tab so
		/// it takes no room in the tab strip.
		/// </summary>
		public bool ShowPreview {
			get { return (tabPreview.Visibility == Visibility.Visible); }
			set {
				if (value) {
					tabPreview.Visibility = Visibility.Visible;
				}
				else {
					tabPreview.Visibility = Visibility.Collapsed;
				}
			}
		}

		public bool ShowNotes {
			get { return (tabNotes.Visibility == Visibility.Visible); }
			set {
				if (value) {
					tabNotes.Visibility = Visibility.Visible;
				}
				else {
					tabNotes.Visibility = Visibility.Collapsed;
				}
			}
		}

		public bool ShowXML {
			get { return (tabXML.Visibility == Visibility.Visible); }
			set {
				if (value) {
					tabXML.Visibility = Visibility.Visible;
				}
				else {
					tabXML.Visibility = Visibility.Collapsed;
				}
			}
		}
		#endregion

		#region Protected Methods (7)

		/// <summary>
		/// The page number is written back only for a Rite, the only owner whose page-number panel
		/// is shown; notes are written for any owner, and duringDisplayValue is not consulted.
		/// </summary>
		protected override void _ApplyEdits(bool duringDisplayValue) {
			Rite rite = liturgy as Rite;
			if (rite != null) {
				rite.pageNumber = textPageNumber.Text;
			}
			if (liturgy != null) {
				liturgy.notes = notesEditor.Xaml;
			}
		}

		/// <summary>
		/// Fills the stylesheet list before the first value is displayed, so comboStyle already has
		/// items.
		/// </summary>
		protected override void OnBeforeFirstValue() {
			base.OnBeforeFirstValue();
			this.RelistStylesheets();
		}

		/// <summary>
		/// The preferred stylesheet is read before ItemsSource is reset, because clearing
		/// ItemsSource clears the selection and raises comboStyle_SelectionChanged, which writes
		/// the selection (then null) into Globals.Preferences.Stylesheet.
		/// </summary>
		private void RelistStylesheets() {
			var preferred = Globals.Preferences.Stylesheet;
			this.comboStyle.ItemsSource = null;
			this.comboStyle.ItemsSource = Globals.User.Stylesheets.ToArray();
			this.comboStyle.SelectedItem = preferred;
		}

		protected override void OnValidateControl(CancelEventArgs e) {
			base.OnValidateControl(e);
		}

		protected override void OnRecordFieldChanged(RecordFieldChangedEventArgs e) {
		}

		// -------------------------------------------------------------------------------
		protected override void DisplayValue() {
			this.liturgy = Value as ILiturgyElementOwner;
			if (liturgy != null) {
				Rite rite = liturgy as Rite;
				if (rite != null) {
					// Only Rite records carry a page number; the panel is collapsed for Liturgy
					// and for any other owner.
					panelPageNumber.Visibility = Visibility.Visible;
					textPageNumber.SetText(rite.pageNumber);
				}
				else {
					Liturgy order = liturgy as Liturgy;
					if (order != null) {
						panelPageNumber.Visibility = Visibility.Collapsed;
					}
					else {
						panelPageNumber.Visibility = Visibility.Collapsed;
					}
				}
				// The element walk runs as work queued on the dispatcher; InvokeSafe then sets the
				// notes and the tree nodes once every element has been processed.
				this.Dispatcher.BeginInvokeSafe(() => {
					var elements = liturgy.elements;
					this.ProcessElementsRecursive(elements);
					var notes = liturgy.notes;
					this.Dispatcher.InvokeSafe(() => {
						notesEditor.Xaml = liturgy.notes;
						treeLiturgy.Nodes = elements;
					});
				});
				this.UpdateLive();
			}
			else {
				// With no owner, the tree, page number and notes are cleared so nothing from the
				// previous record stays on screen.
				treeLiturgy.Nodes = null;
				textPageNumber.SetText("");
				notesEditor.Xaml = "";
				this.UpdateLive();
			}
		}

		/// <summary>
		/// Depth-first walk: each element is processed before its children, and a null child
		/// collection ends that branch.
		/// </summary>
		void ProcessElementsRecursive(ILiturgyElementCollection elements) {
			if (elements == null) {
				return;
			}
			foreach (ILiturgyElement element in elements) {
				this.ProcessElement(element);
				this.ProcessElementsRecursive(element.Elements);
			}
		}

		/// <summary>
		/// Option elements show a radio button whose checked state mirrors IsOptionSelected; all
		/// other elements hide it. This is repeated after an element is added, moved or dragged.
		/// </summary>
		void ProcessElement(ILiturgyElement element) {
			if (element.IsOption) {
				element.ShowRadioButton = true;
				element.IsChecked = element.IsOptionSelected;
			}
			else {
				element.ShowRadioButton = false;
			}
		}

		private void btnNew_Click(object sender, RoutedEventArgs e) {
			if (liturgy != null) {
				// The new element is inserted into the tree before the dialog opens and is removed
				// again if the dialog is cancelled.
				var add = liturgy.NewElement();
				ITreeNode node = (ILiturgyElement)treeLiturgy.SelectedNode;
				ITreeNodeCollection parent;
				int atIndex;
				// If the tree is empty, the element goes at index 0 of the root. Otherwise the
				// anchor is the selected node or, with nothing selected, the deepest node reached
				// by following LastNode down from the last root. Example: a selected leaf at Index
				// 2 gets the new element at index 3 of its Family.
				if (treeLiturgy.Nodes.Count == 0) {
					parent = treeLiturgy.Nodes;
					atIndex = 0;
				}
				else {
					if (node == null) {
						ITreeNode leaf = treeLiturgy.Nodes.LastNode;
						while (leaf != null) {
							node = leaf;
							leaf = leaf.Nodes.LastNode;
						}
					}
					// Nodes that allow children take the new element as their last child, not as a
					// sibling.
					if (node.AllowsChildren) {
						parent = node.Nodes;
						atIndex = parent.Count;
					}
					else {
						parent = node.Family;
						atIndex = node.Index + 1;
					}
				}
				parent.Insert(atIndex, add);
				if (EditLiturgyElement(add)) {
					treeLiturgy.SelectedNode = add;
					this.ProcessElement(add);
					this.EnableMoveUpDown(add);
				}
				else {
					add.Remove();
				}
				treeLiturgy.Focus();
			}
		}

		private void btnEdit_Click(object sender, RoutedEventArgs e) {
			ILiturgyElement selectedElement = treeLiturgy.SelectedNode as ILiturgyElement;
			// Rite-type elements are not editable or removable here; treeLiturgy_AfterSelect
			// disables both buttons for them.
			if ((selectedElement != null) && (selectedElement.Type != LiturgyElementTypes.Rite)) {
				EditLiturgyElement(selectedElement);
				treeLiturgy.Focus();
			}
		}

		private void btnRemove_Click(object sender, RoutedEventArgs e) {
			ILiturgyElement selectedElement = treeLiturgy.SelectedNode as ILiturgyElement;
			if ((selectedElement != null) && (selectedElement.Type != LiturgyElementTypes.Rite)) {
				treeLiturgy.DeleteNode(selectedElement);
				treeLiturgy.Focus();
			}
		}

		private void btnMoveUp_Click(object sender, RoutedEventArgs e) {
			ITreeNode node = this.treeLiturgy.SelectedNode;
			if (node == null) { return; }
			// MoveUp reports whether the node actually moved; only then are radio state,
			// selection, scroll position and move buttons refreshed. The cast assumes every tree
			// node is an ILiturgyElement.
			if (node.MoveUp() == true) {
				ILiturgyElement element = (ILiturgyElement)node;
				this.ProcessElement(element);
				treeLiturgy.SelectedNode = node;
				this.treeLiturgy.ScrollIfOffscreen(node);
				this.EnableMoveUpDown(element);
				treeLiturgy.Focus();
			}
		}

		private void btnMoveDown_Click(object sender, RoutedEventArgs e) {
			ITreeNode node = this.treeLiturgy.SelectedNode;
			if (node == null) { return; }
			// Mirrors btnMoveUp_Click for the downward move.
			if (node.MoveDown() == true) {
				ILiturgyElement element = (ILiturgyElement)node;
				this.ProcessElement(element);
				treeLiturgy.SelectedNode = node;
				this.treeLiturgy.ScrollIfOffscreen(node);
				this.EnableMoveUpDown(element);
				treeLiturgy.Focus();
			}
		}

		/// <summary>
		/// The dialog edits the element in place. A true result refreshes the visible tab, and the
		/// return value lets btnNew_Click keep or drop a new element.
		/// </summary>
		private bool EditLiturgyElement(ILiturgyElement element) {
			var dialog = new LiturgyElementEditorDialog(element);
			dialog.Owner = Window.GetWindow(this);
			dialog.AllowedElementTypes = allowedTypes;
			dialog.ShowAdvancedOptions = showAdvancedOptions;
			if (dialog.ShowDialog().Value) {
				this.UpdateLive();
				return true;
			}
			return false;
		}

		private void textNotes_TextChanged(object sender, TextChangedEventArgs e) {
			// Notes are pushed on each change only for a Liturgy; other owners receive them in
			// _ApplyEdits.
			Liturgy order = this.liturgy as Liturgy;
			if (order != null) {
				order.notes = notesEditor.Xaml;
			}
		}

		private void treeLiturgy_AfterSelect(object sender, ITreeNodeChangedEventArgs e) {
			ILiturgyElement element = treeLiturgy.SelectedNode as ILiturgyElement;
			bool enable = (element != null) && (element.Type != LiturgyElementTypes.Rite);
			btnEdit.IsEnabled = enable;
			btnRemove.IsEnabled = enable;
			this.EnableMoveUpDown(element);
			// The viewer follows the tree selection only while the preview tab is selected.
			if (tabControl.SelectedIndex == 0) {
				viewer.SelectedNode = element;
			}
		}

		private void treeLiturgy_DoubleClick(object sender, TreeView4EventArgs e) {
			// Reuses the edit handler and its Rite check; btnEdit_Click never reads its event
			// args, so null is passed.
			this.btnEdit_Click(sender, null);
		}


		/// <summary>
		/// For a Rite, no selection or no parent disables both buttons, and elements nested below
		/// rite.rootElement always get both. Direct children of the root are limited by Index: the
		/// third of three (Index 2, Count 3) can move up but not down. Other owners ask the element
		/// through CanMoveUp and CanMoveDown.
		/// </summary>
		private void EnableMoveUpDown(ILiturgyElement element) {
			if (liturgy is Rite) {
				if (element == null) {
					btnMoveUp.IsEnabled = false;
					btnMoveDown.IsEnabled = false;
					return;
				}
				ITreeNode parent = element.Parent;
				if (parent == null) {
					btnMoveUp.IsEnabled = false;
					btnMoveDown.IsEnabled = false;
					return;
				}
				var rite = (Rite)liturgy;
				if (parent != rite.rootElement) {
					btnMoveUp.IsEnabled = true;
					btnMoveDown.IsEnabled = true;
					return;
				}
				btnMoveUp.IsEnabled = (element.Index > 0);
				btnMoveDown.IsEnabled = (element.Index < (element.Family.Count - 1));
			}
			else {
				btnMoveUp.IsEnabled = (element != null) && element.CanMoveUp();
				btnMoveDown.IsEnabled = (element != null) && element.CanMoveDown();
			}
		}
		
		/// <summary>
		/// Walks the element and all its descendants, calling DeleteValues on each suggested
		/// package that is a StaticPackage; other package types are left untouched.
		/// </summary>
		private void DeleteContentPackagesRecursive(ILiturgyElement element) {
			for (var n = 0; n < element.SuggestedPackages.Count; n++) {
				var package = element.SuggestedPackages[n].Package as StaticPackage;
				if (package != null) {
					package.DeleteValues();
				}
			}
			this.DeleteContentPackagesRecursive(element.Elements);
		}

		private void DeleteContentPackagesRecursive(ILiturgyElementCollection elements) {
			foreach (ILiturgyElement element in elements) {
				this.DeleteContentPackagesRecursive(element);
			}
		}

		private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// SelectionChanged is a routed event that also bubbles up from selectors inside the
			// tabs, such as comboStyle; comparing with the stored index means only a real tab
			// change calls UpdateLive.
			if (this.selectedTabIndex == this.tabControl.SelectedIndex) { return; }
			this.selectedTabIndex = this.tabControl.SelectedIndex;
			this.UpdateLive();
		}

		private void UpdateLive() {
			// Only the preview (0) and XML (2) tabs have live content; the preview rebuild is
			// queued on the dispatcher.
			switch (this.tabControl.SelectedIndex) {
				case 0: this.Dispatcher.BeginInvokeSafe(this.UpdatePreview); break;
				case 2: this.UpdateXML(); break;
			}
		}

		private void UpdatePreview() {
			if ((this.treeLiturgy == null) || (this.viewer == null)) { return; }
			// The wait cursor is cleared in finally even if building or loading the document
			// throws.
			Mouse.OverrideCursor = Cursors.Wait;
			try {
				ILiveDocumentNodeCollection document;
				Action<ITreeNode> findLectionary = null;
				{
					// For a Service, every ServiceElement in the tree loads its lectionary data
					// from the service before the document is built.
					var service = this.liturgy as Service;
					if (service != null) {
						findLectionary = (treeNode) => {
							var serviceElement = treeNode as ServiceElement;
							if (serviceElement != null) {
								serviceElement.LoadLectionaryData(service);
							}
						};
						this.treeLiturgy.Nodes.DoRecursive(findLectionary);
					}
				}
				// The document is built from the tree's nodes, so it shows their current order;
				// the tree selection is then restored in the viewer.
				document = new LiturgyLiveDocumentNodeCollection(this.treeLiturgy.Nodes);
				viewer.LoadDocument(document);
				viewer.SelectedNode = this.treeLiturgy.SelectedNode as ILiveDocumentNode;
			}
			finally {
				Mouse.OverrideCursor = null;
			}
		}

		private void UpdateXML() {
			if (this.textXML == null) { return; }
			// With no owner the XML box is emptied; otherwise the elements are serialized and
			// whitespace is added for display.
			string xml = "";
			if (this.liturgy != null) {
				xml = XmlObjectSerializer.WriteObject((IXmlObject)this.liturgy.elements);
				xml = XmlParser.AddCosmeticWhiteSpace(xml);
			}
			this.Dispatcher.InvokeSafe(() => {
				this.textXML.Text = xml;
			});
		}

		private void textCopyrightYear_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
		}

		// ------------------------------------------------------------------------------------
		private void treeLiturgy_AfterLabelEdit(object sender, AfterNodeLabelEditEventArgs e) {
			// A label edit in the tree renames the element.
			var node = e.Node as ILiturgyElement;
			if (node != null) {
				node.Name = e.Label;
			}
		}

		private void treeLiturgy_Reorder(object sender, ReorderTreeNodeEventArgs e) {
			// After a drag reorder, the dragged element's radio state is recomputed, as after
			// MoveUp and MoveDown.
			var node = e.DragNode as ILiturgyElement;
			this.ProcessElement(node);
		}

		private void treeLiturgy_BeforeDelete(object sender, TreeView4CancelEventArgs e) {
			// Checks the tree's selected node, not the event's node; no selection or a Rite
			// cancels the delete. Example message: The hymn "Opening" and the 3 objects it
			// contains will be deleted permanently.
			var element = this.treeLiturgy.SelectedNode as ILiturgyElement;
			if ((element == null) || (element.Type == LiturgyElementTypes.Rite)) {
				e.Cancel = true;
				return;
			}
			var message = "The " + element.Type.Name.ToLower() + " \"" + element.Name + "\"";
			int lowerCount = element.Elements.CountAll;
			if (lowerCount > 0) {
				message += " and the " + lowerCount + " objects it contains";
			}
			message += " will be deleted permanently.";
			// confirm
			if (MessageBox.Show(
				message,
				AppUtilities.AppTitle,
				MessageBoxButton.OKCancel,
				MessageBoxImage.Asterisk,
				MessageBoxResult.Cancel) == MessageBoxResult.OK) {
				// Static package values are deleted only after OK; Cancel is the default button
				// and cancels the delete.
				DeleteContentPackagesRecursive(element);
			}
			else { e.Cancel = true; }
		}
	
		private void textPageNumber_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
		}

		private void textPageNumber_TextChanged(object sender, TextChangedEventArgs e) {
		}

		private void treeLiturgy_NodeChecked(object sender, TreeView4EventArgs e) {
			var element = e.Node as ILiturgyElement;
			if (element == null) { return; }
			// The element's checked state becomes its option selection; unchecking stores the flag
			// without refreshing the preview.
			element.IsOptionSelected = element.IsChecked;
			if (element.IsChecked) {
				this.UpdateLive();
			}
		}

		private void comboStyle_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			var style = this.comboStyle.SelectedItem as Stylesheet;
			// Saves the selection as the preferred stylesheet, gives its values to styleProvider
			// (null when nothing is selected), and attaches it to the record.
			Globals.Preferences.Stylesheet = style;
			this.styleProvider.Stylesheet = (style == null) ? null : style.Values;
			if (this.liturgy != null) {
				liturgy.Stylesheet = style;
			}
		}

		private void btnEditStylesheets_Click(object sender, RoutedEventArgs e) {
			var dialog = new EditStylesheetsDialog();
			if (dialog.ShowDialog() == true) {
				// After OK, the dialog's choice becomes the preferred stylesheet and the list is
				// rebuilt so that choice is reselected.
				Globals.Preferences.Stylesheet = dialog.SelectedStylesheet;
				this.RelistStylesheets();
			}
		}
		private void btnPrint_Click(object sender, RoutedEventArgs e) {
			// Prints a clone of the viewer's document rather than the document on screen.
			var clone = this.viewer.Document.Clone();
			clone.Print(false);
		}
		private void btnSave_Click(object sender, RoutedEventArgs e) {
			var filters = Filters.FlowDocumentFilter;
			// The package format is listed first, ahead of the flow-document filters.
			filters.Insert(0, new FilterEntry("LANROTOR Data File", new string[] { "lsbx" }, true));
			var dialog = new CommonDialog { Filter = filters };
			dialog.ShowSave(Window.GetWindow(this), (fileName) => {
				this.SaveLiturgy(fileName);
			});
		}

		private void SaveLiturgy(string fileName) {
			// The exact, case-sensitive ".lsbx" extension exports the whole record into a new
			// package, replacing any existing file, and flushes it before disposal. Any other
			// extension saves the viewer's document with the current stylesheet and default paper
			// and document settings.
			if (System.IO.Path.GetExtension(fileName).Equals(".lsbx")) {
				using (var package = System.IO.Packaging.Package.Open(fileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite)) {
					this.CurrentRecord.ExportAllTo(package);
					package.Flush();
				}
			}
			else {
				this.viewer.Document.Save(fileName, this.styleProvider.Stylesheet, new PaperSettings(), new DocumentInfo());
			}
		}

		private void editorNotes_TextChanged(object sender, TextChangedEventArgs e) {
		}

		#endregion
	}
}
