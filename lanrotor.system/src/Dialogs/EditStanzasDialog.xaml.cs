/*
 * The dialog edits a StanzaCollection through a tree of nodes, each tagged with its stanza.
 * Selecting a node hands that stanza to the editor control, and the add and remove buttons change
 * the node list. A PropertyChanged subscription on each stanza keeps node text in step with stanza
 * names. GetStanzas rebuilds the collection from the current nodes, and OnAccept applies the
 * editor's pending edits.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace LANROTOR.Dialogs
{
	using LANROTOR.Data;
    using System.Windows.Controls;
    using System.Windows;
    using RENVATRA.Dialogs;
	using RENVATRA.Controls;

	/// <summary>
	/// Edits an array of stanzas.
	/// </summary>
	public partial class EditStanzasDialog
            : DialogBase
	{
        /// <summary>
        /// GetStanzas clears and refills this same instance, so the caller's collection is changed
        /// in place.
        /// </summary>
        private StanzaCollection stanzas;

		/// <summary>
		/// Initializes a new instance of the <see cref="EditStanzasDialog"/> class.
		/// </summary>
		/// <param name="stanzas">The stanzas.</param>
		public EditStanzasDialog(StanzaCollection stanzas)
		{
			this.stanzas = stanzas;
			InitializeComponent();
			Stanza stanza;
			ITreeNodeCollection treeNodes = new TreeNodeCollection();
			for (int i = 0; i < stanzas.Count; i++)
			{
				stanza = stanzas[i];
				// This subscription lets stanza_PropertyChanged refresh this node's text when the
				// stanza's Name changes.
				stanza.PropertyChanged += new PropertyChangedEventHandler(this.stanza_PropertyChanged);
				var node = new TreeNode(stanzas[i]);
				node.Tag = stanza;
				treeNodes.Add(node);
			}
			this.treeStanzas.Nodes = treeNodes;
		}

		/// <summary>
		/// Gets the stanzas.
		/// </summary>
		/// <returns></returns>
		public StanzaCollection GetStanzas()
		{
			// The collection is cleared first and refilled from the tree, so the result follows
			// node order and skips any node whose Tag is not a Stanza.
			this.stanzas.Clear();
			for (int i = 0; i < this.treeStanzas.Nodes.Count; i++)
			{
				var node = this.treeStanzas.Nodes[i];
				var stanza = node.Tag as Stanza;
				if (stanza != null)
				{
					this.stanzas.Add(stanza);
				}
			}
			return this.stanzas;
		}

		private void treeStanzas_AfterSelect(object sender, RENVATRA.Controls.ITreeNodeChangedEventArgs e)
		{
			ITreeNode node = this.treeStanzas.SelectedNode;
			Stanza stanza = (node == null ? null : node.Tag as Stanza);
			this.editor.Stanza = stanza;

			// Remove is enabled only while a node is selected.
			this.btnRemoveStanza.IsEnabled = (node != null);
		}

		private void btnAddStanza_Click(object sender, RoutedEventArgs e)
		{
			Stanza s = Stanza.CreateNew();
			int val;
			int number = 0;
			// The new number is one past the highest numeric Number. For example, "1", "3" and "B"
			// give 3, so the new stanza is "4" and is named "Stanza 4". With no numeric Number it
			// becomes "1".
			foreach (var n in this.treeStanzas.Nodes)
			{
				if (int.TryParse(((Stanza)n.Tag).Number, out val))
				{
					number = Math.Max(number, val);
				}
			}
			number++;
			s.Number = number.ToString();
			s.Name = "Stanza " + s.Number;
			ITreeNode newNode = new TreeNode(s);
			// The new stanza gets a PropertyChanged handler here, like stanzas added in the
			// constructor.
			s.PropertyChanged += new PropertyChangedEventHandler(this.stanza_PropertyChanged);
			this.treeStanzas.Nodes.Add(newNode);
			this.treeStanzas.SelectedNode = newNode;
			this.treeStanzas.BeginEdit();
		}

		private void btnRemoveStanza_Click(object sender, RoutedEventArgs e)
		{
			this.treeStanzas.DeleteNode();
		}

        /// <summary>
        /// Called when [validate dialog].
        /// </summary>
        /// <param name="e">The <see cref="RENVATRA.Dialogs.ValidateDialogEventArgs"/> instance containing the event data.</param>
        protected override void OnValidateDialog(ValidateDialogEventArgs e)
        {
            base.OnValidateDialog(e);
        }

        /// <summary>
        /// Called when [accept].
        /// </summary>
        protected override void OnAccept()
        {
            base.OnAccept();

            // This applies edits still pending in the editor, so they are kept when the dialog is
            // accepted.
            this.editor.ApplyEdits();
        }

        private void stanza_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Name"))
            {
                // Only Name changes matter here, and the text is read back from the node's own
                // Tag.
                var node = this.treeStanzas.FindValue(sender);
                if (node != null)
                {
                    node.Text = ((Stanza)node.Tag).Name;
                }
            }
        }

        private void treeStanzas_AfterLabelEdit(object sender, AfterNodeLabelEditEventArgs e)
        {
            // If the edit is cancelled, or the node has no Stanza tag, the stanza is left
            // unchanged.
            if (e.Cancel)
                return;

            Stanza stanza = (e.Node == null ? null : e.Node.Tag as Stanza);
            if (stanza == null)
                return;
            stanza.Name = e.Label;
        }
	}
}
