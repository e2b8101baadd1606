using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls;
using RENVATRA.Dialogs;
using LANROTOR.Data;
using LANROTOR.Dialogs.PropertySheets;

namespace LANROTOR.Controls.PresentationTask {
	/// <summary>
	/// The presentation's format dialog: the slide templates (sheet 0) and the service format
	/// (sheet 1). Accepting saves the templates, cancelling reverts them; Save as Default, shown on
	/// the service format sheet, writes that sheet to the preferences at once.
	/// </summary>
	public class PresentationFormatDialog: PropertySheetsDialogBase {
		private EditTemplatesPropertySheet editTemplatesPropertySheet;
		private ServiceFormatPropertySheet serviceFormatPropertySheet;
		private Button btnSaveDefaults;
		public PresentationFormatDialog(ServiceSettings settings):
				base(
					new IPropertySheet[] {
						new EditTemplatesPropertySheet(),
						new ServiceFormatPropertySheet(settings.PresentationFormat)
					}
				) {
			Title="Presentation Format";
			Width=772; Height=560;
			editTemplatesPropertySheet=(EditTemplatesPropertySheet)PropertySheets[0];
			serviceFormatPropertySheet=(ServiceFormatPropertySheet)PropertySheets[1];
			serviceFormatPropertySheet.DisplayProperties();
			btnSaveDefaults=new Button();
			btnSaveDefaults.Content="Save as Default";
			btnSaveDefaults.Padding=new Thickness(4,0,4,0);
			btnSaveDefaults.Margin=new Thickness(0,0,2,0);
			btnSaveDefaults.MinWidth=75;
			btnSaveDefaults.Click+=new RoutedEventHandler(btnSaveDefaults_Click);
		}
		public SlideTemplate SelectedSlideTemplate {
			get { return editTemplatesPropertySheet.SelectedSlideTemplate; }
			set { editTemplatesPropertySheet.SelectedSlideTemplate=value; }
		}
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			panelButtons.Children.Insert(0, btnSaveDefaults);
		}
		protected override void OnAccept() {
			base.OnAccept();
			Globals.User.SlideTemplates.Save();
		}
		protected override void OnReject() {
			base.OnReject();
			Globals.User.SlideTemplates.Revert();
		}
		protected override void OnSelectionChanged(SelectionChangedEventArgs e) {
			btnSaveDefaults.Visibility=SelectedPropertySheetIndex==1? Visibility.Visible: Visibility.Collapsed;
			base.OnSelectionChanged(e);
		}
		private void btnSaveDefaults_Click(object sender, RoutedEventArgs e) {
			serviceFormatPropertySheet.SaveProperties(Globals.Preferences);
			Globals.Preferences.Save();
		}
	}
}
