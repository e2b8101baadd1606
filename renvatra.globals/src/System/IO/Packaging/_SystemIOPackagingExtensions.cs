using System.Windows.Media.Imaging;
using RENVATRA.Imaging;

namespace System.IO.Packaging
{
	public static class _SystemIOPackagingExtensions
	{
		/// <summary>
		/// Creates the part and writes the content into it: a byte array as it is, anything else
		/// as its text in UTF-8.
		/// </summary>
		public static PackagePart CreatePart(this Package package, Uri partUri, object content, string contentType)
		{
			PackagePart part = package.CreatePart(partUri, contentType, CompressionOption.Normal);
			byte[] bytes = content as byte[] ?? System.Text.Encoding.UTF8.GetBytes(content == null ? "" : content.ToString());
			using (Stream stream = part.GetStream(FileMode.Create, FileAccess.Write))
				stream.Write(bytes, 0, bytes.Length);
			return part;
		}

		/// <summary>
		/// Saves the bitmap as a PNG part named fileName in the folder of the given part, e.g.
		/// "/Xaml/Image0.png" beside "/Xaml/Document.xaml", and relates it to that part so the
		/// package keeps it. Returns the new part.
		/// </summary>
		public static PackagePart AddImagePart(this PackagePart part, BitmapSource bitmap, string fileName)
		{
			string folder = part.Uri.OriginalString;
			folder = folder.Substring(0, folder.LastIndexOf('/') + 1);
			Uri imageUri = PackUriHelper.CreatePartUri(new Uri(folder + fileName, UriKind.Relative));

			PackagePart imagePart = part.Package.CreatePart(imageUri, "image/png", CompressionOption.NotCompressed);
			using (Stream stream = imagePart.GetStream(FileMode.Create, FileAccess.Write))
				ImageSerializationUtilities.SavePng(bitmap, stream);

			part.CreateRelationship(PackUriHelper.GetRelativeUri(part.Uri, imageUri), TargetMode.Internal,
				"http://schemas.microsoft.com/xaml/2006/relationships/image");
			return imagePart;
		}
	}
}
