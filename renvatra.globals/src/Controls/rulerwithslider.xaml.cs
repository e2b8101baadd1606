/*
 * Combines a slider and a ruler in one control. Value is bound two-way to the slider and Zoom is
 * bound two-way to the ruler's zoom, so changes flow in either direction, and every Value change
 * is raised again as the ValueChanged event. The slider is shown only while ShowSlider is true and
 * IsReadOnly is false. Both of those are plain fields rather than dependency properties, so their
 * setters refresh the visibility themselves.
 */
namespace RENVATRA.Controls {
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;

	/// <summary>
	/// Interaction logic for RulerWithSlider.xaml
	/// </summary>
	public partial class RulerWithSlider : UserControl {
		/// <summary>
		/// Value starts at 0 and binds two-way by default; its change callback raises ValueChanged,
		/// and its coercion callback passes values through unchanged.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RulerWithSlider), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(ValueChangedCallback), new CoerceValueCallback(CoerceValueCallback)));
		/// <summary>
		/// Zoom defaults to 100, and a change requests a new render of this control.
		/// </summary>
		public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(RulerWithSlider), new FrameworkPropertyMetadata(100d, FrameworkPropertyMetadataOptions.AffectsRender));

		private bool isReadOnly = false;
		private bool showSlider = true;

		public RulerWithSlider() {
			InitializeComponent();

			// Bind the slider's value to this control's value.
			Binding valueBinding = new Binding();
			// The binding source is this control itself, so moving the slider writes back into
			// Value and runs its change callback.
			valueBinding.Source = this;
			valueBinding.Path = new PropertyPath("Value");
			valueBinding.Mode = BindingMode.TwoWay;
			slider.SetBinding(Slider.ValueProperty, valueBinding);

			// Bind the ruler's zoom to this control's zoom
			Binding binding = new Binding();
			binding.Source = this;
			binding.Path = new PropertyPath("Zoom");
			binding.Mode = BindingMode.TwoWay;
			ruler.SetBinding(Ruler.ZoomProperty, binding);
		}

		public bool IsReadOnly {
			get { return this.isReadOnly; }
			set {
				// The visibility is refreshed only when the value actually changes.
				if (this.isReadOnly != value) {
					this.isReadOnly = value;
					this.SetSliderVisibility();
				}
			}
		}

		public bool ShowSlider {
			get { return this.showSlider; }
			set {
				if (this.showSlider != value) {
					this.showSlider = value;
					this.SetSliderVisibility();
				}
			}
		}

		public double Value {
			get { return (double)this.GetValue(ValueProperty); }
			set { this.SetValue(ValueProperty, value); }
		}

		public double Zoom {
			get { return (double)this.GetValue(ZoomProperty); }
			set { this.SetValue(ZoomProperty, value); }
		}

		public event RoutedPropertyChangedEventHandler<double> ValueChanged;

		private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
		}

		private static void ValueChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			RulerWithSlider timeline = obj as RulerWithSlider;
			if (timeline == null) return;
			// Nothing is raised when there are no subscribers.
			if (timeline.ValueChanged == null) return;
			// The old and new values are unboxed from the property change arguments as doubles.
			timeline.ValueChanged(timeline, new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue));
		}

		private static object CoerceValueCallback(DependencyObject obj, object value) {
			return value;
		}

		private void SetSliderVisibility() {
			if (ShowSlider && !IsReadOnly) {
				slider.Visibility = Visibility.Visible;
			} else {
				slider.Visibility = Visibility.Collapsed;
			}
		}
	}
}
