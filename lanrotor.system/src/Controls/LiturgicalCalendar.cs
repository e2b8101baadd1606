/*
 * Fills a six-week calendar grid with the holidays of a church year taken from a Holidays source
 * for the displayed year. Setting Holidays, or calling SetMonth, picks the church year and
 * redraws. BeginRefreshMonth then resets the Sunday trackers and loads the month's holidays, and
 * OnRefreshDay fills each day through RefreshDayHolidays. The holidayOfLastSunday and
 * holidayOfNextSunday fields carry over from one day's refresh to the next, so weekday results
 * depend on days being refreshed in calendar order after BeginRefreshMonth.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LANROTOR.Data;
using RENVATRA.Controls;

namespace LANROTOR.Controls
{
	/// <summary>
	/// A calendar that shows the liturgical and secular holidays of each day.
	/// </summary>
	public class LiturgicalCalendar : CalendarBase
	{
		static LiturgicalCalendar()
		{
		}

		public LiturgicalCalendar()
			: this(CreateDays())
		{
		}

		protected LiturgicalCalendar(CalendarDayBase[] days)
			: base(days)
		{
		}

		static LiturgicalCalendarDay[] CreateDays()
		{
			// Forty-two cells hold six weeks of seven days.
			LiturgicalCalendarDay[] days = new LiturgicalCalendarDay[42];
			for (int i = 0; i < 42; i++)
				days[i] = new LiturgicalCalendarDay();
			
			return days;
		}

		#region Public Properties
		#region ChurchYear
		private ChurchYear churchYear;
		/// <summary>
		/// Gets the church year that is associated with this <see cref="LiturgicalCalendar" />.
		/// </summary>
		/// <value>The value can be <c>null.</c></value>
		public ChurchYear ChurchYear
		{
			get { return churchYear; }
		}
		#endregion

		#region Holidays
		Holidays holidays;
		public Holidays Holidays
		{
			get { return holidays; }
			set
			{
				// A null value is ignored and the previous holidays stay in place.
				if (value == null)
					return;

				if (holidays != value)
				{
					this.holidays = value;
					// With no positive year yet, the church year is left as it was; OnYearChanged
					// loads it once a year is set.
					if (this.CurrentYear > 0)
					{
						this.churchYear = this.holidays == null ? null : this.holidays.GetChurchYear(this.CurrentYear);
					}
					this.OnHolidaysChanged();
					this.RefreshMonth();
				}
			}
		}
		#endregion

		#region SelectedDay
		/// <summary>
		/// Gets the currently selected <see cref="LiturgicalCalendarDay" />.
		/// </summary>
		/// <value>The value can be <c>null.</c></value>
		public LiturgicalCalendarDay SelectedDay
		{
			get { return (LiturgicalCalendarDay)base.SelectedDay; }
		}
		#endregion
		#endregion

		#region Public Methods
		#region SetMonth
		public void SetMonth(Holidays holidays, int newYear, int newMonth)
		{
			this.Holidays = holidays;
			// The church year chosen here is for the year already shown; OnYearChanged replaces it
			// when churchYear.year no longer matches CurrentYear.
			base.SetMonth(newYear, newMonth);
		}
		#endregion
		#endregion

		#region Protected Properties
		#region Protected members
		HolidayInstance holidayOfLastSunday = HolidayInstance.Empty;
		HolidayInstance holidayOfNextSunday = HolidayInstance.Empty;
		HolidayInstanceCollection holidaysThisMonth = new HolidayInstanceCollection();
		#endregion
		#endregion

		#region Protected Methods
		#region BeginRefreshMonth
		protected override void BeginRefreshMonth()
		{
			base.BeginRefreshMonth();

			this.holidayOfLastSunday = HolidayInstance.Empty;
			this.holidayOfNextSunday = HolidayInstance.Empty;

			if (this.churchYear != null)
			{
				// cday is matched against dayOfYear values, so it is a day of the year. For
				// example, BaseDayOfMonth 100 and FirstDayOfMonth 3 give cday 98, and the seasonal
				// holidays on days 98 and 105 become the starting last and next Sunday.
				int cday = base.BaseDayOfMonth + 1 - this.FirstDayOfMonth;

				foreach (HolidayInstance holiday in this.churchYear)
				{
					if (holiday.Type == HolidayType.Seasonal)
					{
						if (holiday.dayOfYear == cday)
							this.holidayOfLastSunday = holiday;
						if (holiday.dayOfYear == cday + 7)
							this.holidayOfNextSunday = holiday;
					}
				}

				this.holidaysThisMonth = this.churchYear.GetHolidaysInMonth(this.CurrentMonth);
			}
		}
		#endregion

		#region OnRefreshDate
		protected override void OnRefreshDay(CalendarDayBase day)
		{
			base.OnRefreshDay(day);
			LiturgicalCalendarDay litCalDay = (LiturgicalCalendarDay)day;

			this.RefreshDayHolidays(litCalDay);
			litCalDay.CreateHolidaysTooltip();
		}

		protected void RefreshDayHolidays(LiturgicalCalendarDay day)
		{
			// Without a church year, the day's lists and Sunday references are left as they were.
			if (this.churchYear == null)
				return;

			day.SecularHolidays.Clear();
			day.HolidayInstances.Clear();

			// Days outside the month end up with empty lists and keep their previous Sunday
			// references.
			if (!day.IsInMonth)
				return;

			for (int i = 0; i < this.holidaysThisMonth.Count; i++)
			{
				if (day.dayOfYear == this.holidaysThisMonth[i].dayOfYear)
				{
					HolidayInstance h = this.holidaysThisMonth[i];
					if (h.Type == HolidayType.Secular)
						day.SecularHolidays.Add(this.holidaysThisMonth[i]);
					else
						day.HolidayInstances.Add(this.holidaysThisMonth[i]);

					// We may change the last and next sundays
					if (day.IsSunday)
					{
						if (this.holidaysThisMonth[i].Type == HolidayType.Seasonal)
						{
							// A seasonal holiday on a Sunday becomes the last Sunday for the
							// following weekdays. The next Sunday is the seasonal holiday seven
							// days later, searched over the whole church year; it keeps its
							// earlier value if none is found.
							this.holidayOfLastSunday = this.holidaysThisMonth[i];
							if (this.churchYear != null)
							{
								int index = 0;
								for (; index < this.churchYear.Count; index++)
								{
									if (this.churchYear[index].dayOfYear == day.dayOfYear + 7)
									{
										if (this.churchYear[index].Type == HolidayType.Seasonal)
										{
											this.holidayOfNextSunday = this.churchYear[index];
											break;
										}
									}
								}
							}
						}
					}
				}
			}

			// Weekdays take the running Sunday references, and a Sunday gets empty ones for
			// itself.
			if (day.IsSunday == false)
			{
				day.lastSunday = this.holidayOfLastSunday;
				day.nextSunday = this.holidayOfNextSunday;
			}
			else
			{
				day.lastSunday = HolidayInstance.Empty;
				day.nextSunday = HolidayInstance.Empty;
			}

		}
		#endregion

		#region OnYearChanged
		protected override void OnYearChanged()
		{
			base.OnYearChanged();

			// we might have a year, but just in case we don't, check for it first.
			if (this.churchYear == null || this.churchYear.year != this.CurrentYear)
			{
				// With no holidays source, the church year of the earlier year is kept.
				if (this.holidays != null)
					this.churchYear = this.holidays.GetChurchYear(this.CurrentYear);
			}
		}
		#endregion

		#region OnHolidaysChanged
		/// <summary>
		/// Called from the Holidays setter after the church year changes and before the month is
		/// redrawn.
		/// </summary>
		protected virtual void OnHolidaysChanged()
		{
		}
		#endregion
		#endregion
	}
}
