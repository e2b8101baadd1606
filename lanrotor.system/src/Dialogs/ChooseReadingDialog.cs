using RENVATRA.Dialogs;
using RENVATRA.Xml;
using LANROTOR.Controls.Editors;
using LANROTOR.Data;
using System;

namespace LANROTOR.Dialogs
{
	/// <summary>
	/// Interaction logic for ChooseReadingDialog.xaml
	/// </summary>
	public partial class ChooseReadingDialog : DialogBase
	{
		/// <summary>
		/// Gets the pericope of the passage selected by the bible reference.
		/// </summary>
		/// <value>The pericope.</value>
		public Pericope Pericope { get { return Pericope.Parse(textPericope.Text); } }

		/// <summary>
		/// Initializes a new instance of the <see cref="ChooseReadingDialog"/> class.
		/// </summary>
		public ChooseReadingDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Called when [accept].
		/// </summary>
		protected override void OnAccept()
		{
			base.OnAccept();
		}

		/// <summary>
		/// Called the first time the window is activated.
		/// </summary>
		/// <param name="e">Event Data</param>
		protected override void OnFirstActivation(EventArgs e)
		{
			base.OnFirstActivation(e);
			// Focus is set on first activation because the text box cannot take focus before the
			// window is shown.
			textPericope.Focus();
		}

		/// <summary>
		/// Called when [validate dialog].
		/// </summary>
		/// <param name="e">The <see cref="RENVATRA.Dialogs.ValidateDialogEventArgs"/> instance containing the event data.</param>
		protected override void OnValidateDialog(ValidateDialogEventArgs e)
		{
			// Cancelling never validates; an invalid reference on accept keeps the dialog open and
			// points the user to the text box. The base validation runs only when this check
			// passes.
			if ((e.DialogResult ?? false) && !Pericope.IsValid)
			{
				this.Flash = "Please enter a valid Bible reference.";
				this.FlashControl(textPericope);
				e.Cancel = true;
			}
			else
				base.OnValidateDialog(e);
		}
	}
}
