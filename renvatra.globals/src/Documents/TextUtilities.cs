/*
 * Static helpers for WPF flow documents. Printing clones the document, pads it to the printer's
 * imageable area, renders it to an in-memory XPS package and prints that package. Saving writes to
 * a temporary file with either an installed serializer matching the extension or one of the
 * DocxSerializer, RtfSerializer and HtmlSerializer types, then copies the result over the target.
 * The remaining helpers extract plain text from paragraphs and turn two-column tables into
 * hanging-indent paragraphs by cloning inlines.
 */
namespace RENVATRA.Documents
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Documents.Serialization;
    using System.Windows.Controls;
    using System.Collections.Generic;
    using System.Text;
    using RENVATRA.Documents.Serialization;

    public static class TextUtilities
    {
        /// <summary>
        /// Returns false when the user cancels either dialog and true once the job has been handed
        /// to the print dialog. All page changes are made on a clone, so the caller's document
        /// keeps its padding and column width.
        /// </summary>
        public static bool PrintFlowDocument(FlowDocument flowDocument, bool showPrintPreview)
        {
            //
            // Create a copy of the source document, so we can change the page properties if desired.
            //

            FlowDocument flowDocumentForPrinting = CloneFlowDocument(flowDocument);

            System.IO.Packaging.Package package = null;
            System.Windows.Xps.Packaging.XpsDocument document = null;

            try
            {
                //
                // Show the PrintPreviewDialog and allow the user to modify the margins.
                //

                if (showPrintPreview)
                {
                    PrintPreviewDialog printPreview = new PrintPreviewDialog(flowDocumentForPrinting);

                    // ShowDialog returns a nullable bool, and a null result is treated as a
                    // cancel.
                    if (!printPreview.ShowDialog().GetValueOrDefault())
                    {
                        return false;
                    }
                }

                //
                // Show the standard print dialog.
                //

                System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();

                if (!printDialog.ShowDialog().GetValueOrDefault())
                {
                    return false;
                }

                //
                // We want the pages from the printer.
                // 

                System.Printing.PageImageableArea pia = printDialog.PrintQueue.GetPrintCapabilities().PageImageableArea;
                // Example for the padding below: width 816, origin 48 and extent 720 give a right
                // padding of 816 - (48 + 720) = 48.
                System.Printing.PageMediaSize pms = printDialog.PrintTicket.PageMediaSize;


                //
                // Pad the pages to the printer's imageable area.
                //
                flowDocumentForPrinting.PagePadding = new Thickness(pia.OriginWidth, pia.OriginHeight, pms.Width.Value - (pia.OriginWidth + pia.ExtentWidth), pms.Height.Value - (pia.OriginHeight + pia.ExtentHeight));

                //
                // Indicate we want a single column across the page.
                //
                flowDocumentForPrinting.ColumnWidth = double.PositiveInfinity;


                //
                // Open a memeory stream for the XPS document.
                // 

                package = System.IO.Packaging.Package.Open(new MemoryStream(), FileMode.Create, FileAccess.ReadWrite);
                // Registering the package under the pack URI lets the XpsDocument below resolve
                // that URI. Removing it in the finally block lets a later call register the same
                // URI again.
                System.IO.Packaging.PackageStore.AddPackage(TEMP_PACKAGE_URI, package);

                // The paginated clone is written into the in-memory XPS document, and the printer
                // receives that document's fixed sequence with "Xps Document" as the job
                // description.
                document = new System.Windows.Xps.Packaging.XpsDocument(package,
                    System.IO.Packaging.CompressionOption.Normal, TEMP_PACKAGE_PATH);
                System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(document).Write(
                    ((IDocumentPaginatorSource)flowDocumentForPrinting).DocumentPaginator);

                //
                // Send the XPS document to the printer.
                // 

                printDialog.PrintDocument(
                    document.GetFixedDocumentSequence().DocumentPaginator,
                    "Xps Document");
            }
            finally
            {
                //
                // Cleanup.
                // 
                if (document != null)
                    document.Close();
                if (package != null)
                    package.Close();
                System.IO.Packaging.PackageStore.RemovePackage(TEMP_PACKAGE_URI);
            }

            return true;
        }

        /// <summary>
        /// Builds an empty document whose type-keyed resources act as implicit styles: zero margin
        /// and padding for paragraphs, and zero margin and padding with a page-right anchor for
        /// figures. The source content is then copied by saving its full range as XamlPackage to
        /// memory and loading that into the clone.
        /// </summary>
        public static FlowDocument CloneFlowDocument(FlowDocument flowDocument)
        {
            FlowDocument clone = new FlowDocument();

            // set paragraph's margin and padding to 0
            Style paragraphStyle = new Style(typeof(Paragraph));
            paragraphStyle.Setters.Add(new Setter(Block.MarginProperty, new Thickness(0)));
            paragraphStyle.Setters.Add(new Setter(Block.PaddingProperty, new Thickness(0)));
            clone.Resources.Add(typeof(Paragraph), paragraphStyle);

            // set floating dialog bubbles' horizontal position to page right
            Style figureStyle = new Style(typeof(Figure));
            figureStyle.Setters.Add(new Setter(AnchoredBlock.MarginProperty, new Thickness(0)));
            figureStyle.Setters.Add(new Setter(AnchoredBlock.PaddingProperty, new Thickness(0)));
            figureStyle.Setters.Add(new Setter(Figure.HorizontalAnchorProperty, FigureHorizontalAnchor.PageRight));
            clone.Resources.Add(typeof(Figure), figureStyle);

            MemoryStream dataStream = new MemoryStream();
            TextRange range = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
            range.Save(dataStream, DataFormats.XamlPackage);
            // Rewinds the stream; without this, Load would start reading at the end of the saved
            // data.
            dataStream.Position = 0;
            range = new TextRange(clone.ContentStart, clone.ContentEnd);
            range.Load(dataStream, DataFormats.XamlPackage);

            return clone;
        }

        /// <summary>
        /// Saves the specified FlowDocument to the specified file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="flowDocument"></param>
        /// <returns></returns>
        public static bool SaveFlowDocument(string fileName, FlowDocument flowDocument, PrintTextStylesheet stylesheet, PaperSettings paperSettings, DocumentInfo documentInfo)
        {
            // The target is replaced only after a temporary file has been completely written. A
            // matching installed serializer is tried first and ends the method either way.
            // Failures are shown in a message box and return false.
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            // always replace the file, once the new content has been written in full
            string tempFileName = Path.GetTempFileName();

            // determine the format
            string ext = Path.GetExtension(fileName).ToLower();

            // Shared by both phases, so each finally block closes whatever stream is currently
            // open.
            Stream stream = null;

            // search for serializers first
            try
            {
                SerializerProvider serializerProvider = new SerializerProvider();
                foreach (SerializerDescriptor d in serializerProvider.InstalledSerializers)
                {
                    if (d.IsLoadable)
                    {
                        // Only loadable serializers take part, and the comparison ignores case.
                        // The first match returns from inside the loop, so the fallback below
                        // never runs for its extension, even after a failure.
                        if (ext.Equals(d.DefaultFileExtension, StringComparison.CurrentCultureIgnoreCase))
                        {
                            SerializerWriter writer = null;
                            IDocumentPaginatorSource clonedFlowDocument = null;

                            try
                            {
                                // The installed serializer paginates a copy carrying
                                // CloneFlowDocument's styles; the fallback path passes the
                                // caller's document directly.
                                clonedFlowDocument = CloneFlowDocument(flowDocument);
                                stream = File.Create(tempFileName);

                                writer = serializerProvider.CreateSerializerWriter(d, stream);
                                writer.Write(clonedFlowDocument.DocumentPaginator, null);
                                // The stream is closed before copying so that all data is flushed
                                // and the temp file is no longer held open.
                                stream.Close();
                                File.Copy(tempFileName, fileName, true);
                                return true;
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show("Error occurred during a conversion to this file format: " + fileName + "\n" + e.ToString(), AppUtilities.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                                return false;
                            }
                            finally
                            {
                                if (stream != null)
                                    stream.Close();
                                // The temp file is deleted on success, failure or error. The extra
                                // Close after a successful close has no further effect.
                                File.Delete(tempFileName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors raised outside the matching branch, such as while enumerating
                // serializers, are only logged, and saving continues with the fallback
                // serializers.
                AppUtilities.AppLog.WriteLine("TextUtilities.FilterEntryCollection: " + ex.Message);
            }

            // if no serializers then use our own
            IFlowDocumentSerializer serializer = null;
            try
            {
                stream = File.Create(tempFileName);

                // ext is already lower-cased and includes the dot (for example "Report.DOCX" gives
                // ".docx"), so exact comparisons are enough here.
                if (ext.Equals(".docx"))
                {
                    serializer = new DocxSerializer(stream);
                }
                else if (ext.Equals(".rtf") || ext.Equals(".doc"))
                {
                    // ".doc" is also written by the RTF serializer.
                    serializer = new RtfSerializer(stream);
                }
                else if (ext.Equals(".htm") || ext.Equals(".html"))
                {
                    // The HTML serializer also receives the final file name, not just the temp
                    // stream.
                    serializer = new HtmlSerializer(stream, fileName);
                }
                else
                {
                    // The temporary file was already created empty before this return, and the
                    // finally block closes and removes it.
                    return false;
                }
                // Only this path uses the stylesheet, paper settings and document info.
                serializer.WriteDocument(flowDocument, stylesheet, paperSettings, documentInfo);
                stream.Close();
                File.Copy(tempFileName, fileName, true);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error occurred during a conversion to this file format: " + fileName + "\n" + e.ToString(), AppUtilities.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
                File.Delete(tempFileName);
            }

            return true;
        }

        /// <summary>
        /// Run text is appended, LineBreak becomes "\n" and Spans are entered; other inline types
        /// add nothing. Example: Run "Lord", LineBreak, Bold("hear") gives "Lord\nhear".
        /// </summary>
        public static string GetPlainTextOfParagraph(Paragraph paragraph)
        {
            StringBuilder text = new StringBuilder();
            GetPlainTextOfParagraphRecursive(paragraph.Inlines.FirstInline, text);
            return text.ToString();
        }

        private static void GetPlainTextOfParagraphRecursive(Inline inline, StringBuilder text)
        {
            if (inline == null)
                return;

            if (inline is Run)
            {
                Run r = (Run)inline;
                text.Append(r.Text);
            }
            else if (inline is Span)
                GetPlainTextOfParagraphRecursive(((Span)inline).Inlines.FirstInline, text);
            else if (inline is LineBreak)
                text.Append("\n");

            // Siblings are walked by recursion too, so stack depth grows with the number of
            // inlines in a paragraph.
            GetPlainTextOfParagraphRecursive(inline.NextInline, text);
        }

        /// <summary>
        /// Requires exactly two columns and produces one paragraph per row across all row groups.
        /// The first column's width becomes the hanging indent only when it is absolute; otherwise
        /// the indent is 0.
        /// </summary>
        public static List<Paragraph> ConvertResponsorialTableToParagraphs(Table table)
        {
            List<Paragraph> paragraphs = new List<Paragraph>();

            if (table.Columns.Count != 2)
                throw new ArgumentException("table");

            GridLength columnWidth = table.Columns[0].Width;
            double indent = columnWidth.IsAbsolute ? columnWidth.Value : 0;

            foreach (TableRowGroup rg in table.RowGroups)
            {
                foreach (TableRow r in rg.Rows)
                {
                    paragraphs.Add(ConvertResponsorialTableRowToParagraph(r, indent));
                }
            }

            return paragraphs;
        }

        private static Paragraph ConvertResponsorialTableRowToParagraph(TableRow row, double indent)
        {
            Paragraph p = new Paragraph();
            // Hanging indent: the left margin equals the indent and the first line is pulled back
            // by the same amount. Example: indent 50 gives margin 50 and TextIndent -50, so the
            // first line starts at 0 and wrapped lines start at 50.
            p.Margin = new Thickness(indent, 0, 0, 0);
            p.TextIndent = -indent;

            if (row.Cells.Count != 2)
                throw new ArgumentException();

            List<Paragraph> leftParagraphs = GetParagraphsInTableCell(row.Cells[0]);
            List<Paragraph> rightParagraphs = GetParagraphsInTableCell(row.Cells[1]);

            // The left cell must flatten to exactly one paragraph, and the right cell may hold any
            // number. The result is the left inlines, a tab, then the right paragraphs joined by
            // LineBreaks.
            if (leftParagraphs.Count != 1)
                throw new ArgumentException();

            CopyInlines(leftParagraphs[0].Inlines, p.Inlines);
            p.Inlines.Add(new Run("\t"));

            for (int i = 0; i < rightParagraphs.Count; i++)
            {
                if (i > 0)
                    p.Inlines.Add(new LineBreak());

                Paragraph paragraph = rightParagraphs[i];
                CopyInlines(paragraph.Inlines, p.Inlines);
            }

            return p;
        }

        /// <summary>
        /// Copies rather than moves, because a WPF element can have only one parent; the source
        /// collection is left unchanged.
        /// </summary>
        public static void CopyInlines(InlineCollection source, InlineCollection destination)
        {
            for (Inline inline = source.FirstInline; inline != null; inline = inline.NextInline)
            {
                Inline clone = CloneInline(inline);
                destination.Add(clone);
            }
        }

        /// <summary>
        /// After Clone, Span children are filled by recursive CopyInlines on the clone, and Run
        /// text is assigned from the source.
        /// </summary>
        private static Inline CloneInline(Inline inline)
        {
            Inline clone = (Inline)inline.Clone();

            if (clone is Span)
            {
                CopyInlines(((Span)inline).Inlines, ((Span)clone).Inlines);
            }
            else if (clone is Run)
            {
                ((Run)clone).Text = ((Run)inline).Text;
            }

            return clone;
        }

        private static List<Paragraph> GetParagraphsInTableCell(TableCell cell)
        {
            List<Paragraph> paragraphs = new List<Paragraph>();
            GetParagraphsInBlocksRecursive(cell.Blocks, paragraphs);
            return paragraphs;
        }

        /// <summary>
        /// Flattens the paragraphs in document order, descending into Sections; any other block
        /// type, such as a list or table, throws ArgumentException.
        /// </summary>
        private static void GetParagraphsInBlocksRecursive(BlockCollection blocks, List<Paragraph> paragraphs)
        {
            for (Block block = blocks.FirstBlock; block != null; block = block.NextBlock)
            {
                if (block is Paragraph)
                {
                    paragraphs.Add((Paragraph)block);
                }
                else if (block is Section)
                {
                    GetParagraphsInBlocksRecursive(((Section)block).Blocks, paragraphs);
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// Used both to register the package in PackageStore and, as TEMP_PACKAGE_PATH, as the
        /// XpsDocument's URI, so the two values must stay equal. Every print call reuses this same
        /// URI.
        /// </summary>
        private static readonly Uri TEMP_PACKAGE_URI = new Uri("pack://temp.xps");
        private const string TEMP_PACKAGE_PATH = "pack://temp.xps";
    }
}
