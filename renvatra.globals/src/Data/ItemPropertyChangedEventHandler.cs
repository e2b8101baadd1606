/*
 * Handler type receiving ItemPropertyChangedEventArgs with its sender.
 */
namespace RENVATRA.Data
{
    public delegate void ItemPropertyChangedEventHandler(object sender, ItemPropertyChangedEventArgs e);
}
