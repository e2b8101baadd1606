/*
 * A dialog that lists a stanza collection as checkable tree nodes, one per stanza in order, and
 * reports which ones are checked. Reading SelectedStanzas builds a SelectedStanzaCollection over
 * the original stanzas from the checked nodes; setting it checks exactly the nodes whose stanza is
 * in the given collection. When a refrain node is checked, NodeChecked unchecks every other
 * refrain.
 */
#region Namespace and Usings

using System.Windows;
using RENVATRA.Controls;
using RENVATRA.Dialogs;
using LANROTOR.Data;

#endregion

namespace LANROTOR.Dialogs {
    public partial class ChooseStanzasDialog : DialogBase {

        #region Private Fields

        /// <summary>
        /// Raised while NodeChecked is unchecking other refrains, so that the check changes it
        /// makes itself are not handled again.
        /// </summary>
        private bool ignoreNodeChecked;
        /// <summary>
        /// Kept so that SelectedStanzas builds its result against the full stanza list.
        /// </summary>
        private readonly StanzaCollection originalStanzas;

        #endregion

        #region Construction

        public ChooseStanzasDialog(StanzaCollection stanzas) {
            InitializeComponent();
            originalStanzas = stanzas;
            ListStanzas(stanzas);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Adds checked stanzas in node order; nodes whose Tag is not a Stanza are skipped.
        /// </summary>
        public SelectedStanzaCollection SelectedStanzas {
            get {
                var candidate = new SelectedStanzaCollection(originalStanzas);
                ITreeNodeCollection nodes = this.treeStanzas.Nodes;
                for(int i = 0; i < nodes.Count; i++) {
                    ITreeNode node = nodes[i];
                    if(node.Tag is Stanza && node.IsChecked) {
                        candidate.Add((Stanza)node.Tag);
                    }
                }
                return candidate;
            }
            // Each node is set either way: checked if its stanza is in value, unchecked otherwise.
            // Value must not be null.
            set {
                ITreeNodeCollection nodes = this.treeStanzas.Nodes;
                for(int i = 0; i < nodes.Count; i++) {
                    ITreeNode node = nodes[i];
                    node.IsChecked = (node.Tag is Stanza && value.Contains((Stanza)node.Tag));
                }
            }
        }

        #endregion

        #region Strongly Typed Event Dispatchers

        protected override void OnValidateDialog(ValidateDialogEventArgs e) {
            base.OnValidateDialog(e);
        }

        #endregion

        #region Helper Methods

        private void ListStanzas(StanzaCollection stanzas) {
            ITreeNodeCollection nodes = new TreeNodeCollection();
            for(int i = 0; i < stanzas.Count; i++) {
                Stanza stanza = stanzas[i];
                var node = new TreeNode(stanza) {ShowCheckBox = true};
                nodes.Add(node);
            }
            this.treeStanzas.Nodes = nodes;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Only a refrain becoming checked triggers the pass. For example, checking refrain R2
        /// while R1 is checked unchecks R1, and ordinary stanzas are left alone.
        /// </summary>
        private void treeStanzas_NodeChecked(object sender, TreeView4EventArgs e) {
            if(ignoreNodeChecked) return;
            Stanza stanza = e.Node == null ? null : e.Node.Tag as Stanza;
            if(stanza == null) return;
            if(stanza.IsRefrain && e.Node.IsChecked) {
                ignoreNodeChecked = true;
                ITreeNode node;
                Stanza otherStanza;
                ITreeNodeCollection nodes = this.treeStanzas.Nodes;
                for(int i = 0; i < nodes.Count; i++) {
                    node = nodes[i];
                    otherStanza = node.Tag as Stanza;
                    if(otherStanza != null && otherStanza != stanza && otherStanza.IsRefrain) {
                        node.IsChecked = false;
                    }
                }
                ignoreNodeChecked = false;
            }
        }

        /// <summary>
        /// Unchecks every node in the tree.
        /// </summary>
        private void btnClearAll_Click(object sender, RoutedEventArgs e) {
            foreach(var node in treeStanzas.Nodes) {
                node.IsChecked = false;
            }
        }

        /// <summary>
        /// Checks every node in the tree.
        /// </summary>
        private void btnSelectAll_Click(object sender, RoutedEventArgs e) {
            foreach(var node in treeStanzas.Nodes) {
                node.IsChecked = true;
            }
        }

        #endregion

    }

}
