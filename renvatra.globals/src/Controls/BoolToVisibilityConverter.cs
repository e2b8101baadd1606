/*
 * Maps a bool to Visible or Collapsed for WPF bindings, and a Visibility back to true only when it
 * is Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RENVATRA.Controls
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed without a check: null throws NullReferenceException and any
            // non-bool throws InvalidCastException. The parameter and culture arguments are
            // ignored.
            bool boolValue = (bool)value;
            if (boolValue)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility visibility = (Visibility)value;
            return (visibility == Visibility.Visible);
        }
    }
}
