using System.Windows;
using System.Windows.Controls;

namespace LANROTOR.Dialogs.PropertySheets
{
    /// <summary>
    /// Provides support for saving and restoring images.
    /// </summary>
    public interface IImagePropertySheet : RENVATRA.Controls.IPropertySheet
    {
        /// <summary>
        /// Gets or sets the image defined in the user control.
        /// </summary>
        System.Windows.Media.Imaging.BitmapSource Image { get; set; }
    }
}
