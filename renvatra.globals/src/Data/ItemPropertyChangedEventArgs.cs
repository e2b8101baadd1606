/*
 * Immutable pair of a changed property's name and the object it changed on; the constructor's node
 * argument becomes Item.
 */
using System.Runtime.CompilerServices;

namespace RENVATRA.Data
    {
    public class ItemPropertyChangedEventArgs
        {
        public readonly string PropertyName;
        public readonly object Item;

        public ItemPropertyChangedEventArgs(object node, string property)
            {
            this.Item = node;
            this.PropertyName = property;
            }
        }
    }
