using System;

namespace RENVATRA.Data
{
    /// <summary>
    /// An object that a record holds as a field value: it follows the record it is attached to
    /// and tells the record when it changes, under the field name the record gives it.
    /// </summary>
    public abstract class AttachableObjectBase : IAttachableObject, INotifyRecordFieldChanged
    {
        #region INotifyRecordFieldChanged Members
        private string fieldName;
        public event RecordFieldChangedEventHandler RecordFieldChanged;
        public void SetFieldName(string field) { fieldName = field; }
        #endregion

        #region IAttachableObject Members
        private IRecord _record;

        public event RecordEventHandler Attached;
        public event EventHandler Changed;
        public event RecordEventHandler Detached;
        public bool IsAttached { get { return _record != null; } }
        public IRecord Record { get { return _record; } }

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
            if (RecordFieldChanged != null) RecordFieldChanged(this, new RecordFieldChangedEventArgs(fieldName));
        }

        /// <summary>
        /// Attaching to null detaches; attaching again to the same record does nothing.
        /// </summary>
        public void Attach(IRecord record)
        {
            if (record == null)
            {
                Detach();
                return;
            }
            if (this._record == record) return;

            this._record = record;
            OnAttached(new RecordEventArgs(record));
        }
        public void Detach()
        {
            if (this._record == null) return;

            // The args carry the record being let go, so Detached handlers still see it.
            var args = new RecordEventArgs(_record);
            _record = null;
            OnDetached(args);
        }
        #endregion
    }
}
