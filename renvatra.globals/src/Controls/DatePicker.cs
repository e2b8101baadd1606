/*
 * Wraps a read-only text box and a popup that hosts a CalendarPopup, so the date can only be
 * picked from the calendar. Focusing or clicking the text box opens the popup, and losing focus
 * closes it. When the calendar's selection changes, the popup closes, the box shows the date or
 * nothing, and the control raises its own SelectionChanged with the same arguments.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RENVATRA.Controls
{
	public class DatePicker : CustomControlBase
	{
		private TextBox textBox;
		private Popup popup;
		private CalendarPopup calendarPopup;

		public DatePicker()
		{
			textBox = new TextBox();
			Children.Add(textBox);
			// Two-way bindings to this control's Width and Height keep the text box the same size
			// as the control, in both directions.
			textBox.SetBinding(WidthProperty, new System.Windows.Data.Binding()
			{
				Source = this,
				Path = new System.Windows.PropertyPath("Width"),
				Mode = System.Windows.Data.BindingMode.TwoWay
			});
			textBox.SetBinding(HeightProperty, new System.Windows.Data.Binding()
			{
				Source = this,
				Path = new System.Windows.PropertyPath("Height"),
				Mode = System.Windows.Data.BindingMode.TwoWay
			});
			textBox.IsReadOnly = true;
			textBox.GotFocus += new System.Windows.RoutedEventHandler(textBox_GotFocus);
			// The preview mouse-up reopens the popup after a click on a box that already has
			// focus, because GotFocus does not fire again in that case.
			textBox.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(textBox_MouseLeftButtonUp);
			textBox.LostFocus += new System.Windows.RoutedEventHandler(textBox_LostFocus);

			calendarPopup = new CalendarPopup();
			calendarPopup.SelectionChanged += new EventHandler(calendarPopup_SelectionChanged);

			popup = new Popup();
			popup.Child = calendarPopup;
			Children.Add(popup);
		}

		public event EventHandler SelectionChanged;

		public DateTime? SelectedDate
		{
			// The control stores no date of its own; null means nothing has been picked.
			get { return calendarPopup.SelectedDate; }
		}

		private void calendarPopup_SelectionChanged(object sender, EventArgs e)
		{
			popup.IsOpen = false;
			// The text is written only here, using the current culture's short date, or an empty
			// string when the selection is cleared.
			textBox.Text = SelectedDate == null ? "" : SelectedDate.Value.ToShortDateString();

			// The event is raised after the text is updated, so handlers see a consistent display.
			OnSelectionChanged(e);
		}

		protected virtual void OnSelectionChanged(EventArgs e)
		{
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}

		private void textBox_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			popup.IsOpen = true;
		}

		private void textBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			popup.IsOpen = false;
		}

		private void textBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			popup.IsOpen = true;
		}

		/// <summary>
		/// Also closes the popup when the control as a whole loses focus, not just the text box.
		/// </summary>
		protected override void OnLostFocus(System.Windows.RoutedEventArgs e)
		{
			popup.IsOpen = false;
			base.OnLostFocus(e);
		}
	}
}
