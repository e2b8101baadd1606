/*
 * Handler type of IRecordset.RecordModified, receiving RecordsetFieldChangedEventArgs.
 */
namespace RENVATRA.Data
{
    public delegate void RecordsetFieldChangedEventHandler(
		object sender, RecordsetFieldChangedEventArgs e);
}
