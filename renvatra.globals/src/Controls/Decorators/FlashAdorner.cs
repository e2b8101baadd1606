/*
 * Outlines the adorned element with a red two-pixel rectangle sized from its render size at
 * construction; the size is read once, so later resizes are not followed.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;


namespace RENVATRA.Controls.Decorators
{
    public class FlashAdorner : AdornerImpl
    {
        Rectangle rect;

        public FlashAdorner( UIElement adornedElement ) : base( adornedElement )
        {
            rect = new Rectangle();
            rect.Width = adornedElement.RenderSize.Width;
            rect.Height = adornedElement.RenderSize.Height;
            rect.Stroke = Brushes.Red;
            rect.StrokeThickness = 2;
            rect.IsHitTestVisible = false; //So that mouse events are passed thru to the original control
            Child = rect;
        }
    }
}
