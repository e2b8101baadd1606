/*
 * Lets the user correct the DPI of an image without changing its pixels. The Image setter copies
 * the bitmap's raw pixels once. Each slider or text change then rebuilds a new bitmap from those
 * same pixels at the chosen DPI, which the Image getter returns. The slider and textbox mirror
 * each other, guarded by internalUpdate so each update does not echo back.
 */
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using RENVATRA;
using static RENVATRA.AppUtilities;

namespace LANROTOR.Dialogs.PropertySheets
{
	public partial class ImageDpiPropertySheet :
		RENVATRA.Controls.FlashControlBase,
		IImagePropertySheet
	{
		BitmapSource originalBitmap;
		BitmapSource cachedResult;

		int pixelWidth, pixelHeight, stride;
		byte[] pixels;
		System.Windows.Media.PixelFormat format;
		System.Windows.Media.Imaging.BitmapPalette palette;

		bool internalUpdate = false;

		public ImageDpiPropertySheet()
		{
			InitializeComponent();
		}

		public string Header {
			get { return "Is the DPI of this image correct?"; }
		}

		public BitmapSource Image {
			get { return cachedResult; }
			set
			{
 				if( originalBitmap != value ) {
					originalBitmap = value;
					// This can fire ValueChanged before the new pixels are copied, so RefreshImage
					// is called again once the copy is done.
					sliderDpi.Value = value.DpiX;

					pixelWidth = value.PixelWidth;
					pixelHeight = value.PixelHeight;
					format = value.Format;
					palette = value.Palette;
					// Bytes per row, rounded up to a whole byte. For example, 10 pixels at 1 bit
					// per pixel gives (10 + 7) / 8 = 2, and at 24 bits per pixel gives 30.
					stride = (pixelWidth * format.BitsPerPixel + 7) / 8;
					pixels = new byte[pixelHeight * stride];

					value.CopyPixels( pixels, stride, 0 );

					RefreshImage();
				}
			}
		}

		public void DisplayProperties()
		{
		}

		public void RevertProperties()
		{
		}

		public void SaveProperties()
		{
		}

		protected override void OnValidateControl( System.ComponentModel.CancelEventArgs e )
		{
			base.OnValidateControl( e );
		}

		private void sliderDpi_ValueChanged( object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e )
		{
			// Runs even during internal updates, so typing a DPI also re-renders the image through
			// the slider change.
			RefreshImage();

			if( internalUpdate )
				return;

			internalUpdate = true;
			textDpi.Text = sliderDpi.Value.ToString();
			internalUpdate = false;
		}

		private void textDpi_TextChanged( object sender, TextChangedEventArgs e )
		{
			if( internalUpdate )
				return;

			internalUpdate = true;

			double value;
			// Unparseable text is treated as 0. The slider write does not echo back into the
			// textbox, because internalUpdate is set.
			if( !double.TryParse(textDpi.Text, out value) )
				value = 0.0d;
			sliderDpi.Value = value;

			internalUpdate = false;
		}

		void RefreshImage()
		{
			if( pixels == null )
				return;

			double dpi = sliderDpi.Value;

			cachedResult = BitmapSource.Create(
				pixelWidth, pixelHeight,
				dpi, dpi,
				format,
				palette,
				pixels,
				stride );

			image.Source = cachedResult;
		}
	}
}
