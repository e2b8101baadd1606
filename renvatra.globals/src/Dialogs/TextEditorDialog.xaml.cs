/*
 * Dialog with a caption label and a text box, exposing the label's content and the box's text as
 * string properties.
 */
using System.Windows;
using System.Windows.Controls;
namespace RENVATRA.Dialogs
{
  /// <summary>
  /// Interaction logic for TextEditorDialog.xaml
  /// </summary>
  public partial class TextEditorDialog : DialogBase
  {
    public TextEditorDialog() {
      InitializeComponent();
    }

    public string Label {
      get {
        // Gives null when the label's content was set to something other than a string.
        return labelLabel.Content as string;
      }
      set {
        this.labelLabel.Content = value;
      }
    }

    public string TextContent
    {
      get
      {
        return this.textBox.Text;
      }
      set
      {
        this.textBox.Text = value;
      }
    }
  }
}
