#pragma warning disable 436
using RENVATRA.Controls;
using LANROTOR.Data;
using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media.Effects;
using System.ComponentModel;

namespace LANROTOR.Controls.Editors
{
	/// <summary>
	/// Interaction logic for CopyrightHolderEditor.xaml
	/// </summary>
	public partial class CopyrightHolderEditor : RecordEditorBase
	{
		private CopyrightHolder copyrightHolder;
		/// <summary>
		/// Contact whose fields the four boxes show; SaveContact writes back to it, so it must
		/// still refer to the previous contact when a new node is selected.
		/// </summary>
		private Contact currentContact;

		public CopyrightHolderEditor()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Rebuilds the holder's contacts from the tree nodes in display order, so new and deleted
		/// offices take effect; nothing is written while no holder is loaded.
		/// </summary>
		protected override void _ApplyEdits (bool duringDisplayValue)
		{
			ContactCollection contacts;

			if (this.copyrightHolder != null)
			{
				contacts = new ContactCollection();
				// Every node's Tag must be a Contact; a Tag of another type makes the cast throw.
				foreach (TreeNode node in this.treeOffices.Nodes)
				{
					contacts.Add( (Contact)node.Tag );
				}

				this.copyrightHolder.Name = this.textName.Text;
				this.copyrightHolder.contacts = contacts;
                
			}
		}

		protected override void OnValidateControl (System.ComponentModel.CancelEventArgs e)
		{
			base.OnValidateControl(e);
		}

		protected override void FlashName()
		{
			base.FlashControl(this.textName);
		}

		protected override void OnRecordFieldChanged (RENVATRA.Data.RecordFieldChangedEventArgs e)
		{
            if (this.copyrightHolder == null)
            {
                return;
            }

			if (e.Field.Equals("name"))
			{
				this.textName.Text = this.copyrightHolder.Name;
			}
		}

		protected override void DisplayValue()
		{
			TreeNode node;
			TreeNodeCollection nodes;
			ContactCollection contacts;
			int index;

			this.copyrightHolder = this.Value as CopyrightHolder;
			if (this.copyrightHolder != null)
			{
                this.textName.SetText(this.copyrightHolder.Name);

				nodes = new TreeNodeCollection();
				contacts = (ContactCollection)this.copyrightHolder.contacts;
				for (index = 0; index < contacts.Count; index++)
				{
					node = new TreeNode(contacts[index]);

					nodes.Add(node);
				}
				this.treeOffices.Nodes = nodes;

				// Selecting the first office raises AfterSelect, which fills the contact fields;
				// with no offices, setting Nodes has already raised AfterSelect with no selection,
				// which cleared and disabled them.
				if (nodes.Count > 0)
				{
					this.treeOffices.SelectedNode = nodes[0];
				}
			}
			else
			{
				this.textName.SetText("");

				this.treeOffices.Nodes = new TreeNodeCollection();
				this.treeOffices.SelectedNode = null;
			}
		}

		/// <summary>
		/// Copies the four boxes into the contact last shown; does nothing before the first
		/// selection or after an empty tree was loaded.
		/// </summary>
		private void SaveContact()
		{
			if (this.currentContact != null)
			{
				this.currentContact.Address = this.textAddress.Text;
				this.currentContact.Phone = this.textPhone.Text;
				this.currentContact.Fax = this.textFax.Text;
				this.currentContact.Email = this.textEmail.Text;
			}
		}

		/// <summary>
		/// Stores the contact as current before filling the boxes; a null contact disables and
		/// blanks all four boxes, so nothing can be typed without an office selected.
		/// </summary>
		private void DisplayContact (Contact contact)
		{
			this.currentContact = contact;
			if (contact != null)
			{
				this.textAddress.IsEnabled = true;
				this.textPhone.IsEnabled = true;
				this.textFax.IsEnabled = true;
				this.textEmail.IsEnabled = true;

                this.textAddress.SetText(contact.Address);
                this.textPhone.SetText(contact.Phone);
                this.textFax.SetText(contact.Fax);
                this.textEmail.SetText(contact.Email);
			}
			else
			{
				this.textAddress.IsEnabled = false;
				this.textPhone.IsEnabled = false;
				this.textFax.IsEnabled = false;
				this.textEmail.IsEnabled = false;

				this.textAddress.SetText("");
				this.textPhone.SetText("");
				this.textFax.SetText("");
				this.textEmail.SetText("");
			}
		}

