/*
 * Declares a sender-plus-args delegate for calendar day selection and an enum naming four corners
 * plus None.
 */
using System.Windows;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Forms;
using RENVATRA.Documents;

namespace RENVATRA.Controls
{
    public delegate void BeforeCalendarDaySelectedEventHandler(object sender, BeforeCalendarDaySelectedEventArgs e);

    public enum CalendarCorner
    {
        None, TopLeft, TopRight, BottomLeft, BottomRight
    }
}
