using System;

namespace RENVATRA.Data
{
    /// <summary>
    /// Object that belongs to a record while attached to it and reports its changes as a change
    /// of the record field it is kept in (the counterpart of AttachableCollectionBase for a
    /// single object).
    /// </summary>
    public abstract class AttachableObjectBase : IAttachableObject, INotifyRecordFieldChanged
    {
        #region INotifyRecordFieldChanged Members
        private event RecordFieldChangedEventHandler _recordFieldChanged;
        private string fieldName;

        /// <summary>
        /// The field name is sent with every RecordFieldChanged raised from this object; it stays
        /// null until the owner sets it.
        /// </summary>
        public void SetFieldName(string field) { fieldName = field; }

        public event RecordFieldChangedEventHandler RecordFieldChanged
        {
            add { _recordFieldChanged += value; }
            remove { _recordFieldChanged -= value; }
        }
        #endregion

        #region IAttachableObject Members
        private IRecord _record;

        public event RecordEventHandler Attached;
        public event EventHandler Changed;
        public event RecordEventHandler Detached;
        public bool IsAttached { get { return _record != null; } }
        public IRecord Record { get { return _record; } }

        /// <summary>
        /// Attaching null detaches; attaching the record already held does nothing.
        /// </summary>
        public void Attach(IRecord record)
        {
            if (record == null)
            {
                Detach();
                return;
            }
            if (_record == record) return;

            _record = record;
            OnAttached(new RecordEventArgs(record));
        }

        public void Detach()
        {
            if (_record == null) return;

            // The args are built before the record is cleared, so Detached handlers still get the
            // record that was let go.
            var args = new RecordEventArgs(_record);
            _record = null;
            OnDetached(args);
        }

        protected virtual void OnAttached(RecordEventArgs e)
        {
            if (Attached != null) Attached(this, e);
        }

        protected virtual void OnDetached(RecordEventArgs e)
        {
            if (Detached != null) Detached(this, e);
        }

        protected virtual void OnObjectChanged()
        {
            if (Changed != null) Changed(this, EventArgs.Empty);
            if (_recordFieldChanged != null) _recordFieldChanged(this, new RecordFieldChangedEventArgs(fieldName));
        }
        #endregion
    }
}
