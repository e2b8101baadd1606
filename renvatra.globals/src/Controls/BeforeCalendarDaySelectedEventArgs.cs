/*
 * Carries the current and proposed calendar day for a selection change, which a handler can veto
 * through the inherited Cancel flag.
 */
using System.ComponentModel;

namespace RENVATRA.Controls
{
	public class BeforeCalendarDaySelectedEventArgs : CancelEventArgs
	{
		public BeforeCalendarDaySelectedEventArgs(CalendarDayBase oldSelection, CalendarDayBase newSelection)
		{
			OldSelection = oldSelection;
			NewSelection = newSelection;
		}

		public CalendarDayBase OldSelection { get; private set; }

		public CalendarDayBase NewSelection { get; private set; }
	}
}
