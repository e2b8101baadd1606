/*
 * A WPF user control that puts a toolbar around the rich-text `editor`, for inserting images
 * (optionally sliced first), wrapping paragraphs in responsorial blocks, inserting a symbol,
 * indenting blocks, and undo/redo. Document content passes through `editor`'s LoadXdml/SaveXdml,
 * so the Xaml property serializes fresh on every read and reloads on every write. Selection
 * changes in the editor update the indent slider and the clear-responsorial button. Slider moves
 * then write margins back to the selected blocks, and the `ignoreSlideValueChanged` flag keeps
 * these two handlers from feeding each other. Pasted content is rewritten so that lines starting
 * with a pastor or people prefix become responsorial wrappers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Documents;
using RENVATRA.Imaging;
using RENVATRA.Xml;
using LANROTOR.Data;
using LANROTOR.Dialogs;
using LANROTOR.Documents;

namespace LANROTOR.Controls
{
    public partial class TooledXamlEditor : UserControl, ICanHasChanges
    {
        /// <summary>
        /// The setter only touches btnAddImage when the value changes, so the button's initial
        /// visibility has to agree with this default of true.
        /// </summary>
        private bool allowsImages = true;

        #region Construction
        public TooledXamlEditor()
        {
            InitializeComponent();

            // Add other after pastor and people.
            miOtherResponsorial = new MenuItem();
            miOtherResponsorial.Header = "Other...";
            miOtherResponsorial.IsCheckable = false;
            miOtherResponsorial.Click += miOtherResponsorial_Click;
            btnAddResonsorial.DropDownItems.Add(miOtherResponsorial);
            // "Other..." is appended after the existing drop-down items, so it is always last.
            // Selecting index 0 gives the main button a default, because btnAddResonsorial_Click
            // does nothing while SelectedItem is null.
            btnAddResonsorial.SelectedItem = (MenuItem)btnAddResonsorial.DropDownItems[0];  // The first item is pastor...
        }
        #endregion

        #region Properties
        public bool AllowsImages
        {
            get
            {
                return this.allowsImages;
            }

            set
            {
                if (this.allowsImages != value)
                {
                    this.allowsImages = value;

                    if (value)
                        this.btnAddImage.Visibility = Visibility.Visible;
                    else
                        this.btnAddImage.Visibility = Visibility.Collapsed;
                }
            }
        }

        public bool IsDirty
        {
            get
            {
                return this.editor.IsDirty;
            }
        }

        private bool isReadOnly;
        /// <summary>
        /// Read-only mode is pushed to the editor and slider and hides the whole button panel,
        /// rather than disabling buttons one by one.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return this.isReadOnly;
            }

            set
            {
                if (this.isReadOnly != value)
                {
                    this.isReadOnly = value;
                    this.editor.IsReadOnly = value;
                    this.slider.IsReadOnly = value;
                    this.panelButtons.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }

        public bool ShowResponsorialOptions
        {
            get
            {
                return this.panelResponsorialOptions.Visibility == Visibility.Visible;
            }

            set
            {
                this.panelResponsorialOptions.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Nothing is cached: every get runs a full SaveXdml and every set replaces the editor
        /// content.
        /// </summary>
        public string Xaml
        {
            get
            {
                return this.SaveXdml();
            }

            set
            {
                this.LoadXdml(value);
            }
        }

        /// <summary>
        /// Satisfies ICanHasChanges by reporting the editor's own dirty flag.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                return this.IsDirty;
            }
        }
        #endregion

        #region Methods
        public void LoadXdml(string xaml)
        {
            this.editor.LoadXdml(xaml);
        }

        public void LoadXdmlPackage(XdmlPackage xamlPackage)
        {
            this.editor.LoadXdmlPackage(xamlPackage);
        }

        public void Clear()
        {
            this.editor.Clear();
        }

        public string SaveXdml()
        {
            return this.editor.SaveXdml();
        }

        public XdmlPackage SaveXdmlPackage()
        {
            return this.editor.SaveXdmlPackage();
        }

        public void InsertImage(IEnumerable<BitmapSource> bitmaps)
        {
            // The position is taken before the selection is deleted. WPF TextPointers stay
            // anchored through edits, so afterwards it marks the spot the deleted text occupied.
            TextPointer pos = this.editor.Selection.End;

            // If we have a selection, delete it.
            if (this.editor.Selection.Start.CompareTo(this.editor.Selection.End) != 0)
                EditingCommands.Delete.Execute(null, this.editor);

            InlineUIContainer lastInsertedItemContainer = null;
            InlineCollection collection;
            Inline insertAfter;
            Inline firstInlineAdded = null;
            // A null insertAfter means the images go at the start of `collection`. Each new
            // container becomes the next insertAfter, so the images keep their input order: with
            // three bitmaps and a non-empty collection, the first goes before FirstInline, the
            // second after the first, and the third after the second.
            this.editor.GetInlineInsertionPoint(pos, out collection, out insertAfter);
            foreach (BitmapSource bitmap in bitmaps)
            {
                lastInsertedItemContainer = GetInlineUIContainer(bitmap);

                if (insertAfter == null)
                {
                    if (collection.Count == 0)
                        collection.Add(lastInsertedItemContainer);
                    else
                        collection.InsertBefore(collection.FirstInline, lastInsertedItemContainer);
                }
                else
                {
                    collection.InsertAfter(insertAfter, lastInsertedItemContainer);
                }
                insertAfter = lastInsertedItemContainer;

                if (firstInlineAdded == null)
                {
                    firstInlineAdded = lastInsertedItemContainer;
                }
            }

            // With an empty sequence the selection is still deleted, but nothing is selected or
            // focused.
            if (firstInlineAdded != null)
            {
                this.editor.Selection.Select(firstInlineAdded.ContentStart, lastInsertedItemContainer.ContentEnd);
                this.editor.Focus();
            }
        }

        private InlineUIContainer GetInlineUIContainer(BitmapSource bitmap)
        {
            // BitmapSource.Width and Height are in 96-DPI device-independent units, so a
            // 400-pixel-wide bitmap at 192 DPI is shown 200 units wide.
            return new InlineUIContainer(new Image()
            {
                Source = bitmap,
                Width = bitmap.Width,
                Height = bitmap.Height,
                Stretch = Stretch.Uniform
            });
        }

        public void InsertImage(BitmapImage bitmap, bool doSlice)
        {
            try
            {
                BitmapSource[] results;
                // Slicing shows the wizard, and cancelling it returns without inserting anything.
                // Otherwise each slice's bitmap becomes one inline image, in slice order.
                if (doSlice)
                {
                    SliceImageWizard wizard = new SliceImageWizard(bitmap);
                    if (wizard.ShowDialog() != true)
                        return;

                    MusicSliceCollection slices = wizard.MusicSlices;
                    results = new BitmapSource[slices.Count];
                    for (int i = 0; i < slices.Count; i++)
                    {
                        results[i] = slices[i].Bitmap;
                    }
                }
                else
                {
                    results = new BitmapSource[] { bitmap };
                }

                InsertImage(results);
            }
            catch (Exception ex)
            {
                // This also catches failures from the insertion itself, so callers such as
                // btnAddImage_Click only see errors thrown before this method runs.
                MessageBox.Show(ex.Message, "Error Processing Image", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region Event Handling
        #region Responsorial
        private void btnClearResponsorial_Click(object sender, RoutedEventArgs e)
        {
            // BeginChange/EndChange group the unwrapping into a single undo unit.
            this.editor.BeginChange();
            RemoveResponsorials();
            this.editor.EndChange();
            this.editor.Focus();
        }

        MenuItem miOtherResponsorial;
        private void miOtherResponsorial_Click(object sender, RoutedEventArgs e)
        {
            ResponsorialDialog d = new ResponsorialDialog();
            if (d.ShowDialog() != true)
                return;

            AddResponsorial(d.Responsorial);
        }

        private void btnAddResonsorial_BeforeItemSelected(object sender, BeforeItemSelectedEventArgs e)
        {
            // Cancelling keeps the previously selected responsorial on the split button;
            // "Other..." does its work in its own Click handler through the dialog.
            if (e.NewItem == this.miOtherResponsorial)
                e.Cancel = true;
        }

        private void btnAddResonsorial_Click(object sender, RoutedEventArgs e)
        {
            MenuItem selectedItem = this.btnAddResonsorial.SelectedItem;
            if (selectedItem == null)
                return;

            TextBlock responsorialHeader = selectedItem.Header as TextBlock;
            if (responsorialHeader == null)
                return;

            // The icon and text are copied from the ResponsorialSpan that is the first inline of
            // the menu item's TextBlock header. Headers of any other shape are ignored.
            ResponsorialSpan sampleResponsorial = responsorialHeader.Inlines.FirstInline as ResponsorialSpan;
            if(sampleResponsorial == null)
                return;

            Responsorial responsorial = new Responsorial(false);
            responsorial.Icon = sampleResponsorial.Icon;
            responsorial.Text = sampleResponsorial.Text;

            AddResponsorial(responsorial);
        }

        private void AddResponsorial(Responsorial responsorial)
        {
            this.editor.BeginChange();

            // Unwrapping first means any responsorials in the selection are dissolved, and their
            // blocks become selected, before the new wrapper is built, so responsorials do not
            // nest.
            RemoveResponsorials();

            List<Paragraph> selectedBlocks = GetSelectedBlocks<Paragraph>();
            if (selectedBlocks.Count == 0)
            {
                // EndChange must still be called here to balance BeginChange before the early
                // return.
                this.editor.EndChange();
                return;
            }

            // The first paragraph's parent may be the FlowDocument, a Section, a ListItem or a
            // TableCell. Its sibling collection is used whichever it is.
            BlockCollection parentCollection = selectedBlocks[0].SiblingBlocks;
            // The index is read before any paragraph is removed. Removals only happen at or after
            // this index, so it still marks the right slot: for selected paragraphs at indexes 2–4
            // of six blocks, the responsorial lands between the original blocks 1 and 5.
            int insertIndex = parentCollection.IndexOf(selectedBlocks[0]);
            selectedBlocks.Do(p => responsorial.Blocks.Add(p.RemoveFromParent()));
            // Render mode and load initialization are set before the wrapper enters the document,
            // and the new selection spans its VisualBlocks rather than its Blocks.
            responsorial.RenderMode = ResponsorialRenderMode.Text;
            responsorial.ForceOnLoadInitialization();

            parentCollection.Insert(insertIndex, responsorial);
            this.editor.Selection.Select(responsorial.VisualBlocks.FirstBlock.ElementStart, responsorial.VisualBlocks.LastBlock.ElementEnd);

            this.editor.EndChange();
            this.editor.Focus();
        }

        private void RemoveResponsorials()
        {
            // The new selection runs from the first block unwrapped out of the first responsorial
            // to the last block out of the last one. If nothing was unwrapped, the selection is
            // left unchanged.
            TextPointer newSelectionStart = null;
            TextPointer newSelectionEnd = null;

            List<Responsorial> selectedResponsorials = GetSelectedBlocks<Responsorial>();
            for (int i = 0; i < selectedResponsorials.Count; i++)
            {
                TextPointer tempSelectionStart;
                // newSelectionEnd is overwritten on each pass, so an empty last responsorial
                // leaves it null and no new selection is made.
                RemoveResponsorial(selectedResponsorials[i], out tempSelectionStart, out newSelectionEnd);

                if (newSelectionStart == null)
                    newSelectionStart = tempSelectionStart;
            }

            if(newSelectionStart != null && newSelectionEnd != null)
                this.editor.Selection.Select(newSelectionStart, newSelectionEnd);
        }

        private void RemoveResponsorial(Responsorial responsorial, out TextPointer newSelectionStart, out TextPointer newSelectionEnd)
        {
            newSelectionStart = null;
            newSelectionEnd = null;

            // Child blocks are moved out one at a time, each inserted after the previous one,
            // starting right after the responsorial itself. Children A and B end up as
            // responsorial, A, B, and then the emptied responsorial is removed.
            Block sibling = responsorial.Blocks.FirstBlock;
            Block tmpSibling;
            Block siblingPosition = responsorial;
            while (sibling != null)
            {
                // NextBlock is read before the move, because once the block sits in the parent
                // collection its next sibling is no longer the responsorial's next child.
                tmpSibling = sibling.NextBlock;

                responsorial.Blocks.Remove(sibling);
                siblingPosition.SiblingBlocks.InsertAfter(siblingPosition, sibling);

                siblingPosition = sibling;

                if (newSelectionStart == null)
                    newSelectionStart = sibling.ElementStart;
                newSelectionEnd = sibling.ElementEnd;

                sibling = tmpSibling;
            }

            responsorial.SiblingBlocks.Remove(responsorial);
        }
        #endregion

        private List<T> GetSelectedBlocks<T>()
                    where T : Block
        {
            // Every selection-based lookup in this control goes through here, using the editor's
            // current selection bounds.
            return this.editor.Document.GetSelectedBlocks<T>(this.editor.Selection.Start, this.editor.Selection.End);
        }

        #region Insert (Objects)
        private void btnAddImage_Click(object sender, RoutedEventArgs e)
        {
            OpenFileAndSliceDialog dialog = new OpenFileAndSliceDialog();
            dialog.Filter = "Image Files (*. bmp; *.gif; *.jpeg; *.png; *.tiff)|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.tif;*.tiff|All Files (*.*)|*.*";

            // The dialog is shown again after a permission, IO or other load error until the user
            // picks Cancel. Success or a cancelled dialog leaves the loop through the final break.
            while (true)
            {
                BitmapImage bitmap = null;
                try
                {
                    if (dialog.ShowDialog() == true)
                    {
                        // The file is opened and closed straight away so that permission and IO
                        // problems show up as UnauthorizedAccessException or IOException, with
                        // their own messages, before the bitmap load starts.
                        FileStream fileStream = File.OpenRead(dialog.FileName);
                        fileStream.Close();

                        // The wait cursor is cleared in the finally block, so a failed load does
                        // not leave it stuck.
                        Mouse.OverrideCursor = Cursors.Wait;
                        try
                        {
                            bitmap = (BitmapImage)ImageSerializationUtilities.LoadBitmap(dialog.FileName);
                        }
                        finally
                        {
                            Mouse.OverrideCursor = null;
                        }

                        this.InsertImage(bitmap, dialog.SliceImage);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // OK goes back to the file dialog and Cancel ends the loop. The same pattern
                    // holds for the two handlers below.
                    if (MessageBox.Show("You do not have permission to access this file.", "Insert Image", MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.Cancel)
                        break;
                    continue;
                }
                catch (IOException io)
                {
                    if (MessageBox.Show(io.Message, "Insert Image", MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.Cancel)
                        break;
                    continue;
                }
                catch (Exception ex)
                {
                    if (MessageBox.Show(ex.Message, "Insert Image", MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.Cancel)
                        break;
                    continue;
                }
                break;
            }
        }

        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            this.editor.BeginChange();

            TextSelection selection = this.editor.Selection;
            // With no selection, "T " is inserted and the selection then covers it. The range is
            // narrowed to everything before the last character, so only "T" gets the symbol font
            // while the trailing space keeps the surrounding font. The caret then collapses after
            // the space.
            if (selection.IsEmpty)
            {
                selection.Text = "T ";
                TextPointer selectionEnd = selection.End;
                TextPointer selectionStart = selection.End.GetPositionAtOffset(-1);
                selection.Select(selection.Start, selectionStart);
                selection.ApplyPropertyValue(FlowDocument.FontFamilyProperty, new FontFamily("LANROTORSymbol"));
                selection.Select(selectionEnd, selectionEnd);
            }
            else
            {
                // With a selection, the text is replaced by a single "T" in the symbol font and no
                // space is added.
                selection.Text = "T";
                selection.ApplyPropertyValue(FlowDocument.FontFamilyProperty, new FontFamily("LANROTORSymbol"));
            }

            this.editor.EndChange();
            this.editor.Focus();
        }

        private void Button_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null)
                return;

            UIElement content = button.Content as UIElement;
            if (content == null)
                return;

            // Disabled buttons show their content at 30% opacity, because only the content's
            // opacity is changed here.
            content.Opacity = button.IsEnabled ? 1.0 : 0.3;
        }
        #endregion

        private void editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Undo and redo availability is refreshed after every text change, which is the only
            // place these buttons' enabled state is set.
            this.btnUndo.IsEnabled = this.editor.CanUndo;
            this.btnRedo.IsEnabled = this.editor.CanRedo;
        }

        private bool ignoreSlideValueChanged;
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.ignoreSlideValueChanged)
                return;

            // Only the left margin is set; top, right and bottom are forced to 0. A slider value
            // of 40 gives every selected block Thickness(40,0,0,0).
            Thickness newMargin = new Thickness(e.NewValue, 0.0, 0.0, 0.0);
            List<Block> selectedBlocks = GetSelectedBlocks<Block>();
            for (int i = 0; i < selectedBlocks.Count; i++)
            {
                selectedBlocks[i].Margin = newMargin;
            }
        }

        private void editor_SelectionChanged(object sender, RoutedEventArgs e)
        {
            List<Block> selectedBlocks = GetSelectedBlocks<Block>();
            if (selectedBlocks.Count > 0)
            {
                Block selectedBlock = selectedBlocks[0];
                // The slider shows the first selected block's left margin, even when the other
                // blocks differ. The loop only checks whether any selected block is a
                // Responsorial.
                double firstMargin = selectedBlock.Margin.Left;
                bool containsResponsorial = false;
                for (int i = 0; i < selectedBlocks.Count; i++)
                {
                    selectedBlock = selectedBlocks[i];

                    if (selectedBlock is Responsorial)
                        containsResponsorial = true;
                }

                this.slider.ShowSlider = true;
                // The flag stops Slider_ValueChanged from writing this margin back onto every
                // selected block just because the selection moved.
                this.ignoreSlideValueChanged = true;
                this.slider.Value = firstMargin;
                this.ignoreSlideValueChanged = false;
                this.btnClearResponsorial.IsEnabled = containsResponsorial;
            }
            else
            {
                this.slider.ShowSlider = false;
                btnClearResponsorial.IsEnabled = false;
            }
        }
        #endregion

        private void editor_NormalizePaste(object sender, NormalizePasteEventArgs e)
        {
            XamlNormalizer normalizer = new XamlNormalizer();
            // Font weight and font style normalization are switched off before the normalizer is
            // applied to the pasted Xaml.
            normalizer.NormalizeFontWeight = false;
            normalizer.NormalizeFontStyle = false;
            e.ApplyNormalization(normalizer);

            // The normalized Xaml is parsed into a tag tree, responsorials are wrapped in place,
            // and the tree is serialized back. The return value of IdentifyResponsorials is
            // ignored here, so a match with no Paragraph above it is only stripped of its prefix.
            XmlTagCollection tags = XmlParser.GetAllTagsHierarchical(e.Xaml);
            IdentifyResponsorials(tags);
            e.Xaml = tags.ToStringHierarchical();
        }

        private XmlTag IdentifyResponsorials(XmlTagCollection tags)
        {
            // The method searches recursively. A standalone tag whose name starts with "Pastor:\t"
            // or "People:\t" loses that 8-character prefix plus any following spaces or tabs, and
            // a new Responsorial tag is returned upward. The first Paragraph ancestor is then
            // replaced in its own collection by that Responsorial, which takes the Paragraph as
            // its child. For example, "People:\t Amen" becomes "Amen" inside a Responsorial with
            // Icon "C" and Text "People".
            for (int i = 0; i < tags.Count; )
            {
                XmlTag tag = tags[i];

                if (tag.Gate == TagGate.StandAlone) // this covers both pastor and people
                {
                    if (tag.Name.StartsWith("Pastor:\t"))
                    {
                        tag.Name = tag.Name.Substring(8).TrimStart(' ', '\t');
                        XmlTag responsorial = new XmlTag("Responsorial");
                        responsorial.Attributes["Icon"] = "P";
                        responsorial.Attributes["Text"] = "Pastor";
                        return responsorial;
                    }
                    else if (tag.Name.StartsWith("People:\t"))
                    {
                        tag.Name = tag.Name.Substring(8).TrimStart(' ', '\t');
                        XmlTag responsorial = new XmlTag("Responsorial");
                        responsorial.Attributes["Icon"] = "C";
                        responsorial.Attributes["Text"] = "People";
                        return responsorial;
                    }
                }

                // Any tag that is not a match, including non-standalone tags, is searched through
                // its children. A null result means no match below, so the loop moves to the next
                // sibling.
                XmlTag startingResponsorial = IdentifyResponsorials(tag.Children);
                if (startingResponsorial == null)
                {
                    i++;
                }
                else
                {
                    if (tag.Name.Equals("Paragraph"))
                    {
                        tags[i] = startingResponsorial;
                        startingResponsorial.Children.Add(tag);
                        //NOTE: Intentionally not incrementing i here.  We did not remove the current tag, meaning
                        //      we cannot advance to the next tag.
                        continue;
                    }
                    else
                    {
                        // A match under a tag other than Paragraph is passed up unchanged, so the
                        // nearest Paragraph further up does the wrapping.
                        return startingResponsorial;
                    }
                }
            }

            return null;
        }

        private void btnUndo_Click(object sender, RoutedEventArgs e)
        {
            // Undo and redo go straight to the editor. The buttons' enabled state follows
            // editor_TextChanged.
            this.editor.Undo();
        }

        private void btnRedo_Click(object sender, RoutedEventArgs e)
        {
            this.editor.Redo();
        }
    }
}
