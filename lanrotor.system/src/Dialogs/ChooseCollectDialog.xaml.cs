/*
 * Lets the user pick one collect from a module's Collects table. At initialization the dialog
 * gathers the modules that hold that table. With exactly one, it binds its tree to that module and
 * hides the module chooser; otherwise a combo box lists the modules after a placeholder entry, and
 * each selection rebinds the tree. Selecting a tree node stores its collect, and typing in the
 * filter box jumps to a matching node. Validation refuses to accept while no collect is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Dialogs;
using LANROTOR.Controls;
using LANROTOR.Data;

namespace LANROTOR.Dialogs
{
    /// <summary>
    /// Interaction logic for ChooseCollectDialog.xaml
    /// </summary>
    public partial class ChooseCollectDialog : DialogBase
    {
        // Records
        private IModule hymnal;
        private Collects collects;

        // Results
        private Collect collect;

        // Constructors
        public ChooseCollectDialog() : this(null) { }

        public ChooseCollectDialog(IModule hymnal)
        {
            // Stored before InitializeComponent, so it is in place when OnInitialized uses it to
            // preselect a combo entry.
            this.hymnal = hymnal;            
            this.InitializeComponent();
        }

        // Initialization
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            IList<IModule> modules = Globals.Modules.Where(module => module.ContainsTable<Collects>()).ToList();

            // A caller-supplied module is overridden when only one module qualifies. With none,
            // the else branch runs and the combo holds only the placeholder.
            if (modules.Count == 1)
            {
                this.hymnal = modules[0];
                this.collects = this.hymnal.GetTable<Collects>();

                this.ListCollects();

                this.labelHymnals.Visibility = Visibility.Hidden;
                this.comboHymnals.Visibility = Visibility.Hidden;
            }
            else
            {
                this.comboHymnals.Items.Add("Select a module");
                foreach (IModule m in modules)
                    this.comboHymnals.Items.Add(m);

                this.comboHymnals.SelectedItem = this.hymnal;
                // If the requested module is null or not among those listed, no item is selected,
                // and the placeholder at index 0 is chosen instead.
                if (this.comboHymnals.SelectedIndex < 0)
                    this.comboHymnals.SelectedIndex = 0;

                this.labelHymnals.Visibility = Visibility.Visible;
                this.comboHymnals.Visibility = Visibility.Visible;
            }
        }

        // Public Properties
        public Collect SelectedCollect { get { return this.collect; } }

        // Events        
        private void comboHymnals_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IModule h = this.comboHymnals.SelectedItem as IModule;

            // The placeholder string is not an IModule, so choosing it clears the tree by binding
            // a null recordset.
            this.collects = (h == null) ? null : h.GetTable<Collects>();
            this.ListCollects();
        }

        #region Actions

        private void ListCollects()
        {
            this.treeCollects.Recordset = collects;
        }

        private void treeCollects_AfterSelect(object sender, ITreeNodeChangedEventArgs e)
        {
            var node = this.treeCollects.SelectedNode;
            // No node, or a node whose Tag is not a Collect, leaves the result null, which
            // validation then rejects.
            this.collect = (node as ITreeNode) != null ? node.Tag as Collect : null;
        }

        private void textFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The filter text is normalized before the search; when no node matches, the current
            // selection is kept.
            string text = StringUtilities.ProcessString(textFilter.Text, true, true, true);
            ITreeNode node = treeCollects.FindNodeWithText(text);
            if (node != null)
                treeCollects.SelectedNode = node;
        }
        
        private void treeCollects_DoubleClick(object sender, TreeView4EventArgs e)
        {
            this.Accept();
        }

        #endregion

        #region Base

        protected override void OnAccept()
        {
            base.OnAccept();
        }

        protected override void OnValidateDialog(ValidateDialogEventArgs e)
        {
            base.OnValidateDialog(e);

            // Only an accepting result is checked, so cancelling needs no selection.
            if (e.DialogResult != true)
                return;

            if (this.collect == null)
            {
                this.Flash = "You have not selected a collect.";
                this.FlashControl(this.treeCollects);
                e.Cancel = true;
            }
        }

        #endregion
    }
}
