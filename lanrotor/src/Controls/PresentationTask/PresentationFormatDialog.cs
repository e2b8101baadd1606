using RENVATRA.Dialogs;
using LANROTOR.Data;
using LANROTOR.Dialogs.PropertySheets;

namespace LANROTOR.Controls.PresentationTask {
	/// <summary>
	/// The presentation's format dialog: the slide templates (sheet 0) and the service format
	/// (sheet 1). Accepting saves the templates, cancelling reverts them.
	/// </summary>
	public class PresentationFormatDialog: ServiceFormatDialogBase {
		private EditTemplatesPropertySheet editTemplatesPropertySheet;
		public PresentationFormatDialog(ServiceSettings settings):
				base(new EditTemplatesPropertySheet(), settings) {
			Title="Presentation Format";
			editTemplatesPropertySheet=(EditTemplatesPropertySheet)PropertySheets[0];
		}
		public SlideTemplate SelectedSlideTemplate {
			get { return editTemplatesPropertySheet.SelectedSlideTemplate; }
			set { editTemplatesPropertySheet.SelectedSlideTemplate=value; }
		}
		protected override void OnAccept() {
			base.OnAccept();
			Globals.User.SlideTemplates.Save();
		}
		protected override void OnReject() {
			base.OnReject();
			Globals.User.SlideTemplates.Revert();
		}
	}
}
