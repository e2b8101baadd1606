namespace RENVATRA.Documents
{
  using System;
  using System.IO;
  using System.IO.Packaging;
  using System.Windows;
  using System.Windows.Documents;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;
  using RENVATRA.Imaging;
  using RENVATRA.Xml;

  /// <summary>
  /// Supports managed access to packaged XDML documents. An XDML package is a ZIP
  /// archive that contains XAML files conforming to the XDML format specification
  /// and associated resources, such as images. The package can be open in either a read-only
  /// state, where editing is not permitted, or a writable state.
  /// </summary>
  public class XdmlPackage
  {
    /// <summary>
    /// This holds the pattern that the replace pattern stack will traverse.
    /// </summary>
    private readonly System.Collections.Generic.List<IReplacePattern> replacePatterns = new System.Collections.Generic.List<IReplacePattern>();

    /// <summary>
    /// This is the index for the next image part name, shared by AppendImage and by images copied
    /// from appended packages. It is -1 until BeginChanges runs.
    /// </summary>
    private int nextImageIndex = -1;
    private Color? foregroundColor = null;
    private double? maximumDPI = null;

    /// <summary>
    /// This Uri shall be associated with the xaml document part that is the root part of all
    /// relationship trees in the package.
    /// </summary>
    public static readonly Uri DocumentUri = System.IO.Packaging.PackUriHelper.CreatePartUri(new Uri(DocumentPath, UriKind.Relative));

    /// <summary>
    /// The type of relationship used to connect documents of an XDML package.
    /// </summary>
    public const string PackageRelationshipType = "http://schemas.microsoft.com/wpf/2005/10/xaml/entry";

    /// <summary>
    /// The type of relationship used to connect a package to one of its resources.
    /// </summary>
    public const string ComponentRelationshipType = "http://schemas.microsoft.com/wpf/2005/10/xaml/component";

    /// <summary>
    /// The type of relationship used by "pack://" URIs.
    /// </summary>
    public const string ResourceRelationshipType = "http://schemas.microsoft.com/opc/2006/sample/required-resource";

    /// <summary>
    /// The part path of the document conforming to the XDML format specification, used
    /// as the root of all other parts.
    /// </summary>
    public const string DocumentPath = "Xaml\\Document.xaml";

    /// <summary>
    /// The content type of the document conforming to the XDML format specification.
    /// </summary>
    public const string DocumentType = "application/vnd.ms-wpf.xaml+xml";

    /// <summary>
    /// The content type of portable networks graphics images.
    /// </summary>
    public const string ImageType = "image/png";

    private bool keepStreamOpen;
    private bool isReadOnly;
    private bool allowsChanges;
    private Stream sourceStream;
    private Package package;
    private PackagePart ppDocument;
    private XamlWriter document;

    private XdmlPackage(Stream stream)
      : this(stream, false, false)
    {
    }

    private XdmlPackage(Stream stream, bool isReadOnly)
      : this(stream, isReadOnly, false)
    {
    }

    private XdmlPackage(Stream stream, bool isReadOnly, bool keepStreamOpen)
    {
      this.isReadOnly = isReadOnly;
      this.keepStreamOpen = keepStreamOpen;
      this.sourceStream = stream;
      // The package is always opened read-write. The read-only state is enforced only by
      // BeginChanges refusing to start an edit.
      this.package = System.IO.Packaging.Package.Open(stream, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
    }

    /// <summary>
    /// Alias for <see cref="Create(System.IO.Stream,bool)"/> with the first parameter
    /// being an in-memory stream and the second parameter being <c>false</c>.
    /// </summary>
    /// <returns>An in-memory XDML package.</returns>
    public static XdmlPackage Create()
    {
      return Create(new MemoryStream(), false);
    }

    /// <summary>
    /// Alias for <see cref="Create(System.IO.Stream,bool)"/> with the first parameter
    /// being an in-memory stream.
    /// </summary>
    /// <param name="keepStreamOpen">A Boolean value that indicates if the underlying
    /// source stream is to be closed.</param>
    /// <returns>An in-memory XDML package.</returns>
    public static XdmlPackage Create(bool keepStreamOpen)
    {
      return Create(new MemoryStream(), keepStreamOpen);
    }

    /// <summary>
    /// Alias for <see cref="Create(System.IO.Stream,bool)"/> with the second parameter
    /// being <c>true</c>.
    /// </summary>
    /// <param name="stream">A source stream.</param>
    /// <returns>An XDML package.</returns>
    public static XdmlPackage Create(Stream stream)
    {
      return Create(stream, true);
    }

    /// <summary>
    /// Returns a XDML package initialized around a writable source stream
    /// specified.
    /// </summary>
    /// <param name="stream">A source stream.</param>
    /// <param name="keepStreamOpen">A Boolean value that indicates if the underlying
    /// source stream is to be closed.</param>
    /// <returns>An XDML package.</returns>
    public static XdmlPackage Create(Stream stream, bool keepStreamOpen)
    {
      return new XdmlPackage(stream, false, keepStreamOpen);
    }

    /// <summary>
    /// Opens an XDML package from a File URI.
    /// </summary>
    /// <param name="path">A File URI to open.</param>
    /// <param name="isReadOnly"><c>true</c> to open the package in a read-only state
    /// that prohibits edits, otherwise <c>false</c>.</param>
    /// <returns>An XDML package.</returns>
    public static XdmlPackage Open(string path, bool isReadOnly)
    {
      // OpenOrCreate means a missing path produces a new empty file rather than an error.
      return new XdmlPackage(File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite), isReadOnly);
    }

    /// <summary>
    /// Opens an XDML package from a byte array.
    /// </summary>
    /// <param name="bytes">A byte array containing data.</param>
    /// <param name="isReadOnly"><c>true</c> to open the package in a read-only state
    /// that prohibits edits, otherwise <c>false</c>.</param>
    /// <returns>An XDML package.</returns>
    public static XdmlPackage Open(byte[] bytes, bool isReadOnly)
    {
      MemoryStream stream = new MemoryStream();
      stream.WriteAllBytes(bytes);
      return Open(stream, isReadOnly);
    }

    /// <summary>
    /// Opens an XDML package from a stream.
    /// </summary>
    /// <param name="stream">A source stream.</param>
    /// <param name="isReadOnly"><c>true</c> to open the package in a read-only state
    /// that prohibits edits, otherwise <c>false</c>.</param>
    /// <returns>An XDML package.</returns>
    public static XdmlPackage Open(Stream stream, bool isReadOnly)
    {
      // A writable package works on an in-memory copy, so edits never reach the caller's stream.
      // SourceStream then returns the copy, not the stream that was passed in.
      if (!isReadOnly)
      {
        MemoryStream temp = new MemoryStream();
        _SystemIOExtensions.CopyTo(stream, temp);
        stream = temp;
      }

      return new XdmlPackage(stream, isReadOnly);
    }

    /// <summary>
    /// Gets an RGB color to define parts of the document that are totally opaque
    /// and visible but should be interpreted as transparent.
    /// </summary>
    public Color? ForegroundColor
    {
      get { return this.foregroundColor; }
      set { this.foregroundColor = value; }
    }

    /// <summary>
    /// Gets a Boolean value that indicates if a document contains no XAML.
    /// </summary>
    public bool IsEmpty
    {
      // While editing, emptiness is judged by the writer's content. Otherwise it is judged by the
      // byte length of the source stream.
      get { return this.allowsChanges ? (this.document == null || this.document.IsEmpty) : (this.sourceStream.Length == 0); }
    }

    /// <summary>
    /// Gets or sets a Boolean value that indicates if the underlying source stream is
    /// to be closed when this document is closed.
    /// </summary>
    public bool KeepStreamOpen
    {
      get { return this.keepStreamOpen; }
      set { this.keepStreamOpen = value; }
    }

    /// <summary>
    /// Gets or sets the resolution to which images are downsampled when they are copied
    /// from appended packages. Values greater than or equal to 600 are converted to a null.
    /// </summary>
    public double? MaximumDPI
    {
      get { return this.maximumDPI; }
      set
      {
        // A resolution of 600 or more becomes null, which disables downsampling of merged images.
        // For example, 600 becomes null and 300 is kept.
        if (value.HasValue && value.Value >= 600 && value.HasValue)
          value = null;

        this.maximumDPI = value;
      }
    }

    /// <summary>
    /// Gets the underlying source stream presented to the customer when this XDML
    /// package was created.
    /// </summary>
    public Stream SourceStream
    {
      get { return this.sourceStream; }
    }

    /// <summary>
    /// Opens the document associated with an XDML package for editing. The keyhole document
    /// is created if it does not already exist.
    /// </summary>
    public void BeginChanges()
    {
      if (this.allowsChanges)
        return;

      if (this.isReadOnly)
        throw new Exception();

      if (package.PartExists(DocumentUri))
      {
        ppDocument = package.GetPart(DocumentUri);

        string existingXaml;
        using (StreamReader reader = new StreamReader(ppDocument.GetStream()))
        {
          existingXaml = reader.ReadToEnd();
        }

        // The editable writer is seeded with the existing XAML, so appended content goes after
        // what the document already holds.
        document = new XamlWriter(existingXaml);
        // A value of -1 means the counter has not been set yet. For an existing document it starts
        // at the first unused number from 1; for a newly created document it starts at 1. A value
        // set by an earlier editing session is kept.
        if (nextImageIndex == -1)
        {
          nextImageIndex = 1;
          while (package.PartExists(System.IO.Packaging.PackUriHelper.CreatePartUri(new Uri("Xaml\\Image" + nextImageIndex + ".png", UriKind.Relative))))
            nextImageIndex++;
        }
      }
      else
      {
        // A new document part also gets the package-level relationship that marks it as the entry
        // part.
        ppDocument = package.CreatePart(DocumentUri, DocumentType);
        package.CreateRelationship(ppDocument.Uri, TargetMode.Internal, PackageRelationshipType);
        document = new XamlWriter("");
        nextImageIndex = 1;
      }

      allowsChanges = true;
    }

    /// <summary>
    /// Discards all changes in an open XDML package.
    /// </summary>
    public void CancelChanges()
    {
      if (!this.allowsChanges)
        return;

      // Nothing is written back to the document part. A part that BeginChanges created for a new
      // document stays in the package, empty.
      this.ppDocument = null;
      this.document = null;
      this.allowsChanges = false;
    }

    /// <summary>
    /// Commit and close all current changes effective.
    /// </summary>
    public void CommitChanges()
    {
      if (!this.allowsChanges)
        return;

      // The writer is closed first to obtain the final XAML. That XAML is written into the part,
      // and then the package is flushed before the source stream, so the stream receives the
      // serialized package.
      string xaml = document.EndWrite();
      ppDocument.GetStream().WriteAllText(xaml);

      package.Flush();
      sourceStream.Flush();
      ppDocument = null;
      document = null;
      allowsChanges = false;
    }

    /// <summary>
    /// Gets the internal XAML for a document conforming to the XDML format specification.
    /// </summary>
    public string GetXaml()
    {
      if (package.PartExists(DocumentUri))
      {
        PackagePart ppDocument = package.GetPart(DocumentUri);
        return ppDocument.GetStream().ReadAllText();
      }
      else
      {
        return "";
      }
    }

    /// <summary>
    /// Sets the XAML for the document and removes any existing content that was in the
    /// document. If the document does not exist, it is created.
    /// </summary>
    /// <param name="xaml">The XAML for the document, conforming to the XDML format specification.</param>
    public void SetXaml(string xaml)
    {
      if (package.PartExists(DocumentUri))
      {
        PackagePart ppDocument = package.GetPart(DocumentUri);
        using (Stream stream = ppDocument.GetStream(FileMode.Create, FileAccess.ReadWrite))
        {
          // FileMode.Create empties the part first, so even an empty xaml replaces the old content.
          stream.WriteAllText(xaml);
        }
      }
      else
      {
        package.CreatePart(DocumentUri, (object)xaml, DocumentType);
      }
    }

    /// <summary>
    /// Flushes all modifications that took place in the in-memory document and
    /// writes them into the underlying source stream in memory.
    /// </summary>
    public void Flush()
    {
      this.package.Flush();
    }

    /// <summary>
    /// Returns a part conforming a specified URI within a XDML package.
    /// </summary>
    /// <param name="uri">A relative URI is used to find the target part in the
    /// <see cref="Package"/>.</param>
    /// <returns>A part conforming to the specified URI.</returns>
    public PackagePart GetPart(string uri)
    {
      Uri partUri = System.IO.Packaging.PackUriHelper.CreatePartUri(new Uri(uri, UriKind.Relative));
      return GetPart(partUri);
    }

    /// <summary>
    /// Returns a part that represents the document associated with a XDML package.
    /// If the part already exists, a new part is not created. Otherwise, it is.
    /// </summary>
    /// <returns>A part that represents the document associated with an XDML package.</returns>
    public PackagePart GetDocumentPart()
    {
      if (package.PartExists(DocumentUri))
      {
        ppDocument = package.GetPart(DocumentUri);
      }
      else
      {
        ppDocument = package.CreatePart(DocumentUri, DocumentType);
        package.CreateRelationship(ppDocument.Uri, TargetMode.Internal, PackageRelationshipType);
      }

      return ppDocument;
    }

    /// <summary>
    /// Pushes a replace pattern associated with a text string onto an internal
    /// replace pattern stack containing replace patterns.
    /// </summary>
    /// <param name="rp">A replace pattern.</param>
    public void PushReplacePattern(IReplacePattern rp)
    {
      // Inserting at index 0 keeps the top of the stack at the front of the list.
      // IndexOfReplacePattern walks the list from the front, so when two patterns match at the
      // same position, the one pushed most recently wins.
      replacePatterns.Insert(0, rp);
    }

    /// <summary>
    /// Removes the replace pattern at the top of the replace pattern stack
    /// and returns the pattern.
    /// </summary>
    /// <returns>A replace pattern.</returns>
    public IReplacePattern PopReplacePattern()
    {
      IReplacePattern fp = null;
      if (replacePatterns.Count > 0)
      {
        fp = replacePatterns[0];
        replacePatterns.RemoveAt(0);
      }

      return fp;
    }

    /// <summary>
    /// Returns a Boolean value that indicates if a part conforming to the URI
    /// specified exists in one of the parts in this package.
    /// </summary>
    /// <param name="partUri">A part URI to test.</param>
    /// <returns><c>true</c> if a part with the conforming URI exists, otherwise
    /// <c>false</c>.</returns>
    public bool PartExists(Uri partUri)
    {
      return package.PartExists(partUri);
    }

    /// <summary>
    /// Returns a part conforming a specified URI within a XDML package.
    /// </summary>
    /// <param name="partUri">A relative URI defining the part to retrieve.</param>
    /// <returns>A part conforming to the specified URI.</returns>
    public PackagePart GetPart(Uri partUri)
    {
      return package.GetPart(partUri);
    }

    /// <summary>
    /// Creates a new part in the collection of parts in an XDML package.
    /// </summary>
    /// <param name="partUri">A relative URI of the new part.</param>
    /// <param name="contentType">An association content type of the new part.</param>
    /// <returns>A new part conforming to the specified URI.</returns>
    public PackagePart CreatePart(Uri partUri, string contentType)
    {
      return this.package.CreatePart(partUri, contentType);
    }

    /// <summary>
    /// Appends an image to the keyhole document of this package.
    /// </summary>
    /// <param name="bitmap">The image to append.</param>
    public void AppendImage(BitmapSource bitmap)
    {
      double width = bitmap.Width;
      double height = bitmap.Height;

      // The image part name comes from the same counter that merged images use, so names stay
      // unique across both paths.
      string imageRelativeUri = "Image" + nextImageIndex.ToString() + ".png";
      nextImageIndex++;

      PackagePart imagePart = ppDocument.AddImagePart(bitmap, imageRelativeUri);

      document.AppendTag(new XmlTag("Image", TagGate.StandAlone, new XmlAttributeCollection() {
        new XmlAttribute("Width", width.ToString(System.Globalization.CultureInfo.InvariantCulture)),
        new XmlAttribute("Height", height.ToString(System.Globalization.CultureInfo.InvariantCulture)),
        new XmlAttribute("Uri", imagePart.Uri.OriginalString)
      }));
    }

    /// <summary>
    /// Appends conforming XAML to a document in an XDML package.
    /// </summary>
    public void AppendXaml(string xaml)
    {
      if (!allowsChanges)
        throw new Exception();

      ((IXmlWriter) new XdmlPackageTranslator(this, document)).AppendXml(xaml);
    }

    /// <summary>
    /// Appends conforming XAML from an XDML package into a document of another one.
    /// </summary>
    /// <param name="xamlPackage">A XDML package, holding XAML that will be appended,
    /// that conforms to the XDML format specification.</param>
    public void AppendXamlPackage(XdmlPackage xamlPackage)
    {
      if (!allowsChanges)
        throw new Exception();

      new XdmlPackageTranslator(this, document).AppendXdmlPackage(xamlPackage);
    }

    /// <summary>
    /// Appends a text string to the document contained in the package, after converting
    /// its Unicode characters to escape codes.
    /// </summary>
    /// <param name="text">Any text string.</param>
    public void AppendText(string text)
    {
      // Unicode characters are converted to escape codes before translation, so replace patterns
      // are matched against the escaped text.
      text = XamlParser.ConvertUnicodeToEscapeCodes(text);
      new XdmlPackageTranslator(this, document).AppendText(text);
    }

    /// <summary>
    /// Closes an XDML package, discards any pending changes, and closes the underlying source stream
    /// unless it was explicitly requested not to (from <see cref="XdmlPackage.Create(System.IO.Stream,bool)"/>
    /// for instance).
    /// </summary>
    public void Close()
    {
      // Close discards uncommitted edits, so CommitChanges must be called first to keep them.
      this.CancelChanges();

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

    /// <summary>
    /// Copies this XDML package to the clipboard as rich text format, using the given printing
    /// stylesheet, paper settings and document information.
    /// </summary>
    public void CopyToClipboard(PrintTextStylesheet stylesheet, PaperSettings paperSettings, DocumentInfo documentInfo)
    {
      DataObject dataObject = new DataObject();
      FlowDocument doc = new FlowDocument();
      doc.LoadXdmlPackage(this);
      doc.RenderCustomListItemWithIndentationStyle();
      string rtfDoc = doc.SerializeFlowDocument(new RENVATRA.Documents.Serialization.RtfSerializer(new MemoryStream()), stylesheet, paperSettings, documentInfo);
      dataObject.SetData(DataFormats.Rtf, rtfDoc, true);
      string unicodeText = new TextRange(doc.ContentStart, doc.ContentEnd).Text;
      dataObject.SetData(DataFormats.UnicodeText, unicodeText, true);

      // The plain-text clipboard entry is derived from the Unicode text entry.
      string plainTextDoc = StringUtilities.ProcessString(unicodeText, true, false, false);
      dataObject.SetData(DataFormats.Text, plainTextDoc, true);

      Clipboard.SetDataObject(dataObject);
    }

    #region Inner Classes

    /// <summary>
    /// Rewrites XAML as it is appended to a writer. It substitutes replace patterns in text runs
    /// and copies image parts from the source packages into the owning package.
    /// </summary>
    private sealed class XdmlPackageTranslator : XmlTranslatorBase<XamlWriter>
    {
      private XdmlPackage owningPackage;
      private System.Collections.Generic.Stack<XdmlPackage> sourcePackages;

      public XdmlPackageTranslator(XdmlPackage owningPackage)
        : this(owningPackage, "")
      {
      }

      public XdmlPackageTranslator(XdmlPackage owningPackage, string xdml)
        : base(new XamlWriter())
      {
        if (owningPackage == null)
          throw new ArgumentNullException("owningPackage");

        this.owningPackage = owningPackage;
        this.sourcePackages = new System.Collections.Generic.Stack<XdmlPackage>();

        // The translator is put into write mode before the initial XAML is appended into its fresh
        // writer.
        this.BeginWrite();
        ((IXmlWriter) this).AppendXml(xdml);
      }

      public XdmlPackageTranslator(XdmlPackage owningPackage, XamlWriter writer)
        : base(writer)
      {
        if (owningPackage == null)
          throw new ArgumentNullException("owningPackage");

        this.owningPackage = owningPackage;
        this.sourcePackages = new System.Collections.Generic.Stack<XdmlPackage>();
      }

      public bool AppendXdmlPackage(XdmlPackage sourcePackage)
      {
        if (sourcePackage == null)
          return true;

        // The source package is pushed for the length of the append. TranslateImage peeks the top
        // entry, so images are resolved against the innermost package being appended, including
        // packages appended from block patterns during another append.
        sourcePackages.Push(sourcePackage);
        bool result = ((IXmlWriter) this).AppendXml(sourcePackage.GetXaml());
        sourcePackages.Pop();
        return result;
      }

      protected override TranslateTagAction TranslateTag(XmlTag tag)
      {
        string name = tag.Name;
        switch (name)
        {
          case "Image":
            return TranslateImage(tag);

          default:
            return base.TranslateTag(tag);
        }
      }

      protected override bool TranslateText(string text)
      {
        int startIndex = 0;
        int patternIndex;
        IReplacePattern firstPattern;

        // Each pass translates the text before the match and then the replacement, and moves
        // startIndex past the matched pattern text. Replacement text goes straight to the base
        // translator, so it is never scanned for further patterns. For example, with pattern "{X}"
        // at index 4 in "abc {X} d", "abc " is written, then the replacement, and scanning resumes
        // at index 7.
        while (IndexOfReplacePattern(text, startIndex, out patternIndex, out firstPattern))
        {
          int preSubstringCount = patternIndex - startIndex;
          string preSubstring = text.Substring(startIndex, preSubstringCount);

          if (!base.TranslateText(preSubstring))
            return false;

          if (firstPattern is BlockReplacePattern)
          {
            // The open paragraph is closed before the provider's package is appended, so that
            // package's content starts outside the paragraph the preceding text was written into.
            Writer.CloseParagraph(true);
            if (!this.AppendXdmlPackage(((BlockReplacePattern) firstPattern).Provider.ToXamlPackage()))
              return false;
            startIndex = patternIndex + firstPattern.TextPattern.Length;
          }
          else if (firstPattern is StringReplacePattern)
          {
            if (!base.TranslateText(((StringReplacePattern) firstPattern).String))
              return false;
            startIndex = patternIndex + firstPattern.TextPattern.Length;
          }
        }

        string postSubstring = text.Substring(startIndex);

        if (!base.TranslateText(postSubstring))
          return false;

        return true;
      }

      private bool IndexOfReplacePattern(string xaml, int startIndex, out int patternIndex, out IReplacePattern firstPattern)
      {
        firstPattern = null;
        patternIndex = int.MaxValue;

        if (startIndex < xaml.Length)
        {
          int nextPatternIndex;

          foreach (IReplacePattern rp in owningPackage.replacePatterns)
          {
            nextPatternIndex = xaml.IndexOf(rp.TextPattern, startIndex);

            // The strict less-than keeps the earliest match in the text. On a tie, the pattern
            // seen first is kept, which is the top of the stack.
            if (nextPatternIndex >= 0 && nextPatternIndex < patternIndex)
            {
              patternIndex = nextPatternIndex;
              firstPattern = rp;
            }
          }
        }

        return firstPattern != null;
      }

      private TranslateTagAction TranslateImage(XmlTag tag)
      {
        // With no source package pushed (AppendXaml), the image already refers to a part of the
        // owning package, so the tag is written unchanged.
        if (sourcePackages.Count == 0)
          return base.TranslateTag(tag);
        XdmlPackage sourcePackage = sourcePackages.Peek();
        XmlTagCollection source = new XmlTagCollection() { new XmlTag[] { tag } };
        XmlTag imageTag = null;
        if (!source.TryFindingName(ref imageTag, "Image"))
          return TranslateTagAction.Continue;

        // An image tag with an empty Uri gets Continue and nothing is copied, and the image
        // counter is not advanced.
        string attr = imageTag.Attributes["Uri"];
        if (attr.Length == 0)
          return TranslateTagAction.Continue;

        Uri sourceImageUri = System.IO.Packaging.PackUriHelper.CreatePartUri(new Uri(attr, UriKind.Relative));

        PackagePart imagePart = sourcePackage.GetPart(sourceImageUri);

        // The counter belongs to the owning package, so merged images never reuse a name already
        // allocated there. For example, with nextImageIndex at 3 the part is "Xaml\Image3.png" and
        // the next image gets 4.
        string imageRelativeUri = "Image" + owningPackage.nextImageIndex.ToString() + ".png";
        string imageUri = "Xaml\\" + imageRelativeUri;
        Uri targetImageUri = System.IO.Packaging.PackUriHelper.CreatePartUri(new Uri(imageUri, UriKind.Relative));

        owningPackage.nextImageIndex++;

        PackagePart targetImagePart = owningPackage.CreatePart(targetImageUri, ImageType);

        using (Stream fromStream = imagePart.GetStream(FileMode.Open, FileAccess.Read))
        using (Stream toStream = targetImagePart.GetStream(FileMode.OpenOrCreate, FileAccess.ReadWrite))
        {
          // The image is decoded and re-encoded only when a recolour or downsample is requested.
          // Otherwise the bytes are copied unchanged.
          if (owningPackage.foregroundColor.HasValue || owningPackage.maximumDPI.HasValue)
          {
            BitmapSource bitmap = ImageSerializationUtilities.LoadBitmap(fromStream);

            // Recolouring runs before downsampling, so the foreground colour is matched on the
            // original pixels rather than on resampled ones.
            if (owningPackage.foregroundColor.HasValue)
              bitmap = ImageTransformationUtilities.RemapBitmapColors(bitmap, owningPackage.foregroundColor.Value, Colors.Transparent);

            if (owningPackage.maximumDPI.HasValue)
              bitmap = ImageTransformationUtilities.DownsampleBitmap(bitmap, owningPackage.maximumDPI.Value);

            ImageSerializationUtilities.SavePng(bitmap, toStream);
          }
          else
          {
            fromStream.CopyTo(toStream);
          }
        }

        // The tag is redirected to the copied part in this package before it is written, so it no
        // longer refers to the source package.
        imageTag.Attributes["Uri"] = imageUri;
        return base.TranslateTag(imageTag);
      }
    }

    #endregion
  }
}
