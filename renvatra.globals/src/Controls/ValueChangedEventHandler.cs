/*
 * Declares a generic value-change handler delegate typed by T.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace RENVATRA.Controls {
   public delegate void ValueChangedEventHandler<T>(object sender, ValueChangedEventArgs<T> e);
}
