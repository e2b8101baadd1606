using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls;
using LANROTOR.Data;

namespace LANROTOR.Dialogs.PropertySheets
{
	/// <summary>
	/// First page of the setup wizard: greets the user and asks for the congregation's name, which
	/// the wizard gives to the first location.
	/// </summary>
	public class SetupWelcomePropertySheet : FlashControlBase, IPropertySheet
	{
		private const string WELCOME_TEXT = "Welcome to {0}. This wizard sets up {0} for your " +
			"congregation: its name, its locations with their lectionary and attendance, and the activation of {0}.";

		private readonly TextBox textCongregationName;

		public SetupWelcomePropertySheet()
		{
			StackPanel panel = new StackPanel() { Margin = new Thickness(8) };
			panel.Children.Add(new TextBlock() { Text = string.Format(WELCOME_TEXT, RENVATRA.AppUtilities.AppTitle), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) });
			panel.Children.Add(new TextBlock() { Text = "Name of your congregation:", Margin = new Thickness(0, 0, 0, 2) });
			this.textCongregationName = new TextBox();
			panel.Children.Add(this.textCongregationName);
			this.Content = panel;
		}

		public string Header
		{
			get { return "Welcome"; }
		}

		public void DisplayProperties()
		{
			this.ClearFlash();
			this.textCongregationName.Text = Globals.Preferences.CongregationName;
		}

		/// <summary>
		/// The first location takes the congregation's name while it has none of its own.
		/// </summary>
		public void SaveProperties()
		{
			string name = this.textCongregationName.Text.Trim();
			Globals.Preferences.CongregationName = name;
			Location location = App.Instance.OpenLocation;
			if (location != null && location.Name.Length == 0)
				location.Name = name;
		}

		public void RevertProperties()
		{
			this.DisplayProperties();
		}

		protected override void OnValidateControl(CancelEventArgs e)
		{
			if (this.textCongregationName.Text.Trim().Length == 0)
			{
				this.Flash = "Enter the name of your congregation.";
				this.FlashControl(this.textCongregationName);
				e.Cancel = true;
				return;
			}
			base.OnValidateControl(e);
		}
	}
}
