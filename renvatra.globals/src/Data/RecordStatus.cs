/*
 * Record states; Default is zero, so an unset status reads as Default.
 */
namespace RENVATRA.Data
{
    public enum RecordStatus
    {
        Default,
        Detached,
        Added,
        Deleted,
    }
}
