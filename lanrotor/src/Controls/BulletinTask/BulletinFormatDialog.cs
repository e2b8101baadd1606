/*
 * Dialog for choosing and editing the bulletin's stylesheet, built on a base dialog with a single
 * stylesheet property sheet. Accepting saves the user's stylesheet collection and cancelling
 * reverts it, each after the base handling runs.
 */
using System.Windows;
using System.Windows.Controls;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Dialogs;
using LANROTOR.Data;
using LANROTOR.Dialogs.PropertySheets;

namespace LANROTOR.Controls.BulletinTask {
	public class BulletinFormatDialog: ServiceFormatDialogBase {
		private EditStylesheetsPropertySheet editStylesheetsPropertySheet;
		public BulletinFormatDialog(ServiceSettings settings):
				base(new EditStylesheetsPropertySheet(), settings) {
			Title="Bulletin Format";
			// The cast relies on the sheet passed to the base constructor being stored first in
			// PropertySheets.
			editStylesheetsPropertySheet=(EditStylesheetsPropertySheet)PropertySheets[0];
		}
		public Stylesheet SelectedStylesheet {
			get { return editStylesheetsPropertySheet.SelectedStylesheet; }
			set { editStylesheetsPropertySheet.SelectedStylesheet=value; }
		}
		protected override void OnAccept() {
			base.OnAccept();
			Globals.User.Stylesheets.Save();
		}
		protected override void OnReject() {
			base.OnReject();
			Globals.User.Stylesheets.Revert();
		}
	}
}
