using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows;
using RENVATRA.Documents;
using System.IO;
using System.Windows.Input;
using System.Windows.Threading;

namespace RENVATRA.Controls
{
   /// <summary>
   /// Control style is defined in Resources/Editors.xaml
   /// </summary>
   public class XdmlEditor : RichTextBox
   {
      static XdmlEditor()
      {
         // Without this override the control would keep the default RichTextBox style instead of
         // its own.
         DefaultStyleKeyProperty.OverrideMetadata(typeof(XdmlEditor), new FrameworkPropertyMetadata(typeof(XdmlEditor)));
      }

      /// <summary>
      /// Occurs when NormalizePaste method is invoked
      /// </summary>
      public event NormalizePasteEventHandler NormalizePaste;

      private bool isDirty;


      /// <summary>
      /// Create an instance of XdmlEditor
      /// </summary>
      public XdmlEditor()
      {
         // paste & copy handlers
         DataObject.AddPastingHandler(this, new DataObjectPastingEventHandler(OnPasting));
         // The pasting handler cancels the built-in paste and inserts the content itself.
         DataObject.AddCopyingHandler(this, new DataObjectCopyingEventHandler(OnCopying));
      }

      /// <summary>
      /// Gets the document to be rendered in this editor
      /// </summary>
      public new FlowDocument Document
      {
         get { return base.Document; }
         set { base.Document = value; }
      }

      /// <summary>
      /// Gets or sets a bool value indicating spellcheck status
      /// </summary>
      public bool IsSpellCheckEnabled
      {
         get { return (bool)GetValue(SpellCheck.IsEnabledProperty); }
         set { SetValue(SpellCheck.IsEnabledProperty, value); }
      }

      /// <summary>
      /// Property accessor for SaveXdml and LoadXaml
      /// </summary>
      public string Xaml
      {
         // Reading this property calls SaveXdml, so any read also clears IsDirty.
         get { return SaveXdml(); }
         set { LoadXdml(value); }
      }


      /// <summary>
      /// Loads the content of this XdmlEditor from Xdml
      /// </summary>
      /// <param name="xaml">The Xdml to load</param>
      public void LoadXdml(string xaml)
      {
         Document.LoadXdml(xaml);
         // Undo history is cleared so undo cannot step back into the previous content. The flag is
         // cleared last because the load itself changes the text, and OnTextChanged sets it.
         this.ClearUndoHistory();
         isDirty = false;
      }

      /// <summary>
      /// Loads the content of this XdmlEditor from a specifed Xdml package
      /// </summary>
      /// <param name="package">The specified Xdml package</param>
      public void LoadXdmlPackage(XdmlPackage package)
      {
         Document.LoadXdmlPackage(package);
         this.ClearUndoHistory();
         isDirty = false;
      }

      /// <summary>
      /// Clear the content of this XdmlEditor
      /// </summary>
      public void Clear()
      {
         Document.Clear();
         this.ClearUndoHistory();
         isDirty = false;
      }

      /// <summary>
      /// Get the xaml of the content from this XdmlEditor control
      /// </summary>
      /// <returns>The xaml generated</returns>
      public string SaveXdml()
      {
         // The editor counts as clean once serialized, even if the caller discards the result.
         isDirty = false;
         return Document.SaveXdml();
      }

      /// <summary>
      /// Creates an Xdml package, from the content of this XdmlEditor
      /// </summary>
      /// <returns>An Xdml package</returns>
      public XdmlPackage SaveXdmlPackage()
      {
         isDirty = false;
         return Document.SaveXdmlPackage();
      }

      /// <summary>
      /// Gets collection of blocks that are at least partially within the runs
      /// to which the current selection of text extends.
      /// </summary>
      /// <typeparam name="T">Block type to get</typeparam>
      /// <returns>All blocks with sections in current selection</returns>
      public List<T> GetSelectedBlocks<T>() where T : Block
      {
         return Document.GetSelectedBlocks<T>(Selection.Start, Selection.End);
      }

