using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace LANROTOR.Presentations
{
    public class Slide : Canvas
    {
        public static readonly DependencyProperty IsContentCopyrightedProperty =
            DependencyProperty.Register(
                "IsContentCopyrighted",
                typeof(bool),
                typeof(Slide),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsRender)
                );

        /// <summary>
        /// Shared by every slide; loaded once by the static constructor.
        /// </summary>
        private static Drawing copyrightDrawing;
        private SlideLayout layout;
        private SlideGroup owner;

        /// <summary>
        /// True until the constructor finishes; CreateBrushes returns early while it is set.
        /// </summary>
        private bool isDuringConstruction = true;
        private SlideTextStylesheet stylesheet;
        private Rect contentBounds;
        private readonly RangeCollection bodyRanges;
        private Rectangle backgroundImage;
        private TextRange captionRange;
        private TextRange copyrightRange;
        private Border captionBorder;
        private Border copyrightBorder;
        private Border bodyBorder;
        private bool hasRendered;
        /// <summary>
        /// Set only while the first OnRender rebuilds the borders, so a nested OnRender during that
        /// rebuild returns without drawing.
        /// </summary>
        private bool isDuringFirstRender;
        private bool isSelectionEnabled;
        private Border selectedBorder;

        static Slide()
        {
            ResourceDictionary rd = new ResourceDictionary();
            string resourcePath = "pack://application:,,,/renvatra.globals;component/Artwork/copyright.xaml";

            rd.Source = new Uri(resourcePath, UriKind.Absolute);

            // The dictionary must hold a Drawing under this key; an entry of another type makes
            // the cast throw.
            copyrightDrawing = (Drawing)rd["CopyrightDrawing"];
        }

        public Slide(SlideGroup owner, int index, SlideLayout layout, TextRange captionRange, TextRange copyrightRange)
        {
            this.owner = owner;
            this.stylesheet = this.owner.SlideTextStylesheet;
            // Later background changes in the stylesheet reach this slide through
            // stylesheet_PropertyChanged.
            this.stylesheet.PropertyChanged += stylesheet_PropertyChanged;

            this.layout = layout;
            // Blank and Content layouts drop any caption passed in, so CaptionRange is null and
            // CreateBrushes keeps the caption border collapsed.
            if (layout == SlideLayout.Blank || layout == SlideLayout.Content)
                this.captionRange = null;
            else
                this.captionRange = captionRange;
            this.copyrightRange = copyrightRange;

            this.bodyRanges = new RangeCollection();

            this.contentBounds = owner.GetSlideContentBounds();
            // Running top edge, starting at the content top; the caption takes it first and the
            // body gets what remains.
            double y = contentBounds.Top;

            this.Width = owner.Width;
            this.Height = owner.Height;
            this.Background = stylesheet.BackgroundBrush;
            this.ClipToBounds = true;

            backgroundImage = new Rectangle();
            backgroundImage.Visibility = Visibility.Collapsed;
            // Added first so it is lowest in the Canvas z-order, behind the three borders added
            // after it.
            Children.Add(backgroundImage);
            ResetBackground();

            #region Border Init
            captionBorder = new Border();
            captionBorder.Visibility = Visibility.Collapsed;
            // These Tag strings are the names that SelectedTaggedBorder reads and accepts.
            captionBorder.Tag = "Caption";
            captionBorder.MouseEnter += border_MouseEnter;
            captionBorder.MouseLeave += border_MouseLeave;
            captionBorder.MouseLeftButtonUp += border_MouseLeftButtonUp;
            captionBorder.SetValue(Canvas.LeftProperty, contentBounds.Left);
            Children.Add(captionBorder);

            bodyBorder = new Border();
            bodyBorder.Visibility = Visibility.Collapsed;
            bodyBorder.Tag = "Body";
            bodyBorder.MouseEnter += border_MouseEnter;
            bodyBorder.MouseLeave += border_MouseLeave;
            bodyBorder.MouseLeftButtonUp += border_MouseLeftButtonUp;
            bodyBorder.SetValue(Canvas.LeftProperty, contentBounds.Left);
            Children.Add(bodyBorder);

            copyrightBorder = new Border();
            copyrightBorder.Visibility = Visibility.Collapsed;
            copyrightBorder.Tag = "Copyright";
            copyrightBorder.MouseEnter += border_MouseEnter;
            copyrightBorder.MouseLeave += border_MouseLeave;
            copyrightBorder.MouseLeftButtonUp += border_MouseLeftButtonUp;
            copyrightBorder.SetValue(Canvas.LeftProperty, contentBounds.Left);
            Children.Add(copyrightBorder);
            #endregion

            if (this.captionRange != null)
            {
                if (layout == SlideLayout.ContentWithCaption)
                {
                    captionBorder.Visibility = Visibility.Visible;
                    captionBorder.SetValue(Canvas.TopProperty, y);
                    // The body starts 1.5 caption heights below the caption's top; for example, a
                    // top of 40 and a caption height of 60 put the body at 130.
                    y += (this.captionRange.Height * 1.5);
                }
                else if (layout == SlideLayout.Heading ||
                    layout == SlideLayout.Rubric ||
                    layout == SlideLayout.Title)
                {
                    captionBorder.Visibility = Visibility.Visible;
                    // The caption is centered vertically on the whole slide; for example, a height
                    // of 768 and a caption of 100 give 334. The body border's Top is not set for
                    // these layouts.
                    y = (this.Height - captionRange.Height) / 2;
                    captionBorder.SetValue(Canvas.TopProperty, y);
                }
            }

            if (layout == SlideLayout.Content ||
                layout == SlideLayout.ContentWithCaption)
            {
                bodyBorder.Visibility = Visibility.Visible;
                bodyBorder.SetValue(Canvas.TopProperty, y);
            }

            isDuringConstruction = false;
            // All fields are ready now, so this first fill can run; earlier calls were ignored.
            CreateBrushes();
        }

        public event EventHandler SelectedTagChanged;

        public RangeCollection BodyRanges
        {
            get
            {
                return bodyRanges;
            }
        }

        public TextRange CaptionRange
        {
            get
            {
                return captionRange;
            }
        }

        public TextRange CopyrightRange
        {
            get { return copyrightRange; }
            set { copyrightRange = value; }
        }

        public bool IsContentCopyrighted
        {
            get { return (bool)GetValue(IsContentCopyrightedProperty); }
            set { SetValue(IsContentCopyrightedProperty, value); }
        }

        public bool IsSelectionEnabled
        {
            get { return isSelectionEnabled; }
            set { isSelectionEnabled = value; }
        }

        public SlideLayout Layout
        {
            get { return layout; }
        }

        public string SelectedTaggedBorder
        {
            get
            {
                if (selectedBorder != null)
                {
                    return selectedBorder.Tag as string;
                }

                return null;
            }

            set
            {
                switch (value)
                {
                    case "Body":
                        SelectBorder(bodyBorder);
                        break;
                    case "Caption":
						SelectBorder(captionBorder);
                        break;
                    case "Copyright":
                        SelectBorder(copyrightBorder);
                        break;
                    default:
                        SelectBorder(null);
                        break;
                }
            }
        }

        /// <summary>
        /// Total Height of the items on this slide. Useful
        /// for determining the groups exceed the group height
        /// (ie they are scrollable) 
        /// </summary>
        public double TotalHeight
        {
            get
            {
                double h = 0.0;
                foreach (IRange r in bodyRanges)
                {
                    h += r.Height;
                }
                return h;
            }
        }

        public SlideTextStylesheet SlideTextStylesheet
        {
            get
            {
                return this.owner.SlideTextStylesheet;
            }
        }

        public SlideGroup Group
        {
            get
            {
                return this.owner;
            }
        }

        public bool EndsWithSlideBreak
        {
            get
            {
                // Expects at least one body range, since it indexes Count - 1.
                IRange r = bodyRanges[bodyRanges.Count - 1];
                return r is SlideBreakRange;
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            CreateBrushes();
        }

        private void CreateBrushes()
        {
            if (isDuringConstruction)
            {
                return;
            }

            if (captionRange == null)
            {
                captionBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                captionBorder.Child = new RangeVisual
                {
                    Width = contentBounds.Width,
                    Ranges = new[] { captionRange },
                };

                captionBorder.Visibility = Visibility.Visible;
            }

            if (bodyRanges == null || bodyRanges.Count == 0)
            {
                bodyBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                bodyBorder.Child = new RangeVisual
                {
                    Width = this.contentBounds.Width,
                    Ranges = this.bodyRanges,
                };

                bodyBorder.Visibility = Visibility.Visible;
            }



            if (copyrightRange == null)
            {
                copyrightBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                copyrightBorder.Child = new RangeVisual
                {
                    Width = contentBounds.Width,
                    Ranges = new[] { copyrightRange },
                };
                copyrightBorder.Visibility = Visibility.Visible;

                double top = contentBounds.Bottom - copyrightRange.Height;
                copyrightBorder.SetValue(Canvas.TopProperty, top);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (isDuringFirstRender) return;

            // Runs once, on the first render, so body ranges added after construction get their
            // visuals; later renders skip the rebuild.
            if (!hasRendered)
            {
                // Recalculate!
                this.isDuringFirstRender = true;
                CreateBrushes();
                this.isDuringFirstRender = false;
                hasRendered = true;
            }

            base.OnRender(drawingContext);

            if (this.IsContentCopyrighted)
            {
                // Uniform scale that fits the drawing to 92% of the slide width; for example, a
                // width of 1024 and drawing bounds of 512 give 2 × 0.92 = 1.84. Pop then restores
                // the transform.
                double scale = this.ActualWidth / copyrightDrawing.Bounds.Width;
                scale *= 0.92;

                ScaleTransform transform = new ScaleTransform(scale, scale);
                drawingContext.PushTransform(transform);

                drawingContext.DrawDrawing(copyrightDrawing);

                drawingContext.Pop();
            }
        }

        private void border_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // With selection disabled, hover has no visual effect.
            if (!isSelectionEnabled)
            {
                return;
            }

            UpdateBorderBackground((Border)sender);
        }

        private void border_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!isSelectionEnabled)
            {
                return;
            }

            UpdateBorderBackground((Border)sender);
        }

        private void border_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!isSelectionEnabled)
            {
                return;
            }

            SelectBorder((Border)sender);
        }

        /// <summary>
        /// Does nothing if the border is already selected. selectedBorder is updated before the
        /// repaint, so the old border falls back to highlight or transparent while the new one gets
        /// the selection brush. Passing null only clears the old border.
        /// </summary>
        private void SelectBorder(Border border)
        {
            if (this.selectedBorder == border)
            {
                return;
            }

            Border old = selectedBorder;
            this.selectedBorder = border;

            UpdateBorderBackground(old);
            UpdateBorderBackground(border);

            OnSelectedTagChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Priority is selected, then hovered, then transparent; null is ignored, so SelectBorder
        /// can pass an empty old selection.
        /// </summary>
        private void UpdateBorderBackground(Border border)
        {
            if (border == null)
            {
                return;
            }

            if (border == this.selectedBorder)
            {
                border.Background = RENVATRA.Controls.LiveDocumentViewer.selectionBrush;
            }
            else if (border.IsMouseOver)
            {
                border.Background = RENVATRA.Controls.LiveDocumentViewer.highlightBrush;
            }
            else
            {
                border.Background = Brushes.Transparent;
            }
        }

        private void stylesheet_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these property names are handled; any other stylesheet change is ignored.
            switch (e.PropertyName)
            {
                case "BackgroundColor":
                    {
                        this.Background = this.stylesheet.BackgroundBrush;
                        break;
                    }
                case "BackgroundImage":
                case "BackgroundImagePosition":
                case "BackgroundImageOrigin":
                    {
                        this.ResetBackground();
                        break;
                    }
            }
        }

        private void ResetBackground()
        {
            // Every call builds a new ImageBrush from the stylesheet's current image and position
            // settings.
            BitmapSource origin = this.stylesheet.BackgroundImage;

            // When there is no image to draw, then do nothing.
            if (origin == null)
            {
                this.backgroundImage.Visibility = Visibility.Collapsed;
                return;
            }

            // _If we made it here, then we know we have an image to draw.
            this.backgroundImage.Visibility = Visibility.Visible;

            // create the image brush to draw with:
            ImageBrush brush = new ImageBrush(origin);
            this.backgroundImage.Fill = brush;

            switch (this.stylesheet.BackgroundImagePosition)
            {
                case SlidesBgPosition.Absolute:
                    {
                        // Absolute places the image at the stylesheet origin at its natural size.
                        this.backgroundImage.SetValue(Canvas.LeftProperty, this.stylesheet.BackgroundImageOrigin.X);
                        this.backgroundImage.SetValue(Canvas.TopProperty, this.stylesheet.BackgroundImageOrigin.Y);
                        this.backgroundImage.Width = origin.Width;
                        this.backgroundImage.Height = origin.Height;
                        break;
                    }
                case SlidesBgPosition.Centered:
                    {
                        // Centers the image; for example, a 1024×768 slide and a 400×300 image
                        // give (312, 234). A larger image gets negative offsets and is cut off by
                        // ClipToBounds.
                        double x = (this.Width - origin.Width) / 2;
                        double y = ((this.Height) - origin.Height) / 2;
                        this.backgroundImage.SetValue(Canvas.LeftProperty, x);
                        this.backgroundImage.SetValue(Canvas.TopProperty, y);
                        this.backgroundImage.Width = origin.Width;
                        this.backgroundImage.Height = origin.Height;
                        break;
                    }
                // The absolute viewport at the image size makes the brush repeat the image at
                // natural size across a rectangle the size of the slide.
                case SlidesBgPosition.Tiled:
                    {
                        // clear any positioning to take up the whole slide
                        this.backgroundImage.ClearValue(Canvas.LeftProperty);
                        this.backgroundImage.ClearValue(Canvas.TopProperty);

                        // this first creates an image which is the original image.
                        brush.Stretch = Stretch.None;

                        // Map the image to the original size of the image
                        brush.ViewportUnits = BrushMappingMode.Absolute;
                        brush.Viewport = new Rect(0, 0, origin.Width, origin.Height);

                        ///
                        /// Final step is defining our tile tile brush: We Create a width and height larger than
                        /// the image brush and turn on tiling for the prefered tiling
                        ///
                        brush.TileMode = TileMode.Tile;

                        // How big should our final image be?
                        this.backgroundImage.Width = this.Width;
                        this.backgroundImage.Height = this.Height;
                        break;
                    }
                default:
                    {
                        // The image fills the whole slide, with the brush's default Stretch.
                        this.backgroundImage.ClearValue(Canvas.LeftProperty);
                        this.backgroundImage.ClearValue(Canvas.TopProperty);

                        brush.TileMode = TileMode.None;
                        this.backgroundImage.Width = this.Width;
                        this.backgroundImage.Height = this.Height;
                        break;
                    }
            }
        }

        private void OnSelectedTagChanged(EventArgs e)
        {
            if (this.SelectedTagChanged != null)
            {
                SelectedTagChanged(this, e);
            }
        }

        /// <summary>
        /// Draws its ranges top to bottom at its own Width; setting Ranges sets Height to the sum
        /// of the range heights. OnRender expects Ranges to be set, which CreateBrushes does at
        /// creation.
        /// </summary>
        private class RangeVisual : Control
        {
            private IEnumerable<IRange> ranges;

            public IEnumerable<IRange> Ranges
            {
                get
                {
                    return ranges;
                }

                set
                {
                    ranges = value;
                    double h = 0.0;
                    foreach (IRange r in ranges)
                    {
                        h += r.Height;
                    }
                    Height = h;
                }
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                base.OnRender(drawingContext);

                double y = 0.0;
                foreach (IRange r in ranges)
                {
                    // Each range draws at the running offset, which then moves down by that
                    // range's height.
                    r.Draw(drawingContext, y, Width);
                    y += r.Height;

                }
            }

        }
    }

    /// <summary>
    /// Records ranges into a DrawingGroup and wraps it as a DrawingImage of the given width.
    /// </summary>
    public static class _IRangeExtensions
    {
        public static ImageSource CreateBrush(this IRange range, double width)
        {
            var dg = new DrawingGroup();
            var dc = dg.Open();
            range.Draw(dc, 0, width);
            // Closing the context finishes recording, so the group holds the drawing before it is
            // wrapped.
            dc.Close();

            return new DrawingImage
            {
                Drawing = dg,
            };
        }

        public static ImageSource CreateBrush(this IEnumerable<IRange> ranges, double width)
        {
            var dg = new DrawingGroup();
            var dc = dg.Open();
            double y = 0;

            // Ranges stack from y 0 downward, in the same way as RangeVisual.OnRender.
            foreach (var r in ranges)
            {
                r.Draw(dc, y, width);
                y += r.Height;
            }

            dc.Close();

            return new DrawingImage
            {
                Drawing = dg,
            };
        }
    }
}
