using System.Windows;
using System.Windows.Controls;
using LANROTOR.Data;

namespace LANROTOR.Controls
{
	/// <summary>
	/// The tooltip of the open service's taskbar label: the service's name, its date, its feast or
	/// occasion, its location and its order of service.
	/// </summary>
	public class ServiceTooltip : StackPanel
	{
		public ServiceTooltip(Service service)
		{
			this.Children.Add(new TextBlock() { Text = service.Name, FontWeight = FontWeights.Bold });
			this.Children.Add(new TextBlock() { Text = service.Date.ToString("dddd, MMMM d, yyyy") });
			AddLine("Occasion: ", service.HolidayInstance.Name);
			AddLine("Location: ", service.Location == null ? null : service.Location.Name);
			AddLine("Order of Service: ", service.Liturgy == null ? null : service.Liturgy.Name);
		}

		private void AddLine(string caption, string value)
		{
			if (string.IsNullOrEmpty(value))
				return;
			this.Children.Add(new TextBlock() { Text = caption + value });
		}
	}
}
