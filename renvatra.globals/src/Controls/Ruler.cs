using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace RENVATRA.Controls
{
    /// <summary>
    /// A horizontal ruler in inches: a long tick and the number at each inch, shorter ticks at the
    /// halves, quarters and eighths. Zoom is in percent; at 100 an inch is 96 device-independent
    /// pixels, as on the page the ruler stands over.
    /// </summary>
    public class Ruler : FrameworkElement
    {
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(Ruler), new FrameworkPropertyMetadata(100d, FrameworkPropertyMetadataOptions.AffectsRender));

        private static readonly Pen TickPen = new Pen(Brushes.Black, 1);

        public Ruler()
        {
            this.Height = 20;
            this.SnapsToDevicePixels = true;
        }

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            double width = ActualWidth, height = ActualHeight;
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
            dc.DrawLine(TickPen, new Point(0, height - 0.5), new Point(width, height - 0.5));

            double eighth = Units.WpfPointsPerInch * Zoom / 100 / 8;
            if (eighth <= 0)
                return;

            for (int i = 0; i * eighth <= width; i++)
            {
                double x = i * eighth;
                double length = i % 8 == 0 ? height * 0.6 : i % 4 == 0 ? height * 0.45 : i % 2 == 0 ? height * 0.3 : height * 0.15;
                dc.DrawLine(TickPen, new Point(x, height), new Point(x, height - length));
                if (i % 8 == 0 && i > 0)
                {
                    var text = new FormattedText((i / 8).ToString(CultureInfo.CurrentCulture), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 9, Brushes.Black);
                    dc.DrawText(text, new Point(x + 2, 0));
                }
            }
        }
    }
}
