/*
 * A tab control that looks up a default style keyed to its own type and adds a ShowTabs switch,
 * true by default, kept as a dependency property so styles, triggers and bindings can read it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RENVATRA.Controls {
	public class TabControlEx : TabControl {
		static TabControlEx() {
			// Without this override the control would keep using the plain TabControl style;
			// keying the metadata to this type makes WPF look up a theme style for TabControlEx.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TabControlEx), new FrameworkPropertyMetadata(typeof(TabControlEx)));
		}

		#region ShowTabs Property
		public static readonly DependencyProperty ShowTabsProperty =
			DependencyProperty.Register("ShowTabs", typeof(Boolean), typeof(TabControlEx), new PropertyMetadata(true));
		public Boolean ShowTabs {
			get { return (Boolean)GetValue(ShowTabsProperty); }
			set { SetValue(ShowTabsProperty, value); }
		}
		#endregion
	}
}
