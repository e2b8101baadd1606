/*
 * Renders a ChartData as a bar chart and finds the bar under the mouse for its tooltip. GetLayout
 * is the first step of both OnRender and OnMouseMove: it fixes the plot rectangle inside the
 * control and the data range. MapX and MapY then turn data values into pixels in that rectangle.
 * Both paths compute the same bar width and bar rectangles, so a bar's hit area matches what is
 * drawn. Nothing is cached, so each render and each mouse move works the layout out again from
 * Data and the current size.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RENVATRA.Controls
{
    /// <summary>
    /// Draws ChartData as bars: one bar per point, at its X, from 0 (or the least Y, when that is
    /// below 0) up to its Y, with the Y labels on the left and the X labels below. The tooltip
    /// shows the text of the bar under the mouse.
    /// </summary>
    public class BarGraph : FrameworkElement
    {
        /// <summary>
        /// Replacing Data redraws the graph; changing the lists inside the ChartData already set
        /// raises no property change of its own.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(ChartData), typeof(BarGraph),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The strip on the left is kept for the Y labels, and LabelHeight is the strip below for
        /// the X labels; 4 pixels stay free above and on the right.
        /// </summary>
        private const double LabelWidth = 40;
        private const double LabelHeight = 18;
        private static readonly Brush BarBrush = Brushes.SteelBlue;
        private static readonly Pen AxisPen = new Pen(Brushes.Gray, 1);
        private static readonly Typeface LabelFace = new Typeface("Segoe UI");

        public BarGraph()
        {
            this.MinHeight = 100;
            // An empty, disabled tooltip keeps anything from showing until OnMouseMove finds a
            // bar.
            this.ToolTip = "";
            ToolTipService.SetIsEnabled(this, false);
        }

        public ChartData Data
        {
            get { return (ChartData)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        /// <summary>
        /// The data range drawn and the plot area it is drawn into.
        /// </summary>
        private bool GetLayout(out Rect range, out Rect plot)
        {
            plot = new Rect(LabelWidth, 4, Math.Max(0, ActualWidth - LabelWidth - 4), Math.Max(0, ActualHeight - LabelHeight - 4));
            range = Rect.Empty;
            ChartData data = Data;
            if (data == null || data.Points.Count == 0 || plot.Width <= 0 || plot.Height <= 0)
                return false;

            Rect area = data.Points.GetArea();
            // For points with X 1..3 and Y 2..5, bottom is 0 and top is 5, so the range runs
            // 0.5..3.5 by 0..5; the half unit on each side leaves room for the outer bars. With
            // every Y at 0, top becomes 1, so the range height is never 0.
            double bottom = Math.Min(0, area.Top);
            double top = Math.Max(area.Bottom, bottom + 1);
            range = new Rect(new Point(area.Left - 0.5, bottom), new Point(area.Right + 0.5, top));
            return true;
        }

        private static double MapX(double x, Rect range, Rect plot)
        {
            return plot.Left + (x - range.Left) / range.Width * plot.Width;
        }

        private static double MapY(double y, Rect range, Rect plot)
        {
            // Rect.Top holds the least Y, so this flips the axis: with plot.Bottom 104, height 100
            // and range 0..5, y 5 maps to 4 and y 0 maps to 104.
            return plot.Bottom - (y - range.Top) / range.Height * plot.Height;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            Rect range, plot;
            if (!GetLayout(out range, out plot))
                return;

            ChartData data = Data;
            dc.DrawLine(AxisPen, plot.BottomLeft, plot.TopLeft);
            dc.DrawLine(AxisPen, new Point(plot.Left, MapY(0, range, plot)), new Point(plot.Right, MapY(0, range, plot)));

            // This is pixels per X unit times 0.8, so bars one unit apart keep a 20% gap; a bar is
            // never narrower than one pixel.
            double barWidth = Math.Max(1, plot.Width / range.Width * 0.8);
            foreach (DataPoint point in data.Points)
            {
                double x = MapX(point.X, range, plot);
                double y0 = MapY(0, range, plot), y1 = MapY(point.Y, range, plot);
                // Min and Max let a negative Y draw downward from the zero line.
                dc.DrawRectangle(BarBrush, null, new Rect(new Point(x - barWidth / 2, Math.Min(y0, y1)), new Point(x + barWidth / 2, Math.Max(y0, y1))));
            }

            // Labels outside the range drawn, or that would overlap the one before, are left out.
            double lastTop = double.MaxValue;
            foreach (ChartLabel label in data.LabelsY)
            {
                if (label.Position < range.Top || label.Position > range.Bottom)
                    continue;
                var text = new FormattedText(label.Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, LabelFace, 10, Brushes.Black);
                double top = MapY(label.Position, range, plot) - text.Height / 2;
                // lastTop is the top of the last label drawn, so the first label always passes; a
                // later label is skipped when it comes within one text height.
                if (Math.Abs(top - lastTop) < text.Height)
                    continue;
                dc.DrawText(text, new Point(plot.Left - text.Width - 4, top));
                lastTop = top;
            }

            double lastRight = double.MinValue;
            foreach (ChartLabel label in data.LabelsX)
            {
                if (label.Position < range.Left || label.Position > range.Right)
                    continue;
                var text = new FormattedText(label.Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, LabelFace, 10, Brushes.Black);
                double left = MapX(label.Position, range, plot) - text.Width / 2;
                // A label must start at least 4 pixels to the right of the end of the last label
                // drawn.
                if (left < lastRight + 4)
                    continue;
                dc.DrawText(text, new Point(left, plot.Bottom + 2));
                lastRight = left + text.Width;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            string tip = null;
            Rect range, plot;
            if (GetLayout(out range, out plot))
            {
                Point mouse = e.GetPosition(this);
                double barWidth = Math.Max(1, plot.Width / range.Width * 0.8);
                foreach (DataPoint point in Data.Points)
                {
                    double x = MapX(point.X, range, plot);
                    double y0 = MapY(0, range, plot), y1 = MapY(point.Y, range, plot);
                    // This is the same bar rectangle as in OnRender; the first matching point in
                    // list order gives the tooltip.
                    if (Math.Abs(mouse.X - x) <= barWidth / 2 && mouse.Y >= Math.Min(y0, y1) && mouse.Y <= Math.Max(y0, y1))
                    {
                        tip = point.Tooltip;
                        break;
                    }
                }
            }
            this.ToolTip = tip ?? "";
            // The tooltip is enabled only over a bar whose Tooltip text is not empty.
            ToolTipService.SetIsEnabled(this, !string.IsNullOrEmpty(tip));
        }
    }
}
