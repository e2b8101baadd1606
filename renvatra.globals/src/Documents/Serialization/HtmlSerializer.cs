/*
 * Converts a FlowDocument into an HTML page and writes embedded images as PNG files in a folder
 * beside the page. The constructor fixes that folder from the target path. WriteDocument then
 * creates the StreamWriter, writes a head holding one CSS rule per stylesheet style, walks the
 * document, and closes body and html. As the walk reaches each object, BeginWriteObject emits its
 * opening tag, text or image and EndWriteObject its closing tag, while BeginStyle and EndStyle
 * wrap styled content in divs whose ids match the CSS rules. All of these write through the shared
 * writer field, so none can run before WriteDocument has created it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RENVATRA.Imaging;
using RENVATRA.Xml;

namespace RENVATRA.Documents.Serialization
{
    /// <summary>	
    /// This class converts a FlowDocument to HTML
    /// </summary>
    public class HtmlSerializer : FlowDocumentSerializerBase
    {
        /// <summary>
        /// Created anew by each WriteDocument call and only flushed, never closed, so the stream
        /// passed in stays open for the caller.
        /// </summary>
        StreamWriter writer;
        /// <summary>
        /// Full directory the PNG files are saved into, built from the target path's directory plus
        /// imageFolder.
        /// </summary>
        string imagePath;
        /// <summary>
        /// Folder name alone, used as the relative part of every img src attribute.
        /// </summary>
        string imageFolder;
        /// <summary>
        /// Starts at 1 and is never reset by WriteDocument, so files run image1.png, image2.png and
        /// so on for the life of this serializer.
        /// </summary>
        int imageNumber;

        /// <summary>
        /// For a path of out\report.html the folder name is report_files and images go to
        /// out\report_files, which is created here if absent, before any HTML is written.
        /// </summary>
        public HtmlSerializer(Stream stream, string path) : base(stream)
        {
            imageFolder = Path.GetFileNameWithoutExtension(path) + "_files";
            imagePath = Path.GetDirectoryName(path) + "\\" + imageFolder;
            if (!Directory.Exists(imagePath))
            {
                Directory.CreateDirectory(imagePath);
            }
            imageNumber = 1;
        }

        /// <summary>
        /// The writer must exist before anything is written, and the stylesheet is written into the
        /// head before the walk fills the body, so these steps cannot be reordered.
        /// </summary>
        public override void WriteDocument(FlowDocument document)
        {
            writer = new StreamWriter(Stream);
            OpenDocument(Stylesheet, PaperSettings, DocumentInfo);
            WalkFlowDocument(document);
            CloseDocument();
            writer.Flush();
        }

        #region Writing HTML
        /// <summary>
        /// Text-bearing types write their text here along with the opening tag, so EndWriteObject
        /// only has to close it; type names not listed write nothing.
        /// </summary>
        protected override void BeginWriteObject(FlowDocumentObject o)
        {
            switch (o.TypeName)
            { // the serializer keeps track of state
                // These containers produce no markup of their own.
                case "Figure":
                case "Section":
                case "TableRowGroup":
                    break;

                // Only an Image child is written; any other UI element in the container produces
                // no output.
                case "BlockUIContainer":
                    BlockUIContainer uiContn = (BlockUIContainer)o.DependencyObject;
                    if (uiContn.Child is Image)
                    {
                        WriteImage(uiContn);
                    }
                    break;

                case "InlineUIContainer":
                    InlineUIContainer inlContn = (InlineUIContainer)o.DependencyObject;
                    if (inlContn.Child is Image)
                    {
                        WriteImage(inlContn);
                    }
                    break;

                case "LineBreak":
                    writer.Write("<br />");
                    break;

                case "Paragraph":
                    // The style attribute from the object's local properties is inserted before
                    // the start tag's closing bracket.
                    writer.Write("<p");
                    ApplyObjectProperties(o);
                    writer.Write(">");
                    // An empty paragraph gets a non-breaking space so it still takes up a line
                    // instead of collapsing, because the stylesheet's P rule removes paragraph
                    // margins.
                    if (((Paragraph)o.DependencyObject).Inlines.Count == 0)
                    {
                        writer.Write("&nbsp;");
                    }
                    break;

                case "Run":
                    writer.Write("<span");
                    ApplyObjectProperties(o);
                    writer.Write(">");
                    WriteText((((Run)o.DependencyObject).Text));
                    break;

                case "SmallCaps":
                    // SmallCaps ignores the object's local properties; only the fixed font-variant
                    // style is written.
                    writer.Write("<span style=\"font-variant:small-caps;\">");
                    WriteText(((SmallCaps)o.DependencyObject).Text);
                    break;

                case "Superscript":
                    writer.Write("<sup");
                    ApplyObjectProperties(o);
                    writer.Write(">");
                    WriteText(((Run)o.DependencyObject).Text);
                    break;

                case "Span":
                    writer.Write("<span");
                    ApplyObjectProperties(o);
                    writer.Write(">");
                    break;

                case "Table":
                    // The table tag is written without attributes, since ApplyObjectProperty skips
                    // every property set on a table.
                    WriteTable((Table)o.DependencyObject);
                    break;

                case "TableCell":
                    // Cells are always top-aligned in the output, whatever the object's own
                    // properties say.
                    writer.Write("<td valign=\"top\">");
                    break;

                case "TableRow":
                    writer.Write("<tr>");
                    break;

            }
        }

        /// <summary>
        /// Must stay paired with BeginWriteObject: a type that opens a tag there but has no case
        /// here leaves the HTML unbalanced. SmallCaps opens a span, so it shares the span close;
        /// images and line breaks are self-contained and need nothing.
        /// </summary>
        protected override void EndWriteObject(FlowDocumentObject o)
        {
            switch (o.TypeName)
            {
                case "BlockUIContainer":
                case "Figure":
                case "InlineUIContainer":
                case "LineBreak":
                case "Section":
                case "TableRowGroup":
                    break;

                case "Paragraph":
                    writer.Write("</p>");
                    break;

                case "Run":
                case "SmallCaps":
                case "Span":
                    writer.Write("</span>");
                    break;

                case "Superscript":
                    writer.Write("</sup>");
                    break;

                case "Table":
                    writer.Write("</table>");
                    break;

                case "TableCell":
                    writer.Write("</td>");
                    break;

                case "TableRow":
                    writer.Write("</tr>");
                    break;

            }
        }

        protected override void BeginStyle(string styleName, StyleType type)
        {
            // The div id matches the #name rule from WriteStylesheet, so that style's CSS applies
            // to everything written between BeginStyle and EndStyle.
            writer.WriteLine(string.Format("<div id=\"{0}\">", styleName));
        }

        protected override void EndStyle(string styleName, StyleType type)
        {
            writer.WriteLine("</div>");
        }

        #endregion

        #region Misc
        /// <summary>
        /// Collects declarations for all local properties into one builder and writes a style
        /// attribute only when at least one was produced, so objects with no mapped properties get
        /// a plain tag.
        /// </summary>
        void ApplyObjectProperties(FlowDocumentObject o)
        {
            StringBuilder sb = new StringBuilder();
            foreach (LocalValueEntry prop in o.Properties)
            {
                ApplyObjectProperty(o, prop.Property.Name, prop.Value, sb);
            }
            if (sb.Length > 0)
            {
                writer.Write(" style=\"");
                writer.Write(sb.ToString());
                writer.Write("\"");
            }
        }

        /// <summary>
        /// Maps one property to a CSS declaration ending in "; ". LineHeight, Tag and
        /// TextDecorations return true without output. Unknown names, FontStyle values other than
        /// Italic and Normal, and non-solid Foreground brushes return false and append nothing.
        /// </summary>
        static bool ApplyObjectProperty(FlowDocumentObject o, string name, 
            object value, StringBuilder properties)
        {
            if (o.DependencyObject is Table)
            {
                //ignore properties set on a table, they are supposed to be set on the 
                //table cells instead
                return true;
            }
            switch (name)
            {
                case "LineHeight":
                    return true;

                case "FontFamily":
                    properties.Append("font-family:" + value.ToString() + "; ");
                    return true;

                case "FontStyle":
                    switch (value.ToString())
                    { // FontStyle is an enum
                        case "Italic":
                            properties.Append("font-style:italic; ");
                            return true;

                        case "Normal":
                            properties.Append("font-style:normal; ");
                            return true;
                    }
                    break;

                case "FontWeight":
                    FontWeight fw = (FontWeight)value;
                    // Weights are compared as OpenType numbers against Normal at 400, so SemiBold
                    // at 600 becomes bold and Light at 300 becomes normal; only two levels
                    // survive.
                    if (fw.ToOpenTypeWeight() > FontWeights.Normal.ToOpenTypeWeight())
                    {
                        properties.Append("font-weight:bold; ");
                    }
                    else
                    {
                        properties.Append("font-weight:normal; ");
                    }
                    return true;

                case "Foreground":
                    SolidColorBrush clr = value as SolidColorBrush;
                    if (clr != null)
                    {
                        // Only the brush's Color is read, so the brush's Opacity is not carried
                        // into the CSS.
                        properties.Append("color:#" + clr.Color.ToRRGGBB() + "; ");
                        return true;
                    }
                    break;

                case "Tag":
                    return true;

                case "TextDecorations":
                    return true;

                case "Margin":
                    Thickness th = (Thickness)value;
                    // Values in device-independent pixels are scaled by 0.75; for example 16
                    // becomes 12 in the output.
                    properties.AppendFormat(CultureInfo.InvariantCulture, "margin: {0}pt {1}pt {2}pt {3}pt; ",
                        th.Top * Units.PointsPerWpfPoint, th.Right * Units.PointsPerWpfPoint, th.Bottom * Units.PointsPerWpfPoint, th.Left * Units.PointsPerWpfPoint);
                    return true;

                case "TextIndent":
                    // Uses the same scaling as Margin, so a TextIndent of 24 becomes 18pt.
                    properties.AppendFormat(CultureInfo.InvariantCulture, "text-indent: {0}pt; ", (double)value * Units.PointsPerWpfPoint);
                    return true;
            }
            return false;
        }

        void OpenDocument(PrintTextStylesheet stylesheet, PaperSettings paperSettings, DocumentInfo di)
        {
            // Writes the head with the stylesheet and opens the body for the walk; CloseDocument
            // must follow to close body and html.
            writer.WriteLine("<html>");
            writer.WriteLine("<head>");
            WriteStylesheet(stylesheet);
            writer.WriteLine("</head>");
            writer.WriteLine("<body>");
        }

        void CloseDocument()
        {
            writer.WriteLine("</body>");
            writer.WriteLine("</html>");
        }

        void WriteTable(Table table)
        {
            writer.Write("<table");
            writer.Write(">");
        }

        void WriteText(string text)
        {
            writer.Write(HtmlParser.ConvertUnicodeToEscapeCodes(text));
        }

        void WriteImage(InlineUIContainer uiContainer)
        {
            WriteImage((Image)uiContainer.Child, (double)uiContainer.GetValue(Image.WidthProperty), 
                (double)uiContainer.GetValue(Image.HeightProperty), 1.0);
        }

        void WriteImage(BlockUIContainer uiContainer)
        {
            WriteImage((Image)uiContainer.Child, (double)uiContainer.GetValue(Image.WidthProperty), 
                (double)uiContainer.GetValue(Image.HeightProperty), 1.0);
        }

        /// <summary>
        /// Saves the image as the next numbered PNG before writing an img tag that points to it by
        /// relative path, so the page only finds its images while it sits beside the folder.
        /// </summary>
        void WriteImage(Image image, double width, double height, double scale)
        {
            string filename = String.Format("image{0}.png", imageNumber);
            string path = imagePath + "\\" + filename;

            // The size used comes from the Image element's own Width and Height.
            width = image.Width;
            height = image.Height;

            // Determine desired size and create a transform to scale to it
            int intWidth = (int)(width * 1.3333);
            // The WPF size is multiplied by 1.3333 and truncated to whole pixels; a Width of 75
            // gives 99, not 100, because 75 × 1.3333 is 99.9975.
            int intHeight = (int) (height * 1.3333);
            // The source must be a BitmapSource; any other ImageSource throws InvalidCastException
            // at this cast.
            BitmapSource src = (BitmapSource)image.Source;
            try 
            {
                // A zero or invalid size is not scaled; the unscaled bitmap is written at its pixel size.
                if (intWidth > 0 && intHeight > 0 && src.PixelWidth > 0 && src.PixelHeight > 0)
                {
                    // Separate X and Y factors stretch the bitmap to the target size, so a
                    // 198-pixel-wide source with a target width of 99 gets an X factor of 0.5.
                    src = new TransformedBitmap(src, new ScaleTransform(
                        (double) intWidth / (double) src.PixelWidth, 
                        (double) intHeight / (double) src.PixelHeight));
                }
                else
                {
                    intWidth = src.PixelWidth;
                    intHeight = src.PixelHeight;
                }
            }
            catch (ArithmeticException ex)
            {
                // After logging, the method carries on and writes the image with whatever src and
                // size values were set before the exception.
                AppUtilities.AppLog.WriteEx(ex, true);
            }
            
            // Convert indexed images to a format that supports alphas
            src = new FormatConvertedBitmap(src, 
                PixelFormats.Bgra32, null, 0.5);
            // File.Create replaces any existing file of the same name, so an earlier export's
            // images in the same folder are overwritten.
            using (FileStream stream = File.Create(path))
            {
                // Write as PNG
                ImageSerializationUtilities.SavePng(src, stream);
            }

            // Address image file in HTML
            writer.Write("<img src=\"");
            // The src is the folder name, a backslash and the file name, for example
            // report_files\image1.png.
            writer.Write(imageFolder);
            writer.Write("\\");
            writer.Write(filename);
            writer.Write("\" width=\"");
            // These are the scaled pixel sizes, or the source's own pixel size when no scaling was
            // done.
            writer.Write(intWidth);
            writer.Write("\" height=\"");
            writer.Write(intHeight);
            writer.Write("\" />");
            // Incremented only after the file and the tag are written, so if anything above
            // throws, the next image reuses the same number.
            imageNumber++;
        }

        /// <summary>
        /// Writes a P rule that zeroes paragraph margins, then one id rule per style that matches
        /// the divs from BeginStyle; each style then sets its own margins from SpaceBeforeParagraph
        /// and SpaceAfterParagraph.
        /// </summary>
        public void WriteStylesheet(PrintTextStylesheet stylesheet)
        {
            writer.WriteLine("<STYLE TYPE=\"text/css\">\r\n");
            writer.WriteLine("<!--\r\n");
            writer.WriteLine("P\r\n{\r\n\tmargin-top:0em;\r\n\tmargin-bottom:0em;\r\n}\r\n");
            foreach (PrintTextStyle style in stylesheet)
            {
                writer.Write("#");
                writer.WriteLine(style.Name);
                writer.WriteLine("{");
                writer.WriteLine(string.Format("\tfont-family:'{0}';", style.FontFamily.Source));
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "\tfont-size:{0}pt;", style.FontSize));
                
                // Only an exact Bold weight counts here, unlike inline properties where any weight
                // above Normal does, so SemiBold or Black styles come out normal.
                if (style.FontWeight == FontWeights.Bold)
                {
                    writer.WriteLine("\tfont-weight:bold;");
                }
                else
                {
                    writer.WriteLine("\tfont-weight:normal;");
                }

                if (style.FontStyle == FontStyles.Italic)
                {
                    writer.WriteLine("\tfont-style:italic;");
                }
                else
                {
                    writer.WriteLine("\tfont-style:normal;");
                }

                if (style.IsUnderlined)
                {
                    writer.WriteLine("\ttext-decoration:underline;");
                }
                else
                {
                    writer.WriteLine("\ttext-decoration:none;");
                }

                writer.WriteLine(
                    string.Format("\tcolor:#{0};", style.Color.ToRRGGBB()));

                // The Subcaption style is pinned to the right edge with absolute positioning and
                // skips its TextAlignment, LeftIndent and RightIndent; every other style is
                // relatively positioned.
                if (style.Name.Equals(PrintStyleNames.Subcaption.ToString()))
                {
                    writer.WriteLine("\ttext-align:right;");
                    writer.WriteLine("\tposition:absolute;");
                    writer.WriteLine("\tright:0px;");
                }
                else
                {
                    writer.WriteLine("\tposition:relative;");

                    // Only Left and Right write an offset, in inches; Center writes alignment
                    // only, and Justify or any other value writes neither.
                    switch (style.TextAlignment)
                    {
                        case TextAlignment.Left:
                            writer.WriteLine("\ttext-align:left;");
                            writer.WriteLine(
                                string.Format(CultureInfo.InvariantCulture, "\tleft:{0}in;",style.LeftIndent));
                            break;
                        case TextAlignment.Center:
                            writer.WriteLine("\ttext-align:center;");
                            break;
                        case TextAlignment.Right:
                            writer.WriteLine("\ttext-align:right;");
                            writer.WriteLine(
                                string.Format(CultureInfo.InvariantCulture, "\tright:{0}in;",style.RightIndent));
                            break;
                        default:
                            break;
                    }
                }

                // Indents are written in inches and paragraph spacing in points, with no unit
                // conversion.
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "\ttext-indent:{0}in;", style.FirstLineIndent));
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "\tmargin-top:{0}pt;", style.SpaceBeforeParagraph));
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "\tmargin-bottom:{0}pt;", style.SpaceAfterParagraph));
                // Single spacing writes no rule; 1.5 becomes 150%, and the int cast truncates, so
                // 1.255 gives 125%.
                if (style.LineSpacing != 1.0)
                {
                    writer.WriteLine(string.Format("\tline-height:{0}%;", (int) (style.LineSpacing * 100.0)));
                }

                writer.WriteLine("\tword-wrap: break-word;");
                writer.WriteLine("}");
            }
            writer.WriteLine("-->");
            writer.WriteLine("</STYLE>");
        }
	#endregion
        /// <summary>
        /// Figure objects produce no markup of their own in BeginWriteObject or EndWriteObject.
        /// </summary>
        protected override bool SupportsFigures
        {
            get { return true; }
        }
    }
}
