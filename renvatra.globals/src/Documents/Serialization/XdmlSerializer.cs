using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

using RENVATRA;
using RENVATRA.Xml;

namespace RENVATRA.Documents.Serialization
{
    /// <summary>
    /// Defines the interface for serializing a set of <see cref="FlowDocument"/>s to an <see cref="XdmlFile"/>.
    /// </summary>
    public sealed class XdmlSerializer
    {
        #region Fields
        // The stream that borrowed from the caller that the XML data will be written to.
        Stream			stream;
        // A handle to the XDML package that is created using the stream owned by the serializer.
        XdmlPackage		package;

        // The single part found in the XDML package used to store the XML data.
        PackagePart		docPart;
        // The single stream found in the XDML package used to store the XML data.
        Stream			docPartStream;
        // A handle to the writer that is used to write to the document part's stream; the writer
        // takes care of the serialization.
        StreamWriter	writer;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="XdmlSerializer"/> class.
        /// </summary>
        public 
        XdmlSerializer()
            :
            this(new MemoryStream())
        {
        }
        #endregion

        #region Methods
        // The open object stack contains all of the FlowDocumentObjects that have been opened but not closed by this
        // serializer, in the order in which they need to be closed.
        readonly Stack<FlowDocumentObject> openObjectStack = new Stack<FlowDocumentObject>();
        /// <summary>
        /// Image numbers start at 1 and are never reset, so a second Write on the same serializer
        /// continues the sequence, e.g. Image4.png after three earlier images.
        /// </summary>
        int nextImageIndex = 1;		// Index of the next image to store in the XDML file.

