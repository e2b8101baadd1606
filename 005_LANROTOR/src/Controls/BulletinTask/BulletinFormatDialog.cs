using System.Windows;
using System.Windows.Controls;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Dialogs;
using LANROTOR.Data;
using LANROTOR.Dialogs.PropertySheets;

namespace LANROTOR.Controls.BulletinTask {
	public class BulletinFormatDialog: PropertySheetsDialogBase {
		private EditStylesheetsPropertySheet editStylesheetsPropertySheet;
		private ServiceFormatPropertySheet serviceFormatPropertySheet;
		private Button btnSaveDefaults;
		public BulletinFormatDialog(ServiceSettings settings):
				base(
					new IPropertySheet[] {
						new EditStylesheetsPropertySheet(),
						new ServiceFormatPropertySheet(settings.BulletinFormat)
					}
				) {
			Title="Bulletin Format";
			Width=772; Height=560;
			// The casts rely on the sheet order passed to the base constructor: stylesheets first,
			// service format second.
			editStylesheetsPropertySheet=(EditStylesheetsPropertySheet)PropertySheets[0];
			serviceFormatPropertySheet=(ServiceFormatPropertySheet)PropertySheets[1];
			// The service format sheet is filled from the settings before the dialog is shown.
			serviceFormatPropertySheet.DisplayProperties();
			btnSaveDefaults=new Button();
			btnSaveDefaults.Content="Save as Default";
			btnSaveDefaults.Padding=new Thickness(4,0,4,0);
			btnSaveDefaults.Margin=new Thickness(0,0,2,0);
			btnSaveDefaults.MinWidth=75;
			btnSaveDefaults.Click+=new RoutedEventHandler(btnSaveDefaults_Click);
		}
		public Stylesheet SelectedStylesheet {
			get { return editStylesheetsPropertySheet.SelectedStylesheet; }
			set { editStylesheetsPropertySheet.SelectedStylesheet=value; }
		}
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			// The button is created in the constructor but added only here, because the button
			// panel exists only once the template is applied; index 0 puts it before the base
			// buttons.
			panelButtons.Children.Insert(0, btnSaveDefaults);
		}
		protected override void OnAccept() {
			base.OnAccept();
			// Stylesheet edits persist only on accept; rejecting reverts them.
			Globals.User.Stylesheets.Save();
		}
		protected override void OnReject() {
			base.OnReject();
			Globals.User.Stylesheets.Revert();
		}
		protected override void OnSelectionChanged(SelectionChangedEventArgs e) {
			// Save as Default applies only to the service format sheet at index 1, so it is hidden
			// on the other sheet.
			btnSaveDefaults.Visibility=SelectedPropertySheetIndex==1? Visibility.Visible: Visibility.Collapsed;
			base.OnSelectionChanged(e);
		}
		private void btnSaveDefaults_Click(object sender, RoutedEventArgs e) {
			// Only the service format properties go to the preferences, which are saved at once
			// whether or not the dialog is later accepted.
			serviceFormatPropertySheet.SaveProperties(Globals.Preferences);
			Globals.Preferences.Save();
		}
	}
}
