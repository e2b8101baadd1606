/*
 * Lets the user pick one of their stylesheets from a tree and edit its styles through a viewer and
 * a tabbed editor. Selecting a stylesheet clones its values once and caches the clone, so edits
 * land on the clone and reach the real stylesheet only when SaveProperties copies each cached
 * clone back. A fixed tree of style nodes decides which editor tabs each style shows, because each
 * style has child nodes tagged with tabs. Picking a style in the viewer moves the editor to a
 * matching tab. The selected style node is kept across stylesheet changes and is reapplied to the
 * new clone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANROTOR.Controls;
using LANROTOR.Data;
using RENVATRA.Controls;
using RENVATRA.Documents;

namespace LANROTOR.Dialogs.PropertySheets
{
    public partial class EditStylesheetsPropertySheet: FlashControlBase, IPropertySheet
	{
		public EditStylesheetsPropertySheet()
		{
            InitializeComponent();

            // propertyNodes is filled before the tree gets its records and first selection. The
            // record-selected handler runs DisplayValue, which looks styles up in propertyNodes
            // through GetStyleNode.
            this.propertyNodes = this.ListProperties();

            this.treeStylesheets.Recordset = Globals.User.Stylesheets;
            if (this.treeStylesheets.Nodes.Count > 0) {
                this.treeStylesheets.SelectedNode = this.treeStylesheets.Nodes[0];
            }
		}

        /// <summary>
        /// Keyed by the real stylesheet, this holds the working clone of every stylesheet opened in
        /// this sheet. Returning to a stylesheet shows its unsaved edits, and SaveProperties writes
        /// back only stylesheets that were opened.
        /// </summary>
        Dictionary<Stylesheet, PrintTextStylesheet> cachedClonedStylesheets = new Dictionary<Stylesheet, PrintTextStylesheet>();
        /// <summary>
        /// Kept across stylesheet changes so the same style stays selected when another stylesheet
        /// is shown. It is null until a style is first chosen.
        /// </summary>
        private ITreeNode selectedStyleNode;
        private Stylesheet stylesheet;
        private PrintTextStylesheet printTextStylesheet;
        private ITreeNodeCollection propertyNodes;

        #region IPropertySheet Members

        public string Header
        {
            get { return "Stylesheets"; }
        }

        public Stylesheet SelectedStylesheet
        {
            get { return this.stylesheet; }
            set
            {
                // The setter only moves the tree selection; the stored stylesheet is updated by
                // the record-selected handler. If nothing ends up selected, for example because
                // the value is not in the tree, the first stylesheet is selected instead.
                this.treeStylesheets.SelectedRecord = value;
                if (this.treeStylesheets.SelectedNode == null && this.treeStylesheets.Nodes.Count > 0) {
                    this.treeStylesheets.SelectedNode = this.treeStylesheets.Nodes[0];
                }
            }
        }

        public void DisplayProperties()
        {
        }

        public void RevertProperties()
        {
        }

        public void SaveProperties()
        {
            // Copies each cached clone into its stylesheet's values; stylesheets never opened are
            // left as they are.
            foreach (KeyValuePair<Stylesheet, PrintTextStylesheet> pair in cachedClonedStylesheets) {
                pair.Value.CopyTo(pair.Key.Values);
            }
        }

        #endregion //IPropertySheet Members

        #region Event Handlers

        private void treeStylesheets_RecordSelected(object sender, RecordTreeEventArgs e)
        {
            // Without a record, for example after the last stylesheet is deleted, delete, rename
            // and both editors are disabled. DisplayValue then points them at a null stylesheet.
            bool flag = (e.Record != null);
            this.btnDelete.IsEnabled = flag;
            this.btnRename.IsEnabled = flag;
            this.styleViewer.IsEnabled = flag;
            this.styleEditor.IsEnabled = flag;
            this.stylesheet = e.Record as Stylesheet;
            this.DisplayValue();
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            this.treeStylesheets.AppendNew();
            // Refreshes the prompt, which flashes New only while the tree is empty. For example,
            // deleting the last stylesheet brings the prompt back.
            this.ResetInstructions();
        }

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            this.treeStylesheets.BeginEdit();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            this.treeStylesheets.DeleteNode();
            this.ResetInstructions();
        }

        protected override void OnValidateControl(CancelEventArgs e)
        {
            base.OnValidateControl(e);

            // Validation also refreshes the New prompt, so an empty stylesheet list is flagged
            // whenever the sheet is checked.
            this.ResetInstructions();
        }

        #endregion //Event Handlers

        #region Methods

        /// <summary>
        /// Points the viewer and editor at the working clone of the current stylesheet, or at null
        /// when there is no stylesheet or it has no values. It then reapplies the style selection
        /// to that clone.
        /// </summary>
        private void DisplayValue()
        {
            //First, show the stylesheet
            this.printTextStylesheet = null;
            if (this.stylesheet != null && this.stylesheet.Values != null) {
                // The clone is made only on first view; later views reuse it, so edits made
                // earlier are not lost to a fresh clone.
                if (cachedClonedStylesheets.ContainsKey(stylesheet)) {
                    printTextStylesheet = cachedClonedStylesheets[stylesheet];
                }
                else {
                    this.printTextStylesheet = (PrintTextStylesheet)this.stylesheet.Values.Clone();
                    cachedClonedStylesheets.Add(stylesheet, printTextStylesheet);
                }
            }            
            this.styleViewer.Stylesheet = this.printTextStylesheet;
            this.styleEditor.Stylesheet = this.printTextStylesheet;

            //Then, reselect the current style
            if (selectedStyleNode == null) {
                // With no remembered style, Body is selected by name; GetStyleNode matches node
                // text against the enum's string form.
                this.SelectStyle(this.GetStyleNode(PrintStyleNames.Body.ToString()), false);
            }
            else {
                // ignoreIfSelected is false here because the node is unchanged but the stylesheet
                // may not be, and the editor must be handed the style from the new clone.
                this.SelectStyle(selectedStyleNode, false);
            }
        }

        private ITreeNodeCollection ListProperties()
        {
            TreeNodeCollection collection = new TreeNodeCollection();

            //TextTitle
            TreeNode textTitle = collection.Append(PrintStyleNames.Body);
            textTitle.IsSelectable = false;
            textTitle.Nodes.Add(new TreeNode(styleEditor.TabFont, "Font"));
            textTitle.Nodes.Add(new TreeNode(styleEditor.TabPosition, "Position"));

            //Subtitle
            TreeNode subtitle = collection.Append(PrintStyleNames.Heading);
            subtitle.IsSelectable = false;
            subtitle.Nodes.Add(new TreeNode(styleEditor.TabFont, "Font"));
            subtitle.Nodes.Add(new TreeNode(styleEditor.TabPosition, "Position"));
            subtitle.Nodes.Add(new TreeNode(styleEditor.TabAdvanced, "Advanced"));

            //ScriptureReference
            TreeNode scriptureReference = collection.Append(PrintStyleNames.Caption);
            scriptureReference.IsSelectable = false;
            scriptureReference.Nodes.Add(new TreeNode(styleEditor.TabFont, "Font"));
            scriptureReference.Nodes.Add(new TreeNode(styleEditor.TabPosition, "Position"));
            scriptureReference.Nodes.Add(new TreeNode(styleEditor.TabAdvanced, "Advanced"));

            //ScriptureTitle
            TreeNode scriptureTitle = collection.Append(PrintStyleNames.Rubric);
            scriptureTitle.IsSelectable = false;
            scriptureTitle.Nodes.Add(new TreeNode(styleEditor.TabFont, "Font"));
            scriptureTitle.Nodes.Add(new TreeNode(styleEditor.TabPosition, "Position"));
            scriptureTitle.Nodes.Add(new TreeNode(styleEditor.TabAdvanced, "Advanced"));

            //ReadingText
            TreeNode readingText = collection.Append(PrintStyleNames.Subcaption);
            readingText.IsSelectable = false;
            readingText.Nodes.Add(new TreeNode(styleEditor.TabFont, "Font"));

            //ReadingVerseNumber
            TreeNode readingVerseNumber = collection.Append(PrintStyleNames.Copyright);
            readingVerseNumber.IsSelectable = false;
            readingVerseNumber.Nodes.Add(new TreeNode(styleEditor.TabFont, "Font"));

            return collection;
        }

        private void SelectProperty(ITreeNode node)
        {
            // Selects the property's parent style, skipping the refresh if that style is already
            // current, and then switches the editor to the tab stored in the node's tag.
            this.SelectStyle(node.Parent, true);
            this.styleEditor.SelectedItem = node.Tag as TabItem;
        }

        /// <summary>
        /// Makes styleNode current. It shows only the tabs the style has child nodes for, then
        /// hands the editor the matching style from the working clone and tells the viewer the
        /// style's name. With ignoreIfSelected true, reselecting the current node does nothing.
        /// </summary>
        private void SelectStyle(ITreeNode styleNode, bool ignoreIfSelected)
        {
            if (this.selectedStyleNode == styleNode) {
                if (ignoreIfSelected) {
                    return;
                }
            }

            this.selectedStyleNode = styleNode;
            this.ShowTabItemIfStyleSupportsProperty(this.selectedStyleNode, this.styleEditor.TabFont);
            this.ShowTabItemIfStyleSupportsProperty(this.selectedStyleNode, this.styleEditor.TabPosition);
            this.ShowTabItemIfStyleSupportsProperty(this.selectedStyleNode, this.styleEditor.TabAdvanced);

            // View Selection
            string name = (this.selectedStyleNode == null) ? "" : this.selectedStyleNode.Text;
            // The editor gets null when no stylesheet is shown.
            this.styleEditor.TextStyle = (this.printTextStylesheet == null)? null: (PrintTextStyle)this.printTextStylesheet[name];
            this.styleViewer.SelectedStyleName = name;
        }

        private void ShowTabItemIfStyleSupportsProperty(ITreeNode styleNode, TabItem propertyTab)
        {
            propertyTab.Visibility = (this.StyleSupportsProperty(styleNode, propertyTab)) ? Visibility.Visible : Visibility.Collapsed;
        }

        private bool StyleSupportsProperty(ITreeNode styleNode, TabItem propertyTab)
        {
            return (this.GetPropertyOfStyle(styleNode, propertyTab) != null);
        }

        /// <summary>
        /// Returns the style's child whose tag is this exact tab object, or null for a null style
        /// or a tab the style lacks.
        /// </summary>
        private ITreeNode GetPropertyOfStyle(ITreeNode styleNode, TabItem propertyTab)
        {
            if (styleNode == null) {
                return null;
            }
            foreach (ITreeNode node in styleNode.Nodes) {
                if (node.Tag as TabItem == propertyTab) {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the top-level style nodes in order by exact, case-sensitive text, and returns
        /// null when no node has that name.
        /// </summary>
        private ITreeNode GetStyleNode(string styleName)
        {
            foreach (ITreeNode node in this.propertyNodes) {
                if (node.Text.Equals(styleName)) {
                    return node;
                }
            }
            return null;
        }

        #endregion //Methods

        private void styleEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.selectedStyleNode == null) {
                return;
            }

            //Check the expectation
            object tag = this.styleEditor.SelectedItem;
            foreach (ITreeNode propertyNode in this.selectedStyleNode.Nodes) {
                if (propertyNode.Tag == tag) {
                    return;
                }
            }
        }

        /// <summary>
        /// Keeps the current tab if the newly chosen style supports it, and otherwise falls to the
        /// style's first property. For example, moving from Heading on Advanced to Subcaption,
        /// which has only Font, lands on Font.
        /// </summary>
        private void styleViewer_SelectionChanged(object sender, EventArgs e)
        {
            ITreeNode styleNode = this.GetStyleNode(this.styleViewer.SelectedStyleName);
            if(styleNode != null) {
                ITreeNode selectNode = null;

                //We will want to seek to where we were
                TabItem t = this.styleEditor.SelectedItem as TabItem;
                if(t != null) {
                    // Tabs are matched by object. Font under one style therefore finds Font under
                    // another, since every style's Font node is tagged with the editor's single
                    // TabFont.
                    selectNode = this.GetPropertyOfStyle(styleNode, t);
                }

                //If the property was not found, select the first one
                if (selectNode != null) {
                    this.SelectProperty(selectNode);
                }
                else {
                    // Every style built in ListProperties has Font as its first child, so this
                    // branch lands on Font when the current tab is missing.
                    if(styleNode.Nodes.Count > 0) {
                        this.SelectProperty(styleNode.Nodes[0]);
                    }
                    else {
                        this.SelectProperty(null);
                    }
                }
            }
        }

        #region Flash Control Base

        private void ResetInstructions()
        {
            // Flashes a prompt on the New button while no stylesheets exist, and clears it
            // otherwise.
            if (this.treeStylesheets.Nodes.Count == 0) {
                this.Flash = "To create a Stylesheet, click \"New\"";
                this.FlashControl(this.btnNew);
            }
            else {
                this.ClearFlash();
            }
        }

        bool IPropertySheet.ValidateControl()
        {
            // Routes the interface's validation call to the base class implementation.
            return base.ValidateControl();
        }

        #endregion
    }
}
