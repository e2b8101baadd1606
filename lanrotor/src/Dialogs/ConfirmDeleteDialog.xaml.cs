using System;
using RENVATRA.Dialogs;
using System.Windows.Controls;
using RENVATRA.Controls;

namespace LANROTOR.Dialogs
{
    /// <summary>
	/// Interaction logic for ConfirmDeleteDialog.xaml
	/// </summary>
	public partial class ConfirmDeleteDialog : DialogBase
	{
		#region Constructor (1)

		public ConfirmDeleteDialog()
		{
			InitializeComponent();
		}

		#endregion

		#region Properties (1)

		public string Message
		{
			get { return textMessage.Text; }
			set { textMessage.Text = value; }
		}

		#endregion

		#region Event Overrides (2)

		/// <summary>
		/// Focus goes to the text box on first activation so the user can type right away.
		/// </summary>
		protected override void OnFirstActivation(EventArgs e)
		{
			base.OnFirstActivation(e);

			this.textDELETE.Focus();
		}

		/// <summary>
		/// Called when the dialog is possibly going to return a result from the DialogResult property
		/// and the dialog will close if <code>e.Cancel == false</code>.
		/// </summary>
		/// <param name="e">The validation arguments.</param>
		protected override void OnValidateDialog(ValidateDialogEventArgs e)
		{
			if (e.DialogResult == true)
			{
				// Compared ignoring case under the current culture, so "delete" is accepted;
				// surrounding spaces are not trimmed and will fail the check.
				if (!this.textDELETE.Text.Equals("DELETE", StringComparison.CurrentCultureIgnoreCase))
				{
					this.Flash = "Please type 'DELETE' and click OK to continue.";
					FlashControl(this.textDELETE);
					// Cancelling keeps the dialog open; other results such as Cancel skip the
					// check and close normally.
					e.Cancel = true;
					return;
				}
			}

			base.OnValidateDialog(e);
		}

		#endregion
	}
}
