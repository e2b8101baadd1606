/*
 * A message-box dialog with a check box. Forbid reads the check box, treating unchecked or
 * indeterminate as false. ForbidMessage sets the check box label, and Message sets the main
 * content. The constructor sets the exclamation icon after loading the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENVATRA.Dialogs
{
	/// <summary>
	/// Interaction logic for ForbiddableMessageBox.xaml
	/// </summary>
	public partial class ForbiddableMessageBox : MessageBoxBase
	{
		public ForbiddableMessageBox()
		{
			InitializeComponent();
			this.MessageBoxImage = MessageBoxImage.Exclamation;
		}

		public bool Forbid
		{
			get { return (checkForbid.IsChecked??false); }
			set { checkForbid.IsChecked=value; }
		}

		public object ForbidMessage
		{
			get { return checkForbid.Content; }
			set { checkForbid.Content=value; }
		}

		public object Message
		{
			get { return content.Content; }
			set { content.Content=value; }
		}
	}
}
