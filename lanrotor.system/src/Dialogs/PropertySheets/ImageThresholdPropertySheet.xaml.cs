/*
 * Turns an image into a two-colour bitmap by comparing each pixel's HSV brightness with a
 * threshold set through a slider or a text box. Setting Image computes the brightnesses once.
 * Every threshold change then rebuilds the one-bit result from them, shows it, and keeps it as the
 * Image value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RENVATRA.Controls.Utilities;

namespace LANROTOR.Dialogs.PropertySheets
{
	public partial class ImageThresholdPropertySheet : RENVATRA.Controls.FlashControlBase, IImagePropertySheet
	{
		/// <summary>
		/// One HSV value per source pixel, in row-major order.
		/// </summary>
		private double[] brightnesses;
		private BitmapSource originalBitmap;
		private BitmapSource cachedResult;
		private BitmapPalette palette;
		private int pixelWidth;
		private int pixelHeight;
		private double dpiX;
		private double dpiY;
		/// <summary>
		/// Set while the slider and the text box update each other, so neither handler reacts to
		/// the change the other made.
		/// </summary>
		private bool internalUpdate;

		public ImageThresholdPropertySheet()
		{
			this.InitializeComponent();

			var colors = new List<Color>();
			colors.Add(Colors.Black);
			colors.Add(Colors.Transparent);
			// Palette index 0 is black and index 1 is transparent, so a set bit in the result is a
			// transparent pixel.
			palette = new BitmapPalette(colors);
		}
		
		public string Header
		{
			get{ return "Threshold"; }
		}

		public BitmapSource Image
		{
			get{ return cachedResult; }

			set
			{
				// Only a different bitmap object triggers the recompute.
				if (originalBitmap != value)
				{
					originalBitmap = value;
					
					pixelWidth = value.PixelWidth;
					pixelHeight = value.PixelHeight;
					dpiX = value.DpiX;
					dpiY = value.DpiY;

					// Extract the pixel values.
					if (value.Format != PixelFormats.Bgra32)
						value = new FormatConvertedBitmap(value, PixelFormats.Bgra32, null, 0);
					// Bytes per row, rounded up to whole bytes: a 10-pixel row at 32 bits per
					// pixel takes (320 + 7) / 8 = 40 bytes.
					int stride = (pixelWidth * value.Format.BitsPerPixel + 7) / 8;
					byte[] pixels = new byte[pixelHeight * stride];
					value.CopyPixels(pixels, stride, 0);

					// Convert the RGB values to brightnesses.
					brightnesses = new double[pixelWidth * pixelHeight];
					int rgb;
					HsvColor hsv;
					int brightnessIndex = 0;
					for (int y = 0; y < pixels.Length; y += stride)
					{
						for (int x = 0; x < pixelWidth; x++)
						{
							rgb = y + x * 4;
							// Bgra32 stores blue, green, red and alpha, so red is at offset 2 and
							// blue at offset 0; alpha is ignored.
							hsv = ColorUtilities.ConvertRgbToHsv(pixels[rgb+2], pixels[rgb+1], pixels[rgb]);
							brightnesses[brightnessIndex] = hsv.V;
							brightnessIndex++;
						}
					}

					RefreshImage();
				}
			}
		}

		public void DisplayProperties(){}

		public void RevertProperties(){}

		public void SaveProperties(){}

		protected override void OnValidateControl(CancelEventArgs e)
		{
			base.OnValidateControl(e);
		}

		private void sliderThreshold_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (internalUpdate)
				return;

			internalUpdate = true;
			this.textThreshold.Text = sliderThreshold.Value.ToString("0.00");
			internalUpdate = false;

			RefreshImage();
		}

		private void textThreshold_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (internalUpdate)
				return;

			internalUpdate = true;
			double value;
			// Text that does not parse as a number sets the threshold to 0.
			if (!Double.TryParse(this.textThreshold.Text, out value))
				value = 0;
			sliderThreshold.Value = value;
			internalUpdate = false;

			RefreshImage();
		}

		private void RefreshImage()
		{
			if (brightnesses == null)
				return;

			// Convert the brightnesses to bitmaps.
			int stride = (pixelWidth + 7) / 8;
			// One bit per pixel, with rows padded to whole bytes, so a 10-pixel row needs 2 bytes.
			// Pixel x lands in byte x / 8 at bit 7 - x % 8, making the leftmost pixel the high
			// bit. Pixels at or above the threshold get a 1 and become transparent; the rest stay
			// black.
			byte[] bitmaps = new byte[pixelHeight * stride];
			byte mask;
			int bitmapsIndex, bit;
			double brightness;
			double threshold = sliderThreshold.Value;
			int brightnessIndex = 0;
			for (int y = 0; y < bitmaps.Length; y += stride)
			{
				for (int x = 0; x < pixelWidth; x++)
				{
					bitmapsIndex = y + x / 8;
					bit = 7 - x % 8;
					brightness = brightnesses[brightnessIndex];
					if (brightness >= threshold)
					{
						mask = (byte)(1u << bit);
						bitmaps[bitmapsIndex] |= mask;
					}
					brightnessIndex++;
				}
			}

			cachedResult = BitmapSource.Create(pixelWidth, pixelHeight, dpiX, dpiY, PixelFormats.Indexed1, palette, bitmaps, stride);
			this.image.Source = cachedResult;
		}

	}
}
