using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RENVATRA.Controls
{
    /// <summary>Implements a button that drops down a menu.</summary>
    public sealed class DropDownButton : DropDownButtonBase
    {
        /// <summary>Gets the list of items.</summary>
        [Bindable(true)]
        public ItemCollection Items
        {
            get
            {
                // The items are the base class's drop-down list, so adding here fills the menu
                // shown when the button opens.
                return this.DropDownItems;
            }
        }
        /// <summary>Gets the selected item.</summary>
        public MenuItem SelectedItem
        {
            get
            {
                // The new modifier exposes the base selection as a public property on this type;
                // reads and writes go straight to the base.
                return base.SelectedItem;
            }
            set
            {
                base.SelectedItem = value;
            }
        }
    }
}
