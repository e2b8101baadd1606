/*
 * Converts a WPF FlowDocument into a Word .docx package by writing WordprocessingML markup as raw
 * text into the package parts. WriteDocument creates the package and the main part. OpenDocument
 * then writes the styles part, the settings part and the opening body markup. While the document
 * is walked, BeginWriteObject and EndWriteObject write the opening and closing markup for each
 * flow object, and CloseDocument appends the page setup and closes the body. The fields share the
 * writer and the current styling state: the active style names, whether a Span's run is still
 * open, and whether output is inside a table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RENVATRA.Imaging;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using RENVATRA.Xml;

namespace RENVATRA.Documents.Serialization {
  /// <summary>
  /// Output is built from strings rather than from the OpenXML SDK's element objects, so whether
  /// the tags balance depends entirely on the order of the Write calls here and on Begin and End
  /// calls arriving in nested pairs.
  /// </summary>
  public class DocxSerializer : FlowDocumentSerializerBase {
    /// <summary>
    /// Created over the caller's stream in WriteDocument and closed in its outer finally; closing
    /// the package is what completes it on that stream.
    /// </summary>
    private WordprocessingDocument package;
    private MainDocumentPart docPart;
    /// <summary>
    /// Stream of the main document part, opened in WriteDocument and closed there after the writer.
    /// </summary>
    private Stream docPartStream;
    /// <summary>
    /// Writer for document.xml used by every handler and helper; it is only valid while
    /// WriteDocument is running.
    /// </summary>
    private StreamWriter writer;

    /// <summary>
    /// Style name written into each paragraph's pStyle. It starts as Body and reverts to Body, and
    /// it must name a style the stylesheet holds, because WriteParagraphProperties and
    /// WriteTableProperties look it up.
    /// </summary>
    private string currentParagraphStyle = "Body";
    /// <summary>
    /// Character style for new runs, or null when none is active.
    /// </summary>
    private string currentRunStyle;
    /// <summary>
    /// True while a run opened by a Span is unclosed. Run-like objects, tabs, paragraph ends and
    /// the Span's own end close that run and clear this flag.
    /// </summary>
    private bool isRunOpen;
    /// <summary>
    /// Set between a Table's begin and end so that paragraphs inside it ignore the style's indents;
    /// it is a flag, not a depth counter.
    /// </summary>
    private bool isInTable;
    /// <summary>
    /// Incremented for each image, so every drawing gets its own docPr and cNvPr id.
    /// </summary>
    private int imageNumber;

    public DocxSerializer(Stream stream)
      : base(stream) {
    }

    /// <summary>
    /// The nested finally blocks close in a fixed order even when the walk throws. The writer
    /// closes first so its buffered text reaches the part stream, then the part stream closes, and
    /// the package closes last.
    /// </summary>
    public override void WriteDocument(FlowDocument document) {
      try {
        package = WordprocessingDocument.Create(this.Stream, WordprocessingDocumentType.Document);
        docPart = package.AddMainDocumentPart();

        try {
          docPartStream = docPart.GetStream();
          writer = new StreamWriter(docPartStream);

          // The style and settings parts are added before any body text, and the sectPr written by
          // CloseDocument has to be the last child of the body.
          OpenDocument(this.Stylesheet, this.PaperSettings, this.DocumentInfo);
          WalkFlowDocument(document);
          CloseDocument();
        }
        finally {
          if (writer != null) writer.Close();
          if (docPartStream != null) docPartStream.Close();
        }
      }
      finally {
        if (package != null) package.Close();
      }
    }

    /// <summary>
    /// Each case writes only the opening markup, and the matching case in EndWriteObject writes the
    /// closing tags, so a change here must be mirrored there. Type names with no case write
    /// nothing.
    /// </summary>
    protected override void BeginWriteObject(FlowDocumentObject o) {
      switch (o.TypeName) {
        case "BlockUIContainer":
          // Only an Image child of a UI container is exported; any other child is dropped.
          var buic = (BlockUIContainer)o.DependencyObject;
          if (buic.Child is Image) WriteImage(buic);
          break;
        case "InlineUIContainer":
          var iuic = (InlineUIContainer)o.DependencyObject;
          if (iuic.Child is Image) WriteImage(iuic);
          break;
        case "LineBreak":
          // Inside an open Span run the break goes straight into that run. Otherwise it gets its
          // own run, which carries the current character style.
          if (!isRunOpen) {
            writer.Write("<w:r>");
            if (currentRunStyle != null) {
              writer.Write("<w:rPr>");
              writer.Write("<w:rStyle w:val=\"" + currentRunStyle + "\"/>");
              writer.Write("</w:rPr>");
            }
          }
          writer.Write("<w:br/>");
          if (!isRunOpen) writer.Write("</w:r>");
          break;
        case "Section":
          break;
        case "Paragraph":
          // The paragraph stays open until EndWriteObject, which also closes any Span run left
          // open inside it.
          writer.Write("<w:p>");
          writer.Write("<w:pPr>");
          writer.Write("<w:pStyle w:val=\"" + currentParagraphStyle + "\"/>");
          WriteParagraphProperties(o);
          writer.Write("</w:pPr>");
          break;
        case "Run":
          // Runs cannot nest, so any Span run still open is closed first and the text is written
          // into a fresh run.
          if (isRunOpen) {
            writer.Write("</w:r>");
            isRunOpen = false;
          }

          if (!isRunOpen) {
            writer.Write("<w:r>");
            writer.Write("<w:rPr>");
            if (currentRunStyle != null) {
              writer.Write("<w:rStyle w:val=\"" + currentRunStyle + "\"/>");
              if (Stylesheet[currentRunStyle].FontWeight == FontWeights.Normal) {
                writer.Write("<w:b w:val=\"0\"/>");
              }
            }

            WriteRunProperties(o);
            writer.Write("</w:rPr>");
          }
          // The text element is left open; EndWriteObject writes </w:t> and then closes the run.
          writer.Write("<w:t xml:space=\"preserve\">");
          WriteText(((Run)o.DependencyObject).Text);
          break;
        case "SmallCaps":
          if (isRunOpen) {
            writer.Write("</w:r>");
            isRunOpen = false;
          }
          writer.Write("<w:r>");
          writer.Write("<w:rPr>");
          if (currentRunStyle != null) {
            writer.Write("<w:rStyle w:val=\"" + currentRunStyle + "\"/>");
            if (Stylesheet[currentRunStyle].FontWeight == FontWeights.Normal) {
              writer.Write("<w:b w:val=\"0\"/>");
            }
          }
          // Small caps and superscript follow the Run pattern, adding their own flag before the
          // properties inherited from the open objects.
          writer.Write("<w:smallCaps/>");
          WriteRunProperties(o);
          writer.Write("</w:rPr>");
          writer.Write("<w:t xml:space=\"preserve\">");
          WriteText(((SmallCaps)o.DependencyObject).Text);
          break;
        case "Superscript":
          if (isRunOpen) {
            writer.Write("</w:r>");
            isRunOpen = false;
          }
          writer.Write("<w:r>");
          writer.Write("<w:rPr>");
          if (currentRunStyle != null) {
            writer.Write("<w:rStyle w:val=\"" + currentRunStyle + "\"/>");
            if (Stylesheet[currentRunStyle].FontWeight == FontWeights.Normal) {
              writer.Write("<w:b w:val=\"0\"/>");
            }
          }
          writer.Write("<w:vertAlign w:val=\"superscript\"/>");
          WriteRunProperties(o);
          writer.Write("</w:rPr>");
          writer.Write("<w:t xml:space=\"preserve\">");
          WriteText(((Run)o.DependencyObject).Text);
          break;
        // A Span writes only a run start and its properties. A LineBreak child writes into this
        // run, but a Run, SmallCaps, Superscript or tab child closes it first and writes its own
        // run. After that, the Span's settings reach its children only through WriteRunProperties.
        case "Span":
          if (isRunOpen) {
            writer.Write("</w:r>");
            isRunOpen = false;
          }
          writer.Write("<w:r>");
          writer.Write("<w:rPr>");
          if (currentRunStyle != null) {
            writer.Write("<w:rStyle w:val=\"" + currentRunStyle + "\"/>");
            if (Stylesheet[currentRunStyle].FontWeight == FontWeights.Normal) {
              writer.Write("<w:b w:val=\"0\"/>");
            }
          }
          WriteRunProperties(o);
          writer.Write("</w:rPr>");
          isRunOpen = true;
          break;
        case "Table":
          // The table properties and the column grid must come before the first row, so they are
          // written here from the Table itself.
          writer.Write("<w:tbl>");
          WriteTableProperties((Table)o.DependencyObject);
          WriteTableGrid((Table)o.DependencyObject);
          isInTable = true;
          break;
        case "TableCell":
          // Every cell gets auto width and no borders of its own; the table-level borders draw the
          // lines.
          writer.Write("<w:tc>");
          WriteTableCellProperties((TableCell)o.DependencyObject);
          break;
        case "TableRow":
          writer.Write("<w:tr>");
          break;
        case "TableRowGroup":
          break;
      }
    }

    protected override void EndWriteObject(FlowDocumentObject o) {
      switch (o.TypeName) {
        case "BlockUIContainer":
        case "InlineUIContainer":
        case "LineBreak":
        case "Section":
        case "TableRowGroup":
          break;
        case "Paragraph":
          // Closes a Span run still open, so the paragraph never ends inside a run.
          if (isRunOpen) {
            writer.Write("</w:r>");
            isRunOpen = false;
          }
          writer.Write("</w:p>");
          break;
        case "Run":
        case "SmallCaps":
        case "Superscript":
          // Closes the text element left open by BeginWriteObject, and the run as well unless
          // isRunOpen is set.
          writer.Write("</w:t>");
          if (!isRunOpen) writer.Write("</w:r>");
          break;
        case "Span":
          if (isRunOpen) {
            writer.Write("</w:r>");
            isRunOpen = false;
          }
          break;
        case "Table":
          writer.Write("</w:tbl>");
          isInTable = false;
          break;
        case "TableCell":
          writer.Write("</w:tc>");
          break;
        case "TableRow":
          writer.Write("</w:tr>");
          break;
      }
    }

    /// <summary>
    /// Only one style of each kind is tracked: a nested style of the same kind replaces the outer
    /// one, and EndStyle does not restore it.
    /// </summary>
    protected override void BeginStyle(string styleName, StyleType type) {
      if (type == StyleType.Paragraph) {
        currentParagraphStyle = styleName;
      }
      else {
        currentRunStyle = styleName;
      }
    }

    protected override void EndStyle(string styleName, StyleType type) {
      if (type == StyleType.Paragraph) {
        // Paragraph styles fall back to Body and character styles to none, whatever was active
        // before BeginStyle.
        currentParagraphStyle = "Body";
      }
      else {
        currentRunStyle = null;
      }
    }

    /// <summary>
    /// The styles part is written through its own stream first. The main part then gets its XML
    /// declaration, the namespace prefixes the drawing markup uses, and an open body element, which
    /// stays open for the walk.
    /// </summary>
    private void OpenDocument(PrintTextStylesheet stylesheet, PaperSettings paperSettings, DocumentInfo di) {
      WriteFontTable(stylesheet);

      WriteStyleTable(stylesheet);

      writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
      writer.Write("<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"");
      writer.Write(" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"");
      writer.Write(" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\"");
      writer.Write(" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"");
      writer.Write(" xmlns:p=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"");
      writer.Write(">");

      writer.Write("<w:body>");

      // The settings part is written and closed here; its only content is the book-fold switch,
      // present when the paper is folded.
      using (var stream = docPart.AddNewPart<DocumentSettingsPart>().GetStream()) {
        using (var sw = new StreamWriter(stream)) {
          sw.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
          sw.Write("<w:settings xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"");
          sw.Write(">");
          if (paperSettings.IsFolded) {
            sw.Write("<w:bookFoldPrinting w:val=\"on\" />");
          }
          sw.Write("</w:settings>");
        }
      }
    }

    private void CloseDocument() {
      // Page size and margins go into a section-properties element, the last child of the body.
      writer.Write("<w:sectPr>");
      writer.Write(GetPageSizeTag(this.PaperSettings));
      writer.Write(GetPageMarginsTag(this.PaperSettings));
      writer.Write("</w:sectPr>");
      writer.Write("</w:body>");
      writer.Write("</w:document>");
    }

    private static void WriteFontTable(PrintTextStylesheet stylesheet) {
    }

    /// <summary>
    /// The local writer shadows the field, so this method writes only the styles part and leaves
    /// document.xml untouched.
    /// </summary>
    private void WriteStyleTable(PrintTextStylesheet stylesheet) {
      Stream stream = null;
      StreamWriter writer = null;
      StyleDefinitionsPart part = null;

      try {
        part = docPart.AddNewPart<StyleDefinitionsPart>();
        stream = part.GetStream();
        writer = new StreamWriter(stream);

        writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
        writer.Write("<w:styles");
        writer.Write(" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"");
        writer.Write(" xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"");
        writer.Write(">");

        // The document defaults set the language and single line spacing with no space after
        // paragraphs; each style then states its own values on top of that.
        writer.Write(@"<w:docDefaults>
 <w:rPrDefault>
  <w:rPr>
   <w:lang w:val=""en-US"" w:eastAsia=""en-US"" w:bidi=""ar-SA"" /> 
  </w:rPr>
 </w:rPrDefault>
 <w:pPrDefault>
  <w:pPr>
   <w:spacing w:after=""0"" w:line=""240"" w:lineRule=""auto"" /> 
  </w:pPr>
 </w:pPrDefault>
</w:docDefaults>");

        // Writes one style for each PrintStyleNames value that the stylesheet holds and skips null
        // entries. The enum name becomes both styleId and name, and the pStyle and rStyle values
        // in the body refer to it.
        foreach (PrintStyleNames styleName in Enum.GetValues(typeof(PrintStyleNames))) {
          var style = stylesheet[styleName];

          if (style != null) {
            writer.Write("<w:style w:type=\"");
            if (styleName == PrintStyleNames.Subcaption || styleName == PrintStyleNames.Copyright) {
              writer.Write("character");
            }
            else writer.Write("paragraph");
            writer.Write("\" w:styleId=\"" + styleName.ToString() + "\">");

            writer.Write("<w:name w:val=\"");
            writer.Write(styleName.ToString());
            writer.Write("\"/>");

            if (styleName != PrintStyleNames.Subcaption) {
              writer.Write("<w:pPr>");
              writer.Write(GetIndentTag(style.LeftIndent, style.RightIndent, style.FirstLineIndent));
              writer.Write(GetSpacingTag(
                style.SpaceAfterParagraph, style.SpaceBeforeParagraph, style.LineSpacing));
              writer.Write(GetAlignTag(style.TextAlignment));
              writer.Write("</w:pPr>");
            }

            writer.Write("<w:rPr>");
            writer.Write(GetFontTag(style.FontFamily));
            writer.Write(GetColorTag(style.Color));
            writer.Write(GetFontSizeTag(style.FontSize));

            // Weights are compared by OpenType value, so any weight heavier than Normal at 400,
            // such as SemiBold at 600, becomes bold, and lighter weights get bold off.
            if (style.FontWeight.ToOpenTypeWeight() > FontWeights.Normal.ToOpenTypeWeight()) {
              writer.Write("<w:b/>");
            }
            else {
              writer.Write("<w:b w:val=\"0\"/>");
            }
            // Bold, italic and underline are each written as either on or off, so every style
            // states all three flags.
            if (style.FontStyle == FontStyles.Italic) {
              writer.Write("<w:i/>");
            }
            else {
              writer.Write("<w:i w:val=\"0\"/>");
            }
            if (style.IsUnderlined) {
              writer.Write("<w:u w:val=\"single\"/>");
            }
            else {
              writer.Write("<w:u w:val=\"none\"/>");
            }
            writer.Write("</w:rPr>");
            writer.Write("</w:style>");
          }

        }

        writer.Write("</w:styles>");
      }
      finally {
        if (writer != null) writer.Close();
        if (stream != null) stream.Close();
      }
    }

    /// <summary>
    /// Folded paper is halved in width and marked landscape. Any size that is still wider than tall
    /// is then swapped and also marked landscape. A folded 11 by 8.5 sheet becomes 5.5 by 8.5,
    /// needs no swap, and is still written as landscape. Size is a struct, so these changes stay
    /// local. The values are read as inches and truncated to whole twips.
    /// </summary>
    private static string GetPageSizeTag(PaperSettings paperSettings) {
      Size size = paperSettings.Size;
      Orientation orient = Orientation.Vertical;

      if (paperSettings.IsFolded) {
        size.Width /= 2;
        orient = Orientation.Horizontal;
      }

      if (size.Width > size.Height) {
        double height = size.Width;
        size.Width = size.Height;
        size.Height = height;
        orient = Orientation.Horizontal;
      }

      var element = new StringBuilder();
      element.Append("<w:pgSz w:w=\"");
      element.Append((int)(size.Width * Units.TwipsPerInch));
      element.Append("\" w:h=\"");
      element.Append((int)(size.Height * Units.TwipsPerInch));

      if (orient == Orientation.Horizontal) {
        element.Append("\" w:orient=\"landscape");
      }
      element.Append("\"/>");

      return element.ToString();
    }

    /// <summary>
    /// Margins are read as inches and truncated to whole twips.
    /// </summary>
    private static string GetPageMarginsTag(PaperSettings paperSettings) {
      Thickness m = paperSettings.Margins;
      var element = new StringBuilder();

      element.Append("<w:pgMar w:left=\"");
      element.Append((int)(m.Left * Units.TwipsPerInch));
      element.Append("\" w:top=\"");
      element.Append((int)(m.Top * Units.TwipsPerInch));
      element.Append("\" w:right=\"");
      element.Append((int)(m.Right * Units.TwipsPerInch));
      element.Append("\" w:bottom=\"");
      element.Append((int)(m.Bottom * Units.TwipsPerInch));
      element.Append("\"/>");

      return element.ToString();
    }

    private static string GetIndentTag(double left, double right, double firstLine) {
      // Double.Equals treats NaN as equal to NaN, unlike ==, so these checks do detect unset
      // values. If all three values are NaN, the result is an empty string and no element is
      // written.
      if (left.Equals(double.NaN) && right.Equals(double.NaN) && firstLine.Equals(double.NaN)) return "";

      var element = new StringBuilder();

      element.Append("<w:ind");

      if (!left.Equals(double.NaN)) {
        element.Append(" w:left=\"");
        element.Append((int)(left * Units.TwipsPerInch));
        element.Append("\"");
      }

      if (!right.Equals(double.NaN)) {
        element.Append(" w:right=\"");
        element.Append((int)(right * Units.TwipsPerInch));
        element.Append("\"");
      }

      // A negative first-line indent is written as a positive hanging indent, so -0.25 inch
      // becomes w:hanging of 0.25 inch in twips; zero is written as firstLine 0.
      if (!firstLine.Equals(double.NaN)) {
        if (firstLine >= 0) {
          element.Append(" w:firstLine=\"");
          element.Append((int)(firstLine * Units.TwipsPerInch));
          element.Append("\"");
        }
        else if (firstLine < 0) {
          element.Append(" w:hanging=\"");
          element.Append((int)(firstLine * Units.TwipsPerInch * -1));
          element.Append("\"");
        }
      }
      element.Append("/>");

      return element.ToString();
    }
    /// <summary>
    /// Before and after are in points and are converted to twips. The line value is a multiple in
    /// which 240 means single spacing under the auto rule, so 1.5 becomes 360. Note that the
    /// parameters come in the order after, before, line.
    /// </summary>
    private static string GetSpacingTag(double after, double before, double line) {
      if (after.Equals(double.NaN) && before.Equals(double.NaN) && line.Equals(double.NaN)) return "";

      var element = new StringBuilder();

      element.Append("<w:spacing");

      if (!after.Equals(double.NaN)) {
        element.Append(" w:after=\"");
        element.Append((int)(after * Units.TwipsPerPoint));
        element.Append("\"");
      }

      if (!before.Equals(double.NaN)) {
        element.Append(" w:before=\"");
        element.Append((int)(before * Units.TwipsPerPoint));
        element.Append("\"");
      }

      if (!line.Equals(double.NaN)) {
        element.Append(" w:line=\"");
        element.Append((int)(line * 240));
        element.Append("\" w:lineRule=\"auto\"");
      }

      element.Append("/>");

      return element.ToString();
    }

    /// <summary>
    /// Justify maps to WordprocessingML's both; only these four alignments have a case.
    /// </summary>
    private static string GetAlignTag(TextAlignment textAlignment) {
      var element = new StringBuilder();
      element.Append("<w:jc w:val=\"");
      switch (textAlignment) {
        case TextAlignment.Left:
          element.Append("left");
          break;
        case TextAlignment.Center:
          element.Append("center");
          break;
        case TextAlignment.Right:
          element.Append("right");
          break;
        case TextAlignment.Justify:
          element.Append("both");
          break;
      }
      element.Append("\" />");
      return element.ToString();
    }

    private static string GetFontTag(FontFamily fontFamily) {
      return GetFontTag(fontFamily.Source);
    }

    /// <summary>
    /// The same family name fills the ASCII, high-ANSI and complex-script font slots.
    /// </summary>
    private static string GetFontTag(string fontFamily) {
      var element = new StringBuilder();

      element.Append("<w:rFonts w:ascii=\"");
      element.Append(fontFamily);
      element.Append("\" w:hAnsi=\"");
      element.Append(fontFamily);
      element.Append("\" w:cs=\"");
      element.Append(fontFamily);
      element.Append("\"/>");

      return element.ToString();
    }

    /// <summary>
    /// Alpha is dropped and each channel becomes two hex digits, so R 255, G 0, B 128 gives FF0080.
    /// </summary>
    private static string GetColorTag(Color color) {
      var element = new StringBuilder();
      element.Append("<w:color w:val=\"");
      element.Append(color.R.ToString("X2"));
      element.Append(color.G.ToString("X2"));
      element.Append(color.B.ToString("X2"));
      element.Append("\"/>");
      return element.ToString();
    }

    /// <summary>
    /// w:sz is measured in half-points and the result is truncated, so 10.5 points becomes 21, and
    /// so does 10.75.
    /// </summary>
    private static string GetFontSizeTag(double size) {
      var intSize = (int)(size * 2);
      var element = new StringBuilder();
      element.Append("<w:sz w:val=\"");
      element.Append(intSize.ToString());
      element.Append("\"/>");
      return element.ToString();
    }

    private void WriteRunProperties(FlowDocumentObject o) {
      string fontFamilyName = null;
      string fontStyle = null;
      string fontWeight = null;
      SolidColorBrush foregroundBrush = null;

      // Reads the font family, style, weight and foreground from every open object in the order
      // OpenObjectStack.Reverse() yields them. A later object overwrites an earlier one's value,
      // so at most one value per property is written.
      foreach (var tempObject in OpenObjectStack.Reverse()) {
        foreach (var property in tempObject.Properties) {
          var value = property.Value.ToString();
          switch (property.Property.Name) {
            case "Margin":
            case "TextIndent":
              break;
            case "FontFamily":
              fontFamilyName = value;
              break;
            case "FontStyle":
              fontStyle = value;
              break;
            case "FontWeight":
              fontWeight = value;
              break;
            case "Foreground":
              var scb = property.Value as SolidColorBrush;
              if (scb != null) foregroundBrush = scb;
              break;
          }
        }
      }
      if (fontFamilyName != null) {
        writer.Write(GetFontTag(fontFamilyName));
      }
      // Style and weight are matched by their string form. Only Italic, Bold and Normal produce
      // tags; other values such as Oblique or SemiBold write nothing. Foreground is used only when
      // it is a SolidColorBrush.
      if (fontStyle != null) {
        if (fontStyle.Equals("Italic")) writer.Write("<w:i/>");
        else if (fontStyle.Equals("Normal")) writer.Write("<w:i w:val=\"0\"/>");
      }
      if (fontWeight != null) {
        if (fontWeight.Equals("Bold")) writer.Write("<w:b/>");
        else if (fontWeight.Equals("Normal")) writer.Write("<w:b w:val=\"0\"/>");
      }
      if (foregroundBrush != null) {
        writer.Write(GetColorTag(foregroundBrush.Color));
      }
    }

    /// <summary>
    /// Starts from the current paragraph style's indents, which are zero inside a table, and from
    /// its spacing. It then adds the paragraph's own Margin and TextIndent, converted from WPF
    /// units: horizontal values to inches and vertical values to points.
    /// </summary>
    private void WriteParagraphProperties(FlowDocumentObject o) {
      var currentStyle = (PrintTextStyle)Stylesheet[currentParagraphStyle];
      double left = 0 + (isInTable ? 0 : currentStyle.LeftIndent);
      double right = 0 + (isInTable ? 0 : currentStyle.RightIndent);
      double first = 0 + (isInTable ? 0 : currentStyle.FirstLineIndent);
      double before = currentStyle.SpaceBeforeParagraph;
      double after = currentStyle.SpaceAfterParagraph;

      foreach (var property in o.Properties) {
        switch (property.Property.Name) {
          case "Margin":
            var margin = (Thickness)property.Value;
            left += margin.Left / Units.WpfPointsPerInch;
            right += margin.Right / Units.WpfPointsPerInch;
            before += margin.Top / Units.WpfPointsPerPoint;
            after += margin.Bottom / Units.WpfPointsPerPoint;
            break;
          case "TextIndent":
            first += (double)property.Value / Units.WpfPointsPerInch;
            break;
          case "LineHeight":
          case "FontSize":
          case "FontStyle":
          case "FontWeight":
          case "Foreground":
          case "TextDecorations":
            break;
        }
      }

      writer.Write(GetIndentTag(left, right, first));
      // Line spacing is passed as NaN, so paragraphs take it only from their style.
      writer.Write(GetSpacingTag(after, before, double.NaN));

      // Caption paragraphs get a right-aligned tab stop at the content width, so text after a tab
      // lines up with the right margin.
      if (currentParagraphStyle.Equals("Caption")) {
        writer.Write("<w:tabs>");
        writer.Write("<w:tab w:val=\"right\" w:pos=\"");
        writer.Write((int)(PaperSettings.ContentWidth * Units.TwipsPerInch));
        writer.Write("\" />");
        writer.Write("</w:tabs>");
      }
    }

    private void WriteText(string text) {
      writer.Write(XamlParser.ConvertUnicodeToEscapeCodes(text));
    }

    /// <summary>
    /// Any open Span run is closed, and the tab is written in a run of its own with underline off,
    /// so the tab itself is never underlined. isRunOpen is cleared so that later siblings open
    /// fresh runs.
    /// </summary>
    protected override void WriteTab() {
      if (isRunOpen) {
        writer.Write("</w:r>");
      }
      writer.Write("<w:r>");
      writer.Write("<w:rPr>");
      writer.Write("<w:u w:val=\"none\"/>");
      writer.Write("</w:rPr>");
      writer.Write("<w:tab/>");
      writer.Write("</w:r>");
      isRunOpen = false;
    }

    /// <summary>
    /// The table is indented by the current paragraph style's left indent. It is drawn with thin
    /// single borders around and between the cells, with zero left and right cell margins.
    /// </summary>
    private void WriteTableProperties(Table table) {
      var left = Stylesheet[currentParagraphStyle].LeftIndent;
      var indent = (int)(left * Units.TwipsPerInch);
      writer.Write(@"<w:tblPr>
<w:tblW w:w=""0"" w:type=""auto"" />
<w:tblInd w:w=""" + indent + @""" w:type=""dxa"" /> 
<w:tblBorders>
<w:top w:val=""single"" w:sz=""2"" w:space=""0"" w:color=""auto"" /> 
<w:left w:val=""single"" w:sz=""2"" w:space=""0"" w:color=""auto"" /> 
<w:bottom w:val=""single"" w:sz=""2"" w:space=""0"" w:color=""auto"" /> 
<w:right w:val=""single"" w:sz=""2"" w:space=""0"" w:color=""auto"" /> 
<w:insideH w:val=""single"" w:sz=""2"" w:space=""0"" w:color=""auto"" /> 
<w:insideV w:val=""single"" w:sz=""2"" w:space=""0"" w:color=""auto"" /> 
</w:tblBorders>
<w:tblLayout w:type=""auto"" /> 
<w:tblCellMar>
<w:left w:w=""0"" w:type=""dxa"" /> 
<w:right w:w=""0"" w:type=""dxa"" /> 
</w:tblCellMar>
<w:tblLook w:val=""0000"" /> 
</w:tblPr>");
    }

    private void WriteTableCellProperties(TableCell tableCell) {
      writer.Write(@"<w:tcPr>
<w:tcW w:w=""0"" w:type=""auto"" /> 
<w:tcBorders>
<w:top w:val=""nil"" /> 
<w:left w:val=""nil"" /> 
<w:bottom w:val=""nil"" /> 
<w:right w:val=""nil"" /> 
</w:tcBorders>
</w:tcPr>");
    }

    private void WriteTableGrid(Table table) {
      writer.Write("<w:tblGrid>");
      foreach (TableColumn column in table.Columns) {
        writer.Write("<w:gridCol w:w=\"");
        // Each column width is taken as WPF units, converted to inches and then to whole twips.
        writer.Write((int)((column.Width.Value / Units.WpfPointsPerInch) * Units.TwipsPerInch));
        writer.Write("\"/>");
      }
      writer.Write("</w:tblGrid>");
    }

    /// <summary>
    /// An inline image becomes a run inside the current paragraph, while a block image gets a
    /// paragraph of its own. Either way the run is closed even if writing the image fails.
    /// </summary>
    private void WriteImage(InlineUIContainer uiContainer) {
      writer.Write("<w:r><w:rPr><w:noProof /></w:rPr>");
      WriteImage((Image)uiContainer.Child, (double)uiContainer.GetValue(Image.WidthProperty), (double)uiContainer.GetValue(Image.HeightProperty), 1);
      writer.Write("</w:r>");
    }

    private void WriteImage(BlockUIContainer uiContainer) {
      writer.Write("<w:p>");
      writer.Write("<w:r><w:rPr><w:noProof /></w:rPr>");
      WriteImage((Image)uiContainer.Child, (double)uiContainer.GetValue(Image.WidthProperty), (double)uiContainer.GetValue(Image.HeightProperty), 1);
      writer.Write("</w:r>");
      writer.Write("</w:p>");
    }

    /// <summary>
    /// The bitmap is made opaque using the body style's color and white, encoded as PNG into
    /// memory, and copied into a new image part. The drawing markup refers to that part by its
    /// relationship id. The displayed extent comes from the Image control's own Width and Height,
    /// converted to EMUs.
    /// </summary>
    private void WriteImage(Image image, double width, double height, double scale) {
      BitmapSource bitmap = (BitmapSource)image.Source;

      // The counter is incremented before anything can fail, so ids stay distinct even after a
      // failed image.
      imageNumber++;

      ImagePart part;

      MemoryStream ms = null;
      Stream stream = null;

      try {
        part = docPart.AddImagePart(ImagePartType.Png);
        ms = new MemoryStream();
        bitmap = ImageTransformationUtilities.MakeOpaqueBitmap(bitmap, Stylesheet[PrintStyleNames.Body].Color, Colors.White);
        ImageSerializationUtilities.SavePng(bitmap, ms);

        stream = part.GetStream(FileMode.Create);
        _SystemIOExtensions.CopyTo(ms, stream);

        // This relationship id is what ties the a:blip element to the image part.
        string rId = docPart.GetIdOfPart(part);

        string drawingXml = @"<w:drawing>
   <wp:inline distT=""0"" distB=""0"" distL=""0"" distR=""0"">
    <wp:extent cx=""" + (long)(image.Width * Units.EmusPerPixel) + @""" cy=""" + (long)(image.Height * Units.EmusPerPixel) + @""" /> 
    <wp:effectExtent l=""0"" t=""0"" r=""0"" b=""0"" /> 
    <wp:docPr id=""" + imageNumber.ToString() + @""" name=""tetes05.gif"" /> 
    <wp:cNvGraphicFramePr>
     <a:graphicFrameLocks xmlns:a=""http://schemas.openxmlformats.org/drawingml/2006/main"" noChangeAspect=""1"" /> 
    </wp:cNvGraphicFramePr>
    <a:graphic>
     <a:graphicData uri=""http://schemas.openxmlformats.org/drawingml/2006/picture"">
      <p:pic>
       <p:nvPicPr>
        <p:cNvPr id=""" + imageNumber.ToString() + @""" name=""tetes05.gif"" /> 
       <p:cNvPicPr /> 
      </p:nvPicPr>
      <p:blipFill>
       <a:blip r:embed=""" + rId + @""" /> 
       <a:stretch>
        <a:fillRect /> 
       </a:stretch>
      </p:blipFill>
      <p:spPr>
       <a:xfrm>
        <a:off x=""0"" y=""0"" /> 
        <a:ext cx=""" + (long)(image.Width * Units.EmusPerPixel) + @""" cy=""" + (long)(image.Height * Units.EmusPerPixel) + @""" /> 
       </a:xfrm>
       <a:prstGeom prst=""rect"" />
      </p:spPr>
     </p:pic>
    </a:graphicData>
   </a:graphic>
  </wp:inline>
 </w:drawing>";
        writer.Write(drawingXml);
      }
      catch (Exception ex) {
        // Failures are logged and swallowed, so the export continues; the caller still closes its
        // run, which leaves an empty run where the picture would have been.
        AppUtilities.AppLog.Write("DocxSerializer.WriteImage: " + ex.Message);
        AppUtilities.AppLog.Write(ex.GetCallStack().WithoutOverloads);
      }
      finally {
        if (stream != null) stream.Close();
        if (ms != null) ms.Close();
      }
    }
  }
}
