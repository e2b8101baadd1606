using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RENVATRA.Controls;

namespace LANROTOR.Dialogs.PropertySheets {
	public partial class RotateImagePropertySheet : RENVATRA.Controls.FlashControlBase, IImagePropertySheet, RENVATRA.Controls.IPropertySheet {
		/// <summary>
		/// The bitmap shares the single transform below, so changing its Angle later re-renders the
		/// rotation without rebuilding the bitmap.
		/// </summary>
		private TransformedBitmap bitmap;
		private RotateTransform transform = new RotateTransform();
		public RotateImagePropertySheet() {
			InitializeComponent();
		}

		#region IImagePropertySheet Members

		public string Header { get { return "General"; } }

		public BitmapSource Image {
			get { return bitmap; }
			set {
				// Wraps the incoming source with the shared transform; the getter returns this
				// wrapper, so callers receive the rotated image rather than the original.
				bitmap = new TransformedBitmap(value, transform);
				RefreshImage();
			}
		}

		#endregion

		#region IPropertySheet Members

		public void DisplayProperties() {
			// do nothing
		}

		public void RevertProperties() {
			// do nothing
		}

		public void SaveProperties() {
			// do nothing
		}

		#endregion

		/// <summary>
		/// Fires the ValidateControl event.
		/// </summary>
		/// <param name="e">A CancelEventArgs containing the event data</param>
		protected override void OnValidateControl(CancelEventArgs e) {
			base.OnValidateControl(e);
		}

		/// <summary>
		/// Copies the slider value into the shared transform before assigning the source, so the
		/// image shown always reflects the current slider angle.
		/// </summary>
		private void RefreshImage() {
			transform.Angle = sliderAngle.Value;
			image.Source = bitmap;
		}

		private void sliderAngle_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
			RefreshImage();
		}

		#region IPropertySheet.ValidateContent Members

		bool RENVATRA.Controls.IPropertySheet.ValidateControl() {
			return base.ValidateControl();
		}

		#endregion
	}
}
