namespace LANROTOR.Dialogs{
    using System.Windows;
    using RENVATRA.Controls;
    using LANROTOR.Dialogs.PropertySheets;
    using RENVATRA.Dialogs;

	/// <summary>
	/// Preferences editor: the sheets' changes go into the preferences' change block opened here;
	/// Accept saves it and Reject reverts it. The base class is called first in both.
	/// </summary>
	public class PreferencesDialog : PropertySheetsDialogBase {
        public PreferencesDialog()
            : base(new IPropertySheet[] { new GeneralPropertySheet(), new LocationsPropertySheet(), new ServiceFormatPropertySheet(LANROTOR.Globals.Preferences), new ServiceSchedulePropertySheet() }) {
            // Fixed size that fits the four property sheets.
            this.Width = 772;
            this.Height = 560;
            this.Title = "Preferences";
            LANROTOR.App.Preferences.BeginChanges();
        }

        protected override void OnAccept() {
            base.OnAccept();
            LANROTOR.App.Preferences.Save();
        }

        protected override void OnReject() {
            base.OnReject();
            LANROTOR.App.Preferences.Revert();
        }
    }
}
