using System;
using System.Collections.Generic;
using System.Windows;

namespace RENVATRA.Controls
{
    /// <summary>
    /// What a BarGraph draws: the points and the labels along each axis.
    /// </summary>
    public class ChartData
    {
        public ChartData()
        {
            Points = new DataPointCollection();
            LabelsX = new ChartLabelCollection();
            LabelsY = new ChartLabelCollection();
        }

        public DataPointCollection Points { get; private set; }

        public ChartLabelCollection LabelsX { get; private set; }

        public ChartLabelCollection LabelsY { get; private set; }
    }

    /// <summary>
    /// One value of a chart, at X and Y in the data's own units, with the text shown when the
    /// mouse rests on it.
    /// </summary>
    public class DataPoint
    {
        public double X { get; set; }

        public double Y { get; set; }

        public string Tooltip { get; set; }
    }

    public class DataPointCollection : List<DataPoint>
    {
        /// <summary>
        /// The smallest rectangle that holds every point: Left/Right are the least and greatest X,
        /// Top/Bottom the least and greatest Y. Empty when there are no points.
        /// </summary>
        public Rect GetArea()
        {
            if (Count == 0)
                return Rect.Empty;

            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (DataPoint point in this)
            {
                minX = Math.Min(minX, point.X);
                maxX = Math.Max(maxX, point.X);
                minY = Math.Min(minY, point.Y);
                maxY = Math.Max(maxY, point.Y);
            }
            return new Rect(new Point(minX, minY), new Point(maxX, maxY));
        }
    }

    /// <summary>
    /// A text shown at a position along an axis, in the data's units.
    /// </summary>
    public class ChartLabel
    {
        public ChartLabel(double position, string text)
        {
            Position = position;
            Text = text;
        }

        public double Position { get; private set; }

        public string Text { get; private set; }
    }

    public class ChartLabelCollection : List<ChartLabel>
    {
        public void Add(double position, string text)
        {
            Add(new ChartLabel(position, text));
        }
    }
}
