using System;
using System.IO;
using RENVATRA.Controls;
using RENVATRA.Data;
using System.Windows;
namespace RENVATRA.Dialogs
{
	public partial class StateChooser : DialogBase
	{
		/// <summary>
		/// Dialog that lists the saved state files of one module and labels each with a time read
		/// from its file name. Picking a node records the file's path. Confirming the dialog is
		/// refused while nothing is chosen.
		/// </summary>
		readonly string statePath;
		private string selectedModule;
		private string selectedStatePath;

		public StateChooser(string moduleName)
		{
			InitializeComponent();
			selectedModule = moduleName;
			// The path is built by plain concatenation, so AppDataPath must end with a separator.
			statePath = AppUtilities.AppDataPath + "States\\";
			ListTimes();
		}

		public string SelectedPath
		{
			get{ return selectedStatePath; }
		}

		private void ListTimes()
		{
			TreeNodeCollection lst = new TreeNodeCollection();
			// A null module name or a missing folder leaves the list empty instead of failing.
			if (selectedModule != null)
			{
				string path = statePath + selectedModule;
				if (Directory.Exists(path))
				{
					foreach (string time in Directory.GetFiles(path))
					{
						string name = Path.GetFileNameWithoutExtension(time);
						DateTime stateTime = DataUtilities.ReadState(name);
						// Shown in local time as the month name, day, year and 12-hour time.
						string niceTime = stateTime.ToLocalTime().ToString("MMMM d, yyyy h:mm tt");
						lst.Add(new TreeNode(time, niceTime));
					}
				}
			}
			treeSource.Nodes = lst;
		}

		private void treeSource_AfterSelect(object sender, ITreeNodeChangedEventArgs e)
		{
			ClearFlash();
			var selectedNode = treeSource.SelectedNode;
			// With no selection, or a tag that is not a string, the path is null, and validation
			// treats that as no choice.
			selectedStatePath = selectedNode == null ? null : selectedNode.Tag as string;
		}

		protected override void OnValidateDialog(ValidateDialogEventArgs e)
		{
			// Only a positive result is checked, so cancelling always closes the dialog.
			if (e.DialogResult == true &&
			    selectedStatePath == null)
			{
				Flash = "Select a state";
				FlashControl(treeSource);
				e.Cancel = true;
			}
			base.OnValidateDialog(e);
		}
	}
}
