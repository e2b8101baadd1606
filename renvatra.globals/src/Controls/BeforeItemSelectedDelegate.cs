/*
 * Declares the sender-plus-args delegate for handling an item's pending selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using RENVATRA.Util;

namespace RENVATRA.Controls
{
    public delegate void BeforeItemSelectedEventHandler(object sender, BeforeItemSelectedEventArgs e);
}
