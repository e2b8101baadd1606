using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Forms;
using RENVATRA.Documents;
using Binding = System.Windows.Data.Binding;
using Padding = System.Windows.Thickness;
using Size = System.Windows.Size;
using Graphics = System.Drawing.Graphics;
using SystemBrushes = System.Drawing.SystemBrushes;
using MessageBoxIcon = System.Windows.MessageBoxImage;
using Brush = System.Windows.Media.Brush;
using Pen = System.Windows.Media.Pen;

namespace RENVATRA.Controls
{
    /// <summary>
    /// Handlers get AfterNodeLabelEditEventArgs once a node label edit has ended.
    /// </summary>
    public delegate void AfterNodeLabelEditEventHandler(object sender, AfterNodeLabelEditEventArgs e);

    /// <summary>
    /// Handlers get BeforeNodeLabelEditEventArgs before a node label edit begins.
    /// </summary>
    public delegate void BeforeNodeLabelEditEventHandler(object sender, BeforeNodeLabelEditEventArgs e);
}
