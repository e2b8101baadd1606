using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RENVATRA.Controls.Decorators;

namespace RENVATRA.Controls {
	/// <summary>
	/// The control counterpart of FlashWindowBase: a page (property sheet, editor, task) that shows
	/// an error text through the PART_Flash template part and can mark one control with an
	/// adorner while it is checked.
	/// </summary>
	public class FlashControlBase : UserControl {
		private string flashText = "";
		private TextBlock textBlockFlash;
		private FlashAdorner currentAdorner;

		static FlashControlBase() { DefaultStyleKeyProperty.OverrideMetadata(typeof(FlashControlBase), new FrameworkPropertyMetadata(typeof(FlashControlBase))); }
		public FlashControlBase() {}

		/// <summary>
		/// Null is stored as an empty string, so the text is never null.
		/// </summary>
		public string Flash {
			get { return this.flashText; }
			set {
				if( value == null ) value = "";

				if( this.flashText != value ) {
					this.flashText = value;
					this.UpdateFlash();
				}
			}
		}

		public bool HasFlash { get { return this.flashText.Length > 0 || this.currentAdorner != null; } }

		public void ClearFlash() {
			this.Flash = "";
			this.FlashControl(null);
		}

		/// <summary>
		/// Only one control is marked at a time, and the previous adorner is always removed first.
		/// When the element has no adorner layer, nothing is marked, but the element still gets focus.
		/// </summary>
		public void FlashControl(UIElement element) {
			if( this.currentAdorner != null ) {
				AdornerLayer currentLayer = this.currentAdorner.Parent as AdornerLayer;
				if( currentLayer != null )
					currentLayer.Remove(this.currentAdorner);
				this.currentAdorner = null;
			}

			if( element != null ) {
				AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
				if( layer != null ) {
					this.currentAdorner = new FlashAdorner(element);
					layer.Add(this.currentAdorner);
				}

				element.Focus();
			}
		}

		public override void OnApplyTemplate() {
			base.OnApplyTemplate();

			this.textBlockFlash = this.GetTemplateChild("PART_Flash") as TextBlock;
			this.UpdateFlash();
		}

		/// <summary>
		/// Clears the old messages, then lets OnValidateControl check the control; false when it
		/// cancelled.
		/// </summary>
		public bool ValidateControl() {
			this.ClearFlash();

			CancelEventArgs e = new CancelEventArgs();
			this.OnValidateControl(e);

			return !e.Cancel;
		}

		protected virtual void OnValidateControl(CancelEventArgs e) {}

		private void UpdateFlash() {
			if( this.textBlockFlash == null )
				return;

			this.textBlockFlash.Text = this.flashText;
			this.textBlockFlash.Visibility = this.flashText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
