/*
 * Generic handler type; T matches the item type of AssimilateItemEventArgs<T>.
 */
namespace RENVATRA.Data
{
    public delegate void AssimilateItemEventHandler<T>(object sender, AssimilateItemEventArgs<T> e);
}
