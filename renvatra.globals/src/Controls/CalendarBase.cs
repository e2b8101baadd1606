using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RENVATRA.Controls
{
	/// <summary>
	/// A month laid out in weeks from Sunday: a row of day names over the day cells it is given
	/// (42 make six weeks, enough for any month). SetMonth lays out a month; derived calendars fill
	/// the cells in BeginRefreshMonth and OnRefreshDay. Clicking a day of the month selects it,
	/// unless a BeforeDaySelected handler cancels.
	/// </summary>
	public class CalendarBase : UserControl
	{
		private readonly CalendarDayBase[] days;
		private CalendarDayBase selectedDay;
		private int currentYear;
		private int currentMonth;
		private int baseDayOfMonth;
		private int firstDayOfMonth;

		public CalendarBase()
			: this(CreateDays())
		{
		}

		protected CalendarBase(CalendarDayBase[] days)
		{
			this.days = days;

			var header = new UniformGrid { Columns = 7, Rows = 1 };
			string[] names = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
			for (int i = 0; i < 7; i++)
				header.Children.Add(new TextBlock { Text = names[i], HorizontalAlignment = HorizontalAlignment.Center, FontWeight = FontWeights.Bold });

			var grid = new UniformGrid { Columns = 7 };
			foreach (CalendarDayBase day in days)
			{
				day.MouseLeftButtonUp += day_MouseLeftButtonUp;
				grid.Children.Add(day);
			}

			var panel = new DockPanel();
			DockPanel.SetDock(header, Dock.Top);
			panel.Children.Add(header);
			panel.Children.Add(grid);
			this.Content = panel;
		}

		static CalendarDayBase[] CreateDays()
		{
			CalendarDayBase[] days = new CalendarDayBase[42];
			for (int i = 0; i < days.Length; i++)
				days[i] = new CalendarDayBase();
			return days;
		}

		public event BeforeCalendarDaySelectedEventHandler BeforeDaySelected;
		public event EventHandler SelectionChanged;

		#region Properties
		/// <summary>
		/// 0 until a month is set.
		/// </summary>
		public int CurrentYear
		{
			get { return currentYear; }
		}

		public int CurrentMonth
		{
			get { return currentMonth; }
		}

		/// <summary>
		/// The number of days of the year before the 1st of the month shown.
		/// </summary>
		protected int BaseDayOfMonth
		{
			get { return baseDayOfMonth; }
		}

		/// <summary>
		/// The weekday of the 1st of the month, 0 for Sunday; also the cell it stands in.
		/// </summary>
		protected int FirstDayOfMonth
		{
			get { return firstDayOfMonth; }
		}

		public CalendarDayBase[] Days
		{
			get { return days; }
		}

		public CalendarDayBase SelectedDay
		{
			get { return selectedDay; }
		}

		public DateTime? SelectedDate
		{
			get { return selectedDay == null ? (DateTime?)null : selectedDay.Date; }
		}
		#endregion

		#region Methods
		public void SetMonth(int newYear, int newMonth)
		{
			bool yearChanged = newYear != currentYear;
			currentYear = newYear;
			currentMonth = newMonth;
			if (yearChanged)
				OnYearChanged();
			RefreshMonth();
		}

		/// <summary>
		/// Lays the cells out for the month shown again. The selection stays on the same date when
		/// that date is still shown in the month, and is dropped otherwise.
		/// </summary>
		public void RefreshMonth()
		{
			if (currentYear <= 0)
				return;

			BeginRefreshMonth();

			DateTime? selectedDate = SelectedDate;
			CalendarDayBase newSelection = null;
			DateTime firstOfYear = new DateTime(currentYear, 1, 1);
			int firstCell = baseDayOfMonth + 1 - firstDayOfMonth;
			for (int i = 0; i < days.Length; i++)
			{
				CalendarDayBase day = days[i];
				DateTime date = firstOfYear.AddDays(firstCell + i - 1);
				day.SetDate(date, firstCell + i, date.Year == currentYear && date.Month == currentMonth);
				day.IsSelected = day.IsInMonth && date == selectedDate;
				if (day.IsSelected)
					newSelection = day;
				OnRefreshDay(day);
			}

			// Browsing to another month is no new choice, so SelectionChanged is not raised here.
			selectedDay = newSelection;
		}

		/// <summary>
		/// Selects a day (null clears the selection), after BeforeDaySelected has let it.
		/// </summary>
		public bool SelectDay(CalendarDayBase day)
		{
			if (day == selectedDay)
				return true;

			var e = new BeforeCalendarDaySelectedEventArgs(selectedDay, day);
			OnBeforeDaySelected(e);
			if (e.Cancel)
				return false;

			if (selectedDay != null)
				selectedDay.IsSelected = false;
			selectedDay = day;
			if (selectedDay != null)
				selectedDay.IsSelected = true;
			OnSelectionChanged(EventArgs.Empty);
			return true;
		}

		/// <summary>
		/// Works out where the month starts; derived calendars then load what the month needs.
		/// </summary>
		protected virtual void BeginRefreshMonth()
		{
			DateTime first = new DateTime(currentYear, currentMonth, 1);
			baseDayOfMonth = first.DayOfYear - 1;
			firstDayOfMonth = (int)first.DayOfWeek;
		}

		/// <summary>
		/// Called for each cell once its date is set.
		/// </summary>
		protected virtual void OnRefreshDay(CalendarDayBase day)
		{
		}

		protected virtual void OnYearChanged()
		{
		}

		protected virtual void OnBeforeDaySelected(BeforeCalendarDaySelectedEventArgs e)
		{
			if (BeforeDaySelected != null)
				BeforeDaySelected(this, e);
		}

		protected virtual void OnSelectionChanged(EventArgs e)
		{
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}

		private void day_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			CalendarDayBase day = (CalendarDayBase)sender;
			if (day.IsInMonth)
				SelectDay(day);
		}
		#endregion
	}
}
