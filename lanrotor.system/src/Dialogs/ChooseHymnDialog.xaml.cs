/*
 * Dialog that lets the user pick a hymn from a module that holds a Hymns table. If exactly one
 * module qualifies, its hymns are listed at once and the module chooser is hidden; otherwise the
 * combo box offers a placeholder followed by each module, and hymns load when a module is chosen.
 * Selecting a tree node stores its Hymn, the filter box moves the selection to a matching node,
 * and a double-click accepts. Validation blocks acceptance while no hymn is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using LANROTOR.Controls;
using LANROTOR.Data;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Dialogs;

namespace LANROTOR.Dialogs
{
    public partial class ChooseHymnDialog : DialogBase
    {
        private IModule hymnal;
        private Hymns hymns;
        private Hymn hymn;

        /// <summary>
        /// Uses the first registered hymnal, or null when there is none.
        /// </summary>
        public ChooseHymnDialog() : this(Globals.Hymnals.Count > 0 ? Globals.Hymnals[0] : null)
        {
        }

        public ChooseHymnDialog(IModule hymnal)
        {
            this.hymnal = hymnal;
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The hymnal passed to the constructor is only a preference; the list is rebuilt from
            // all modules holding a Hymns table.
            IList<IModule> modules = Globals.Modules.Where(module => module.ContainsTable<Hymns>()).ToList();

            if (modules.Count == 1) {
                hymnal = modules[0];
                hymns = hymnal.GetTable<Hymns>();
                ListHymns();
                labelHymnals.Visibility = Visibility.Collapsed;
                comboHymnals.Visibility = Visibility.Collapsed;
            } else {
                comboHymnals.Items.Add("Select a module");
                foreach (IModule module in modules)
                    comboHymnals.Items.Add(module);
                // Preselects the given hymnal; if it is not in the list, the placeholder at index
                // 0 is chosen instead.
                comboHymnals.SelectedItem = hymnal;
                if (comboHymnals.SelectedIndex < 0)
                    comboHymnals.SelectedIndex = 0;
                labelHymnals.Visibility = Visibility.Visible;
                comboHymnals.Visibility = Visibility.Visible;
            }
        }

        public Hymn SelectedHymn {
            get {
                return hymn;
            }
        }

        private void comboHymnals_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The placeholder string is not an IModule, so choosing it sets hymns to null and
            // empties the tree.
            IModule module = comboHymnals.SelectedItem as IModule;
            hymns = module == null ? null : module.GetTable<Hymns>();
            ListHymns();
        }

        private void ListHymns()
        {
            treeHymns.Recordset = hymns;
        }

        private void treeHymns_AfterSelect(object sender, ITreeNodeChangedEventArgs e)
        {
            ITreeNode node = treeHymns.SelectedNode;
            hymn = node == null ? null : node.Tag as Hymn;
        }

        private void textFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The filter text is normalised with ProcessString before searching; when nothing
            // matches, the current selection stays.
            string text = StringUtilities.ProcessString(textFilter.Text, true, true, true);
            ITreeNode node = treeHymns.FindNodeWithText(text);
            if (node != null)
                treeHymns.SelectedNode = node;
        }

        private void treeHymns_DoubleClick(object sender, TreeView4EventArgs e)
        {
            Accept();
        }

        protected override void OnAccept()
        {
            base.OnAccept();
        }

        protected override void OnValidateDialog(ValidateDialogEventArgs e)
        {
            base.OnValidateDialog(e);
            // Only an accepting result is checked, so the user can cancel without selecting a
            // hymn.
            if (e.DialogResult != true)
                return;

            if (hymn == null) {
                Flash = "You have not selected a hymn.";
                FlashControl(treeHymns);
                e.Cancel = true;
            }
        }
    }
}
