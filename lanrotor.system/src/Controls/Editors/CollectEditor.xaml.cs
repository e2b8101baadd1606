using System;
using System.Windows.Controls;
using System.Windows.Input;
using RENVATRA.Data;
using LANROTOR.Data;
using LANROTOR.Data.Packages;

namespace LANROTOR.Controls.Editors
{
	/// <summary>
	/// Edits a collect: its text through its package, and its name, number, page, scripture and
	/// topics.
	/// </summary>
	public partial class CollectEditor : RecordEditorBase
	{
		private Collect collect;

		public CollectEditor()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Fields are written back only outside DisplayValue, so the display pass never copies the
		/// previous collect's fields onto the new one. An empty page box clears the page number.
		/// </summary>
		protected override void _ApplyEdits(bool duringDisplayValue)
		{
			if (collect == null || duringDisplayValue)
				return;
			editor.ApplyEdits();
			collect.Name = textName.Text;
			collect.index = textIndex.Text;
			int page;
			collect.pageNumber = int.TryParse(textPageNumber.Text, out page) ? (int?)page : null;
			collect.scripture = DataUtilities.PreLoadStringsForAttribute(textScripture.Text);
			collect.topics = DataUtilities.PreLoadStringsForAttribute(textTopics.Text);
		}

		protected override void FlashName()
		{
			FlashControl(textName);
		}

		protected override void OnRecordFieldChanged(RecordFieldChangedEventArgs e)
		{
			if (collect == null)
				return;
			if (e.Field.Equals("name"))
				textName.Text = collect.Name;
		}

		protected override void DisplayValue()
		{
			collect = Value as Collect;

			if (collect != null)
			{
				LoadPackage(collect.Package);
				textName.SetText(collect.Name);
				textIndex.SetText(collect.index);
				textPageNumber.SetText(collect.pageNumber.HasValue ? collect.pageNumber.Value.ToString() : "");
				textScripture.SetText(Globals.PreSaveStrings(collect.scripture));
				textTopics.SetText(Globals.PreSaveStrings(collect.topics));
			}
			else
			{
				LoadPackage(null);
				textName.SetText("");
				textIndex.SetText("");
				textPageNumber.SetText("");
				textScripture.SetText("");
				textTopics.SetText("");
			}
		}

		private void LoadPackage(CollectPackage package)
		{
			editor.Package = package;
			contentTabs.LoadPackage(package);
		}

		private void textName_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (collect != null)
				collect.Name = textName.Text;
		}

		private void PreviewTextInput_CoerceNumerical(object sender, TextCompositionEventArgs e)
		{
			short test;
			if (!Int16.TryParse(e.Text, out test))
				e.Handled = true;
		}

		private void contentTabs_SelectedNameChanged(object sender, EventArgs e)
		{
			editor.SelectedName = contentTabs.SelectedName;
			editor.ClearFlash();
		}
	}
}
