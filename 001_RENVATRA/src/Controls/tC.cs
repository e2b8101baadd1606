using System.Windows;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Forms;
using RENVATRA.Documents;
using Binding = System.Windows.Data.Binding;
using Padding = System.Windows.Thickness;
using Size = System.Windows.Size;
using Graphics = System.Drawing.Graphics;
using SystemBrushes = System.Drawing.SystemBrushes;
using MessageBoxIcon = System.Windows.MessageBoxImage;
using Brush = System.Windows.Media.Brush;

namespace RENVATRA.Controls
{
    /// <summary>
    /// Handlers get BeforeCalendarDaySelectedEventArgs before a calendar day is selected.
    /// </summary>
    public delegate void BeforeCalendarDaySelectedEventHandler(object sender, BeforeCalendarDaySelectedEventArgs e);

    /// <summary>
    /// None is first, so a default or unset field means no corner.
    /// </summary>
    public enum CalendarCorner
    {
        None, TopLeft, TopRight, BottomLeft, BottomRight
    }
}
