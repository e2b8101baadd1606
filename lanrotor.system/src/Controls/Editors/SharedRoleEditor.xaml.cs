using System.ComponentModel;
using System.Windows.Controls;
using RENVATRA.Data;
using LANROTOR.Data;

namespace LANROTOR.Controls.Editors
{
	/// <summary>
	/// Edits a shared role, which is only a name. The name is written to the role as it is typed.
	/// </summary>
	public partial class SharedRoleEditor : RecordEditorBase
	{
		private SharedRole sharedRole;

		public SharedRoleEditor()
		{
			InitializeComponent();
		}

		protected override void _ApplyEdits(bool duringDisplayValue)
		{
		}

		protected override void OnValidateControl(CancelEventArgs e)
		{
			base.OnValidateControl(e);
		}

		protected override void FlashName()
		{
			FlashControl(textName);
		}

		protected override void DisplayValue()
		{
			sharedRole = Value as SharedRole;
			textName.SetText(sharedRole == null ? "" : sharedRole.Name);
		}

		protected override void OnRecordFieldChanged(RecordFieldChangedEventArgs e)
		{
			if (sharedRole == null)
				return;
			if (e.Field.Equals("name"))
				textName.Text = sharedRole.Name;
		}

		private void textName_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (sharedRole != null)
				sharedRole.Name = textName.Text;
		}
	}
}
