/*
 * Handler type of IRecord.Detached and IRecordset.RecordImported.
 */
namespace RENVATRA.Data
{
    public delegate void RecordEventHandler(object sender, RecordEventArgs e);
}
