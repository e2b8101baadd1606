/*
 * Whether a schema change added or dropped something; Add is the default.
 */
namespace RENVATRA.Data
{
    public enum DataSchemaChangeType
    {
        Add,
        Drop
    }
}
