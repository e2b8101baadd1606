/*
 * Splits a scanned music image into horizontal slices and lets the user adjust where the cuts
 * fall. Setting Image runs Refresh, which classifies every pixel row and turns the row types into
 * cuts through FindCuts. Refresh then draws one canvas line per cut, scaled from bitmap pixels to
 * the displayed size. Mouse handlers let the user drag cuts to move them, Ctrl-drag to copy them,
 * drag them off the image to delete them, and double-click a span to flip it between music and
 * text. MusicSlices builds the slices from the cuts on first read and caches them; Refresh,
 * double-clicks and drag feedback clear that cache.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using LANROTOR.Data;
using RENVATRA.Controls.Utilities;

namespace LANROTOR.Dialogs.PropertySheets
{
    /// <summary>
    /// Interaction logic for MusicSlicer.xaml
    /// </summary>
    public partial class MusicSlicer : UserControl
    {
        /// <summary>
        /// Holds pixel coordinates in the bitmap, kept apart from WPF's double-based Point, which
        /// holds display coordinates.
        /// </summary>
        private struct Int32Point { public int X { get; set; } public int Y { get; set; } }
        /// <summary>
        /// Half-height, in display units, of the band around a cut line that counts as hitting it.
        /// </summary>
        const double CutMargin = 4;
        bool showAnalysis;
        CutCollection cuts = new CutCollection();
        /// <summary>
        /// Index of the cut whose span is under the mouse, or -1 for none.
        /// </summary>
        int iHoverSpan = -1;
        MusicSliceCollection cachedResult;
        BitmapSource bitmap, bitmapAnalysis;
        /// <summary>
        /// During a drag, dragCut is the live cut being moved and originalCut is a clone of it
        /// taken at drag start. The clone is re-added to leave a copy behind when Ctrl is held.
        /// </summary>
        Cut originalCut;
        Brush brushMusic, brushText;
        bool parseStanzas = true;
        Cut dragCut;

        // Constructors
        public MusicSlicer()
        {
            InitializeComponent();

            brushMusic = new SolidColorBrush(Color.FromArgb(255, 102, 102, 102));
            brushMusic.Opacity = 0.25;
            // Frozen brushes are immutable, which lets WPF share them without change tracking.
            brushMusic.Freeze();

            brushText = new SolidColorBrush(Color.FromArgb(255, 51, 102, 153));
            brushText.Opacity = 0.32;
            brushText.Freeze();
        }

        // Properties
        public BitmapSource Image
        {
            get
            {
                return this.bitmap;
            }
            set
            {
                // Reference comparison: assigning the same bitmap again does not recompute the
                // cuts.
                if (this.bitmap != value)
                {
                    this.bitmap = value;
                    this.image.Source = value;
                    this.Refresh();
                }
            }
        }

        public MusicSliceCollection MusicSlices
        {
            get
            {
                if (this.cachedResult == null)
                {
                    this.cachedResult = new MusicSliceCollection();

                    MusicSlice slice;
                    Cut cut;
                    int bottom, stride;
                    // Needs a bitmap. The pixel buffer is read once, and each slice copies its
                    // rows out of it.
                    byte[] pixels = this.bitmap.GetPixels(out stride);

                    for (int i = 0; i < this.cuts.Count; i++)
                    {
                        cut = this.cuts[i];

                        // Each slice runs from its cut down to the next cut, and the last slice
                        // runs to the bitmap bottom. With cuts at 10, 80 and 150 in a 200-row
                        // bitmap, the slices are 10–80, 80–150 and 150–200, and rows above the
                        // first cut belong to no slice. This relies on the cuts being sorted.
                        if (i + 1 == this.cuts.Count)
                            bottom = this.bitmap.PixelHeight;
                        else
                            bottom = this.cuts[i + 1].y;

                        slice = new MusicSlice();
                        slice.IsFixed = cut.type == CutType.Music;
                        slice.Bitmap = this.bitmap.CloneSection(pixels, stride, cut.y, bottom);

                        this.cachedResult.Add(slice);
                    }
                }

                return this.cachedResult;
            }
        }

        public bool ShowAnalysis
        {
            get
            {
                return this.showAnalysis;
            }
            set
            {
                if (this.showAnalysis != value)
                {
                    this.showAnalysis = value;
                    this.UpdateAnalysis();
                }
            }
        }

        public bool ParseStanzas
        {
            get
            {
                return this.parseStanzas;
            }
            set
            {
                // Changing the flag reruns Refresh, which rebuilds the cuts from scratch and so
                // discards any cuts the user moved or added.
                if (this.parseStanzas != value)
                {
                    this.parseStanzas = value;
                    this.Refresh();
                }
            }
        }


        // Methods
        private void Refresh()
        {
            if (this.bitmap == null)
                return;

            // Both caches derive from the previous bitmap or cuts, so they are dropped before the
            // cuts are recomputed.
            this.cachedResult = null;
            this.bitmapAnalysis = null;

            // cut image
            RowType[] rowTypes = this.bitmap.AnalyzeRows();
            // ParseStanzas is passed inverted. When it is false, text cuts are not emitted and
            // each text band stays inside the music slice above it.
            this.cuts = FindCuts(rowTypes, !this.parseStanzas);

            this.RefreshCutLines();
            this.UpdateAnalysis();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Cut lines are placed in display units, so a size change must reposition them.
            if (this.bitmap != null)
                this.RefreshCutLines();
        }

        /// <summary>
        /// Walks the row types from top to bottom. The first cut, of type Music, goes on the
        /// nearest Empty row above the first Solid row, or on row 0 if there is none. Each later
        /// gap of Empty rows yields one cut. If the band below the gap is Speckled rows ending at
        /// an Empty row or the image bottom, the gap gets a Text cut at its middle; otherwise it
        /// gets a Music cut at its top. A gap that reaches the bottom adds nothing, and no Solid
        /// row at all gives an empty collection.
        /// </summary>
        public static CutCollection FindCuts(RowType[] rowTypes, bool keepTextWithMusic)
        {
            CutCollection cuts = new CutCollection();

            // find first row with staff data - skip the top.
            int i = 0;
            while (rowTypes[i] != RowType.Solid)
            {
                i++;
                if (i >= rowTypes.Length)
                    return cuts;
            }

            int start;

            int startQuarter = i;
            while (rowTypes[startQuarter] != RowType.Empty)
            {
                if (startQuarter <= 0)
                    break;
                startQuarter--;
            }

            // Example rows: Empty 0–9, Solid 10–39, Empty 40–44, Speckled 45–52, Empty 53–57,
            // Solid 58–90, Empty 91–99. The first cut lands on row 9.
            cuts.Add(startQuarter, CutType.Music);

            while (true)
            {
                // find first row with no staff data - skip to the text.
                while (rowTypes[i] != RowType.Empty)
                {
                    i++;
                    if (i >= rowTypes.Length)
                        return cuts;
                }

                // rows from i to j define the music-text split area
                // find middle of split area
                start = i;

                while (rowTypes[i] == RowType.Empty)
                {
                    i++;
                    if (i >= rowTypes.Length)
                        return cuts;
                }

                Cut cut = new Cut();
                // Midpoint of the blank gap, rounded down by integer division. For the gap 40–44,
                // start is 40 and i stops at 45, so y is 42.
                cut.y = (start + i) / 2;

                // find end of text - next position that isn't speckled
                int j = i;
                while (j < rowTypes.Length)
                {
                    if (rowTypes[j] != RowType.Speckled)
                        break;
                    j++;
                }

                if (j >= rowTypes.Length)
                {
                    // has text
                    cut.type = CutType.Text;
                    if (!keepTextWithMusic)
                        cuts.Add(cut);
                    return cuts;
                }

                // In the example, the Speckled run 45–52 ends on Empty row 53, so row 42 gets a
                // Text cut. The loop resumes from i, not j, so it next crosses the Speckled rows
                // to reach the gap 53–57.
                if (rowTypes[j] == RowType.Empty)
                {
                    // has text
                    cut.type = CutType.Text;
                    if (!keepTextWithMusic)
                        cuts.Add(cut);
                }
                else
                {
                    // no text -- aww frak!
                    cut.y = start;
                    cut.type = CutType.Music;
                    cuts.Add(cut);
                }
            }
        }

        private void RefreshCutLines()
        {
            Line l;
            // Pixel rows map to display height by this ratio. A 600-row bitmap shown 300 units
            // high gives 0.5, so a cut at row 42 is drawn at 21.
            double factorH = this.image.ActualHeight / this.bitmap.PixelHeight;
            double width = this.image.ActualWidth;

            this.canvas.Children.Clear();
            // Sorting here keeps the list ascending, which MusicSlices and GetIndexOfSpanFromPoint
            // depend on.
            this.cuts.Sort();

            foreach (Cut cut in this.cuts)
            {
                l = new Line();
                // The Tag links the line back to its cut, so one line can later be moved without
                // rebuilding the canvas.
                l.Tag = cut;
                l.X1 = 0.0;
                l.X2 = width;
                l.Y1 = l.Y2 = cut.y * factorH;

                this.canvas.Children.Add(l);
            }
        }

        private void RefreshCutLine(Cut cut)
        {
            foreach (Line l in this.canvas.Children)
            {
                if (cut.Equals(l.Tag))
                {
                    this.RefreshCutLine(l);
                    break;
                }
            }
        }

        private void RefreshCutLine(Line line)
        {
            double factorH = this.image.ActualHeight / this.bitmap.PixelHeight;
            Cut cut = (Cut)line.Tag;
            line.Y1 = line.Y2 = cut.y * factorH;
        }

        private void RefreshHover()
        {
            if (this.iHoverSpan == -1)
            {
                this.hoverFill.Visibility = Visibility.Hidden;
                return;
            }

            double top, height;
            int i; // next cut
            Cut cut = this.cuts[this.iHoverSpan];
            
            // The highlight spans from this cut to the next one, or to the image bottom for the
            // last cut, and is tinted by the cut's type.
            top = this.GetPointInWpfSpace(new Int32Point() { X = 0, Y = cut.y }).Y;
            Canvas.SetTop(this.hoverFill, top);

            i = this.iHoverSpan + 1;
            height = this.image.ActualHeight;
            if (i < this.cuts.Count)
                height = this.GetPointInWpfSpace(new Int32Point() { X = 0, Y = this.cuts[i].y }).Y;
            
            this.hoverFill.Height = (height - top);
            this.hoverFill.Width = this.image.ActualWidth;
            this.hoverFill.Fill = (cut.type == CutType.Music) ? this.brushMusic : this.brushText;
            this.hoverFill.Visibility = Visibility.Visible;
        }

        private void UpdateAnalysis()
        {
            if (this.showAnalysis)
            {
                // The analysis bitmap is built on first display and reused until Refresh clears
                // it.
                if (this.bitmapAnalysis == null)
                    this.bitmapAnalysis = this.bitmap.CreateBitmapAnalysis();

                this.imageAnalysis.Source = this.bitmapAnalysis;
                this.imageAnalysis.Visibility = Visibility.Visible;
            }
            else
            {
                this.imageAnalysis.Visibility = Visibility.Hidden;
            }
        }

        #region Mouse

        protected override void OnMouseMove(MouseEventArgs e)
        {
            Point cursor = Mouse.GetPosition(this.image);
            int i = this.GetIndexOfCutFromPoint(cursor);

            // Moving with the left button held over a cut starts a drag. DragDrop.DoDragDrop
            // blocks until the drop ends, while OnGiveFeedback moves the cut.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (i != -1)
                {
                    Cut cut = this.cuts[i];

                    // save the original cut so we can replace if user Ctrl-Drops
                    this.originalCut = cut.Clone();
                    this.dragCut = cut;

                    DragDrop.DoDragDrop(this, cut, DragDropEffects.Move | DragDropEffects.Copy);
                }
            }
            else
            {
                // With no button down, the cursor shows resize arrows over a cut, and the hover
                // fill is redrawn only when the span under the mouse changes.
                if (i == -1)
                    this.Cursor = null;
                else
                    this.Cursor = Cursors.SizeNS;

                i = this.GetIndexOfSpanFromPoint(cursor);
                if (i != this.iHoverSpan)
                {
                    this.iHoverSpan = i;
                    this.RefreshHover();
                }
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (this.iHoverSpan != -1)
            {
                this.iHoverSpan = -1;
                this.RefreshHover();
            }

            base.OnMouseLeave(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            // Only Cut data is accepted. Ctrl alone gives Copy, and any other modifier state gives
            // Move.
            if (!e.Data.GetDataPresent(typeof(Cut)))
                e.Effects = DragDropEffects.None;
            else if (Keyboard.Modifiers == ModifierKeys.Control)
                e.Effects = DragDropEffects.Copy;
            else
                e.Effects = DragDropEffects.Move;

            base.OnDragOver(e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            dragCut = null;
            originalCut = null;

            // Cuts may have been added during the drag, so the list is sorted again before the
            // lines are redrawn.
            this.cuts.Sort();
            this.RefreshCutLines();

            base.OnDrop(e);
        }

        protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            base.OnGiveFeedback(e);

            bool refreshed = false;
            Cut cut = dragCut;
            Point point = MouseUtilities.GetMousePosition(this.image);

            #region normalize y

            // Points within 2 display units of the top or bottom edge snap to that edge. The pixel
            // row is then clamped to 0 through PixelHeight − 1, so a cut can sit on the first or
            // last row.
            if (point.Y < 2)
                point.Y = 0;

            if (point.Y >= this.image.ActualHeight - 2)
                point.Y = this.image.ActualHeight;

            Int32Point pointPS = this.GetPointInPixelSpace(point);
            if (pointPS.Y < 0)
                pointPS.Y = 0;
            
            if (pointPS.Y >= this.bitmap.PixelHeight)
                pointPS.Y = this.bitmap.PixelHeight - 1;

            // Dragging sideways past the bitmap's width deletes the dragged cut and ends this pass
            // early.
            if (pointPS.X < 0 || pointPS.X >= this.bitmap.PixelWidth)
            {
                if (this.cuts.Contains(cut))
                {
                    this.cuts.Remove(cut);
                    this.RefreshCutLines();
                }

                return;
            }
            else
            {
                cut.y = pointPS.Y;
            }

            #endregion
            
            // Dirty cache
            this.cachedResult = null;

            // If CTRL key is down, we need to put the cut back
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (!this.cuts.Contains(this.originalCut))
                {
                    this.cuts.Add(this.originalCut);
                    this.RefreshCutLines();
                    refreshed = true;
                }
            }
            else
            {
                if (this.cuts.Contains(this.originalCut))
                {
                    this.cuts.Remove(this.originalCut);
                    this.RefreshCutLines();
                    refreshed = true;
                }
            }

            // Move cut, or Add it back.
            if (new Rect(0, 0, this.image.ActualWidth, this.image.ActualHeight).Contains(point))
            {
                if (!this.cuts.Contains(cut))
                {
                    this.cuts.Add(cut);
                    this.RefreshCutLines();
                    refreshed = true;
                }
            }
            else
            {
                if (this.cuts.Contains(cut))
                {
                    this.cuts.Remove(cut);
                    this.RefreshCutLines();
                    refreshed = true;
                }
            }

            // When the list did not change, only this cut's line is moved instead of rebuilding
            // the canvas.
            if (!refreshed)
                this.RefreshCutLine(cut);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            Point p = Mouse.GetPosition(this.canvas);
            int i = this.GetIndexOfSpanFromPoint(p);

            if (i != -1)
            {
                Cut cut = this.cuts[i];
                // Flipping the span's cut between Music and Text changes both that slice's IsFixed
                // flag and the hover tint.
                cut.type = (cut.type == CutType.Music) ? CutType.Text : CutType.Music;

                this.cachedResult = null;
                this.RefreshHover();
            }

            base.OnMouseDoubleClick(e);
        }
        
        #endregion

        #region helpers

        private int GetIndexOfCutFromPoint(Point cursor)
        {
            // Converts the CutMargin band on either side of the cursor to pixel rows. With 600
            // rows shown 300 high, f is 2, and a cursor at 20 gives the open range 32 to 48, which
            // matches a cut at row 42. The first cut in list order inside the range wins.
            double f = this.bitmap.PixelHeight / this.image.ActualHeight;
            double min = (cursor.Y - CutMargin) * f;
            double max = (cursor.Y + CutMargin) * f;

            Cut cut;
            for (int i = 0; i < this.cuts.Count; i++)
            {
                cut = this.cuts[i];
                if (min < cut.y && max > cut.y)
                {
                    return i;
                }
            }
    
            return -1;
        }

        private int GetIndexOfSpanFromPoint(Point cursor)
        {
            double factorH = this.bitmap.PixelHeight / this.image.ActualHeight;
            double cy = cursor.Y * factorH;

            // Scanning from the last cut backward returns the last cut lying above the cursor,
            // which is the start of the span that contains it; above the first cut the result is
            // -1.
            for (int i = this.cuts.Count - 1; i >= 0; i--)
            {
                if (cy > this.cuts[i].y)
                    return i;
            }

            return -1;
        }

        private Int32Point GetPointInPixelSpace(Point p)
        {
            double factorW = this.bitmap.PixelWidth / this.image.ActualWidth;
            double factorH = this.bitmap.PixelHeight / this.image.ActualHeight;

            return new Int32Point
            {
                X = (int)(p.X * factorW),
                Y = (int)(p.Y * factorH)
            };
        }

        private Point GetPointInWpfSpace(Int32Point p)
        {
            double factorW = this.image.ActualWidth / this.bitmap.PixelWidth;
            double factorH = this.image.ActualHeight / this.bitmap.PixelHeight;

            return new Point
            {
                X = p.X * factorW,
                Y = p.Y * factorH
            };
        }

        #endregion
    }
}
