/*
 * Dialog whose TitleOnly property reads or sets whether the title-only radio button is checked.
 */
using System.Windows;
using System.Windows.Controls;

namespace LANROTOR.Dialogs {
	/// <summary>
	/// Interaction logic for IncludeRiteDialog.xaml
	/// </summary>
	public partial class IncludeRiteDialog : RENVATRA.Dialogs.DialogBase {
		public IncludeRiteDialog() {
			InitializeComponent();
		}

		public bool TitleOnly { get { return this.radioTitleOnly.IsChecked == true; } set { this.radioTitleOnly.IsChecked = value; } }
	}
}
