/*
 * Walks an image through three sheets in order (DPI, threshold and crop), handing each sheet the
 * image produced by the one before it. Bitmap is the crop sheet's output.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using RENVATRA.Controls;
using RENVATRA.Dialogs;
using LANROTOR.Dialogs.PropertySheets;

namespace LANROTOR.Dialogs
{
	public sealed class ImageWizard : PropertySheetsWizardBase
	{
		private BitmapSource image;

		public ImageWizard(BitmapSource image): base(new IPropertySheet[]{ new ImageDpiPropertySheet(), new ImageThresholdPropertySheet(), new CropImagePropertySheet() })
		{
			this.image = image;
			this.Width = 720;
			this.Height = 540;
			this.Title = "Image Wizard";
		}
		
		public BitmapSource Bitmap
		{
			get{ return ((IImagePropertySheet)PropertySheets.Last()).Image; }
		}

		protected override void DisplayPropertySheetOverride(IPropertySheet propertySheet, int index, int oldIndex)
		{
			// Going back leaves the earlier sheet's image alone, so its settings and result are
			// kept. Only forward moves pass the image along; for example, moving to index 2 gives
			// the crop sheet the threshold sheet's result.
			if (index < oldIndex)
				return;

			var newSheet = (IImagePropertySheet)propertySheet;
			if (index == 0)
				newSheet.Image = image;
			else
			{
				var oldSheet = (IImagePropertySheet)PropertySheets[index-1];
				newSheet.Image = oldSheet.Image;
			}

			base.DisplayPropertySheetOverride(propertySheet, index, -1);
		}
	}
}
