/*
 * Enumerates the two chart kinds, bar graph and scatter plot.
 */
using System.Windows;
using System.Windows.Controls;
using Vector = System.Windows.Vector;

namespace RENVATRA.Controls
{
    public enum GraphType
    {
        BarGraph,
        ScatterPlot
    }
}
