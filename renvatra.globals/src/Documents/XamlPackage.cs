/*
 * Wraps a System.IO.Packaging package over a stream that holds one XAML document part plus
 * numbered PNG image parts. Edits happen in a session. BeginChanges loads the document part into a
 * StringBuilder, or creates the part. The Append methods add to that buffer, CommitChanges writes
 * it back as UTF-8, and CancelChanges drops it. Appended XAML is scanned for replace patterns:
 * Image tags have their pictures copied over from the source package under new numbers, block
 * patterns inline another package, and string patterns substitute text. Close discards any open
 * session, closes the package and, unless told otherwise, the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Baml2006;
using System.Windows.Media;

using RENVATRA.Imaging;
using RENVATRA.Xml;
using RENVATRA.Xml.Markup;

namespace RENVATRA.Documents
{
	public class XamlPackage
	{
		#region Fields

		/// <summary>
		/// Read only by Close, to decide whether the underlying stream is closed too.
		/// </summary>
		private Boolean keepStreamOpen;
		private Boolean isReadOnly;
		/// <summary>
		/// True between BeginChanges and CommitChanges or CancelChanges. It gates
		/// AppendXamlInternal and switches what IsEmpty measures.
		/// </summary>
		private Boolean allowsChanges;

		private Stream sourceStream;
		private Package package;
		private PackagePart ppDocument;
		/// <summary>
		/// Pending document text; it is non-null only while a session is open.
		/// </summary>
		private StringBuilder documentXaml;

		public static readonly Uri DocumentUri = PackUriHelper.CreatePartUri(new Uri(DocumentPath, UriKind.Relative));
		public const String PackageRelationshipType = "http://schemas.microsoft.com/wpf/2005/10/xaml/entry";
		public const String ComponentRelationshipType = "http://schemas.microsoft.com/wpf/2005/10/xaml/component";
		public const String ResourceRelationshipType = "http://schemas.microsoft.com/opc/2006/sample/required-resource";

		public const String DocumentPath = "Xaml\\Document.xaml";
		public const String DocumentType = "application/vnd.ms-wpf.xaml+xml";
		public const String ImageType = "image/png";

		/// <summary>
		/// -1 means no edit session has started yet. BeginChanges sets 1 for a new document and the
		/// first unused number from 1 for an existing one, and each image added uses the value and then adds one.
		/// </summary>
		private int nextImageIndex = -1;
		/// <summary>
		/// Index 0 holds the most recently pushed pattern. The constructor pushes the bitmap
		/// pattern, so a fresh package has just that one.
		/// </summary>
		private readonly List<IReplacePattern> replacePatterns = new List<IReplacePattern>();

		/// <summary>
		/// When set, images copied by AppendBitmapImage are recolored instead of copied byte for
		/// byte.
		/// </summary>
		private Color? foregroundColor = null;

		#endregion Fields

		#region Construction

		private XamlPackage(Stream stream)
			: this(stream, false, false)
		{
		}
		private XamlPackage(Stream stream, bool isReadOnly)
			: this (stream, isReadOnly, false)
		{ }

		/// <summary>
		/// isReadOnly only makes BeginChanges throw; the package itself is opened for reading and
		/// writing either way.
		/// </summary>
		private XamlPackage(Stream stream, bool isReadOnly, bool keepStreamOpen)
		{
			this.isReadOnly = isReadOnly;
			this.keepStreamOpen = keepStreamOpen;
			this.sourceStream = stream;
			this.package = Package.Open(stream, FileMode.OpenOrCreate, FileAccess.ReadWrite);
			this.PushReplacePattern(new BitmapImageReplacePattern());
		}

		public static XamlPackage Create()
		{
			return Create(new MemoryStream(), false);
		}

		public static XamlPackage Create(bool keepStreamOpen)
		{
			return Create(new MemoryStream(), keepStreamOpen);
		}

		/// <summary>
		/// A caller-supplied stream is kept open by default, while the overloads that make their
		/// own MemoryStream close it.
		/// </summary>
		public static XamlPackage Create(Stream stream)
		{
			return Create(stream, true);
		}

		public static XamlPackage Create(Stream stream, bool keepStreamOpen)
		{
			return new XamlPackage(stream, false, keepStreamOpen);
		}

		/// <summary>
		/// OpenOrCreate means a missing file is created empty. The file stream is not kept open, so
		/// Close closes it.
		/// </summary>
		public static XamlPackage Open(String path, Boolean isReadOnly)
		{
			var stream = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
			return new XamlPackage(stream, isReadOnly);
		}

		public static XamlPackage Open(byte[] bytes, Boolean isReadOnly)
		{
			var stream = new MemoryStream(bytes);
			return Open(stream, isReadOnly);
		}
		public static XamlPackage Open(System.IO.Stream stream, Boolean isReadOnly)
		{
			// The package is read from the start, so a stream left at another position still opens
			// correctly; this needs a seekable stream.
			stream.Seek(0, SeekOrigin.Begin);
			return new XamlPackage(stream, isReadOnly);
		}

		#endregion Construction	

		public Boolean IsEmpty
		{
			get
			{
				// During a session this checks the pending buffer; otherwise it checks the whole
				// stream's length, not the document part.
				if (allowsChanges)
				{
					return documentXaml == null 
						|| documentXaml.Length == 0;
				}
				return sourceStream.Length == 0;
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether closing this package keeps the stream open.
		/// </summary>
		public Boolean KeepStreamOpen
		{
			get
			{
				return keepStreamOpen;
			}
			set
			{
				keepStreamOpen = value;
			}
		}
		public Stream SourceStream
		{
			get
			{
				return sourceStream;
			}
		}
		public Color? ForegroundColor
		{
			get
			{
				return foregroundColor;
			}
			set
			{
				foregroundColor = value;
			}
		}
		public void BeginChanges()
		{
			// Calling this again while a session is open does nothing.
			if (allowsChanges)
				return;		

			if (isReadOnly)
				throw new Exception();

			if (package.PartExists(DocumentUri))
			{
				this.ppDocument = package.GetPart(DocumentUri);

				// Read the entire document.
				String xaml;
				using(StreamReader reader = new StreamReader(ppDocument.GetStream()))
					xaml = reader.ReadToEnd();

				this.documentXaml = new StringBuilder(xaml);

				// The existing image numbers are probed only on the first session. Example: with
				// Image1.png and Image2.png present, the probe stops at 3. Later sessions keep
				// counting from the stored value.
				if (nextImageIndex == -1)
				{
					nextImageIndex = 1;
					while (package.PartExists(PackUriHelper.CreatePartUri(new Uri("Xaml\\Image" + nextImageIndex + ".png", UriKind.Relative))))
						nextImageIndex++;
				}
			}
			else
			{
				// The part and its relationship are written to the package at once, so they remain
				// even if the session is later cancelled.
				ppDocument = package.CreatePart(DocumentUri, DocumentType);
				package.CreateRelationship(ppDocument.Uri, TargetMode.Internal, PackageRelationshipType);

				this.documentXaml = new StringBuilder();
				this.nextImageIndex = 1;
			}

			this.allowsChanges = true;
		}
		/// <summary>
		/// Cancels all changes made to this package.
		/// </summary>
		public void CancelChanges()
		{
			// Only the buffer is dropped. Image parts already created by AppendImage or
			// AppendBitmapImage stay in the package.
			if (!allowsChanges)
				return;

			this.ppDocument = null;
			this.documentXaml = null;

			this.allowsChanges = false;
		}
		public void CommitChanges()
		{
			if (!allowsChanges)
				return;

			var xaml = documentXaml.ToString();
			var bytes = Encoding.UTF8.GetBytes(xaml);
			var stream = ppDocument.GetStream();
			// Setting the length to the new byte count trims any longer earlier content, so no old
			// bytes trail the new text.
			stream.SetLength(bytes.LongLength);			

			stream.Write(bytes, 0, bytes.Length);
			stream.Flush();			

			package.Flush();
			// Flushing goes from the part stream to the package to the source stream, so the
			// written bytes reach the caller's stream.
			sourceStream.Flush();

			ppDocument = null;
			documentXaml = null;

			allowsChanges = false;
		}
		/// <summary>
		/// Reads the stored document part, not a pending session buffer, so uncommitted text is not
		/// included. It returns an empty string when there is no document part.
		/// </summary>
		public String GetXaml()
		{
			if (package.PartExists(DocumentUri))
			{
				var ppDocument = package.GetPart(DocumentUri);
				return ppDocument.GetStream().ReadAllText();
			}
			return "";
		}
		public void Flush()
		{
			package.Flush();
		}

		/// <summary>
		/// Gets the document owned by this package.
		/// </summary>
		public PackagePart GetDocumentPart()
		{
			// Besides returning the part, this sets the ppDocument field. A missing part is
			// created along with its relationship, as in BeginChanges.
			if (package.PartExists(DocumentUri))
				return ppDocument = package.GetPart(DocumentUri);

			ppDocument = package.CreatePart(DocumentUri, DocumentType);
			package.CreateRelationship(ppDocument.Uri, TargetMode.Internal, PackageRelationshipType);
			return ppDocument;
		}
		public PackagePart GetPart(String uri)
		{
			var	source = new Uri(uri, UriKind.Relative);
			return GetPart(PackUriHelper.CreatePartUri(source));
		}		

		/// <summary>
		/// A pushed pattern takes priority over older ones when two match at the same position.
		/// </summary>
		public void PushReplacePattern(IReplacePattern rp)
		{
			replacePatterns.Insert(0, rp);
		}
		/// <summary>
		/// Returns null when the list is empty. Popping can also remove the built-in bitmap pattern
		/// pushed by the constructor.
		/// </summary>
		public IReplacePattern PopReplacePattern()
		{
			IReplacePattern rp = null;
			if (replacePatterns.Count > 0)
			{
				rp = replacePatterns[0];
				replacePatterns.RemoveAt(0);
			}
			return rp;
		}

		public Boolean PartExists(Uri partUri)
		{
			return package.PartExists(partUri);
		}
		public PackagePart GetPart(Uri partUri)
		{
			return package.GetPart(partUri);
		}
		public PackagePart CreatePart(Uri partUri, String contentType)
		{
			return package.CreatePart(partUri, contentType);
		}
		/// <summary>
		/// Needs an open session, because it writes through ppDocument and documentXaml. The part
		/// takes the current counter value, for example Image3.png, and the counter then advances.
		/// Width and Height are written with the current culture's number format.
		/// </summary>
		public void AppendImage(BitmapSource bitmap)
		{
			var width = bitmap.Width;
			var height = bitmap.Height;

			var fileName = "Image" + nextImageIndex + ".png";
			nextImageIndex++;
			var ppImage = _X.AddImagePart(ppDocument, bitmap, fileName);

			documentXaml.Append(
				new XmlTag("Image", TagGate.StandAlone, new XmlAttributeCollection
				{
					new XmlAttribute("Width", width.ToString()),
					new XmlAttribute("Height", height.ToString()),
					new XmlAttribute("Uri", ppImage.Uri.OriginalString),						
				}).ToString());
		}
		public void AppendXaml(byte[] bytes)
		{
			AppendXaml(Encoding.UTF8.GetString(bytes));
		}
		public void AppendXaml(String xaml)
		{
			AppendXamlInternal(xaml, null);
		}
		public void AppendXamlPackage(XamlPackage xamlPackage)
		{
			AppendXamlInternal(xamlPackage.GetXaml(), xamlPackage);
		}

		/// <summary>
		/// Copies xaml into the buffer up to each earliest pattern match, handles that match, and
		/// resumes after it. Example: for "a&lt;Image Uri=\"x\"/&gt;b", "a" is appended, the tag
		/// goes to AppendBitmapImage, and "b" is appended as the remainder. package supplies the
		/// image parts; it is null for plain text.
		/// </summary>
		public void AppendXamlInternal(String xaml, XamlPackage package)
		{
			if (!allowsChanges)
				throw new Exception();

			int startIndex = 0;			

			while (IndexOfReplacePattern(xaml, startIndex, out Int32 patternIndex, out IReplacePattern match))
			{
				var length = patternIndex - startIndex;
				if (match is BlockReplacePattern)
				{
					// Searches backward from the match to startIndex, so the copied prefix stops
					// before the Paragraph that encloses the block pattern.
					var start = xaml.LastIndexOf("<Paragraph", patternIndex, length + 1);
					if (start >= 0)
					{
						length = start - startIndex;
					}
				}
				var segment = xaml.Substring(startIndex, length);
				documentXaml.Append(segment);

				if (match is BitmapImageReplacePattern)
				{
					// The tag runs to the first '>' after its start, which includes a self-closing
					// "/>". The extra one in the length keeps the '>'.
					length = xaml.IndexOf(">", patternIndex) - patternIndex;
					segment = xaml.Substring(patternIndex, length + 1);
					AppendBitmapImage(segment, package);
					startIndex = patternIndex + segment.Length;
				}
				else if (match is BlockReplacePattern)
				{
					var blockMatch = (BlockReplacePattern)match;
					// The provider's package is appended recursively into this same buffer, and
					// its own image parts are copied from that package.
					AppendXamlPackage(blockMatch.Provider.ToXamlPackage());
					startIndex = patternIndex + match.TextPattern.Length;
					// Skips past the closing Paragraph when one is found, which replaces the value
					// set on the line above.
					var closeIndex = xaml.IndexOf("</Paragraph>", patternIndex);
					if (closeIndex >= 0)
						startIndex = closeIndex + "</Paragraph>".Length;
				}
				else if (match is StringReplacePattern)
				{
					documentXaml.Append(((StringReplacePattern)match).String);
					startIndex = patternIndex + match.TextPattern.Length;
				}				
			}

			// When the scan stopped at the end of the text, this is an empty string.
			var remaining = xaml.Substring(startIndex);
			documentXaml.Append(remaining);
		}
		private void AppendBitmapImage(String xaml_part, XamlPackage xamlPackage)
		{
			// Without a source package there are no image parts to copy, so the tag is appended
			// unchanged.
			if (xamlPackage == null)
			{
				documentXaml.Append(xaml_part);
				return;
			}
			var xmlTags = XmlParser.GetAllTagsHierarchical(xaml_part);
			XmlTag tag = null;
			// If no Image element is found, or its Uri is empty, the segment is left out of the
			// buffer altogether.
			if (!xmlTags.TryFindingName(ref tag, "Image"))
				return;

			var element_uri_attribute = tag.Attributes["Uri"];
			if (element_uri_attribute.Length == 0)
				return;

			var source_relative = new Uri(element_uri_attribute, UriKind.Relative);
			var source_absolute = PackUriHelper.CreatePartUri(source_relative);
			var source = xamlPackage.GetPart(source_absolute);

			// Copied images take the next free number, so an image from another package cannot
			// overwrite an existing part.
			var fileName = "Image" + nextImageIndex + ".png";
			nextImageIndex += 1;

			var destinationPath = "Xaml\\" + fileName;
			var destination_relative = new Uri(destinationPath, UriKind.Relative);
			var destination_absolute = PackUriHelper.CreatePartUri(destination_relative);
			var destination = CreatePart(destination_absolute, ImageType);			

			using(var sourceStream = source.GetStream(FileMode.Open, FileAccess.Read))
			using(var destinationStream = destination.GetStream(FileMode.OpenOrCreate, FileAccess.ReadWrite))
			{
				if (this.foregroundColor.HasValue)
				{
					var bitmapSource = ImageSerializationUtilities.LoadBitmap(sourceStream);
					// The bitmap goes through RemapBitmapColors with the foreground color and
					// Transparent, and is re-encoded as PNG in the new part.
					bitmapSource = ImageTransformationUtilities.RemapBitmapColors(bitmapSource, foregroundColor.Value, Colors.Transparent);
					ImageSerializationUtilities.SavePng(bitmapSource, destinationStream);
				}
				else
				{
					_SystemIOExtensions.CopyTo(sourceStream, destinationStream);
				}
			}

			// The tag is rewritten to point at the new part, in the same "Xaml\ImageN.png" form
			// this class turns into part URIs.
			tag.Attributes["Uri"] = destinationPath;
			var new_xaml_part = tag.ToString();

			documentXaml.Append(new_xaml_part);
		}

		public void Close()
		{
			// An open session is discarded, not committed, so callers must call CommitChanges
			// before Close to keep edits.
			CancelChanges();			

			package.Flush();
			package.Close();
			package = null;

			if (!keepStreamOpen)
			{
				sourceStream.Flush();
				sourceStream.Close();
				sourceStream = null;
			}
		}

		//Contains the first index within this instance of any specified string in any element of an array of strings.
		private bool IndexOfReplacePattern(String xaml, int startIndex, out int patternIndex, out IReplacePattern firstPattern)
		{
			// With no match, patternIndex stays at Int32.MaxValue. The strict comparison below
			// makes the earlier list entry, the most recently pushed pattern, win a tie at the
			// same index.
			firstPattern = null;
			patternIndex = Int32.MaxValue;

			// A start at or past the end finds nothing, which ends the loop in AppendXamlInternal.
			if (startIndex < xaml.Length)
			{
				foreach(IReplacePattern pattern in replacePatterns)
				{
					int index = xaml.IndexOf(pattern.TextPattern, startIndex);
					if (index >= 0 && index < patternIndex)
					{
						patternIndex = index;
						firstPattern = pattern;
					}
				}
			}
			return (firstPattern != null);
		}

		/// <summary>
		/// Matches the opening of an Image tag. AppendXamlInternal tests matches by type, so this
		/// pattern sends the tag text up to its first '&gt;' to AppendBitmapImage.
		/// </summary>
		private sealed class BitmapImageReplacePattern : IReplacePattern
		{				
			private const string tag = "<Image";

			public string TextPattern
			{
				get
				{
					return tag;
				}
			}			
		}
	}
}
