/*
 * Reads the cursor position in screen pixels through the Win32 API and converts it into
 * coordinates relative to a WPF visual.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;

namespace RENVATRA.Controls.Utilities
{
	public class MouseUtilities
	{
		/// <summary>
		/// Sequential layout keeps the two ints in the order of the native POINT that GetCursorPos
		/// fills.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct Win32Point
		{
			public int X;
			public int Y;
		};

		[DllImport("user32.dll")]
		private static extern bool GetCursorPos(ref Win32Point pt);

		/// <summary>
        /// most intelligent method that works most all scenarios, PointToScreen has issues
        /// http://stackoverflow.com/questions/3905474/wpf-point-toscreen-and-pointfromscreen-issues
		/// </summary>
		/// <param name="relativeTo"></param>
		/// <returns></returns>
		public static Point GetMousePosition(Visual relativeTo)
		{
            PresentationSource sourceRelativeTo = PresentationSource.FromVisual(relativeTo);

			// PointFromScreen throws for a visual not connected to a presentation source, so such
			// a visual gets the origin (0,0) instead.
			if (sourceRelativeTo == null)
				return new Point();

			Win32Point mouse = new Win32Point();
			GetCursorPos(ref mouse);

			return relativeTo.PointFromScreen(new Point(mouse.X, mouse.Y));
		}
	}
}
