using System;
using System.Drawing;
using System.Windows.Forms;
using RENVATRA;

namespace LANROTOR.Dialogs
{
	/// <summary>
	/// Asked for when the activation service refuses the customer number: the user corrects it
	/// and activation is tried again, or cancels. OK is taken only for a number in the customer
	/// number format (8 digits), which is then stored in the preferences.
	/// </summary>
	public class CustomerNumberDialog : Form
	{
		private readonly Preferences preferences;
		private readonly TextBox textCustomerNumber;
		private readonly Label labelError;

		public CustomerNumberDialog(Preferences preferences)
		{
			this.preferences = preferences;
			this.Text = AppUtilities.AppTitle;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.ClientSize = new Size(360, 150);

			Label labelPrompt = new Label() {
				Text = "The activation server did not accept your customer number. Check the number and try again.",
				Location = new Point(12, 12),
				Size = new Size(336, 36)
			};
			this.textCustomerNumber = new TextBox() {
				Text = preferences.CustomerNumber,
				Location = new Point(12, 52),
				Size = new Size(336, 20),
				MaxLength = 8
			};
			this.labelError = new Label() {
				ForeColor = Color.DarkRed,
				Location = new Point(12, 78),
				Size = new Size(336, 20)
			};
			Button btnOK = new Button() { Text = "OK", Location = new Point(192, 112), Size = new Size(75, 23) };
			btnOK.Click += btnOK_Click;
			Button btnCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, 112), Size = new Size(75, 23) };
			this.Controls.AddRange(new Control[] { labelPrompt, this.textCustomerNumber, this.labelError, btnOK, btnCancel });
			this.AcceptButton = btnOK;
			this.CancelButton = btnCancel;
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			string number = this.textCustomerNumber.Text.Trim();
			if (!StringUtilities.IsCustomerNumberValid(number))
			{
				this.labelError.Text = "Your customer number should be 8 digits long and all numbers.";
				this.textCustomerNumber.Focus();
				return;
			}
			this.preferences.CustomerNumber = number;
			this.DialogResult = DialogResult.OK;
		}
	}
}
