using System.Windows.Controls.Primitives;
using LANROTOR.Data;

namespace LANROTOR.Controls
{
	/// <summary>
	/// A toggle button shown as a tab. A tab made for a content name shows the name with its
	/// content type's image; one written in XAML shows its own Content.
	/// </summary>
	public class TabButton : ToggleButton
	{
		public TabButton()
		{
		}

		public TabButton(ContentName contentName)
		{
			ContentName = contentName;
			Content = new ImageTextContent(contentName.Name, ContentTypeImage.GetImage(contentName.Type));
			ContentTemplateSelector = new TabButtonContentTemplateSelector();
		}

		public ContentName ContentName { get; private set; }
	}
}
