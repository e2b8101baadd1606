using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using RENVATRA;

namespace LANROTOR.Controls
{
    /// <summary>
    /// This multivalue converter calculates a Geometry that works as the OpacityMask for a tab button item to make 
    /// it look realistically selected
    /// </summary>
    public class TabBorderGapMaskConverter : IMultiValueConverter
    {
        #region Methods

        /// <summary>
        /// Converts the specified values.
        /// </summary>
        /// <param name="values">An array of values. The first must be a TabItem, the next a Thickness, that
        /// is used as the border thickness for the tab, and the next the with and height of the tab itself.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Type doubleType = typeof(double);
            Type thicknessType = typeof(Thickness);

            // Exactly four values are expected: the TabItem, its border Thickness, then width and
            // height as doubles; anything else yields UnsetValue so the binding falls back.
            if (
                values == null
                || values.Length != 4
                || values[1] == null
                || values[2] == null
                || values[3] == null
                ||
                !thicknessType.IsAssignableFrom(values[1].GetType())
                || !doubleType.IsAssignableFrom(values[2].GetType())
                || !doubleType.IsAssignableFrom(values[3].GetType())
                )
                return DependencyProperty.UnsetValue;

            TabItem item = values[0] as TabItem;
            Thickness th = (Thickness)values[1];
            double width = (double)values[2];
            double height = (double)values[3];

            // A zero size means the tab has not been laid out yet, so no mask is produced.
            if (item == null || width == 0 || height == 0)
                return null;

            TabControl parentTabControl = item.FindVisualParent<TabControl>();
            if (parentTabControl == null)
                return DependencyProperty.UnsetValue;

            // The tab's offset inside its TabControl decides where the gap in the mask begins.
            var visualOrigin = item.TranslatePoint(new Point(0, 0), parentTabControl);

            // Here we draw a grid with a tabbed shape in it, where the tabbed shape can be used
            // as an visual opacity mask.
            Grid tabItemCutShape = new Grid { Width = width, Height = height };
            // The left column reaches from the control's edge to just inside the tab's left
            // border; for example an origin of 40 and a left border of 1 gives 41.
            tabItemCutShape.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(visualOrigin.X + th.Left) });
            // The middle column is the tab's inner width; for an 80-wide tab with 1-pixel side
            // borders it is 78.
            tabItemCutShape.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(item.ActualWidth - (th.Left + th.Right)) });
            tabItemCutShape.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The top row is as tall as the top border and is left empty in the middle column,
            // which opens the gap so the selected tab joins its content.
            tabItemCutShape.RowDefinitions.Add(new RowDefinition { Height = new GridLength(th.Top, GridUnitType.Pixel) });
            tabItemCutShape.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Rectangle leftColumn = new Rectangle();
            Rectangle middleColumn = new Rectangle();
            Rectangle rightColumn = new Rectangle();

            // Only the alpha matters in an opacity mask, so any opaque brush would do.
            leftColumn.Fill = Brushes.Black;
            middleColumn.Fill = Brushes.Black;
            rightColumn.Fill = Brushes.Black;

            Grid.SetRowSpan(leftColumn, 2);
            Grid.SetRow(leftColumn, 0);
            Grid.SetColumn(leftColumn, 0);

            Grid.SetRow(middleColumn, 1);
            Grid.SetColumn(middleColumn, 1);

            Grid.SetRowSpan(rightColumn, 2);
            Grid.SetRow(rightColumn, 0);
            Grid.SetColumn(rightColumn, 2);

            tabItemCutShape.Children.Add(leftColumn);
            tabItemCutShape.Children.Add(middleColumn);
            tabItemCutShape.Children.Add(rightColumn);

            // return the VisualBrush because we want to use this grid as an Opacity Mask.
            return new VisualBrush(tabItemCutShape);
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetTypes">The target types.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion back is not supported; the binding is left unchanged.
            return new object[] { Binding.DoNothing };
        }

        #endregion
    }
}
