/*
 * Extension methods for WPF flow content: indexed access and insertion for the linked
 * BlockCollection and InlineCollection, recursive walks over a TextElement tree, cloning, XDML and
 * XAML load and save, printing through an in-memory XPS package, and file export chosen by
 * extension. The index helpers step along FirstBlock/NextBlock or FirstInline/NextInline chains,
 * so each call costs time linear in the index. GetChildren is the default map from element type to
 * child collection, and the tree walks, Clear and GetCopyOfChildren rely on it. Clear first flags
 * CustomListItem and SmallCaps descendants as Destroying and only then empties the children. The
 * element and document LoadXdml overloads call Clear before deserializing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Xps.Packaging;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Text;

using RENVATRA;
using RENVATRA.Documents;
using RENVATRA.Documents.Serialization;

namespace System.Windows.Documents
{
    public static class _SystemWindowsDocumentsExtensions
    { 
		#region BlockCollection

		/// <summary>
		/// Returns the same block so calls can chain; a null or parentless block comes back
		/// unchanged. Removal goes through SiblingBlocks, the collection that holds the block.
		/// </summary>
		public static Block RemoveFromParent(this Block block)
		{
			if (block == null)
				return block;

			if (block.Parent == null)
				return block;

			block.SiblingBlocks.Remove(block);
			return block;
		}

		/// <summary>
		/// Takes index steps from FirstBlock and returns null if the chain ends first. Example:
		/// with blocks A,B,C, index 2 steps A→B→C and returns C, while index 5 reaches null after C
		/// and returns null. A negative index skips the loop and returns FirstBlock.
		/// </summary>
		public static Block GetItem(this BlockCollection blocks, int index)
		{
			Block current = blocks.FirstBlock;
			for (int i = 0; i < index; ++i)
			{
				if (current == null)
					return null;

				current = current.NextBlock;
			}

			return current;
		}

		/// <summary>
		/// Linear search using Equals; returns -1 when the block is absent, including on an empty
		/// collection.
		/// </summary>
		public static int IndexOf(this BlockCollection blocks, Block block)
		{
			Block current = blocks.FirstBlock;
			var index = 0;
			while (current != null)
			{
				if (current.Equals(block))
					return index;

				current = current.NextBlock;
				index++;
			}

			return -1;
		}

		/// <summary>
		/// An index at or past Count appends, and index 0 goes before FirstBlock. Otherwise the
		/// block is inserted after the block at index-1, so it ends up at index. Example: with
		/// A,B,C, index 1 inserts after A, giving A,new,B,C. On an empty collection index 0 takes
		/// the Add branch.
		/// </summary>
		public static void Insert(this BlockCollection blocks, int index, Block block)
		{
			if (index >= blocks.Count)
			{
				blocks.Add(block);
			}
			else if (index == 0)
			{
				blocks.InsertBefore(blocks.FirstBlock, block);
			}
			else
			{
				var blockBefore = GetItem(blocks, index-1);
				blocks.InsertAfter(blockBefore, block);
			}
		}

		/// <summary>
		/// Returns false when there is no block at index.
		/// </summary>
		public static bool RemoveAt(this BlockCollection blocks, int index)
		{
			var block = GetItem(blocks, index);
			if (block == null)
				return false;

			RemoveFromParent(block);
			return true;
		}

		/// <summary>
		/// Removes and then inserts at the same index, so the new block fills the gap. Example:
		/// with A,B,C and index 2, removing C leaves a Count of 2, and Insert then appends, giving
		/// A,B,new. If there is nothing at index, nothing is inserted.
		/// </summary>
		public static bool SetItem(this BlockCollection blocks, int index, Block block)
		{
			if (!RemoveAt(blocks, index))
				return false;

			Insert(blocks, index, block);
			return true;
		}

		/// <summary>
		/// A null blockBefore means the start of the collection: the block goes before the current
		/// first block, or is added if the collection is empty.
		/// </summary>
		public static void InsertAfter2(this BlockCollection blocks, Block blockBefore, Block newBlock)
		{	
			if (blockBefore != null)
				blocks.InsertAfter(blockBefore, newBlock);
			else if (blocks.FirstBlock != null)
				blocks.InsertBefore(blocks.FirstBlock, newBlock);
			else
				blocks.Add(newBlock);
		}

		/// <summary>
		/// The XAML text is taken from the package produced by the serializer, and the memory
		/// stream is disposed afterwards.
		/// </summary>
		public static string SaveXdml(this BlockCollection blocks)
		{
			using (var stream = new MemoryStream())
			{
				var writer = new XdmlSerializer(stream);
				XdmlPackage package;
				writer.Write(blocks, out package);
				return package.GetXaml();
			}
		}

		/// <summary>
		/// Does not call Clear first, unlike the TextElement and FlowDocument overloads.
		/// </summary>
		public static bool LoadXdml(this BlockCollection blocks, string xaml)
		{
			return XdmlDeserializer.DeserializeObjects(blocks, xaml);
		}

		#endregion BlockCollection

		#region InlineCollection

		public static void RemoveFromParent(this Inline inline)
		{
			if (inline == null)
				return;

			if (inline.Parent == null)
				return;

			inline.SiblingInlines.Remove(inline);
		}

		/// <summary>
		/// Steps along NextInline the same way as the block GetItem and returns null once the index
		/// runs past the last inline.
		/// </summary>
		public static Inline GetItem(this InlineCollection inlines, int index)
		{
			Inline current = inlines.FirstInline;
			for (int i = 0; i < index; ++i)
			{
				if (current == null)
					return null;

				current = current.NextInline;
			}

			return current;
		}

		public static int IndexOf(this InlineCollection inlines, Inline inline)
		{
			Inline current = inlines.FirstInline;
			var index = 0;
			while (current != null)
			{
				if (current.Equals(inline))
					return index;

				current = current.NextInline;
				index++;
			}

			return -1;
		}

		/// <summary>
		/// Uses the same placement rules as the block Insert: append at or past Count, front at 0,
		/// otherwise after the inline at index-1.
		/// </summary>
		public static void Insert(this InlineCollection inlines, int index, Inline inline)
		{
			if (index >= inlines.Count)
			{
				inlines.Add(inline);
			}
			else if (index == 0)
			{
				inlines.InsertBefore(inlines.FirstInline, inline);
			}
			else
			{
				var inlineBefore = GetItem(inlines, index-1);
				inlines.InsertAfter(inlineBefore, inline);
			}
		}

		public static bool RemoveAt(this InlineCollection inlines, int index)
		{
			var inline = GetItem(inlines, index);
			if (inline == null)
				return false;

			RemoveFromParent(inline);
			return true;
		}

		/// <summary>
		/// Removes and then reinserts at the same index; returns false and inserts nothing if no
		/// inline exists at index.
		/// </summary>
		public static bool SetItem(this InlineCollection inlines, int index, Inline inline)
		{
			if (!RemoveAt(inlines, index))
				return false;

			Insert(inlines, index, inline);
			return true;
		}

		public static void Add(this InlineCollection inlines, IEnumerable<Inline> newInlines)
		{
			foreach (var i in newInlines)
				inlines.Add(i);
		}

		/// <summary>
		/// A null inlineBefore inserts at the front, or adds the inline when the collection is
		/// empty.
		/// </summary>
		public static void InsertAfter2(this InlineCollection inlines, Inline inlineBefore, Inline newInline)
		{
			if (inlineBefore != null)
				inlines.InsertAfter(inlineBefore, newInline);
			else if (inlines.FirstInline != null)
				inlines.InsertBefore(inlines.FirstInline, newInline);
			else
				inlines.Add(newInline);
		}

		#endregion InlineCollection

        #region Tree

		/// <summary>
		/// Pre-order walk in which the top-level blocks also receive the action.
		/// </summary>
		public static void DoForTree(this BlockCollection blocks, Action<TextElement> action)
		{
			DoForTreeInternal(blocks, action, element => element.GetChildren());
		}

		/// <summary>
		/// When condition fails for an element, the action still runs on that element, but its
		/// children are skipped.
		/// </summary>
		public static void DoForTree(this BlockCollection blocks, Action<TextElement> action, Func<TextElement, bool> condition)
		{
			DoForTreeInternal(blocks, action, element => condition(element) ? element.GetChildren() : null);
		}

		/// <summary>
		/// getChildren may return null to stop the descent at an element.
		/// </summary>
		public static void DoForTree(this BlockCollection blocks, Action<TextElement> action, Func<TextElement, IEnumerable> getChildren)
		{
			DoForTreeInternal(blocks, action, getChildren);
		}

		/// <summary>
		/// Depth-first, pre-order recursion in which a null collection ends a branch. Each item is
		/// cast to TextElement, so a getChildren that yields other types throws
		/// InvalidCastException.
		/// </summary>
		private static void DoForTreeInternal(IEnumerable elements, Action<TextElement> action, Func<TextElement, IEnumerable> getChildren)
		{
			if (elements == null)
				return;

			foreach (TextElement element in elements)
			{
				action(element);
				DoForTreeInternal(getChildren(element), action, getChildren);
			}
		}

		/// <summary>
		/// Pushes a locally set section Margin down to its children. Left and Right are added to
		/// every child, Top only to the first child and Bottom only to the last, and then the local
		/// value is cleared. Example: a section margin of (10,5,10,5) over children with zero
		/// margins gives each child Left 10 and Right 10, the first child Top 5 and the last child
		/// Bottom 5; a single child receives all four.
		/// </summary>
		public static void NormalizeSectionProperties(this Section section)
        {
			List<LocalValueEntry> properties = section.GetLocalProperties();
			foreach (LocalValueEntry prop in properties)
			{
				if (prop.Property.Name.Equals("Margin"))
				{
					// Распределение отступов по child-блокам
					Thickness margin = (Thickness)prop.Value;
					Block current = section.Blocks.FirstBlock;
					while (current != null)
					{
						Thickness currentMargin = current.Margin;
						currentMargin.Left  += margin.Left;
						currentMargin.Right += margin.Right;
						current.Margin = currentMargin;
						current = current.NextBlock;
					}

					current = section.Blocks.FirstBlock;
					if (current != null)
					{
						Thickness currentMargin = current.Margin;
						currentMargin.Top += margin.Top;
						current.Margin = currentMargin;
					}

					current = section.Blocks.LastBlock;
					if (current != null)
					{
						Thickness currentMargin = current.Margin;
						currentMargin.Bottom += margin.Bottom;
						current.Margin = currentMargin;
					}

					section.ClearValue(prop.Property);
				}
			}
        }

		/// <summary>
		/// Climbs the Parent links and skips the element itself. A parent that is neither T nor a
		/// TextElement, such as a FlowDocument when T is Paragraph, ends the search with null.
		/// </summary>
		public static T FindParent<T>(this TextElement element) where T : DependencyObject
		{
			if (element == null)
				return null;

			DependencyObject parent = element.Parent;
			if (parent is T)
				return (T)parent;

			if (parent is TextElement)
				return FindParent<T>((TextElement)parent);

			return null;
		}

		/// <summary>
		/// Tests the element itself before climbing; the climb ends with null when a parent is not
		/// a TextElement.
		/// </summary>
		public static T FindSelfOrParent<T>(this TextElement element) where T : DependencyObject
		{
			if (element == null)
				return null;

			if (element is T)
				return element as T;

			return FindSelfOrParent<T>(element.Parent as TextElement);
		}

		/// <summary>
		/// SmallCaps returns null before the Span test is reached, so walks do not descend into it.
		/// Types not listed, such as Run or LineBreak (and PageBreak with it), return null and are
		/// leaves.
		/// </summary>
		public static IList GetChildren(this TextElement element)
		{
			if (element is AnchoredBlock)
				return ((AnchoredBlock)element).Blocks;

			if (element is List)
				return ((List)element).ListItems;

			if (element is ListItem)
				return ((ListItem)element).Blocks;
			
			if (element is Paragraph)
				return ((Paragraph)element).Inlines;

			if (element is CustomListItem)
				return ((CustomListItem)element).Blocks;

			if (element is Section)
				return ((Section)element).Blocks;

			if (element is SmallCaps)
				return null;

			if (element is Span)
				return ((Span)element).Inlines;

			if (element is Table)
				return ((Table)element).RowGroups;

			if (element is TableRowGroup)
				return ((TableRowGroup)element).Rows;

			if (element is TableRow)
				return ((TableRow)element).Cells;
			
			if (element is TableCell)
				return ((TableCell)element).Blocks;

			return null;
		}

		/// <summary>
		/// Returns a snapshot list, so callers can move or remove children while iterating it;
		/// returns null for a leaf.
		/// </summary>
		public static IEnumerable<TextElement> GetCopyOfChildren(this TextElement element)
		{
			var list = element.GetChildren();
			if (list == null)
				return null;

			var result = new List<TextElement>();
			for (int i = 0; i < list.Count; i++)
				result.Add((TextElement)list[i]);
						
			return result;
		}

		/// <summary>
		/// Unlike the BlockCollection overloads, the element itself is not passed to action; only
		/// its descendants are.
		/// </summary>
		public static void DoForTree(this TextElement element, Action<TextElement> action)
		{
			DoForTreeInternal(element.GetChildren(), action, e => e.GetChildren());
		}

		/// <summary>
		/// If condition fails for the root, no action runs at all.
		/// </summary>
		public static void DoForTree(this TextElement element, Action<TextElement> action, Func<TextElement, bool> condition)
		{
			if (!condition(element))
				return;

			DoForTreeInternal(element.GetChildren(), action, e => condition(e) ? e.GetChildren() : null);
		}

		/// <summary>
		/// getChildren is applied to the root as well.
		/// </summary>
		public static void DoForTree(this TextElement element, Action<TextElement> action, Func<TextElement, IEnumerable> getChildren)
		{
			DoForTreeInternal(getChildren(element), action, getChildren);
		}

		/// <summary>
		/// Descendants are flagged Destroying before the collection is emptied, so the flag is
		/// already set when they leave the tree. The element must have a child collection: for a
		/// leaf, GetChildren gives null and the Clear call on it throws.
		/// </summary>
		public static void Clear(this TextElement element)
		{
			element.DoForTree(te =>
			{
				var cli = te as CustomListItem;
				if (cli != null)
					cli.Destroying = true;

				var sc = te as SmallCaps;
				if (sc != null)
					sc.Destroying = true;
			});

			var blocks = element.GetChildren();
			blocks.Clear();
		}

		/// <summary>
		/// Handles inlines and blocks only; other TextElements, such as list items or table rows,
		/// are left in place.
		/// </summary>
		public static void Remove(this TextElement element)
		{
			var inline = element as Inline;
			if (inline != null)
				inline.RemoveFromParent();

			var block = element as Block;
			if (block != null)
				block.RemoveFromParent();
		}

		/// <summary>
		/// Clears first, so the element holds only the deserialized content; returns the
		/// deserializer's result.
		/// </summary>
		public static bool LoadXdml(this TextElement element, string xaml)
		{
			element.Clear();
			return XdmlDeserializer.DeserializeObjects(element, xaml);
		}

		public static bool LoadXdmlPackage(this TextElement element, XdmlPackage package)
		{
			element.Clear();
			return XdmlDeserializer.DeserializeObjects(element, package);
		}

		public static string SaveXdml(this TextElement element)
		{
			using (var stream = new MemoryStream())
			{
				var writer = new XdmlSerializer(stream);
				XdmlPackage package;
				writer.Write(element, out package);
				return package.GetXaml();
			}
		}

		/// <summary>
		/// The MemoryStream is left open here, whereas SaveXdml disposes its stream after reading
		/// the XAML.
		/// </summary>
		public static XdmlPackage SaveXdmlPackage(this TextElement element)
		{
			var writer = new XdmlSerializer(new MemoryStream());
			XdmlPackage package;
			writer.Write(element, out package);
			return package;
		}

        public static string SaveXaml(this TextElement textElement)
        {
            return new TextRange(textElement.ContentStart, textElement.ContentEnd).SaveXaml();
        }

        #endregion Tree

		#region TextRange

		public static bool LoadXdmlPackage(this TextRange range, XdmlPackage package)
		{
			return true;
		}

		/// <summary>
		/// Saves with TextElements preserved, decodes the bytes as UTF-8, and then has XamlParser
		/// strip the header and footer.
		/// </summary>
		public static string SaveXaml(this TextRange textRange)
		{
			string xaml;
			using (var stream = new MemoryStream())
			{
				textRange.Save(stream, DataFormats.Xaml, true);
				xaml = Encoding.UTF8.GetString(stream.ToArray());
			}

			xaml = RENVATRA.Xml.XamlParser.RemoveHeaderAndFooter(xaml);
			return xaml;
		}

        #endregion TextRange

		#region FlowDocument

		/// <summary>
		/// Works like TextElement.Clear, but the walk starts at the top-level blocks, which are
		/// flagged as well.
		/// </summary>
		public static void Clear(this FlowDocument document)
		{
			document.Blocks.DoForTree(te =>
			{
				var cli = te as CustomListItem;
				if (cli != null)
					cli.Destroying = true;

				var sc = te as SmallCaps;
				if (sc != null)
					sc.Destroying = true;
			});

			document.Blocks.Clear();
		}
		/// <summary>
		/// Returns true whatever DeserializeObjects reports.
		/// </summary>
		public static bool LoadXdml(this FlowDocument document, string xaml)
		{
			document.Clear();
			XdmlDeserializer.DeserializeObjects(document, xaml);
			return true;
		}

		public static bool LoadXdmlPackage(this FlowDocument document, XdmlPackage package)
		{
			document.Clear();
			XdmlDeserializer.DeserializeObjects(document, package);
			return true;
		}

		public static string SaveXdml(this FlowDocument document)
		{
			using (var stream = new MemoryStream())
			{
				var writer = new XdmlSerializer(stream);
				XdmlPackage package;
				writer.Write(document, out package);
				return package.GetXaml();
			}
		}

		public static XdmlPackage SaveXdmlPackage(this FlowDocument document)
		{
			var writer = new XdmlSerializer(new MemoryStream());
			XdmlPackage package;
			writer.Write(document, out package);
			return package;
		}
        
        public static string SaveXaml(this FlowDocument flowDocument)
        {
            return new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd).SaveXaml();
        }

        internal static bool _editContentIfError = true;

		private static readonly Uri TEMP_PACKAGE_URI = new Uri("pack://temp.xps");
		private const string TEMP_PACKAGE_PATH = "pack://temp.xps";
		private const string ERROR_MESSAGE = "Error in XAML";
		private const bool isXamlPackageReadOnly = false;

		public static bool Print(this FlowDocument flowDocument)
		{
			return flowDocument.Print(true, null);
		}

		public static bool Print(this FlowDocument flowDocument, bool showPrintPreview)
		{
			return flowDocument.Print(showPrintPreview, null);
		}

		/// <summary>
		/// Returns false if the dialog is cancelled. Otherwise it widens the document's PagePadding
		/// to at least the printer's unprintable margins and sets ColumnWidth to infinity; both
		/// changes stay on the document. It then renders to an in-memory XPS package and prints the
		/// fixed pages read back from it, optionally wrapped to draw a header.
		/// </summary>
		public static bool Print(this FlowDocument flowDocument, bool showPrintPreview, string header)
		{
			Package package = null;
			XpsDocument xpsDocument = null;
			try
			{
				var dialog = new System.Windows.Controls.PrintDialog();
				if (!(dialog.ShowDialog() ?? false))
					return false;

				var pageCaps = dialog.PrintQueue.GetPrintCapabilities();
				var imageableArea = pageCaps.PageImageableArea;
				var pageSize = dialog.PrintTicket.PageMediaSize;
				var pagePadding = flowDocument.PagePadding;
				// Each side takes the larger of the document padding and the printer's unprintable
				// strip. Example: page width 816, OriginWidth 24 and ExtentWidth 768 give a right
				// strip of 816-(24+768)=24, so Right becomes at least 24.
				pagePadding.Left = Math.Max(pagePadding.Left, imageableArea.OriginWidth);
				pagePadding.Top = Math.Max(pagePadding.Top, imageableArea.OriginHeight);
				pagePadding.Right = Math.Max(pagePadding.Right, pageSize.Width.Value - (imageableArea.OriginWidth+imageableArea.ExtentWidth));
				pagePadding.Bottom = Math.Max(pagePadding.Bottom, pageSize.Height.Value - (imageableArea.OriginHeight+imageableArea.ExtentHeight));
				flowDocument.PagePadding = pagePadding;

				// Speed bug fix ?
                flowDocument.ColumnWidth = Double.PositiveInfinity;

				package = Package.Open(new MemoryStream(), FileMode.Create, FileAccess.ReadWrite);
				// The package must be registered under this URI before XpsDocument opens it by the
				// same path.
				PackageStore.AddPackage(TEMP_PACKAGE_URI, package);
				xpsDocument = new XpsDocument(package, System.IO.Packaging.CompressionOption.Normal, TEMP_PACKAGE_PATH);
				var writer = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
				writer.Write(((IDocumentPaginatorSource)flowDocument).DocumentPaginator);

				// Writing to XPS fixes the layout into pages, and printing uses the
				// FixedDocumentSequence read back from the package.
				DocumentPaginator paginator = xpsDocument.GetFixedDocumentSequence().DocumentPaginator;

				if (!String.IsNullOrEmpty(header))
					paginator = new DocumentPaginatorPlusHeader(paginator, new Size(pageSize.Width.Value, pageSize.Height.Value), header);

				dialog.PrintDocument(paginator, "Xps Document");
			}
			finally
			{
				// The finally block also runs when the dialog is cancelled, in which case the
				// document and package are still null.
				if (xpsDocument != null)
					xpsDocument.Close();
				if (package != null)
					package.Close();
				PackageStore.RemovePackage(TEMP_PACKAGE_URI);
			}

			return true;
		}

		/// <summary>
		/// The writer is chosen by lower-cased extension: .docx, .rtf or .doc, .htm or .html, .txt;
		/// any other extension returns false. Errors are reported to the user and return false. The
		/// cursor is reset in every case.
		/// </summary>
		public static bool Save(this FlowDocument flowDocument, string fileName, PrintTextStylesheet stylesheet, PaperSettings paperSettings, DocumentInfo documentInfo)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			var extension = Path.GetExtension(fileName).ToLower();

			// The existing file is replaced only once the new content has been written in full.
			string tempFileName = Path.GetTempFileName();

			Stream stream = null;
			IFlowDocumentSerializer writer = null;
			try
			{
				Mouse.SetCursor(Cursors.Wait);
				// The temp file is created before the extension is checked, so an unsupported
				// extension still passes through finally, which deletes the file and resets the
				// cursor.
				stream = File.Create(tempFileName);
				if (extension.Equals(".docx"))
					writer = new DocxSerializer(stream);
				else if (extension.Equals(".rtf") || extension.Equals(".doc"))
					writer = new RtfSerializer(stream);
				else if (extension.Equals(".htm") || extension.Equals(".html"))
					writer = new HtmlSerializer(stream, fileName);
				else if (extension.Equals(".txt"))
					writer = new UnicodeTxtSerializer(stream);
				else
					return false;

				writer.WriteDocument(flowDocument, stylesheet, paperSettings, documentInfo);
				// The stream is closed before the copy so that all bytes are flushed and the file
				// is released; the second Close in finally does nothing more.
				stream.Close();
				// Overwrite is true, so an existing target file is replaced.
				File.Copy(tempFileName, fileName, true);
			}
			catch (Exception e)
			{
				AppUtilities.ReportException(RENVATRA.Dialogs.ReportExceptionButtons.Continue, e);
				return false;
			}
			finally
			{
				if (stream != null)
					stream.Close();
				// The temp file is deleted whether the save succeeded or failed.
				File.Delete(tempFileName);
				Mouse.SetCursor(null);
			}

			return true;
		}

		/// <summary>
		/// The caller supplies the writer, and with it the stream that the text is read back from.
		/// </summary>
		public static string SerializeFlowDocument(this FlowDocument document, IFlowDocumentSerializer writer, PrintTextStylesheet stylesheet, PaperSettings paperSettings,
			DocumentInfo documentInfo)
		{
			writer.WriteDocument(document, stylesheet, paperSettings, documentInfo);
			return 
				writer.Stream.ReadAllText();
		}

		/// <summary>
		/// A new element of the same type with the element's locally set values; its content
		/// (inlines or blocks) is not copied.
		/// </summary>
		public static TextElement Clone(this TextElement element)
		{
			// Requires a public parameterless constructor on the element's type. Read-only
			// properties are skipped because SetValue throws on them.
			var result = (TextElement)Activator.CreateInstance(element.GetType());
			foreach (var prop in element.GetLocalProperties())
				if (!prop.Property.ReadOnly)
					result.SetValue(prop.Property, prop.Value);
			return result;
		}

		/// <summary>
		/// Copies local values and adds implicit styles that zero margins and padding for
		/// TableCell, Table, Paragraph and Figure, with figures anchored to the right of the page.
		/// The content is then copied by a XamlPackage round trip.
		/// </summary>
		public static FlowDocument Clone(this FlowDocument flowDocument)
		{
			var result = new FlowDocument();

			// Flow document Local Values
			var props = flowDocument.GetLocalProperties();
			foreach (var prop in props)
				result.SetValue(prop.Property, prop.Value);

			// Resources
			var styleTableCell = new Style(typeof(TableCell));
			styleTableCell.Setters.Add(new Setter(TableCell.PaddingProperty, new Thickness(0)));
			result.Resources.Add(typeof(TableCell), styleTableCell);

			var styleTable = new Style(typeof(Table));
			styleTable.Setters.Add(new Setter(Table.MarginProperty, new Thickness(0)));
			styleTable.Setters.Add(new Setter(Table.PaddingProperty, new Thickness(0)));
			result.Resources.Add(typeof(Table), styleTable);

			var styleParagraph = new Style(typeof(Paragraph));
			styleParagraph.Setters.Add(new Setter(Table.MarginProperty, new Thickness(0)));
			styleParagraph.Setters.Add(new Setter(Table.PaddingProperty, new Thickness(0)));
			result.Resources.Add(typeof(Paragraph), styleParagraph);

			var styleFigure = new Style(typeof(Figure));
			styleFigure.Setters.Add(new Setter(Figure.MarginProperty, new Thickness(0)));
			styleFigure.Setters.Add(new Setter(Figure.PaddingProperty, new Thickness(0)));
			styleFigure.Setters.Add(new Setter(Figure.HorizontalAnchorProperty, FigureHorizontalAnchor.PageRight));
			result.Resources.Add(typeof(Figure), styleFigure);

			// Content
			MemoryStream buffer = new MemoryStream();
			var source = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
			// The XamlPackage format carries embedded images along with the XAML. The buffer is
			// rewound so that Load reads from the start.
			source.Save(buffer, DataFormats.XamlPackage);
			buffer.Position = 0;

			var target = new TextRange(result.ContentStart, result.ContentEnd);
			target.Load(buffer, DataFormats.XamlPackage);

			return result;
		}

		/// <summary>
		/// Adds implicit styles that set RenderMode to Indentation. Resources.Add throws if the
		/// document already holds a style under either type key, so this runs once per document.
		/// </summary>
		public static void AddRenderCustomListItemWithIndentationStyle(this FlowDocument document)
		{
			Style cliStyle = new Style(typeof(CustomListItem));
			cliStyle.Setters.Add(new Setter(CustomListItem.RenderModeProperty, ResponsorialRenderMode.Indentation));
			document.Resources.Add(typeof(CustomListItem), cliStyle);
			cliStyle = new Style(typeof(Responsorial));
			cliStyle.Setters.Add(new Setter(CustomListItem.RenderModeProperty, ResponsorialRenderMode.Indentation));
			document.Resources.Add(typeof(Responsorial), cliStyle);
		}

		public static void RenderCustomListItemWithIndentationStyle(this FlowDocument document)
		{
			var customListItems = new List<CustomListItem>();
			// Items are collected in one walk and changed afterwards, so any tree changes made by
			// ForceOnLoadInitialization cannot affect the traversal.
			document.Blocks.DoForTree(element =>
			{
				var cli = element as CustomListItem;
				if (cli != null)
					customListItems.Add(cli);
			});

			foreach (var item in customListItems)
			{
				item.RenderMode = ResponsorialRenderMode.Indentation;
				item.ForceOnLoadInitialization();
			}
		}

		public static void RenderCustomListItemWithIndentationStyle(this Section section)
		{
			var customListItems = new List<CustomListItem>();
			section.Blocks.DoForTree(element =>
			{
				var cli = element as CustomListItem;
				if (cli != null)
					customListItems.Add(cli);
			});

			foreach (var item in customListItems)
			{
				item.RenderMode = ResponsorialRenderMode.Indentation;
				item.ForceOnLoadInitialization();
			}
		}

		/// <summary>
		/// Returns blocks of type T that overlap the range and descends only into Sections, so
		/// blocks inside lists or tables are not found.
		/// </summary>
		public static List<T> GetSelectedBlocks<T>(this FlowDocument document, TextPointer tpStart, TextPointer tpEnd) where T : Block
		{
			List<T> result = new List<T>();
			GetSelectedBlocksRecursive<T>(tpStart, tpEnd, document.Blocks, result);
			return result;
		}

		static void GetSelectedBlocksRecursive<T>(TextPointer tpStart, TextPointer tpEnd, BlockCollection blocks, List<T> selectedBlocks) where T : Block
		{
			for (Block block = blocks.FirstBlock; block != null; block = block.NextBlock)
			{
				// The comparisons are strict: a block that ends exactly at tpStart or starts
				// exactly at tpEnd is excluded. An empty selection inside a block still matches
				// it. A matching Section is added and is also searched.
				if (block is T && block.ElementEnd.CompareTo(tpStart) > 0 && block.ElementStart.CompareTo(tpEnd) < 0) // inside text selection?
					selectedBlocks.Add((T)block);
				
				if (block is Section)
					GetSelectedBlocksRecursive<T>(tpStart, tpEnd, ((Section)block).Blocks, selectedBlocks);
			}
		}

		#endregion FlowDocument
	}
}
