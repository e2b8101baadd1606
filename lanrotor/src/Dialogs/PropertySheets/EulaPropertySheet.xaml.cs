/*
 * A property sheet where the user accepts or rejects the hymn license EULA with two toggle
 * buttons. DisplayProperties loads the stored choice, validation blocks progress until one button
 * is checked, and SaveProperties stores the result.
 */
using System.Windows;
using System.Windows.Controls;

using System.ComponentModel;

using RENVATRA.Controls;


namespace LANROTOR.Dialogs.PropertySheets
{
	/// <summary>
	/// Interaction logic for EulaPropertySheet.xaml
	/// </summary>
	public partial class EulaPropertySheet : FlashControlBase, IPropertySheet
	{
		public EulaPropertySheet()
		{
			InitializeComponent();
		}

		#region IPropertySheet Members

		public string EulaText
		{
			get { return textEula.Text; }
			set { textEula.Text = value; }
		}

		/// <summary>
		/// Three states: true for accept, false for reject, null when neither is checked. Accept
		/// wins if both are checked.
		/// </summary>
		public bool? IsEulaAccepted
		{
			get 
			{
				if (btnAccept.IsChecked == true) return true;
				if (btnReject.IsChecked == true) return false;
				return null;
			}
		}

		public string Header
		{
			get { return "End-User License Agreement"; }
		}

		public void DisplayProperties()
		{
			ClearFlash();

			var accepted = App.Preferences.AcceptedHymnLicenseEula;
			// A stored null leaves both buttons unchecked, so the user must choose explicitly
			// before validation passes.
			btnAccept.IsChecked = accepted == true;
			btnReject.IsChecked = accepted == false;
		}

		bool IPropertySheet.ValidateControl()
		{
			return base.ValidateControl();
		}

		/// <summary>
		/// The wizard reverts the preferences themselves on Cancel, so the sheet has nothing to undo.
		/// </summary>
		public void RevertProperties()
		{
		}

		public void SaveProperties()
		{
			// set the value
			App.Preferences.AcceptedHymnLicenseEula = IsEulaAccepted;
		}

		protected override void OnValidateControl(CancelEventArgs e)
		{
			// With neither button checked, the sheet flashes a prompt on the choice panel and
			// cancels validation.
			if (btnAccept.IsChecked != true && btnReject.IsChecked != true)
			{
				Flash = "Do you accept or reject the End-User License Agreement?";
				FlashControl(panelChoice);
				e.Cancel = true;
			}
			base.OnValidateControl(e);
		}

		#endregion
	}
}
