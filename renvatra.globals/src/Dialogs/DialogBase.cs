/*
 * Adds an OK and Cancel button row to the flashing window base. The template supplies the buttons
 * by part name, and their clicks call Accept or Reject, which set DialogResult and so start the
 * closing and validation path of the base classes. ShowOK can be set before the template exists;
 * the stored flag is copied onto the button once OnApplyTemplate finds it.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENVATRA.Dialogs {
	public class DialogBase : FlashWindowBase {
		static DialogBase() { DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogBase), new FrameworkPropertyMetadata(typeof(DialogBase))); }
		public DialogBase() {
			// The system control brush gives the dialog the standard dialog-face colour instead of
			// the window default.
			this.Background = SystemColors.ControlBrush;
		}

		#region Controls
		protected Panel panelButtons;
		protected Button btnOK;
		protected Button btnCancel;
		#endregion

		/// <summary>
		/// The dialog's own controls, which stand over the OK and Cancel buttons; the same as
		/// Content.
		/// </summary>
		public object DialogContent {
			get { return this.Content; }
			set { this.Content = value; }
		}

		#region ShowOK Property
		private bool showOk = true;
		public bool ShowOK {
			get { return this.showOk; }
			set {
				// The button is touched only once the template has been applied; before that,
				// OnApplyTemplate copies the flag across.
				if (showOk != value) {
					this.showOk = value;
					if (this.btnOK != null)
						this.btnOK.Visibility = this.showOk ? Visibility.Visible : Visibility.Collapsed;
				}
			}
		}
		#endregion
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();

			// The template must provide PART_Buttons as a Panel and PART_OK and PART_Cancel as
			// Buttons. A part of the wrong type makes the cast throw, and a missing OK or Cancel
			// part leaves null, so the Click hookup below throws.
			this.panelButtons = (Panel)this.GetTemplateChild("PART_Buttons");
			this.btnOK = (Button)this.GetTemplateChild("PART_OK");
			this.btnCancel = (Button)this.GetTemplateChild("PART_Cancel");

			//hook up buttons
			this.btnOK.Click += new RoutedEventHandler(this.btnOK_Click);
			this.btnOK.Visibility = this.showOk ? Visibility.Visible : Visibility.Collapsed;
			this.btnCancel.Click += new RoutedEventHandler(this.btnCancel_Click);
		}
		#region Control Event Handlers

		private void btnCancel_Click(object sender, RoutedEventArgs e) {
			this.Reject();
		}

		private void btnOK_Click(object sender, RoutedEventArgs e) {
			this.Accept();
		}
		#endregion

	}
}
