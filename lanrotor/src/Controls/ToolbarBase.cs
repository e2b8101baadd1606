using System.Windows;
using System.Windows.Controls;

namespace LANROTOR.Controls
{
	/// <summary>
	/// The base of the strips in the main window's header: the taskbars, the task toolbars and the
	/// copy/print/save toolbar. Each one's XAML supplies the content; the base keeps them the same
	/// height as their row and centred in it.
	/// </summary>
	public class ToolbarBase : UserControl
	{
		public ToolbarBase()
		{
			this.VerticalAlignment = VerticalAlignment.Center;
			this.Focusable = false;
		}
	}
}
