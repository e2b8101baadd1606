using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RENVATRA.Controls;

namespace LANROTOR.Dialogs.PropertySheets {
	public partial class RotateImagePropertySheet : RENVATRA.Controls.FlashControlBase, IImagePropertySheet, RENVATRA.Controls.IPropertySheet {
		/// <summary>
		/// A TransformedBitmap reads its transform only when built, so the bitmap is rebuilt from the
		/// kept source each time the angle changes.
		/// </summary>
		private TransformedBitmap bitmap;
		private BitmapSource source;
		private RotateTransform transform = new RotateTransform();
		public RotateImagePropertySheet() {
			InitializeComponent();
		}

		#region IImagePropertySheet Members

		public string Header { get { return "General"; } }

		public BitmapSource Image {
			get { return bitmap; }
			set {
				// Keeps the incoming source; RefreshImage wraps it with the shared transform and the
				// getter returns that wrapper, so callers receive the rotated image rather than the original.
				source = value;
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
		/// Copies the slider value into the shared transform and rebuilds the bitmap from it, so the
		/// image shown always reflects the current slider angle. The slider snaps to right angles, the
		/// only rotations a TransformedBitmap takes.
		/// </summary>
		private void RefreshImage() {
			transform.Angle = sliderAngle.Value;
			bitmap = source == null ? null : new TransformedBitmap(source, transform);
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
