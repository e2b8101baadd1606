using System.IO;
using RENVATRA.Documents;

namespace LANROTOR.Data.Formats
{
	/// <summary>
	/// Xdml Package Format
	/// </summary>
	public sealed class XdmlPackageContentFormat : ContentFormatBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="XdmlPackageContentFormat"/> class.
		/// </summary>
		internal XdmlPackageContentFormat()
			: base("xamlpackage")
		{
		}

		/// <summary>
		/// Gets the name shown to the user.
		/// </summary>
		public override string DisplayName { get { return "Rich text with images"; } }

		/// <summary>
		/// Gets whether the format contains images.
		/// </summary>
		public override bool HasImages { get { return true; } }

		/// <summary>
		/// Gets whether the format has visual content.
		/// </summary>
		public override bool HasVisualContent { get { return true; } }

		/// <summary>
		/// Gets whether the format supports stanzas.
		/// </summary>
		public override bool SupportsStanzas { get { return false; } }

		/// <summary>
		/// Reads a package from bytes.
		/// </summary>
		/// <param name="bytes">The bytes.</param>
		/// <returns>The package.</returns>
		public XdmlPackage Read(byte[] bytes)
		{
			// Packages read for the caller are writable; the conversions below open them
			// read-only.
			return Read(bytes, false);
		}

		/// <summary>
		/// Reads a package from bytes.
		/// </summary>
		/// <param name="bytes">The bytes.</param>
		/// <param name="isXamlPackageReadOnly">True to open the package read-only.</param>
		/// <returns>The package.</returns>
		public XdmlPackage Read(byte[] bytes, bool isXamlPackageReadOnly)
		{
			return XdmlPackage.Open(bytes, isXamlPackageReadOnly);
		}

		/// <summary>
		/// Writes a package to bytes.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <returns>The bytes.</returns>
		public byte[] Write(XdmlPackage package)
		{
			// The bytes come from the package's source stream, so edits show only if they reached
			// that stream.
			return package.SourceStream.ReadAllBytes();
		}

		/// <summary>
		/// Converts the content to Xdml.
		/// </summary>
		/// <param name="content">The content.</param>
		/// <param name="properties">The formatting properties.</param>
		/// <returns>The Xdml.</returns>
		public override string ToXdml(byte[] content, FormattingProperties properties)
		{
			// Opened read-only since the content is only rendered; a null package gives null, not
			// an empty document.
			XdmlPackage package = Read(content, true);
			if (package != null)
				return package.GetXaml();
			return null;
		}

		/// <summary>
		/// Appends the XAML package.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <param name="content">The content.</param>
		/// <param name="properties">The properties.</param>
		public override void AppendToXdmlPackage(XdmlPackage package, byte[] content, FormattingProperties properties)
		{
			package.AppendXamlPackage(Read(content, true));
		}

		/// <summary>
		/// Writes the content object to bytes.
		/// </summary>
		/// <param name="obj">The content object.</param>
		/// <returns>The bytes.</returns>
		protected override byte[] WriteInternal(object obj)
		{
			// A non-package object becomes null here.
			return Write(obj as XdmlPackage);
		}

		/// <summary>
		/// Reads the content object from bytes.
		/// </summary>
		/// <param name="bytes">The bytes.</param>
		/// <returns>The content object.</returns>
		protected override object ReadInternal(byte[] bytes)
		{
			return Read(bytes);
		}
	}
}
