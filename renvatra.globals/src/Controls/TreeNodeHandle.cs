/*
 * A CheckBox subclass whose static constructor replaces the default style key, so themes look up a
 * style keyed to TreeNodeHandle instead of CheckBox.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENVATRA.Controls
{
    public class TreeNodeHandle : CheckBox
    {
        static TreeNodeHandle()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TreeNodeHandle),
                new FrameworkPropertyMetadata(typeof(TreeNodeHandle)));
        }

        public TreeNodeHandle()
            : base()
        {
        }
    }
}
