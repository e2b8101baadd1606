using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace RENVATRA.Controls.Decorators {
    /// <summary>
    /// Displays a floating rectangle painted with a visual of what is
    /// being dragged.
    /// </summary>
    public class DragAdorner : AdornerImpl {
        /// <summary>
        /// The rectangle to apply to the floater.
        /// </summary>
        private Rectangle rect;
        /// <summary>
        /// Initializes a new instance of DragAdorner
        /// </summary>
        /// <param name="adornedElement">The element being adorned.</param>
        /// <param name="size">The desired size of the adorner to display.</param>
        /// <param name="brush">The visual brush depicting what is being dragged around the screen.</param>
        public DragAdorner(UIElement adornedElement, Size size, Brush brush) : base(adornedElement) {
            // Width and Height are fixed from the size passed in, so the floater does not take its
            // size from the adorned element's layout.
            rect = new Rectangle();
            rect.Fill = brush;
            rect.Width = size.Width;
            rect.Height = size.Height;
            // Not hit-testable so that while dragging, the mouse and drop hit tests reach the
            // elements under the floater instead of the picture itself.
            rect.IsHitTestVisible = false;
            this.Child = rect;
        }
    }
}
