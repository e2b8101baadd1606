/*
 * Shows one service as a button: a non-null service fills the colour swatch, the weekday-and-date
 * text (for example "Sunday, March 3") and the name, while null hides it.
 */
using System.Windows.Controls;
using LANROTOR.Data;
using System.Windows.Media;

namespace LANROTOR.Controls {
	public partial class TaskServiceButton : Button {
		private Service service;

		public TaskServiceButton() {
			this.InitializeComponent();
		}

		public Service Service {
			get { return this.service; }
			set {
				// Assigning the same instance again does nothing, so the visuals are not rebuilt.
				if (this.service != value) {
					this.service = value;
					// Hidden keeps the button's layout space, unlike Collapsed.
					if (value == null) this.Visibility = System.Windows.Visibility.Hidden;
					else {
						this.Visibility = System.Windows.Visibility.Visible;
						this.colorBox.Fill = new SolidColorBrush(value.HolidayInstance.Color.color);
						this.dateText.Text = value.Date.ToString("dddd, MMMM d");
						this.serviceText.Text = value.Name;
					}
				}
			}
		}
	}
}