      /// <summary>
      /// Determines the inline object and collection at the requested text pointer
      /// </summary>
      /// <param name="textPointer">The text pointer to examine</param>
      /// <param name="inlines">The collection of Inines</param>
      /// <param name="inlineBefore">The Inline before</param>
      public void GetInlineInsertionPoint(TextPointer textPointer, out InlineCollection inlines, out Inline inlineBefore)
      {
         // A pointer outside any paragraph gets a new empty paragraph appended at the end of the
         // document. The insertion point is then in that paragraph, not at the pointer.
         Paragraph parentParagraph = textPointer.Paragraph;
         if (parentParagraph == null)
         {
            // there are no blocks 
            parentParagraph = new Paragraph();
            Document.Blocks.Add(parentParagraph);
         }

         inlines = parentParagraph.Inlines;
         if (parentParagraph.Inlines.Count == 0)
         {
            // there is a block but it has no inlines
            // set the inine collection
            inlineBefore = null;
            return;
         }

         // there are inlines, find the one that we need
         Inline insideInline = null;
         Inline beforeInline = null;
         for (Inline inline = inlines.FirstInline; inline != null; inline = inline.NextInline)
         {
            // Ends as the last top-level inline that ends at or before the pointer.
            if (inline.ContentEnd.CompareTo(textPointer) <= 0)
            {
               beforeInline = inline;
            }

            // Strict comparisons mean a pointer exactly on an inline boundary counts as between
            // inlines, so no split happens.
            if (inline.ContentStart.CompareTo(textPointer) < 0 && inline.ContentEnd.CompareTo(textPointer) > 0)
            {
               insideInline = inline;
               break;
            }
         }

         // check if we need to split the inline
         if (insideInline == null)
         {
            // not splitting inline, set the collection        
            if (beforeInline == null)
            {
               inlineBefore = null;
               return;
            }
            else
            {
               inlines = beforeInline.SiblingInlines;
               inlineBefore = beforeInline;
               return;
            }
         }

         // we need to split the inline at the level that holds the pointer
         Run run = textPointer.Parent as Run;
         if (run == null)
         {
            // the pointer sits between child inlines of a span, no text needs to be split
            inlines = ((Span)textPointer.Parent).Inlines;
            inlineBefore = textPointer.GetAdjacentElement(LogicalDirection.Backward) as Inline;
            if (inlineBefore == textPointer.Parent)
            {
               inlineBefore = null;
            }
            return;
         }

         // get the portion of the inline after the break
         string remaining = textPointer.GetTextInRun(LogicalDirection.Forward);
         // remove the portion of the run that will become a new inline
         textPointer.DeleteTextInRun(textPointer.GetTextRunLength(LogicalDirection.Forward));

         // set the inline collection
         inlines = run.SiblingInlines;
         inlineBefore = run;

         // add the remaining text to a new inline, with the run's own formatting
         Run tail = new Run(remaining);
         LocalValueEnumerator values = run.GetLocalValueEnumerator();
         while (values.MoveNext())
            if (!values.Current.Property.ReadOnly && values.Current.Property != Run.TextProperty)
               tail.SetValue(values.Current.Property, values.Current.Value);
         inlines.InsertAfter(inlineBefore, tail);
      }

      /// <summary>
      /// Determines the block collection and the block before the requested text pointer
      /// </summary>
      /// <param name="textPointer">The text pointer to examine</param>
      /// <param name="blocks">The Block Collection we want</param>
      /// <param name="blockBefore">The block before</param>
      public void GetBlockInsertionPoint(TextPointer textPointer, out BlockCollection blocks, out Block blockBefore)
      {
         Paragraph parentParagraph = textPointer.Paragraph;

         // text is not in a block, use the document blocks
         if (parentParagraph == null)
         {
            blocks = this.Document.Blocks;
            blockBefore = null;
            return;
         }

         // set the block collection
         DependencyObject owner = parentParagraph.Parent;
         if (owner is Section)
         {
            blocks = ((Section)owner).Blocks;
         }
         else if (owner is FlowDocument)
         {
            blocks = ((FlowDocument)owner).Blocks;
         }
         else if (owner is TableCell)
         {
            blocks = ((TableCell)owner).Blocks;
         }
         else
         {
            blocks = parentParagraph.SiblingBlocks;
         }

         // set the block before
         if (textPointer.CompareTo(parentParagraph.ContentStart) <= 0)
         {
            blockBefore = parentParagraph.PreviousBlock;
            return;
         }

         if (textPointer.CompareTo(parentParagraph.ContentEnd) >= 0)
         {
            blockBefore = parentParagraph;
            return;
         }

         // text is in the middle of a block
         // split the block
         textPointer.InsertParagraphBreak();
         blockBefore = parentParagraph;
      }

