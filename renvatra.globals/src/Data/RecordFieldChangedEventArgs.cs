/*
 * Carries a changed field's name and, with the three-argument constructor, its old and new values;
 * with the one-argument constructor both values stay null.
 */
namespace RENVATRA.Data
{
    public sealed class RecordFieldChangedEventArgs
    {
        public RecordFieldChangedEventArgs(string field)
        {
            Field = field;
        }

        public RecordFieldChangedEventArgs(string field, object oldValue, object newValue)
        {
            Field = field;
            OldValue = oldValue;
            NewValue = newValue;
        }
        
        public string Field { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }
}
