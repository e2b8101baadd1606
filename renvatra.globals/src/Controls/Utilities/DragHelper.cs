using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using RENVATRA.Controls.Decorators;

namespace RENVATRA.Controls.Utilities
{
    /// <summary>
    /// Shows a picture of the item being dragged under the mouse while a tree view's drag and drop
    /// runs: BeginDrag puts it on the view's adorner layer, OffsetDrag (on each GiveFeedback)
    /// moves it to the mouse, FinishDrag takes it away. One drag runs at a time.
    /// </summary>
    public static class DragHelper
    {
        private static DragAdorner adorner;
        private static AdornerLayer layer;
        private static UIElement dragSource;
        private static Point grip;

        /// <summary>
        /// Nothing is shown when the item is null or the view has no adorner layer; the drag still
        /// runs.
        /// </summary>
        public static void BeginDrag(UIElement source, UIElement item)
        {
            FinishDrag();
            if (source == null || item == null)
                return;

            layer = AdornerLayer.GetAdornerLayer(source);
            if (layer == null)
                return;

            dragSource = source;
            grip = MouseUtilities.GetMousePosition(item);
            var brush = new VisualBrush(item) { Opacity = 0.6 };
            adorner = new DragAdorner(source, item.RenderSize, brush);
            adorner.IsHitTestVisible = false;
            layer.Add(adorner);
            OffsetDrag();
        }

        /// <summary>
        /// Keeps the picture where the item was gripped, relative to the mouse.
        /// </summary>
        public static void OffsetDrag()
        {
            if (adorner == null)
                return;

            Point mouse = MouseUtilities.GetMousePosition(dragSource);
            adorner.RenderTransform = new TranslateTransform(mouse.X - grip.X, mouse.Y - grip.Y);
        }

        public static void FinishDrag()
        {
            if (adorner != null && layer != null)
                layer.Remove(adorner);
            adorner = null;
            layer = null;
            dragSource = null;
        }
    }
}
