using System;

namespace LANROTOR.Controls
{
	/// <summary>
	/// Data for the day events of the task calendar: the day cell and the services planned on it.
	/// </summary>
	public class CalendarTaskCalendarDayEventArgs : EventArgs
	{
		private readonly LiturgicalCalendarDay day;
		private readonly Data.Service[] services;

		public CalendarTaskCalendarDayEventArgs(LiturgicalCalendarDay day, Data.Service[] services)
		{
			this.day = day;
			this.services = services;
		}

		public LiturgicalCalendarDay Day
		{
			get { return day; }
		}

		public Data.Service[] Services
		{
			get { return services; }
		}
	}
}
