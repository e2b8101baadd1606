/*
 * Popup frame that displays XAML text, keeping none itself and passing the Xaml property to and
 * from its xamlViewer child.
 */
namespace LANROTOR.Controls {
	using System.Windows;
	using System.Windows.Controls;

	public partial class ViewXamlPopup: PopupFrame {
		public ViewXamlPopup() {
			InitializeComponent();
		}

		#region VIEW XAML POPUP
		public string Xaml {
			get {
				return xamlViewer.Xaml;
			}
			set {
				xamlViewer.Xaml = value;
			}
		}
		#endregion

	}
}
