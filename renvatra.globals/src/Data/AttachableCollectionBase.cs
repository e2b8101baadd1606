/*
 * Keeps a collection of items tied to the record it is attached to and passes change notifications
 * upward. Attach and Detach set the shared _record and pass it on to every IAttachableObject item.
 * Assimilate attaches an entering item if a record is already set, and Unassimilate detaches a
 * leaving one. Item field changes and collection changes both go through OnObjectChanged. It
 * raises Changed plus this collection's own RecordFieldChanged, tagged with the field name its
 * owner assigned.
 */
using System;

namespace RENVATRA.Data
{
    public abstract class AttachableCollectionBase<T>
        : AssimilatingCollection<T>, IAttachableObject, INotifyRecordFieldChanged
    {
        #region INotifyRecordFieldChanged Members
        private event RecordFieldChangedEventHandler _recordFieldChanged;
        /// <summary>
        /// The owner supplies the field name under which this collection sits. It stays null until
        /// set, and OnObjectChanged reports it.
        /// </summary>
        void INotifyRecordFieldChanged.SetFieldName(string field) { fieldName = field; }
        event RecordFieldChangedEventHandler
           INotifyRecordFieldChanged.RecordFieldChanged
        {
            add { _recordFieldChanged += value; }
            remove { _recordFieldChanged -= value; }
        }
        private string fieldName;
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
            // Item field changes are re-raised under this collection's field name, not the item's,
            // so a listener sees the whole collection as the changed field.
            if (_recordFieldChanged != null) _recordFieldChanged(this, new RecordFieldChangedEventArgs(fieldName));
        }

        #endregion

        #region AssimilatingList Members
        public event AssimilateItemEventHandler<T> AssimilateItem;
        public event AssimilateItemEventHandler<T> UnassimilateItem;

        protected override void Assimilate(T item)
        {
            // if attached, attach new item
            if (IsAttached)
            {
                // Items that enter while the collection is detached are not attached here; a later
                // Attach reaches them through its loop.
                var attachable = item as IAttachableObject;
                if (attachable != null)
                {
                    attachable.Attach(_record);
                }
            }

            var notify = item as INotifyRecordFieldChanged;
            if (notify != null)
            {
                // Subscribing here and unsubscribing in Unassimilate keeps the handler in step
                // with the item's membership.
                notify.RecordFieldChanged += item_RecordFieldChanged;
            }

            if (AssimilateItem != null) AssimilateItem(this, new AssimilateItemEventArgs<T>(item));
        }
        protected override void Unassimilate(T item)
        {
            // detach newly unassimilated item
            var attachable = item as IAttachableObject;
            if (attachable != null)
            {
                // Runs whether or not this collection is attached, so every removed attachable
                // item gets Detach called.
                attachable.Detach();
            }

            var notify = item as INotifyRecordFieldChanged;
            if (notify != null)
            {
                notify.RecordFieldChanged -= item_RecordFieldChanged;
            }

            if (UnassimilateItem != null) UnassimilateItem(this, new AssimilateItemEventArgs<T>(item));
        }
        protected override void OnCollectionChanged(CollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            OnObjectChanged();
        }
        private void item_RecordFieldChanged(object sender, RecordFieldChangedEventArgs e)
        {
            OnObjectChanged();
        }

        #endregion

        #region IAttachableObject Members

        public void Attach(IRecord record)
        {
            // return if updating the same record
            if (record == null)
            {
                // A null record is handled as Detach. A record equal to the current one returns
                // early, so Attached is not raised twice. Switching straight from one record to
                // another raises Attached only, with no Detached for the old record.
                Detach();
                return;
            }
            else if (this._record == record) return;

            // set new record
            this._record = record;

            // attach items in collection recursively
            for (var i = 0; i < Count; i++)
            {
                if (this[i] is IAttachableObject)
                    ((IAttachableObject)this[i]).Attach(record);
            }

            // Raised only after the loop has attached every attachable item, so handlers see the
            // items already attached.
            OnAttached(new RecordEventArgs(record));
        }
        public void Detach()
        {
            if (this._record == null) return;

            // The event arguments are built before _record is cleared, so Detached still reports
            // the record being left.
            var args = new RecordEventArgs(_record);

            // null out record
            _record = null;

            // detach items in collection recursively
            for (var i = 0; i < Count; i++)
            {
                if (this[i] is IAttachableObject)
                    ((IAttachableObject)this[i]).Detach();
            }

            // Raised after _record is cleared and the items are detached, so handlers see
            // IsAttached as false.
            OnDetached(args);
        }

        #endregion
    }
}
