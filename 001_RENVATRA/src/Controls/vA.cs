using System.Windows.Threading;
using RENVATRA;
using RENVATRA.Documents;
using System.Windows;

namespace RENVATRA.Controls
{
    /// <summary>
    /// Where a dragged item lands relative to the target. None is the default value, so an unset
    /// field means no drop.
    /// </summary>
    public enum DropAction
    {
        None,
        Before,
        After,
        Under,
        First
    }

    /// <summary>
    /// Handlers get CustomDragDrop4EventArgs for the drag and drop events that use this signature.
    /// </summary>
    public delegate void CustomDragDrop4EventHandler(object sender, CustomDragDrop4EventArgs e);
}
