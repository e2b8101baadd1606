/*
 * Declares the sender-plus-args handler delegate for the custom drag-and-drop event.
 */
using System.Windows.Threading;
using RENVATRA;
using RENVATRA.Documents;
using System.Windows;

namespace RENVATRA.Controls
{
    public delegate void CustomDragDrop4EventHandler(object sender, CustomDragDrop4EventArgs e);
}
