/*
 * Schema change handler; unlike the other handlers here, it takes no sender argument.
 */
namespace RENVATRA.Data
{
    public delegate void DataSchemaChangedEventHandler(DataSchemaChangedEventArgs e);
}