		/// <summary>
		/// Picks the first free name in the series "New office", "New office (1)", "New office (2)"
		/// by exact, case-sensitive comparison with node texts: with the first two present, passes
		/// 0 and 1 find a match and pass 2 keeps "New office (2)".
		/// </summary>
		private void btnNew_Click (object sender, RoutedEventArgs e)
		{
			Contact contact = new Contact();
			int number = -1;
			int index;
			bool found;
			ITreeNodeCollection nodes = this.treeOffices.Nodes;
			TreeNode node;

			// Find name not conflicting with an existing contact
			do
			{
				number++;
				contact.Office = "New office";
				if (number > 0) contact.Office += " (" + number.ToString() + ")";

				found = false;
				for (index = 0; index < nodes.Count; index++)
				{
					if (nodes[index].Text.Equals(contact.Office))
					{
						found = true;
						break;
					}
				}
			} while (found);

			// Create new contact node
			node = new TreeNode(contact);
			this.treeOffices.Nodes.Add(node);
			this.treeOffices.SelectedNode = node;

			// Edit office/city name
			this.treeOffices.BeginEdit();
		}

		private void btnDelete_Click (object sender, RoutedEventArgs e)
		{
			this.treeOffices.DeleteNode();
		}

		/// <summary>
		/// Order matters: SaveContact runs while currentContact still points at the previously
		/// shown contact, so the box values land there before DisplayContact replaces it.
		/// </summary>
		private void treeOffices_AfterSelect (object sender, ITreeNodeChangedEventArgs e)
		{
			ITreeNode selected = this.treeOffices.SelectedNode;

			this.SaveContact();
			if (selected != null)
			{
				this.DisplayContact((Contact)selected.Tag);
			}
			else
			{
				this.DisplayContact(null);
			}
		}

		private void treeOffices_AfterLabelEdit (object sender, AfterNodeLabelEditEventArgs e)
		{
			// An empty or null label cancels the edit so the office keeps its name; otherwise the
			// tagged contact is renamed and the node reselected. Duplicate names are not checked
			// here.
			if (e.Label == null || e.Label.Length == 0)
			{
				e.Cancel = true;
			}
			else if (e.Node != null && !e.Cancel)
			{
                Contact contact = (Contact)e.Node.Tag;

				contact.Office = e.Label;
				this.treeOffices.SelectedNode = e.Node;
			}
		}

		/// <summary>
		/// Each change is written straight into the selected node's contact, apart from
		/// SaveContact; the Tag check skips nodes without a contact.
		/// </summary>
		private void textAddress_TextChanged (object sender, TextChangedEventArgs e)
		{
			ITreeNode selected = this.treeOffices.SelectedNode;

			if (selected != null && selected.Tag != null)
			{
                Contact contact = (Contact)selected.Tag;

				contact.Address = this.textAddress.Text;
			}
		}

		private void textPhone_TextChanged (object sender, TextChangedEventArgs e)
		{
			ITreeNode selected = this.treeOffices.SelectedNode;

			if (selected != null && selected.Tag != null)
			{
                Contact contact = (Contact)selected.Tag;

				contact.Phone = this.textPhone.Text;
			}
		}

		private void textFax_TextChanged (object sender, TextChangedEventArgs e)
		{
			ITreeNode selected = this.treeOffices.SelectedNode;

			if (selected != null && selected.Tag != null)
			{
                Contact contact = (Contact)selected.Tag;

				contact.Fax = this.textFax.Text;
			}
		}

		private void textEmail_TextChanged (object sender, TextChangedEventArgs e)
		{
			ITreeNode selected = this.treeOffices.SelectedNode;

			if (selected != null && selected.Tag != null)
			{
                Contact contact = (Contact)selected.Tag;

				contact.Email = this.textEmail.Text;
			}
		}

		private void textName_TextChanged(object sender, TextChangedEventArgs e)
		{
            if (this.copyrightHolder == null)
            {
                return;
            }

			this.copyrightHolder.Name = this.textName.Text;
		}

		private void treeOffices_BeforeDelete (object sender, TreeView4CancelEventArgs e)
		{
			ITreeNode node = e.Node;

			if (node != null)
			{
				// The dialog defaults to Cancel and any answer other than OK cancels the deletion;
				// a null node leaves e.Cancel as it was.
				e.Cancel = (MessageBox.Show("\"" + node.Text + "\" will be deleted permanently.", "LANROTOR Editor - Delete Office",
					MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.Cancel) != MessageBoxResult.OK);
			}
		}
	}
}
#pragma warning restore 436
