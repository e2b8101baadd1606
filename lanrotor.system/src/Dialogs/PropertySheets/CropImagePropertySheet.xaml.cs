/*
 * Property sheet page headed "Crop Image" that passes Image straight through to the cropper
 * control, so reading Image returns whatever the cropper holds at that moment. Display, revert and
 * save do nothing, and validation is left to the base control.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using RENVATRA.Controls;

namespace LANROTOR.Dialogs.PropertySheets {
	public partial class CropImagePropertySheet : RENVATRA.Controls.FlashControlBase, IImagePropertySheet, RENVATRA.Controls.IPropertySheet {
		public CropImagePropertySheet() {
			InitializeComponent();
		}

		#region IImagePropertySheet Members

		public string Header { get { return "Crop Image"; } }

		public BitmapSource Image {
			get { return cropper.Image; }
			set { cropper.Image = value; }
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

		#region IPropertySheet.ValidateContent Members

		/// <summary>
		/// This explicit interface member hands validation to the base control's own
		/// ValidateControl.
		/// </summary>
		bool RENVATRA.Controls.IPropertySheet.ValidateControl() {
			return base.ValidateControl();
		}

		#endregion
	}
}
