using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls;

namespace LANROTOR.Dialogs.PropertySheets
{
	/// <summary>
	/// Last page of the activation and setup wizards: the wizard sets its header and its text to
	/// the outcome of the activation before the page is shown. Text is shown wrapped.
	/// </summary>
	public class FinishPropertySheet : FlashControlBase, IPropertySheet
	{
		private string header = "Finished";

		public string Header
		{
			get { return this.header; }
			set { this.header = value ?? ""; }
		}

		protected override void OnContentChanged(object oldContent, object newContent)
		{
			string text = newContent as string;
			if (text != null)
			{
				this.Content = new TextBlock() { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(8) };
				return;
			}
			base.OnContentChanged(oldContent, newContent);
		}

		public void DisplayProperties()
		{
			this.ClearFlash();
		}

		public void SaveProperties()
		{
		}

		public void RevertProperties()
		{
		}

	}
}