      /// <summary>
      /// Inserts a block/inline element, DEPENDING on type passed
      /// </summary>
      /// <param name="element">Any Element, Inline or Block</param>
      /// <param name="range">XdmlEditor <see cref="System.Windows.Documents.RichTextbox.Selection"/> as <see cref="System.Windows.Documents.TextRange"/></param>
      public void InsertElement(TextElement element, TextRange range)
      {
         // The selection is deleted first, so range.Start is the collapsed point where the element
         // goes.
         range.Text = String.Empty;   // any existing selection is deleted
         if (element is Block)
         {
            BlockCollection blocks;
            Block blockBefore;
            GetBlockInsertionPoint(range.Start, out blocks, out blockBefore);
            blocks.InsertAfter2(blockBefore, (Block)element);
         }
         else if (element is Inline)
         {
            InlineCollection inlines;
            Inline inlineBefore;
            GetInlineInsertionPoint(range.Start, out inlines, out inlineBefore);
            inlines.InsertAfter2(inlineBefore, (Inline)element);
         }
      }

      /// <summary>
      /// Paste event handler, trap pasting to check for plain text or xaml fragment
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void OnPasting(object sender, DataObjectPastingEventArgs e)
      {
         // Cancelled first, so only the normalized content below is ever inserted.
         e.CancelCommand();

         // check if content is plain text or xaml
         XdmlPackage package = null;
         string xaml = null;

         // Formats are tried in order: XamlPackage, then Xaml, then RTF through a hidden
         // RichTextBox.
         string dataFormat = DataFormats.XamlPackage;       // try to paste the XPS package

         if (e.DataObject.GetDataPresent(dataFormat))
         {
            MemoryStream stream = e.DataObject.GetData(dataFormat, true) as MemoryStream;

            package = XdmlPackage.Open(stream, false);
            xaml = package.GetXaml();
         }
         else
         {
            dataFormat = DataFormats.Xaml;
            if (e.DataObject.GetDataPresent(dataFormat))
            {
               package = XdmlPackage.Create();    // paste to it
               xaml = (string)e.DataObject.GetData(dataFormat);
               package.SetXaml(xaml);
            }
            else
            {
               package = e.IsDragDrop ? ConvertRtfToXaml(e.DataObject) : ConvertRtfToXaml();
               xaml = package.GetXaml();
            }
         }

         if (!String.IsNullOrEmpty(xaml))
         {
            NormalizePasteEventArgs arg = new NormalizePasteEventArgs(xaml);

            // This is a plain substring test on the raw xaml. For example, "<TableCell" also
            // matches "<Table".
            if (xaml.Contains("<Table")
                  || xaml.Contains("<Image")
                  || xaml.Contains("<ScalableImage"))
            {
               // Posted asynchronously, so the message appears after the paste has finished
               // instead of blocking it.
               this.Dispatcher.BeginInvokeSafe(
                  () =>
                  {
                     // show an informative warning message...                  
                     MessageBox.Show(
                        String.Format("{0} does not at this time support pasting tables or images.", AppUtilities.AppTitle),
                        AppUtilities.AppTitle,
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                  });

               // Only tables and images are removed. Every other normalization is off, so the
               // pasted formatting is kept.
               arg.ApplyNormalization(new XamlNormalizer()
               {
                  NormalizeBackground = false,
                  NormalizeFontFamily = false,
                  NormalizeFontSize = false,
                  NormalizeFontStyle = false,
                  NormalizeFontWeight = false,
                  NormalizeForeground = false,
                  NormalizeLineHeight = false,
                  NormalizeMargins = false,
                  NormalizeTextAlignment = false,
                  NormalizeTextDecorations = false,
                  NormalizeTextIndent = false,
                  RemoveAnchoredBlocks = false,
                  RemoveHyperlinks = false,
                  RemoveLists = false,
                  RemoveTables = true,
                  RemoveImages = true
               });
            }

            // Subscribers see the xaml after tables and images have been stripped, and can replace
            // it.
            OnNormalizePaste(arg);

            // store the normalized xaml in the xdml package
            package.SetXaml(arg.Xaml);

            TextElement content = RENVATRA.Documents.Serialization.XdmlDeserializer.DeserializeObject(package) as TextElement;

            // Grouping the insertion in one change block makes it a single undo step.
            this.BeginChange();
            {
               // add document to the editor current element
               InsertElement(content, this.Selection);
            }
            this.EndChange();
         }
      }

      /// <summary>
      /// Copy event handler
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void OnCopying(object sender, DataObjectCopyingEventArgs e)
      {
      }

      /// <summary>
      /// Convert the RTF found on the clipboard into XAML
      /// </summary>
      /// <remarks>
      /// WPF clipboard method only returns plain text or XAML fragment, not RTF.  To get around this have to use a
      /// hidden RichTextBox to perform the conversion.
      /// </remarks>
      /// <returns>An Xdml package holding the converted XAML</returns>
      private XdmlPackage ConvertRtfToXaml()
      {
         RichTextBox rtb = new RichTextBox();
         // Paste reads the system clipboard, not the pasting event's data object.
         rtb.Paste();
         TextRange textRange = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
         MemoryStream ms = new MemoryStream();
         textRange.Save(ms, DataFormats.XamlPackage);
         return XdmlPackage.Open(ms, false);
      }

      /// <summary>
      /// Convert the RTF or plain text held by a data object into XAML
      /// </summary>
      /// <param name="data">The data object to read</param>
      /// <returns>An Xdml package holding the converted XAML</returns>
      private XdmlPackage ConvertRtfToXaml(IDataObject data)
      {
         RichTextBox rtb = new RichTextBox();
         TextRange textRange = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
         string rtf = data.GetData(DataFormats.Rtf) as string;
         if (rtf != null)
         {
            textRange.Load(new MemoryStream(System.Text.Encoding.Default.GetBytes(rtf)), DataFormats.Rtf);
         }
         else
         {
            textRange.Text = data.GetData(DataFormats.UnicodeText) as string ?? String.Empty;
         }
         textRange = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
         MemoryStream ms = new MemoryStream();
         textRange.Save(ms, DataFormats.XamlPackage);
         return XdmlPackage.Open(ms, false);
      }

      /// <summary>
      /// Wire up to NormalizePaste event
      /// </summary>
      /// <param name="e">Event data holding the pasted xaml</param>
      protected virtual void OnNormalizePaste(NormalizePasteEventArgs e)
      {
         if (NormalizePaste != null)
         {
            NormalizePaste(this, e);
         }
      }

      /// <summary>
      /// Handles Delete and Return keys pressed inside a list item in a table
      /// </summary>
      protected override void OnPreviewKeyDown(KeyEventArgs e)
      {
         var selection = this.Selection;
         // Applies only when the parent of the selection end is a TableRow inside a
         // CustomListItem. Delete then removes the whole list item.
         if (e.Key == Key.Delete)
         {
            DependencyObject parent = selection.End.Parent;
            if (parent is TableRow)
            {
               RENVATRA.Documents.CustomListItem li = ((TableRow)parent).FindParent<RENVATRA.Documents.CustomListItem>();
               if (li != null)
               {
                  li.RemoveFromParent();
                  e.Handled = true;
               }
            }
         }
         else if (e.Key == Key.Return)
         {
            DependencyObject parent = selection.End.Parent;
            if (parent is TableRow)
            {
               RENVATRA.Documents.CustomListItem li = ((TableRow)parent).FindParent<RENVATRA.Documents.CustomListItem>();
               if (li != null)
               {
                  // Return adds an empty paragraph after the list item and moves the caret into
                  // it. The base method still runs for every key.
                  Paragraph p = new Paragraph();
                  li.SiblingBlocks.InsertAfter(li, p);
                  this.Selection.Select(p.ContentStart, p.ContentStart);
                  e.Handled = true;
               }
            }
         }

         base.OnPreviewKeyDown(e);
      }

      /// <summary>
      /// Handle null pointer bug when field with this editor gets focus
      /// </summary>
      /// <remarKs>
      /// This bug occurs when you tab through a large series of XdmlEditors.  When the field you tab to is one that was never visited and
      /// no mouse entry by the user, it tends to blow up in the xaml that hides a method by another name in the RichTextBox "late" member
      /// that is trying to create itself.  So we just wrap the base method with a try/catch.
      /// </remarKs>
      /// <param name="e">Event args</param>
      protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
      {
         try
         {
            base.OnGotKeyboardFocus(e);
         }
         catch (NullReferenceException)
         {
            // Recovery after the null reference: this reads private fields of the text editor by
            // reflection, then refreshes the caret and highlight on its selection.
            object textEditor = typeof(System.Windows.Controls.Primitives.TextBoxBase).InvokeMember("_textEditor",
            System.Reflection.BindingFlags.NonPublic |
            System.Reflection.BindingFlags.Instance |
            System.Reflection.BindingFlags.GetField,
            null,
            this,
            null);

            object selection = textEditor.GetType().InvokeMember("_selection",
            System.Reflection.BindingFlags.NonPublic |
            System.Reflection.BindingFlags.Instance |
            System.Reflection.BindingFlags.GetField,
            null,
            textEditor,
            null);

            // The assembly-qualified name pins PresentationFramework 3.0.0.0. If Type.GetType
            // cannot resolve it, it returns null and the next call throws inside this catch.
            Type type = Type.GetType("System.Windows.Documents.ITextSelection, PresentationFramework, Version=3.0.0.0, "
            + "Culture=neutral, PublicKeyToken=31bf3856ad364e35");

            type.InvokeMember("RefreshCaret",
               System.Reflection.BindingFlags.Instance |
               System.Reflection.BindingFlags.Public |
               System.Reflection.BindingFlags.InvokeMethod,
               null, selection, null);

            type.InvokeMember("UpdateCaretAndHighlight",
               System.Reflection.BindingFlags.Instance |
               System.Reflection.BindingFlags.Public |
               System.Reflection.BindingFlags.InvokeMethod,
               null, selection, null);
         }
      }

      /// <summary>
      /// Determines whether the document has been modified
      /// </summary>
      /// <remarks>
      /// Not persisted into infrastructure between calls to SaveXdml, LoadXdml, or LoadXdmlPackage,
      /// as editor may be closed or reset for separate detail elements.
      /// </remarks>
      /// <param name="e"></param>
      protected override void OnTextChanged(TextChangedEventArgs e)
      {
         base.OnTextChanged(e);
         // Every change marks the editor dirty, including programmatic ones. The load and clear
         // methods reset the flag after making their change.
         isDirty = true;
      }

      /// <summary>
      /// Gets a value indicating whether the document associated with the control has been modified
      /// </summary>
      public bool IsDirty
      {
         get { return this.isDirty; }
      }
   }


   /// <summary>
   /// Describes arguments for event XdmlEditor.NormalizePaste
   /// </summary>
   public class NormalizePasteEventArgs : EventArgs
   {
      /// <summary>
      /// Create an instance of NormalizePasteEventArgs
      /// </summary>
      /// <param name="xaml"></param>
      public NormalizePasteEventArgs(string xaml)
      {
         this.Xaml = xaml;
      }

      /// <summary>
      /// Gets or sets the Xaml for pasted content
      /// </summary>
      public string Xaml { get; set; }

      /// <summary>
      /// Apply normalization
      /// </summary>
      /// <param name="normalizer"></param>
      public void ApplyNormalization(XamlNormalizer normalizer)
      {
         // Replaces the xaml with the translated result, so any later subscriber sees the
         // translated xaml.
         this.Xaml = normalizer.Translate(this.Xaml);
      }
   }
}
