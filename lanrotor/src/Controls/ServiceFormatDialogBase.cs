using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls;
using RENVATRA.Dialogs;
using LANROTOR.Data;
using LANROTOR.Dialogs.PropertySheets;

namespace LANROTOR.Controls {
	/// <summary>
	/// A task's format dialog: the task's own sheet first, the service format sheet second, and a
	/// Save as Default button for the service format. Shared by the bulletin and presentation
	/// format dialogs.
	/// </summary>
	public abstract class ServiceFormatDialogBase: PropertySheetsDialogBase {
		private ServiceFormatPropertySheet serviceFormatPropertySheet;
		private Button btnSaveDefaults;
		protected ServiceFormatDialogBase(IPropertySheet firstSheet, IEditableFormattingContext format):
				base(
					new IPropertySheet[] {
						firstSheet,
						new ServiceFormatPropertySheet(format)
					}
				) {
			Width=772; Height=560;
			// The cast relies on the sheet order passed to the base constructor: the task's sheet
			// first, service format second.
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
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			// The button is created in the constructor but added only here, because the button
			// panel exists only once the template is applied; index 0 puts it before the base
			// buttons.
			panelButtons.Children.Insert(0, btnSaveDefaults);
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
