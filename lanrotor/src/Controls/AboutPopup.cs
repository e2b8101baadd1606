using System.Windows;

namespace LANROTOR.Controls
{
	/// <summary>
	/// The Help menu's About box: the About panel (version, edition, customer number, server and
	/// the loaded modules) in a popup with a single Close button.
	/// </summary>
	public class AboutPopup : PopupFrame
	{
		public AboutPopup()
		{
			this.Content = new About();
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			btnOne.Content = "Close";
			btnTwo.Visibility = Visibility.Collapsed;
		}
	}
}
