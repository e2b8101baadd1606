/*
 * Builds a margin from two bound values by adding eight units per integer step to a Thickness's
 * left side, leaving the other sides unchanged; converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RENVATRA.Controls {
  public class TreeNodeMarginConverter : IMultiValueConverter {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      Thickness baseMargin = (Thickness)values[1];
      // values[0] must be a boxed int; for example, 3 adds 24, so a base left of 4 becomes 28.
      double additionalMargin = (int)values[0] * 8.0;
      return new Thickness(baseMargin.Left + additionalMargin, baseMargin.Top, baseMargin.Right, baseMargin.Bottom);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) 
      { throw new NotSupportedException(); }
  }
}
