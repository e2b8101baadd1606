/*
 * Binds the record tree to the user's slide templates and follows its selection. The tree's
 * RecordSelected event updates slideTemplate and turns the Rename and Delete buttons on or off.
 * New, Rename and Delete act on the tree itself, and the display, save and revert calls leave the
 * work to the hosting dialog.
 */
using System.ComponentModel;
using System.Windows;
using LANROTOR.Controls;
using LANROTOR.Data;
using RENVATRA.Controls;

namespace LANROTOR.Dialogs.PropertySheets
{
	/// <summary>
	/// Lists the user's slide templates for adding, renaming and deleting; the dialog that hosts
	/// it saves or reverts the recordset.
	/// </summary>
	public partial class EditTemplatesPropertySheet : FlashControlBase, IPropertySheet
	{
		/// <summary>
		/// Set only by treeTemplates_RecordSelected, so it is null until that event fires, and
		/// again whenever the selected record is not a SlideTemplate.
		/// </summary>
		private SlideTemplate slideTemplate;

		public EditTemplatesPropertySheet()
		{
			InitializeComponent();

			this.treeTemplates.Recordset = Globals.User.SlideTemplates;
			if (this.treeTemplates.Nodes.Count > 0) {
				// Selects the first template when there is one; with no templates nothing is
				// selected, and Rename and Delete keep whatever state the XAML gave them.
				this.treeTemplates.SelectedNode = this.treeTemplates.Nodes[0];
			}
		}

		public string Header
		{
			get { return "Slide Templates"; }
		}

		public SlideTemplate SelectedSlideTemplate
		{
			get { return this.slideTemplate; }
			// A template not in the tree falls back to the first one.
			set
			{
				// The getter's field is updated by treeTemplates_RecordSelected, not by this
				// assignment.
				this.treeTemplates.SelectedRecord = value;
				if (this.treeTemplates.SelectedNode == null && this.treeTemplates.Nodes.Count > 0) {
					this.treeTemplates.SelectedNode = this.treeTemplates.Nodes[0];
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
		}

		bool IPropertySheet.ValidateControl()
		{
			return base.ValidateControl();
		}

		private void treeTemplates_RecordSelected(object sender, RecordTreeEventArgs e)
		{
			// Rename and Delete need a selected record, so a null record disables both.
			bool flag = (e.Record != null);
			this.btnDelete.IsEnabled = flag;
			this.btnRename.IsEnabled = flag;
			this.slideTemplate = e.Record as SlideTemplate;
		}

		private void btnNew_Click(object sender, RoutedEventArgs e)
		{
			this.treeTemplates.AppendNew();
		}

		private void btnRename_Click(object sender, RoutedEventArgs e)
		{
			this.treeTemplates.BeginEdit();
		}

		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{
			this.treeTemplates.DeleteNode();
		}
	}
}
