/*
 * Draws a small black triangular marker beside an adorned element to show where a dragged item
 * will land. The polygon is rebuilt whenever DropAction changes to a different value. Coordinates
 * are in the adorned element's space, so a negative x places the marker just left of it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RENVATRA.Controls.Decorators
{
    public class InsertionPointAdorner : AdornerImpl
    {
        public InsertionPointAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        private DropAction dropAction;
        public DropAction DropAction
        {
            get { return dropAction; }
            set
            {
                // The field starts at the enum's default, so assigning that same value first draws
                // nothing. Equal values also skip rebuilding, so Under and After keep the height
                // that was read at the last change.
                if (dropAction != value)
                {
                    dropAction = value;
                    var adornment = new Polygon();

                    switch (dropAction)
                    {
                        case DropAction.First:
                            // First is the Before shape shifted 4 pixels right; both span y from
                            // -3 to 5 at the top edge.
                            adornment.Points.Add(new Point(3, -3));
                            adornment.Points.Add(new Point(8, 1));
                            adornment.Points.Add(new Point(3, 5));
                            break;

                        case DropAction.Before:
                            adornment.Points.Add(new Point(-1, -3));
                            adornment.Points.Add(new Point(4, 1));
                            adornment.Points.Add(new Point(-1, 5));
                            break;

                        // when Under is selected as a drop action, the tag will display an indentation
                        // an indication that a tag will be placed as a child of the tag receiving the drop 
                        case DropAction.Under:
                            // For a height of 20, middle is 8, giving a downward-pointing triangle
                            // (-9,8), (-1,8), (-5,13).
                            double middle = AdornedElement.RenderSize.Height / 2 - 2;
                            adornment.Points.Add(new Point(-9, middle));
                            adornment.Points.Add(new Point(-1, middle));
                            adornment.Points.Add(new Point(-5, middle + 5));
                            break;

                        case DropAction.After:
                            // For a height of 20 the points are (-1,17), (4,21), (-1,25), which
                            // straddle the bottom edge.
                            adornment.Points.Add(new Point(-1, AdornedElement.RenderSize.Height - 3));
                            adornment.Points.Add(new Point(4, AdornedElement.RenderSize.Height + 1));
                            adornment.Points.Add(new Point(-1, AdornedElement.RenderSize.Height + 5));
                            break;
                    }

                    adornment.Fill = Brushes.Black;
                    // Hidden from hit testing so the marker cannot capture mouse or drop input
                    // meant for the elements beneath it.
                    adornment.IsHitTestVisible = false;
                    Child = adornment;
                }
            }
        }
    }
}
