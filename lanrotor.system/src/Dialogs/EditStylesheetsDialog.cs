using System.Windows;
using System.Windows.Controls;
using LANROTOR.Dialogs.PropertySheets;
using RENVATRA.Dialogs;
using RENVATRA.Controls;
using RENVATRA.Data;
namespace LANROTOR.Dialogs
{
	public class EditStylesheetsDialog : PropertySheetsDialogBase
	{
		EditStylesheetsPropertySheet editStylesheetsPropertySheet;
		public EditStylesheetsDialog()
		: base(new IPropertySheet[] { new EditStylesheetsPropertySheet() })
		{
			this.Title = "Stylesheets";
			// The sheet is created inside the base constructor call, so it is fetched back from
			// PropertySheets rather than held from construction.
			this.editStylesheetsPropertySheet = (EditStylesheetsPropertySheet)this.PropertySheets[0];
			Width = 692;
			Height = 536;
		}
		public LANROTOR.Data.Stylesheet SelectedStylesheet
		{
			get
			{
				return this.editStylesheetsPropertySheet.SelectedStylesheet;
			}
			set
			{
				this.editStylesheetsPropertySheet.SelectedStylesheet = value;
			}
		}
		protected override void OnValidateDialog(ValidateDialogEventArgs e)
		{
			// Only an accepting close is validated, so Cancel still closes. Setting Cancel keeps the
			// dialog open; the base handler still runs so it can add its own checks.
			if (e.DialogResult == true && !this.editStylesheetsPropertySheet.ValidateControl())
			{
				e.Cancel = true;
			}
			base.OnValidateDialog(e);
		}
		protected override void OnAccept()
		{
			base.OnAccept();

			// Stylesheet edits are persisted only on accept; reject reverts them, so the sheet
			// edits the user's collection in place.
			Globals.User.Stylesheets.Save();
		}
		protected override void OnReject()
		{
			base.OnReject();

			Globals.User.Stylesheets.Revert();
		}
	}
}
