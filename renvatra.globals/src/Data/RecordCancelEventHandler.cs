/*
 * Handler type of IRecordset.RecordImporting, receiving RecordCancelEventArgs.
 */
namespace RENVATRA.Data
{
    public delegate void RecordCancelEventHandler(object sender, RecordCancelEventArgs e);
}
