/*
 * Gives windows validation feedback: a message in the template's PART_Flash text block and an
 * adorner drawn over one control. On closing, ValidateDialog clears any earlier feedback, passes
 * the current DialogResult to OnValidateDialog and cancels the close when a subclass sets Cancel,
 * so the subclass can flash a message and keep the window open. Accept and Reject only set
 * DialogResult; WPF then closes a modally shown window, which runs this check.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using RENVATRA.Controls.Decorators;
using System.Windows.Documents;

namespace RENVATRA.Dialogs {
	public class FlashWindowBase : WindowBase {
		#region Constructor
		static FlashWindowBase() { FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FlashWindowBase), new FrameworkPropertyMetadata(typeof(FlashWindowBase))); }
		public FlashWindowBase() {}
		#endregion

		#region Flashing
		private string flashText = "";
		private TextBlock textBlockFlash;
		private FlashAdorner currentAdorner;

		#region Flash Property / Functions
		public string Flash {
			get { return this.flashText; }
			set {
				// Null is turned into an empty string so UpdateFlash can always read Length.
				if( value == null ) value = "";

				if( this.flashText != value ) {
					this.flashText = value;
					this.UpdateFlash();
				}
			}
		}
		#region CoerceCallback
		private static object CoerceTitleCallback(DependencyObject o, object baseValue) {
			string title = baseValue as string;
			string appTitle = AppUtilities.AppTitle;
			if (title != null && title.Length > 0)
				return appTitle + " - " + title;
			return appTitle;
		}
		#endregion
		#endregion

		/// <summary>
		/// Must be read only after the template is applied, because textBlockFlash is null until
		/// OnApplyTemplate runs.
		/// </summary>
		public bool HasFlash { get { return this.textBlockFlash.Visibility == Visibility.Visible || this.currentAdorner != null; } }
		public void Accept() {
			base.DialogResult = true;
		}
		public void ClearFlash() {
			this.Flash = "";
			this.FlashControl(null);
		}
		/// <summary>
		/// Removes the previous adorner from whichever layer holds it, then adorns the new element.
		/// When the element has no adorner layer, the recursive call with null just drops the
		/// unattached adorner, yet the element still takes focus.
		/// </summary>
		public void FlashControl(UIElement element) {
			if( this.currentAdorner != null ) {
				AdornerLayer currentLayer = this.currentAdorner.Parent as AdornerLayer;
				if( currentLayer != null )
					currentLayer.Remove(this.currentAdorner);
				this.currentAdorner = null;
			}

			if( element != null ) {
				this.currentAdorner = new FlashAdorner(element);
				AdornerLayer newlayer = AdornerLayer.GetAdornerLayer(element);
				if( newlayer == null )
					this.FlashControl(null);
				else {
					newlayer.Add(this.currentAdorner);
				}

				element.Focus();
			}
		}
		public void Reject() {
			base.DialogResult = false;
		}

		/// <summary>
		/// UpdateFlash here shows any message that was set before the template existed.
		/// </summary>
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();

			this.textBlockFlash = (TextBlock)this.GetTemplateChild("PART_Flash");
			this.UpdateFlash();
		}

		/// <summary>
		/// Validation runs before base.OnClosing, so when it cancels, WindowBase sees Cancel
		/// already set and skips its save prompt and its OnAccept or OnReject calls.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e) {
			if( !this.ValidateDialog() )
				e.Cancel = true;

			base.OnClosing(e);
		}
		protected virtual void OnValidateDialog(ValidateDialogEventArgs e) {}
		/// <summary>
		/// Clearing first removes a message and adorner left by an earlier failed attempt, so only
		/// the current check's feedback shows.
		/// </summary>
		protected bool ValidateDialog() {
			this.ClearFlash();

			//Validate Dialog
			ValidateDialogEventArgs e = new ValidateDialogEventArgs(this.DialogResult);
			this.OnValidateDialog(e);

			if( e.Cancel )
				return false;

			return true;
		}
		
		/// <summary>
		/// Flash can be set before the template is applied; the null check defers display until
		/// OnApplyTemplate calls this again.
		/// </summary>
		private void UpdateFlash() {
			if( this.textBlockFlash == null )
				return;

			this.textBlockFlash.Text = this.flashText;
			if( this.flashText.Length > 0 )
				this.textBlockFlash.Visibility = Visibility.Visible;
			else
				this.textBlockFlash.Visibility = Visibility.Collapsed;
		}
		#endregion
	}
}
