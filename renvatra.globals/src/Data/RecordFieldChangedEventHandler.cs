/*
 * Handler type of IRecord.AfterFieldChanged and INotifyRecordFieldChanged.RecordFieldChanged.
 */
namespace RENVATRA.Data
{
    public delegate void RecordFieldChangedEventHandler(object sender, RecordFieldChangedEventArgs e);
}
