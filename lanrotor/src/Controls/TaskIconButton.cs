using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LANROTOR.Tasks;

namespace LANROTOR.Controls
{
	/// <summary>
	/// A taskbar button for one task icon: it shows the icon's colour image while its task is the
	/// selected one and the grey image otherwise, and its tooltip is the icon's tooltip.
	/// </summary>
	public class TaskIconButton : Button
	{
		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
			"IsSelected", typeof(bool), typeof(TaskIconButton),
			new FrameworkPropertyMetadata(false, (d, e) => ((TaskIconButton)d).ShowImage()));

		private readonly TaskIcon taskIcon;
		private readonly Image image;

		public TaskIconButton(TaskIcon taskIcon)
		{
			this.taskIcon = taskIcon;
			this.image = new Image() { Stretch = Stretch.Uniform };
			this.Content = this.image;
			this.ToolTip = taskIcon.Tooltip;
			ShowImage();
		}

		public TaskIcon TaskIcon
		{
			get { return this.taskIcon; }
		}

		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		private void ShowImage()
		{
			this.image.Source = this.IsSelected ? this.taskIcon.ActiveImage : this.taskIcon.InactiveImage;
		}
	}
}
