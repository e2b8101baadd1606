/*
 * Handler type of IRecord.Attached, receiving RecordAttachedEventArgs.
 */
namespace RENVATRA.Data
{
    public delegate void RecordAttachedEventHandler(object sender, RecordAttachedEventArgs e);
}