        /// <summary>
        /// Initializes a new instance of the <see cref="XdmlSerializer"/> class.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public
        XdmlSerializer(Stream stream)
        {
            // The stream is borrowed; the caller keeps ownership and must dispose it.
            this.stream = stream;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Serialilzes the specified document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="package"></param>
        public
        void
        Write(FlowDocument document, out XdmlPackage package)
        {
            Write(document.Blocks, out package);
        }
        /// <summary>
        /// Serialilzes the specified element.
        /// </summary>
        /// <param name="element">The element to serialize.</param>
        public
        void
        Write(TextElement element, out XdmlPackage package)
        {
            Write(element.GetChildren(), out package);
        }
        /// <summary>
        /// Serialilzes the specified blocks.
        /// </summary>
        /// <param name="blocks">The blocks to serialize.</param>
        /// <param name="package"></param>
        public
        void
        Write(BlockCollection blocks, out XdmlPackage package)
        {
            // The cast selects the private IList overload rather than recursing into this one.
            Write((IList)blocks, out package);
        }
        void
        Write(IList elements, out XdmlPackage package)
        {
            // Create the package first because it acts as a resource manager for  the stream that the
            // XdmlSerializer owns.
            try
            {
                // The package is created on the borrowed stream before anything is written, so the
                // document part and any image parts share one container; the stream itself is
                // never closed here.
                this.package = XdmlPackage.Create(stream);
                this.docPart = this.package.GetDocumentPart();
                try
                {
                    this.docPartStream = this.docPart.GetStream(FileMode.OpenOrCreate, FileAccess.Write);
                    this.writer = new StreamWriter(this.docPartStream);
                    WalkTextTree(elements);
                }
                finally
                {
                    // The writer is null if GetStream or the walk's setup threw; flushing before
                    // Close pushes buffered text into the part stream before the package is
                    // flushed below.
                    if (this.writer != null)
                    {
                        this.writer.Flush();
                        this.writer.Close();
                    }
                }
            }
            finally
            {
                // The package is flushed even when the walk throws; the out parameter is only
                // assigned when no exception escapes.
                if (this.package != null)
                    this.package.Flush();
            }

            package = this.package;
        }

        void
        WalkTextTree(IEnumerable elements)
        {
            if (elements == null)
                return;
            // Only TextElement children are written; anything else in the collection is skipped.
            foreach (TextElement e in elements.OfType<TextElement>())
                WriteObject(e);
        }
        void
        WriteObject(TextElement o)
        {
            // Create a flow document object from the element; aggregates an xml-serializable 
            // flow document object into an XDML package.
            FlowDocumentObject flowDocumentObject = new FlowDocumentObject(o);

            // Push this onto the openObjectStack so it can be closed later.
            this.openObjectStack.Push(flowDocumentObject);

            // Begin writing this object.
            this.BeginWriteObject(flowDocumentObject);

            // Serialilze the objects child elements.
            this.WalkTextTree(o.GetChildren());

            // End writing this object.
            this.EndWriteObject(flowDocumentObject);

            // Pop the openObjectStack so it won't get closed later.
            this.openObjectStack.Pop();
        }
        void
        BeginWriteObject(FlowDocumentObject o)
        {
            BlockUIContainer bc;
            InlineUIContainer ic;

            // Types that only break here write no tag, but their children are still walked, so
            // their content lands unwrapped inside the enclosing tag.
            switch (o.TypeName)
            {
                case "Body":
                case "Caption":
                case "Copyright":
                case "Heading":
                case "Rubric":
                case "Subcaption":
                case "LiveDocumentSection":
                    break;
                case "BlockUIContainer":
                    if ((bc = (BlockUIContainer)o.DependencyObject).Child is Image)
                        this.WriteImage(bc);
                    break;
                case "CustomListItem":
                case "Responsorial":
                    this.WriteObject(o, TagGate.Open, "RenderMode");
                    break;
                case "Figure":
                case "Floater":
                case "List":
                case "ListItem":
                case "Paragraph":
                case "Span":
                case "Section":
                case "Table":
                case "TableCell":
                case "TableRow":
                case "TableRowGroup":
                    this.WriteObject(o, TagGate.Open);
                    break;
                case "InlineUIContainer":
                    if ((ic = (InlineUIContainer)o.DependencyObject).Child is Image)
                        this.WriteImage(ic);
                    break;
                case "LineBreak":
                    this.WriteObject(o, TagGate.StandAlone);
                    break;
                case "Run":
                    this.WriteObject(o, TagGate.Open);
                    // Text goes after the opening tag and before any children, so it always
                    // precedes nested elements inside the tag.
                    this.WriteText(((Run)o.DependencyObject).Text);
                    break;
                case "SmallCaps":
                    this.WriteObject(o, TagGate.Open);
                    this.WriteText(((SmallCaps)o.DependencyObject).Text);
                    break;
                case "Superscript":
                    // FontSize and BaselineAlignment are left out of Superscript tags; the cast
                    // below requires the object to be a Run.
                    this.WriteObject(o, TagGate.Open, "FontSize", "BaselineAlignment");
                    this.WriteText(((Run)o.DependencyObject).Text);
                    break;
                default:
                    break;
            }
        }
        void
        EndWriteObject(FlowDocumentObject o)
        {
            // Every type that opens a tag in BeginWriteObject must close one here, or the output
            // nests wrongly; unknown types are silently skipped on open but reported here.
            switch (o.TypeName)
            {
                case "Body":
                case "Caption":
                case "Copyright":
                case "Heading":
                case "Rubric":
                case "Subcaption":
                case "LiveDocumentSection":
                    break;
                case "BlockUIContainer":
                    break;
                case "CustomListItem":
                case "Figure":
                case "Floater":
                case "List":
                case "ListItem":
                case "Paragraph":
                case "Responsorial":
                case "Run":
                case "Section":
                case "SmallCaps":
                case "Span":
                case "Superscript":
                case "Table":
                case "TableCell":
                case "TableRow":
                case "TableRowGroup":
                    this.WriteObject(o, TagGate.Close);
                    break;
                case "InlineUIContainer":
                    break;
                case "LineBreak":
                    break;
                default:
                    ReportError("XdmlSerializer.EndWriteObject: didn't handle \"" + o.TypeName + "\".");
                    break;
            }
        }
        void
        WriteObject(FlowDocumentObject o, TagGate gate, params string[] ignoredAttributes)
        {
            XmlTag tag = new XmlTag();
            tag.Name = o.TypeName;
            tag.Gate = gate;
            // Closing tags carry no attributes.
            if (gate != TagGate.Close)
                tag.Attributes = this.WriteAttributes(o, ignoredAttributes);
            this.writer.Write(tag.ToString());
        }
        XmlAttributeCollection
        WriteAttributes(FlowDocumentObject o, string[] ignoredAttributes)
        {
            bool ignoreAttribute;
            string name;
            XmlAttribute attribute;
            XmlAttributeCollection attributes = new XmlAttributeCollection();
            foreach (LocalValueEntry property in o.Properties)
            {
                name = property.Property.Name;
                ignoreAttribute = false;
                // Matching is case-sensitive and ordinal, so names must match the property names
                // exactly.
                for (int i = 0; i < ignoredAttributes.Length; i++)
                    if (name.Equals(ignoredAttributes[i]))
                    {
                        ignoreAttribute = true;
                        break;
                    }
                if (ignoreAttribute)
                    continue;
                attribute = WriteAttribute(property);
                // Properties without a converter are dropped after the error is shown, and the tag
                // is still written.
                if (attribute != null)
                    attributes.Add(attribute);
            }
            return attributes;
        }
        static
        XmlAttribute
        WriteAttribute(LocalValueEntry property)
        {
            Type type = property.Property.PropertyType;
            TypeConverter converter = TypeDescriptor.GetConverter(type);
            if (converter == null)
            {
                ReportError("XdmlSerializer.WriteAttribute: Could not find a type converter for \"" + type.Name + "\".");
                return null;
            }
            // Values are formatted with the invariant culture, as the deserializer reads them, so
            // numeric attributes do not follow the machine's settings.
            return new XmlAttribute(property.Property.Name, converter.ConvertToString(null, System.Globalization.CultureInfo.InvariantCulture, property.Value));
        }
        static
        void
        ReportError(string message)
        {
            // The message box blocks until dismissed, then serialization carries on.
            MessageBox.Show(message);
        }
        void
        WriteImage(InlineUIContainer uiContainer)
        {
            // The cast throws unless the Image source is a BitmapSource, and an unset Width or
            // Height reads as the property default NaN and is written as "NaN".
            WriteImage(
                (BitmapSource)((Image)(uiContainer.Child)).Source,
                (double)uiContainer.GetValue(FrameworkElement.WidthProperty),
                (double)uiContainer.GetValue(FrameworkElement.HeightProperty));
        }
        void
        WriteImage(BlockUIContainer uiContainer)
        {
            WriteImage(
                (BitmapSource)((Image)(uiContainer.Child)).Source,
                (double)uiContainer.GetValue(FrameworkElement.WidthProperty),
                (double)uiContainer.GetValue(FrameworkElement.HeightProperty));
        }
        void
        WriteImage(BitmapSource bitmap, double width, double height)
        {
            string fileName = "Image" + nextImageIndex.ToString() + ".png";
            // The number is consumed before AddImagePart runs, so a failed add leaves a gap in the
            // sequence.
            ++nextImageIndex;
            PackagePart part = this.docPart.AddImagePart(bitmap, fileName);
            // Width and height are written with the invariant culture, so 1.5 is always written
            // as "1.5".
            writer.Write(new XmlTag(
                "Image",
                TagGate.StandAlone,
                new XmlAttributeCollection
                {
                    new XmlAttribute("Width", width.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                    new XmlAttribute("Height", height.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                    new XmlAttribute("Uri", part.Uri.OriginalString),
                }).ToString());
        }
        void
        WriteText(string text)
        {
            // Text is escaped before writing so characters in the run cannot break the surrounding
            // XML.
            writer.Write(RENVATRA.Xml.XamlParser.ConvertUnicodeToEscapeCodes(text));
        }
        #endregion
    }
}
