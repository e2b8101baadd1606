/*
 * Asks the user how to settle a save that clashes with another user's change: load their version,
 * overwrite it, or hold off. The choice comes from three radio buttons in the XAML and is read
 * when the window closes with an accepting result; a reject leaves Cancel. Validation keeps the
 * window open on OK until one option is picked.
 */
namespace RENVATRA.Dialogs {
	/// <summary>
	/// Interaction logic for ResolveConcurrencyViolationDialog.xaml
	/// </summary>
	public partial class ResolveConcurrencyViolationDialog : DialogBase {
		public ResolveConcurrencyViolationDialog(string name, string type, string modified, string modifiedBy) : base() {
			this.InitializeComponent();
			// Placeholders are {0} name, {1} type, {2} modifiedBy and {3} modified, so modifiedBy
			// is passed ahead of modified even though the constructor takes them the other way
			// round.
			this.textMessage.Text = string.Format(
				"The {1} \"{0}\" was changed by {2} on {3}. If you save your changes to this {1}, you will overwrite the changes made by {2}. What would you like to do?",
				name,
				type,
				modifiedBy,
				modified);

			this.radioLoad.Content = string.Format("Load the version of this {0} saved by {1}. Discard my changes.", type, modifiedBy);
			this.radioSave.Content = string.Format("Save my version of this {0}.  Discard the changes made by {1}.", type, modifiedBy);
			this.radioCancel.Content = string.Format("Do not save my changes at this time.");
		}

		#region Resolution Property
		/// <summary>
		/// Starts as Cancel, so reading Resolution before the dialog closes, or after an unanswered
		/// close, gives Cancel.
		/// </summary>
		private ConcurrentModificationResolution resolution = ConcurrentModificationResolution.Cancel;
		public ConcurrentModificationResolution Resolution { get { return this.resolution; } }
		#endregion

		/// <summary>
		/// WindowBase calls this while closing when DialogResult is true; Load wins over Save if
		/// both read as checked. If the window is closed with no result and the save prompt answers
		/// Yes, validation has already run with a null result, so no radio may be checked and this
		/// falls to Cancel.
		/// </summary>
		protected override void OnAccept() {
			base.OnAccept();

			if( this.radioLoad.IsChecked == true )
				this.resolution = ConcurrentModificationResolution.Load;
			else if( this.radioSave.IsChecked == true )
				this.resolution = ConcurrentModificationResolution.Save;
			else
				this.resolution = ConcurrentModificationResolution.Cancel;
		}
		protected override void OnReject() {
			this.resolution = ConcurrentModificationResolution.Cancel;
		}
		/// <summary>
		/// Only an accepting result is checked; a false or null result closes without a choice, and
		/// Resolution stays Cancel through OnReject.
		/// </summary>
		protected override void OnValidateDialog(ValidateDialogEventArgs e) {
			if( e.DialogResult == true && (
				(this.radioCancel.IsChecked != true && this.radioLoad.IsChecked != true && this.radioSave.IsChecked != true)
				)
			) {
				this.Flash = "Please select an option";
				e.Cancel = true;
				return;
			}

			base.OnValidateDialog(e);
		}
	}
}
