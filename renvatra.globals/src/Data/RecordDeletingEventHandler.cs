/*
 * Handler type receiving RecordDeletingEventArgs with its sender.
 */
namespace RENVATRA.Data
{
    public delegate void RecordDeletingEventHandler(object sender, RecordDeletingEventArgs e);
}
