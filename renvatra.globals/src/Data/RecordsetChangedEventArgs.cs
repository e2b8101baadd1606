using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace RENVATRA.Data
{
    /// <summary>
    /// <see cref="EventArgs"/> to be used when the <see cref="Recordset.CollectionChanged"/> event is raised.
    /// </summary>
    public class RecordsetChangedEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordsetChangedEventArgs"/> class.
        /// </summary>
        /// <param name="action">The <see cref="RecordsetChangedAction"/> that represents 
        /// the change.</param>
        public RecordsetChangedEventArgs(RecordsetChangedAction action) : this(action, (IRecord)null)
        {            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordsetChangedEventArgs"/> class.
        /// </summary>
        /// <param name="action">The <see cref="RecordsetChangedAction"/> that caused the event.</param>
        /// <param name="affectedRecord">The <see cref="IRecord"/> that caused the event.</param>
        /// <exception cref="ArgumentNullException"><paramref name="affectedRecord"/> is a null 
        /// reference (Nothing in Visual Basic).</exception>
        public RecordsetChangedEventArgs(RecordsetChangedAction action, IRecord affectedRecord)
        {
            Action = action;

            switch (action)
            {
                case RecordsetChangedAction.Add:
                // A move reports the record only in NewRecords and leaves OldRecords empty.
                case RecordsetChangedAction.Move:
                    if (affectedRecord == null)
                        throw new ArgumentNullException("affectedRecord");
                
                    NewRecords = new ReadOnlyCollection<IRecord>(
                        new List<IRecord>(){affectedRecord});
                    OldRecords = new ReadOnlyCollection<IRecord>(
                        new List<IRecord>());
                    break;

                case RecordsetChangedAction.Remove:
                    if (affectedRecord == null)
                        throw new ArgumentNullException("affectedRecord");

                    NewRecords = new ReadOnlyCollection<IRecord>(
                        new List<IRecord>());
                    OldRecords = new ReadOnlyCollection<IRecord>(
                        new List<IRecord>(){affectedRecord});
                    break;

                // Actions without a single affected record land here, so a null record is accepted
                // and both lists stay empty. Only these actions work with the action-only
                // constructor, because it passes a null record and Add, Move and Remove would
                // throw.
                default:
                    NewRecords = new ReadOnlyCollection<IRecord>(
                        new List<IRecord>());
                    OldRecords = new ReadOnlyCollection<IRecord>(
                        new List<IRecord>());
                    break;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordsetChangedEventArgs"/> class.
        /// </summary>
        /// <param name="action">The <see cref="RecordsetChangedAction"/> that caused the event.</param>
        /// <param name="oldRecords">A <see cref="IList&lt;IRecord&gt;"/> that contains the affected 
        /// records prior to the change.</param>
        /// <param name="newRecords">A <see cref="IList&lt;IRecord&gt;"/> that contains the affected 
        /// records after the original change.</param>
        public RecordsetChangedEventArgs(
            RecordsetChangedAction action, 
            IList<IRecord> oldRecords, 
            IList<IRecord> newRecords)
        {
            // Null lists become empty so that OldRecords and NewRecords are never null.
            if (oldRecords == null)
                oldRecords = new List<IRecord>();

            if (newRecords == null)
                newRecords = new List<IRecord>();

            Action = action;
            // ReadOnlyCollection wraps the given list without copying it, so later changes to the
            // caller's list show through these properties.
            OldRecords = new ReadOnlyCollection<IRecord>(oldRecords);
            NewRecords = new ReadOnlyCollection<IRecord>(newRecords);
        }

        #endregion

        /// <summary>
        /// Gets the <see cref="RecordsetChangedAction"/> that caused the <see cref="Recordset.CollectionChanged"/> 
        /// event.
        /// </summary>
        public RecordsetChangedAction Action { get; private set; }

        /// <summary>
        /// Gets a <see cref="ICollection&lt;IRecord&gt;"/> that contains the affected 
        /// records after the change.
        /// </summary>
        public ReadOnlyCollection<IRecord> NewRecords { get; private set; }

        /// <summary>
        /// Gets a <see cref="ICollection&lt;IRecord&gt;"/> that contains the affected 
        /// records prior to the change.
        /// </summary>
        public ReadOnlyCollection<IRecord> OldRecords { get; private set; }

        /// <summary>
        /// The cast maps by numeric value, so each RecordsetChangedAction member must keep the same
        /// value as its NotifyCollectionChangedAction counterpart. The read-only collections pass
        /// as non-generic lists because ReadOnlyCollection&lt;T&gt; implements IList.
        /// </summary>
        public NotifyCollectionChangedEventArgs ToNotifyCollectionChangedEventArgs()
        {
            NotifyCollectionChangedAction action = (NotifyCollectionChangedAction)Action;

            switch (action)
            {
                case NotifyCollectionChangedAction.Add:
                    return new NotifyCollectionChangedEventArgs(
                        action, (System.Collections.IList)NewRecords);

                case NotifyCollectionChangedAction.Remove:
                    return new NotifyCollectionChangedEventArgs(
                        action, (System.Collections.IList)OldRecords);

                // RecordsetChangedAction has no Replace, and Move carries no indices here, so it is
                // reported as a reset like any other action.
                default:
                    return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            }
        }
    }
}
