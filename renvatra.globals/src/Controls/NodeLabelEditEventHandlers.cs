/*
 * Declares the handler delegates for the events before and after a node's label is edited, each
 * taking a sender and its own args type.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Forms;
using RENVATRA.Documents;

namespace RENVATRA.Controls
{
    public delegate void AfterNodeLabelEditEventHandler(object sender, AfterNodeLabelEditEventArgs e);

    public delegate void BeforeNodeLabelEditEventHandler(object sender, BeforeNodeLabelEditEventArgs e);
}
