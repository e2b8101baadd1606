using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RENVATRA.Imaging
{
	/// <summary>Static class defining utilities used for image transformations.</summary>
	public static class ImageTransformationUtilities
	{

		/// <summary>Downsample a bitmap to a specific DPI.</summary>
		/// <param name="sourceBitmap">The source bitmap.</param>
		/// <param name="maximumDPI">The maximum DPI allowed.</param>
		/// <returns>A BitmapSource with the image data and the current image properties.</returns>
		public static BitmapSource DownsampleBitmap(BitmapSource sourceBitmap, double maximumDPI)
		{
			// Return original if the DPI is lower than the maximum
			if (sourceBitmap.DpiX <= maximumDPI && sourceBitmap.DpiY <= maximumDPI)
				return sourceBitmap;

			// Scale image
			Transform resize = new ScaleTransform(maximumDPI / sourceBitmap.DpiX, maximumDPI / sourceBitmap.DpiY);
			// TransformedBitmap keeps the source DPI, so the scaled image would still report the
			// old DPI; SetDPI below rewrites it to maximumDPI.
			BitmapSource bitmapSource = new TransformedBitmap(sourceBitmap, resize);

			// Set new DPI values
			bitmapSource = SetDPI(bitmapSource, maximumDPI);

			return bitmapSource;
		}


		/// <summary>Sets the image DPI of a bitmap.</summary>
		/// <param name="sourceBitmap">The source bitmap.</param>
		/// <param name="dpi">The desired image DPI.</param>
		/// <returns>A BitmapSource with the image data and the current image properties.</returns>
		public static BitmapSource SetDPI(BitmapSource sourceBitmap, double dpi)
		{
			// Rebuilds the bitmap from raw pixels because DPI is read-only on an existing
			// BitmapSource; pixel data and palette are carried over unchanged.
			int width = sourceBitmap.PixelWidth;
			int height = sourceBitmap.PixelHeight;
			PixelFormat format = sourceBitmap.Format;
			BitmapPalette palette = sourceBitmap.Palette;

			// Rows are padded to whole bytes, e.g. a 10-pixel Indexed1 row needs (10 + 7) / 8 = 2
			// bytes.
			int stride = (width * format.BitsPerPixel + 7) / 8;
			byte[] pixels = new byte[height * stride];

			sourceBitmap.CopyPixels(pixels, stride, 0);

			return BitmapSource.Create(width, height, dpi, dpi, format, palette, pixels, stride);
		}


		/// <summary>Remaps the colors of a bitmap.</summary>
		/// <param name="sourceBitmap">The source bitmap.</param>
		/// <param name="foregroundColor">The foreground color.</param>
		/// <param name="backgroundColor">The background color.</param>
		/// <returns>A BitmapSource with the image data and the current image properties.</returns>
		public static BitmapSource RemapBitmapColors(BitmapSource sourceBitmap, Color foregroundColor, Color backgroundColor)
		{
			// Create a palette with the foreground and background colors
			BitmapPalette palette = new BitmapPalette(new List<Color> { foregroundColor, backgroundColor });

			// Convert using pixels directly if the format is Indexed 1
			if (sourceBitmap.Format == PixelFormats.Indexed1)
			{
				// Indexed1 pixels are already palette indexes, so only the palette is swapped:
				// index 0 becomes the foreground colour and index 1 the background.
				int stride;
				byte[] pixels = sourceBitmap.GetPixels(out stride);
				return BitmapSource.Create(
					sourceBitmap.PixelWidth, sourceBitmap.PixelHeight,
					sourceBitmap.DpiX, sourceBitmap.DpiY,
					PixelFormats.Indexed1,
					palette,
					pixels,
					stride);
			}
			else
			{
				// Convert to black and white image using WPF
				return new FormatConvertedBitmap(sourceBitmap, PixelFormats.Indexed1, palette, 0);
			}
		}


		/// <summary>Makes the bitmap opaque by setting transparent pixels to the background color.</summary>
		/// <param name="sourceBitmap">The source bitmap.</param>
		/// <param name="foregroundColor">The foreground color.</param>
		/// <param name="backgroundColor">The background color.</param>
		/// <returns>A BitmapSource with the image data and the current image properties.</returns>
		public static BitmapSource MakeOpaqueBitmap(BitmapSource sourceBitmap, Color foregroundColor, Color backgroundColor)
		{
			// Convert to supported pixel format if necessary
			if (sourceBitmap.Format != PixelFormats.Bgra32)
				sourceBitmap = new FormatConvertedBitmap(sourceBitmap, PixelFormats.Bgra32, null, 0);

			// From here the source is always Bgra32, so each pixel is 4 bytes and the alpha byte
			// sits at offset 3.
			int width = sourceBitmap.PixelWidth;
			int height = sourceBitmap.PixelHeight;
			double dpiX = sourceBitmap.DpiX;
			double dpiY = sourceBitmap.DpiY;
			int stride = (width * sourceBitmap.Format.BitsPerPixel + 7) / 8;
			byte[] pixels = new byte[height * stride];
			sourceBitmap.CopyPixels(pixels, stride, 0);

			byte mask;
			// One bit per pixel in the output, e.g. width 20 gives (20 + 7) / 8 = 3 bytes per row.
			int outStride = (width + 7) / 8;
			byte[] output = new byte[height * outStride];
			int pos;
			// Flattened row-major, one flag per pixel, so the second loop can walk it with a
			// single running index.
			bool[] isTransparent = new bool[width * height];
			int i = 0;

			// Load transparency data
			for (int row = 0; row < pixels.Length; row += stride)
			{
				// Only the first width * 4 bytes of each row are read; any trailing row padding is
				// skipped.
				for (int col = 0; col < width; col++)
				{
					pos = row + col * 4;
					isTransparent[i++] = (pixels[pos + 3] == 0);
				}
			}

			// Set transparent pixels to the background color
			i = 0;
			for (int row = 0; row < output.Length; row += outStride)
			{
				for (int col = 0; col < width; col++)
				{
					pos = row + col / 8;

					// Indexed1 stores the leftmost pixel in the highest bit, so column 0 maps to
					// bit 7 and column 8 to bit 7 of the next byte.
					int shift = 7 - (col % 8);
					// Fully transparent pixels get index 1 (background); all others stay 0
					// (foreground) because the output array starts zeroed.
					if (isTransparent[i])
					{
						mask = (byte)(1 << shift);
						output[pos] |= mask;
					}

					i++;
				}
			}

			// Create and return the new image
			BitmapPalette palette = new BitmapPalette(new List<Color> { foregroundColor, backgroundColor });
			return BitmapSource.Create(width, height, dpiX, dpiY, PixelFormats.Indexed1, palette, output, outStride);
		}


		/// <summary>Makes the bitmap transparent by setting image pixels to black.</summary>
		/// <param name="sourceImage">The source bitmap.</param>
		/// <returns>A BitmapSource with the image data and the current image properties.</returns>
		public static BitmapSource MakeTransparentBitmap(BitmapSource sourceImage)
		{
			// Index 0 maps to black and index 1 to transparent, so the background of a monochrome
			// image becomes see-through.
			return RemapBitmapColors(sourceImage, Colors.Black, Colors.Transparent);
		}


		/// <summary>Concatenates bitmap images vertically.</summary>
		/// <param name="bitmaps">The bitmap images.</param>
		/// <returns>A BitmapSource with the image data and the current image properties.</returns>
		public static BitmapSource ConcatenateImages(List<BitmapSource> bitmaps)
		{
			// An empty list has no first bitmap to take width, DPI and palette from.
			if (bitmaps.Count == 0)
				throw new ArgumentException(bitmaps.Count + " is an invalid length for the parameter.", "bitmaps");

			// Width, DPI and palette of the first bitmap are used for the whole result; the other
			// bitmaps' DPI and palette are ignored.
			BitmapSource bitmap0 = bitmaps[0];
			int maxDimension = bitmap0.PixelWidth;
			int totalHeight = 0;
			foreach (BitmapSource bitmap in bitmaps)
			{
				if (bitmap.PixelWidth != maxDimension)
					throw new ArgumentException("All bitmaps must have the same width.", "bitmaps");

				totalHeight += bitmap.PixelHeight;
			}

			int totalWidth = maxDimension;

			// The output is built as Indexed1, one bit per pixel, with rows padded to whole bytes.
			int outStride = (totalWidth + 7) / 8;
			byte[] output = new byte[totalHeight * outStride];
			byte[] pixels;
			int offset = 0;
			foreach (BitmapSource bitmap in bitmaps)
			{
				// Bytes are copied as-is, so each bitmap is expected to already be Indexed1 with
				// this same stride; outStride is overwritten by every call and the last value is
				// used to create the result.
				pixels = bitmap.GetPixels(out outStride);
				for (int i = 0; i < pixels.Length; i++)
					output[i + offset] = pixels[i];

				offset += bitmap.PixelHeight * outStride;
			}

			return BitmapSource.Create(
				totalWidth, totalHeight,
				bitmap0.DpiX, bitmap0.DpiY,
				PixelFormats.Indexed1,
				bitmap0.Palette,
				output,
				outStride);
		}

	}
}
