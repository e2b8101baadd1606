using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LANROTOR.Controls
{
	/// <summary>
	/// The layer over the whole main window that shows one PopupFrame at a time. While a popup is
	/// shown the layer is visible and its shaded background keeps the mouse from the window under
	/// it. When the popup is accepted or rejected the layer removes it, hides itself and then
	/// completes or cancels the callback it was shown with, so the callback may show the next popup.
	/// </summary>
	public class PopupLayer : Grid
	{
		private PopupFrame popup;
		private AsyncResultCallback callback;

		public PopupLayer()
		{
			this.Background = new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF));
		}

		/// <summary>
		/// The popup now shown, or null.
		/// </summary>
		public PopupFrame Popup
		{
			get { return this.popup; }
		}

		/// <summary>
		/// Shows the popup; the callback (which may be null) is accepted or cancelled when the popup
		/// closes. A popup still shown is rejected first, so its own callback is cancelled.
		/// </summary>
		public void ShowPopup(PopupFrame popup, AsyncResultCallback callback)
		{
			if (this.popup != null)
				Close(this.popup, false);

			this.popup = popup;
			this.callback = callback;
			popup.Accepted += popup_Accepted;
			popup.Rejected += popup_Rejected;
			this.Children.Add(popup);
			this.Visibility = Visibility.Visible;
			popup.Focus();
		}

		private void Close(PopupFrame closing, bool accepted)
		{
			if (closing != this.popup)
				return;

			AsyncResultCallback closingCallback = this.callback;
			closing.Accepted -= popup_Accepted;
			closing.Rejected -= popup_Rejected;
			this.Children.Remove(closing);
			this.popup = null;
			this.callback = null;
			this.Visibility = Visibility.Collapsed;

			if (closingCallback != null)
			{
				if (accepted)
					closingCallback.Accept();
				else
					closingCallback.Cancel();
			}
		}

		private void popup_Accepted(PopupFrame popup)
		{
			Close(popup, true);
		}

		private void popup_Rejected(PopupFrame popup)
		{
			Close(popup, false);
		}
	}
}
