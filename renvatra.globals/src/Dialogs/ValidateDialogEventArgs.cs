using System.ComponentModel;

namespace RENVATRA.Dialogs {
	/// <summary>
	/// Passed to OnValidateDialog before a dialog closes. DialogResult is the result the dialog is
	/// closing with (true for OK, false for Cancel, null when closed another way); setting Cancel
	/// keeps the dialog open.
	/// </summary>
	public class ValidateDialogEventArgs : CancelEventArgs {
		private readonly bool? dialogResult;

		public ValidateDialogEventArgs(bool? dialogResult) {
			this.dialogResult = dialogResult;
		}

		public bool? DialogResult {
			get { return this.dialogResult; }
		}
	}
}
