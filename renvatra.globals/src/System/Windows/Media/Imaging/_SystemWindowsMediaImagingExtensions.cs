using System;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.IO;

namespace System.Windows.Media.Imaging {
  public static class _SystemWindowsMediaImagingExtensions {
    //------------------------------------ IMAGE CREATION -------------------------------------

    /// <summary>Makes PNG-formatted byte array out of a WPF image object; this is thread-safe
    ///   (it can be called from any thread, despite that WPF images usually can only be 
    ///   created on the UI thread</summary>
    /// <param name="bitmap">the image to serialized</param>
    /// <returns>a PNG-formatted serialization of the specified image</returns>
    public static byte[] SavePng(this BitmapSource bitmap) {
      // Runs SavePngInternal synchronously on the thread that owns the bitmap, so the caller
      // blocks until the bytes are ready.
      return (byte[])bitmap.Dispatcher.Invoke(DispatcherPriority.Normal, new Func<BitmapSource,byte[]>(SavePngInternal), bitmap);
    }
    /// <summary>Copies the pixels of a <see cref="BitmapSource"/> (the WPF image class) into a byte array,
    ///   using one bit per pixel</summary>
    /// <param name="bitmap">the image whose pixels are copied</param>
    /// <param name="stride">receives the number of bytes per row of pixels</param>
    /// <returns>the pixel data of the image</returns>
    public static byte[] GetPixels(this BitmapSource bitmap, out int stride) {
      // Rounds up to whole bytes: a width of 10 pixels needs 2 bytes per row.
      stride = (bitmap.PixelWidth + 7) / 8; //image width, in bits, divided by 8 (number of bits in a byte)
      // Rows are packed with no padding, giving height times stride bytes.
      byte[] pixels = new byte[bitmap.PixelHeight * stride];
      bitmap.CopyPixels(pixels, stride, 0);
      return pixels;
    }

    //------------------------------------ 1-BIT ANALYSIS -------------------------------------
    // In the Indexed1 pixels of GetPixels a set bit is palette entry 1 (transparent) and a clear
    // bit entry 0 (ink); the leftmost pixel is the most significant bit.

    public static bool IsPixelTransparent(this byte[] pixels, int stride, int x, int y) {
      return IsSet(pixels, stride, x, y);
    }

    private static bool IsSet(byte[] pixels, int stride, int x, int y) {
      return (pixels[y * stride + x / 8] & (1 << (7 - x % 8))) != 0;
    }

    /// <summary>True when every pixel of the column is transparent.</summary>
    public static bool IsColumnTransparent(this byte[] pixels, int stride, int column) {
      for (int y = 0; y < pixels.Length / stride; y++)
        if (!IsSet(pixels, stride, column, y)) return false;
      return true;
    }

    /// <summary>True when every pixel of the row is transparent.</summary>
    public static bool IsRowTransparent(this byte[] pixels, int stride, int pixelWidth, int row) {
      for (int x = 0; x < pixelWidth; x++)
        if (!IsSet(pixels, stride, x, row)) return false;
      return true;
    }

    /// <summary>Copies rows top (inclusive) to bottom (exclusive) into a new bitmap of the same
    ///   format and palette.</summary>
    public static BitmapSource CloneSection(this BitmapSource bitmap, byte[] pixels, int stride, int top, int bottom) {
      byte[] section = new byte[(bottom - top) * stride];
      Array.Copy(pixels, top * stride, section, 0, section.Length);
      return BitmapSource.Create(bitmap.PixelWidth, bottom - top, bitmap.DpiX, bitmap.DpiY, bitmap.Format, bitmap.Palette, section, stride);
    }

    //------------------------------------ INTERNAL -------------------------------------

    /// <summary>This is the internal method that actually does the work for extension method
    /// <see cref="SavePng(System.Windows.Media.Imaging.BitmapSource)"/>; it can only be called, though,
    /// from the UI thread</summary>
    private static byte[] SavePngInternal(BitmapSource bitmap) {
      using (MemoryStream stream = new MemoryStream()) {
        RENVATRA.Imaging.ImageSerializationUtilities.SavePng(bitmap, stream);
        // ToArray copies out the written bytes, which stay usable after the stream is disposed.
        return stream.ToArray();
      }
    }
  }
}
