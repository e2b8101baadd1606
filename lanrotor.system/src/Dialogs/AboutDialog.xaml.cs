/*
 * Shows an about window that closes when any mouse button is released over it, after base
 * handling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANROTOR.Dialogs
{
	/// <summary>
	/// Interaction logic for AboutDialog.xaml
	/// </summary>
	public partial class AboutDialog : Window
	{
		public AboutDialog()
		{
			InitializeComponent();
		}

		#region events
		protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
			Close();
		}
		#endregion
	}
}
