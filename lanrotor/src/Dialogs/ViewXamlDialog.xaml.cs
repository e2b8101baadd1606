/*
 * Window that shows a XAML string in its viewer control; the value is held by the viewer, not the
 * window.
 */
using System.Windows;
using System.Windows.Controls;

namespace LANROTOR.Dialogs {
	public partial class ViewXamlDialog : RENVATRA.Dialogs.WindowBase {
		public ViewXamlDialog() {
			InitializeComponent();
		}
		public ViewXamlDialog(string title, string xaml): this() {
			Title = title;
			Xaml = xaml;
		}
		public string Xaml {
			get { return viewer.Xaml; }
			set { viewer.Xaml = value; }
		}
	}
}
