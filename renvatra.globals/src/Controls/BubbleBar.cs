using System.Windows;
using System.Windows.Controls;

namespace RENVATRA.Controls
{
    /// <summary>
    /// A strip over a page that holds its items side by side, as small rounded buttons or notes.
    /// </summary>
    public class BubbleBar : ItemsControl
    {
        private static readonly ItemsPanelTemplate RowPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));

        public BubbleBar()
        {
            this.ItemsPanel = RowPanel;
            this.Margin = new Thickness(0, 2, 0, 2);
        }
    }
}
