#region

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANROTOR.Data;
using RENVATRA.Controls;

#endregion

namespace LANROTOR.Controls
{
	/// <summary>
	/// Handler signature for calendar day events of the task calendar.
	/// </summary>
	public delegate void CalendarTaskCalendarDayEventHandler(
		object sender, CalendarTaskCalendarDayEventArgs e);

	/// <summary>
	/// The month calendar of the calendar task: each day of the month lists the services planned
	/// on it at the open location. Clicking a service raises ServiceClicked; double-clicking a day
	/// creates a service for that day (on its first holiday) and raises ServiceCreated.
	/// </summary>
	public class CalendarTaskCalendar : LiturgicalCalendar
	{
		private Service selectedService;

		public event ServiceListClickEventHandler ServiceClicked;
		public event ServiceListClickEventHandler ServiceCreated;
		public event CalendarTaskCalendarDayEventHandler DayDoubleClick;

		public CalendarTaskCalendar()
		{
			foreach (CalendarDayBase day in this.Days)
				day.MouseDoubleClick += day_MouseDoubleClick;
		}

		/// <summary>
		/// The service whose day is selected; setting it selects the day of its date when that
		/// day is in the month shown.
		/// </summary>
		public Service SelectedService
		{
			get { return selectedService; }
			set
			{
				this.selectedService = value;
				if (value == null)
					return;
				foreach (CalendarDayBase day in this.Days)
					if (day.IsInMonth && day.Date == value.Date.Date)
					{
						this.SelectDay(day);
						break;
					}
			}
		}

		/// <summary>
		/// Takes the holidays of the open location's lectionary and lists the month again.
		/// </summary>
		public void RefreshCalendar()
		{
			Location location = App.Instance.OpenLocation;
			Lectionary lectionary = location == null ? null : location.Lectionary;
			if (lectionary != null)
				this.Holidays = lectionary.Holidays;
			this.RefreshMonth();
		}

		/// <summary>
		/// The services planned on the date at the given location, in the order of the user's list.
		/// </summary>
		public static Service[] GetServicesOn(IEnumerable<Service> services, DateTime date, Guid locationID)
		{
			var result = new List<Service>();
			foreach (Service service in services)
				if (service.Date.Date == date.Date && service.LocationID.Equals(locationID))
					result.Add(service);
			return result.ToArray();
		}

		protected override void OnRefreshDay(CalendarDayBase day)
		{
			base.OnRefreshDay(day);
			var panel = new StackPanel();
			panel.Children.Add(new TextBlock { Text = day.Date.Day.ToString(), HorizontalAlignment = HorizontalAlignment.Right });
			Location location = App.Instance.OpenLocation;
			if (day.IsInMonth && location != null)
				foreach (Service service in GetServicesOn(Globals.User.Services, day.Date, location.id))
				{
					var button = new Button { Content = service.ToString(), Tag = service, HorizontalAlignment = HorizontalAlignment.Stretch };
					button.Click += serviceButton_Click;
					panel.Children.Add(button);
				}
			day.Content = panel;
		}

		private void serviceButton_Click(object sender, RoutedEventArgs e)
		{
			var service = (Service)((Button)sender).Tag;
			this.SelectedService = service;
			if (this.ServiceClicked != null)
				this.ServiceClicked(this, new ServiceListClickEventArgs(service));
		}

		private void day_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var day = (LiturgicalCalendarDay)sender;
			Location location = App.Instance.OpenLocation;
			if (!day.IsInMonth || location == null)
				return;
			Service[] services = GetServicesOn(Globals.User.Services, day.Date, location.id);
			if (this.DayDoubleClick != null)
				this.DayDoubleClick(this, new CalendarTaskCalendarDayEventArgs(day, services));
			if (services.Length > 0)
				return;
			HolidayInstance holiday = day.HolidayInstances.Count > 0 ? day.HolidayInstances[0] : HolidayInstance.Empty;
			Service created = Service.Create(day.Date, holiday, location);
			this.selectedService = created;
			if (this.ServiceCreated != null)
				this.ServiceCreated(this, new ServiceListClickEventArgs(created));
		}
	}
}
