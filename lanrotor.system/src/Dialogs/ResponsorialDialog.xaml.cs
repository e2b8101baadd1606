/*
 * Collects an icon and a text for a responsorial, and returns them as a new Responsorial each time
 * the property is read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls;
using RENVATRA.Documents;

namespace LANROTOR.Dialogs
{
	public partial class ResponsorialDialog : RENVATRA.Dialogs.DialogBase
	{
		public ResponsorialDialog()
		{
			this.InitializeComponent();

			comboIcon.ItemsSource = Enum.GetValues(typeof(ResponsorialIcon));
		}

		public Responsorial Responsorial
		{
			get
			{
				var responsorial = new Responsorial(false);
				responsorial.Icon = (ResponsorialIcon)comboIcon.SelectedItem;
				responsorial.Text = textText.Text;
				return responsorial;
			}
		}

		protected override void OnValidateDialog(RENVATRA.Dialogs.ValidateDialogEventArgs e)
		{
			// Checks run only when the dialog is being accepted. The icon is checked before the
			// text, and only the first missing value is flashed and stops the dialog from closing.
			if (!(e.DialogResult ?? false))
				return;

			if (comboIcon.SelectedIndex == -1)
			{
				this.Flash = "What icon would you like displayed if the user shows responsorials as icons?";
				this.FlashControl(comboIcon);
				e.Cancel = true;
        return;
      }
			else if (textText.Text.Length == 0)
			{
				this.Flash = "What text would you like displayed if the user shows responsorials as text?";
				this.FlashControl(textText);
				e.Cancel = true;
				return;
			}

			base.OnValidateDialog(e);
		}
	}
}
