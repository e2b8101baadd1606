#region

using LANROTOR.Data;

#endregion

namespace LANROTOR.Controls
{
	/// <summary>
	/// Handler signature for calendar day events of the task calendar.
	/// </summary>
	public delegate void CalendarTaskCalendarDayEventHandler(
		object sender, CalendarTaskCalendarDayEventArgs e);
}
