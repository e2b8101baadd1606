/*
 * Extends the flow document scroll viewer so that, when IsContentCopyrighted is true, a shared
 * vector drawing is painted over the content, scaled to the viewer's width. The first instance
 * created loads the drawing from a packaged resource dictionary into a static field that all
 * instances share. Because the property is registered with AffectsRender, changing it causes
 * OnRender to run again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static RENVATRA.AppUtilities;


namespace RENVATRA.Controls
{
    /// <summary>
    /// Wrapper for the standard FlowDocumentScrollViewer that can overlay
    /// a copyright drawing on top of its content.
    /// </summary>
    public class FlowDocumentScrollViewer2 : FlowDocumentScrollViewer
    {
        #region Constructors
        #region

        /// <summary>
        /// Registering in the static constructor, with a default of false, sets the static readonly
        /// field before any instance exists.
        /// </summary>
        static FlowDocumentScrollViewer2()
        {
            IsContentCopyrightedProperty =
                DependencyProperty.Register(
                    "IsContentCopyrighted",
                    typeof(bool),
                    typeof(FlowDocumentScrollViewer2),
                    new FrameworkPropertyMetadata(
                        false,
                        FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public FlowDocumentScrollViewer2()
        {
            // Clips rendering to the control's bounds, so the scaled overlay cannot paint past its
            // edges.
            this.ClipToBounds = true;

            // Load the shared copyright drawing on first use.
            if (copyrightDrawing == null)
            {
                copyrightDrawing =
                    (Drawing)new ResourceDictionary()
                        {
                            Source =
                                new Uri("pack://application:,,,/renvatra.globals;component/Artwork/copyright.xaml",
                                    UriKind.Absolute)
                        }
                        ["CopyrightDrawing"];
            }
        }

        #endregion
        #endregion

        #region Properties
        #region

        public bool IsContentCopyrighted
        {
            get
            {
                return (bool)GetValue(IsContentCopyrightedProperty);
            }
            set
            {
                SetValue(IsContentCopyrightedProperty, value);
            }
        }

        #endregion
        #endregion

        #region Members
        #region
        #region Static

        static Drawing copyrightDrawing;
        #region IsContentCopyrightedProperty

        public static readonly DependencyProperty IsContentCopyrightedProperty;
        #endregion
        #endregion
        #endregion
        #endregion

        #region Methods
        #region
        #region Protected

        protected override void OnRender(DrawingContext drawingContext)
        {
            var rect = new Rect(0, 0, ActualWidth, ActualHeight);

            // Draw the background behind the content.
            drawingContext.DrawRectangle(Background, null, rect);

            // The content renders after the background and before the overlay, so the drawing sits
            // on top.
            base.OnRender(drawingContext);

            if (IsContentCopyrighted)
            {
                // Compute the scale factor to match the target rectangle.
                var scale = ActualWidth / copyrightDrawing.Bounds.Width;

                // Shrinks to 92% of full width; a 500-wide viewer and a 250-wide drawing give 2 ×
                // 0.92 = 1.84.
                scale *= 0.92;

                var transform = new ScaleTransform(scale, scale);

                // The same factor on both axes keeps the aspect ratio, and Pop removes the
                // transform after the drawing.
                drawingContext.PushTransform(transform);
                drawingContext.DrawDrawing(copyrightDrawing);
                drawingContext.Pop();
            }
        }
        #endregion
        #endregion
        #endregion
	}
}
