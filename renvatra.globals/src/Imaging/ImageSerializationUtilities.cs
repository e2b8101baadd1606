using System.IO;
using System.Windows.Media.Imaging;

namespace RENVATRA.Imaging
{
	/// <summary>
	/// Loads bitmaps from files, streams or bytes, and saves them as PNG. Loaded bitmaps are read
	/// completely and frozen, so the source can be closed and the bitmap shared across threads.
	/// </summary>
	public static class ImageSerializationUtilities
	{
		public static BitmapSource LoadBitmap(string fileName)
		{
			using (FileStream stream = File.OpenRead(fileName))
				return LoadBitmap(stream);
		}

		public static BitmapSource LoadBitmap(byte[] bytes)
		{
			using (MemoryStream stream = new MemoryStream(bytes))
				return LoadBitmap(stream);
		}

		public static BitmapSource LoadBitmap(Stream stream)
		{
			return LoadBitmap(stream, BitmapCacheOption.OnLoad);
		}

		public static BitmapSource LoadBitmap(Stream stream, BitmapCacheOption cacheOption)
		{
			BitmapImage bitmap = new BitmapImage();
			bitmap.BeginInit();
			bitmap.CacheOption = cacheOption;
			bitmap.StreamSource = stream;
			bitmap.EndInit();
			if (bitmap.CanFreeze)
				bitmap.Freeze();
			return bitmap;
		}

		public static void SavePng(BitmapSource bitmap, Stream stream)
		{
			PngBitmapEncoder encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bitmap));
			encoder.Save(stream);
		}

		public static byte[] SavePng(BitmapSource bitmap)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				SavePng(bitmap, stream);
				return stream.ToArray();
			}
		}
	}
}
