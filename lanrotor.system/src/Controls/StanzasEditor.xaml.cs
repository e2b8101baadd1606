/*
 * Edits a list of stanzas as nodes in a tree view. The Stanzas setter builds one node per non-null
 * stanza and hooks its PropertyChanged event. The add, remove and label-edit handlers change the
 * tree and the stanzas, and the Stanzas getter refills the assigned collection from the current
 * nodes. hasChanges is set by every edit and by any stanza property change, and cleared when
 * Stanzas is read or assigned.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using RENVATRA;
using RENVATRA.Controls;
using LANROTOR.Data;

namespace LANROTOR.Controls
{
	public partial class StanzasEditor : UserControl, ICanHasChanges
	{
		private StanzaCollection stanzas;
		private bool hasChanges;

		public StanzasEditor()
		{
			InitializeComponent();
		}

		#region ICanHasChanges Members

		/// <summary>
		/// Reading this property rewrites the assigned collection in place: it is cleared and
		/// refilled in tree order from nodes whose Tag is a Stanza, so removed nodes drop out and
		/// added ones appear; null if nothing was assigned.
		/// </summary>
		public StanzaCollection Stanzas
		{
			get
			{
				if (this.stanzas == null)
					return null;

				this.stanzas.Clear();

				Stanza stanza;
				foreach (ITreeNode node in this.treeStanzas.Nodes)
				{
					stanza = node.Tag as Stanza;
					if (stanza != null)
						this.stanzas.Add(stanza);
				}

				// Taking the stanzas counts as accepting the edits, so HasChanges reads false
				// afterwards.
				this.hasChanges = false;
				return this.stanzas;
			}
			set
			{
				this.stanzas = value;
				Stanza stanza;
				ITreeNodeCollection nodes = new TreeNodeCollection();
				if (this.stanzas != null)
				{
					TreeNode node;
					for (int i = 0; i < this.stanzas.Count; i++)
					{
						stanza = this.stanzas[i];
						// Null entries get no node, so the getter leaves them out when it refills
						// the collection.
						if (stanza == null)
							continue;
						stanza.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(stanza_PropertyChanged);
						node = new TreeNode(this.stanzas[i]);
						node.Tag = stanza;
						nodes.Add(node);
					}
				}
				this.treeStanzas.Nodes = nodes;

				this.hasChanges = false;
			}
		}
		public bool HasChanges
		{
			get { return this.hasChanges; }
		}

		#endregion

		private void treeStanzas_AfterSelect(object sender, ITreeNodeChangedEventArgs e)
		{
			ITreeNode node = this.treeStanzas.SelectedNode;
			// Shows the selected stanza in the editor, or clears the editor when nothing is
			// selected; removing is enabled only while a node is selected.
			Stanza stanza = node == null ? null : (node.Tag as Stanza);
			this.editor.Stanza = stanza;
			this.btnRemoveStanza.IsEnabled = node != null;
		}

		private void btnAddStanza_Click(object sender, RoutedEventArgs e)
		{
			Stanza stanza = Stanza.CreateNew();

			// The new number is one more than the highest numeric stanza number, and non-numeric
			// numbers are skipped. Example: "1", "3" and "B" give 4 and the name "Stanza 4"; an
			// empty tree gives 1.
			int number;
			int high = 0;
			foreach (ITreeNode node in this.treeStanzas.Nodes)
			{
				if (Int32.TryParse(((Stanza)node.Tag).Number, out number))
					high = Math.Max(high, number);
			}
			high++;
			stanza.Number = high.ToString();
			stanza.Name = "Stanza " + stanza.Number;

			// The TreeNode constructor sets the stanza as the node's Tag, so Stanzas includes it.
			// As in the Stanzas setter, property changes mark the editor changed and rename the node.
			stanza.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(stanza_PropertyChanged);
			ITreeNode node2 = new TreeNode(stanza);
			this.treeStanzas.Nodes.Add(node2);
			this.treeStanzas.SelectedNode = node2;
			// The label edit lets the user rename the stanza at once; the edited label reaches the
			// stanza in treeStanzas_AfterLabelEdit.
			this.treeStanzas.BeginEdit();
			this.hasChanges = true;
		}
		private void btnRemoveStanza_Click(object sender, RoutedEventArgs e)
		{
			this.treeStanzas.DeleteNode();
			this.hasChanges = true;
		}

		private void stanza_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			this.hasChanges = true;
			// Only a Name change relabels the node; any other property change only marks the
			// editor changed.
			if (e.PropertyName.Equals("Name"))
			{
				ITreeNode node = this.treeStanzas.FindValue(sender);
				if (node != null)
				{
					node.Text = ((Stanza)node.Tag).Name;
				}
			}
		}
		private void treeStanzas_AfterLabelEdit(object sender, AfterNodeLabelEditEventArgs e)
		{
			if (e.Cancel)
				return;

			Stanza stanza = e.Node == null ? null : (e.Node.Tag as Stanza);
			if (stanza == null)
				return;

			stanza.Name = e.Label;
		}
		private void treeStanzas_BeforeDelete(object sender, TreeView4CancelEventArgs e)
		{
			// Does not prompt if the delete was already cancelled or handled. Otherwise the delete
			// goes ahead only when the user clicks OK, and Cancel is the default button.
			if (e.Cancel)
				return;
			if (e.Handled)
				return;

			Stanza stanza = (Stanza)(e.Node.Tag);
			StringBuilder message = new StringBuilder();
			message.Append("The content of \"");
			message.Append(stanza.Name);
			message.Append("\" will be deleted permanently.");
			e.Cancel = MessageBox.Show(message.ToString(), "Delete Stanza - " + AppUtilities.AppTitle, MessageBoxButton.OKCancel,
				MessageBoxImage.Asterisk, MessageBoxResult.Cancel) != MessageBoxResult.OK;
		}
	}
}
