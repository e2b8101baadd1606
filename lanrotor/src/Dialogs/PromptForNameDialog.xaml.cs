/*
 * Asks for the name of a new order of service; the text is selected and focused when the dialog
 * first appears. On OK, validation refuses an empty name. If the user's liturgies already hold one
 * with that name, it asks before deleting the existing one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RENVATRA;
using RENVATRA.Dialogs;
using LANROTOR.Data;

namespace LANROTOR.Dialogs
{
	/// <summary>
	/// Interaction logic for PromptForNameDialog.xaml
	/// </summary>
	public partial class PromptForNameDialog : DialogBase
	{
		#region Constructors

		public PromptForNameDialog()
		{
			InitializeComponent();
		}

		#endregion

		#region Properties

		public string LiturgyName
		{
			get { return this.textName.Text; }
			set { this.textName.Text = value; }
		}

		#endregion

		
		#region DialogBase Members

		protected override void OnFirstActivation(EventArgs e)
		{
			base.OnFirstActivation(e);

			textName.SelectAll();
			textName.Focus();
		}

		/// <summary>
		/// On OK, an empty name is refused; a name already used asks whether to overwrite. Cancel
		/// closes without either.
		/// </summary>
		protected override void OnValidateDialog(ValidateDialogEventArgs e)
		{
			if (e.DialogResult != true)
				return;
			if (textName.Text.Length == 0)
			{
				Flash = "Please enter a name for your new order of service.";
				FlashControl(textName);
				e.Cancel = true;
			}
			else
			{
				// Names are compared with ==, so the match is exact and case-sensitive.
				var existing = Globals.User.Liturgies.FirstOrDefault(liturgy => liturgy.Name == textName.Text);

				if (existing != null)
				{
					// Cancel is the default button; choosing it keeps the dialog open with the
					// name selected for editing.
					if (MessageBox.Show("My Worship Resources already contains an order of service named \"" + textName.Text + "\".\r\nWould you like to overwrite it?",
					                    AppUtilities.AppTitle,
					                    MessageBoxButton.OKCancel,
					                    MessageBoxImage.Asterisk,
					                    MessageBoxResult.Cancel) == MessageBoxResult.Cancel)
					{
						e.Cancel = true;
						textName.SelectAll();
						textName.Focus();
						return;
					}

					// The old order of service is deleted here, during validation, before the
					// dialog closes.
					existing.Delete();
				}

				base.OnValidateDialog(e);
			}
		}

		#endregion
	}
}
