using System.Windows;
using System.Windows.Controls;

namespace RENVATRA.Documents {
  /// <summary>An image that can be scaled; the image just gets bigger (it doesn't stretch)</summary>
  public class ScalableImage : Image {

    public static readonly DependencyProperty ScaleProperty;
    static ScalableImage() {
      // AffectsMeasure makes a scale change trigger a new layout pass; the callback resizes the
      // control through UpdateSize.
      ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(ScalableImage),
        new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsMeasure, ScalePropertyChanged));
    }

    /// <summary>
    /// NaN matches the FrameworkElement default, meaning no explicit size.
    /// </summary>
    private double height = double.NaN;
    private double width = double.NaN;

    /// <summary>The height of this control when <b>Scale</b> is 1</summary>
    public new double Height {
      get { return height; }
      // Hides the base Height; the base property receives height times Scale, so 100 at a scale of
      // 1.5 renders as 150.
      set { height = value; UpdateHeight(); }
    }
    /// <summary>How much this image is scaled from its default size</summary>
    /// <remarks>The default is 100%: 1.0</remarks>
    public double Scale {
      get { return (double)GetValue(ScaleProperty); }
      set { SetValue(ScaleProperty, value); }
    }
    /// <summary>The width of this control when <b>Scale</b> is 1</summary>
    public new double Width {
      get { return width; }
      set { width = value; UpdateWidth(); }
    }

    /// <summary>Updates the <see cref="FrameworkElement.Width"/> and <see cref="FrameworkElement.Height"/> as appropriate</summary>
    private void UpdateSize() {
      UpdateWidth();
      UpdateHeight();
    }
    /// <summary>Sets the actual height of the control based on its <see cref="Height"/> and <see cref="Scale"/></summary>
    private void UpdateHeight() {
      if (height == double.NaN) base.Height = double.NaN;
      else base.Height = height * Scale;
    }
    /// <summary>Sets the actual width of the control based on its <see cref="Width"/> and <see cref="Scale"/></summary>
    private void UpdateWidth() {
      if (width == double.NaN) base.Width = double.NaN;
      else base.Width = width * Scale;
    }

    private static void ScalePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
      // Both dimensions are recomputed from the unscaled sizes whenever Scale changes.
      if (o is ScalableImage s) { s.UpdateSize(); }
    }
  }
}
