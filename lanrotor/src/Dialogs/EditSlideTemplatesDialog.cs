/*
 * A property-sheet dialog with a single slide-template sheet whose selected template it exposes.
 * On an accepting close the sheet's validation runs first. After acceptance the user's slide
 * templates are saved, and after rejection they are reverted.
 */
namespace LANROTOR.Dialogs
{
	using System.Windows;
	using System.Windows.Controls;
	using RENVATRA.Dialogs;
	using LANROTOR.Controls;
	using LANROTOR.Data;
	using LANROTOR.Dialogs.PropertySheets;
	using RENVATRA.Controls;

	public class EditSlideTemplatesDialog : PropertySheetsDialogBase
	{
		private EditTemplatesPropertySheet editSlideTemplatesPropertySheet;

		public EditSlideTemplatesDialog() : base(new IPropertySheet[] { new EditTemplatesPropertySheet() })
		{
			// Index 0 of PropertySheets is taken to be the one sheet passed to the base
			// constructor above.
			this.editSlideTemplatesPropertySheet = (EditTemplatesPropertySheet)this.PropertySheets[0];
			this.Width = 692;
			this.Height = 536;
		}

		public SlideTemplate SelectedSlideTemplate
		{
			get { return this.editSlideTemplatesPropertySheet.SelectedSlideTemplate; }
			set { this.editSlideTemplatesPropertySheet.SelectedSlideTemplate = value; }
		}

		protected override void OnValidateDialog( ValidateDialogEventArgs e ) {
			// A failed sheet validation on an accepting close cancels it, so Cancel still closes; the
			// base handler still runs with the flag set.
			if( e.DialogResult == true && !this.editSlideTemplatesPropertySheet.ValidateControl() ) {
				e.Cancel = true;
			}
			base.OnValidateDialog( e );
		}

		protected override void OnAccept()
		{
			base.OnAccept();
			// Saves the user's whole slide template collection, not only the selected template,
			// once the base accept has run.
			LANROTOR.Globals.User.SlideTemplates.Save();
		}

		protected override void OnReject()
		{
			base.OnReject();
			// Reverts the user's slide template collection once the base reject has run.
			LANROTOR.Globals.User.SlideTemplates.Revert();
		}
	}
}
