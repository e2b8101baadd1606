/*
 * Raises RecordFieldChanged; SetFieldName takes the name of a field.
 */
namespace RENVATRA.Data
{
    public interface INotifyRecordFieldChanged
    {
        void SetFieldName(string field);
        event RecordFieldChangedEventHandler RecordFieldChanged;
    }
}
