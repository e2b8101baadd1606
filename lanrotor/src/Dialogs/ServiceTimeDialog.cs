using System;
using System.Drawing;
using System.Windows.Forms;

namespace LANROTOR.Dialogs
{
	/// <summary>
	/// Asks for one more service time (free text, as the location's weekly and midweek times are);
	/// OK is taken only when something was typed, and Value then holds it trimmed.
	/// </summary>
	public class ServiceTimeDialog : Form
	{
		private readonly TextBox textTime;

		public ServiceTimeDialog()
		{
			this.Text = "Other Service Time";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterParent;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.ClientSize = new Size(260, 100);

			Label labelPrompt = new Label() {
				Text = "Service time:",
				Location = new Point(12, 12),
				Size = new Size(236, 18)
			};
			this.textTime = new TextBox() {
				Location = new Point(12, 34),
				Size = new Size(236, 20)
			};
			Button btnOK = new Button() { Text = "OK", Location = new Point(92, 66), Size = new Size(75, 23) };
			btnOK.Click += btnOK_Click;
			Button btnCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(173, 66), Size = new Size(75, 23) };
			this.Controls.AddRange(new Control[] { labelPrompt, this.textTime, btnOK, btnCancel });
			this.AcceptButton = btnOK;
			this.CancelButton = btnCancel;
		}

		/// <summary>
		/// The time the user typed, trimmed.
		/// </summary>
		public string Value
		{
			get { return this.textTime.Text.Trim(); }
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			if (this.Value.Length == 0)
			{
				this.textTime.Focus();
				return;
			}
			this.DialogResult = DialogResult.OK;
		}
	}
}
