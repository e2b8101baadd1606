using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RENVATRA.Dialogs
{
	/// <summary>
	/// Shows a flow document page by page before it is printed; OK goes on to printing, Cancel
	/// stops it.
	/// </summary>
	public class PrintPreviewDialog : DialogBase
	{
		public PrintPreviewDialog(FlowDocument document)
		{
			this.Title = "Print Preview";
			this.Width = 700;
			this.Height = 800;
			this.ActionOnClose = ActionOnClose.PromptToSave;
			this.Content = new FlowDocumentPageViewer { Document = document };
		}
	}
}
