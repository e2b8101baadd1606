using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RENVATRA.Controls
{
	/// <summary>
	/// One cell of a CalendarBase: a day of the month shown or of the weeks around it. The
	/// calendar sets its date each time the month changes; dayOfYear counts from the 1st of
	/// January of the calendar's year, so days of the neighbouring years fall outside 1..365.
	/// </summary>
	public class CalendarDayBase : ContentControl
	{
		private static readonly Brush SelectedBrush = SystemColors.HighlightBrush;

		public int dayOfYear;
		private DateTime date;
		private bool isInMonth;
		private bool isSelected;

		public CalendarDayBase()
		{
			this.Padding = new Thickness(4, 2, 4, 2);
			this.BorderBrush = Brushes.LightGray;
			this.BorderThickness = new Thickness(0.5);
			this.HorizontalContentAlignment = HorizontalAlignment.Right;
			this.VerticalContentAlignment = VerticalAlignment.Top;
			this.Background = Brushes.Transparent;
		}

		public DateTime Date
		{
			get { return date; }
		}

		/// <summary>
		/// Whether the day belongs to the month the calendar shows.
		/// </summary>
		public bool IsInMonth
		{
			get { return isInMonth; }
		}

		public bool IsSunday
		{
			get { return date.DayOfWeek == DayOfWeek.Sunday; }
		}

		public bool IsSelected
		{
			get { return isSelected; }
			internal set
			{
				isSelected = value;
				UpdateLook();
			}
		}

		/// <summary>
		/// Called by the calendar for each cell when it lays out a month.
		/// </summary>
		internal void SetDate(DateTime date, int dayOfYear, bool isInMonth)
		{
			this.date = date;
			this.dayOfYear = dayOfYear;
			this.isInMonth = isInMonth;
			this.Content = date.Day.ToString();
			UpdateLook();
		}

		private void UpdateLook()
		{
			this.Background = isSelected ? SelectedBrush : Brushes.Transparent;
			this.Foreground = isSelected ? SystemColors.HighlightTextBrush : (isInMonth ? SystemColors.ControlTextBrush : SystemColors.GrayTextBrush);
		}
	}
}
