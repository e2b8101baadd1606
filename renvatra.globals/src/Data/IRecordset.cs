/*
 * Table of IRecord objects reachable by index, with Append and Add plus events for changes,
 * imports and field edits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace RENVATRA.Data
{
    public interface IRecordset : ITable, IEnumerable, INotifyCollectionChanged
    {
        event RecordsChangedEventHandler RecordsetChanged;
        event RecordCancelEventHandler RecordImporting;
        event RecordEventHandler RecordImported;
        event RecordsetFieldChangedEventHandler RecordModified;

        IRecord this[int index] { get; }

        IRecord Append();
        bool Add(IRecord record);
        Type GetRecordType();
    }

    public delegate void RecordsChangedEventHandler(object sender, RecordsetChangedEventArgs e);
    /// <summary>
    /// Numbers match NotifyCollectionChangedAction for Add, Remove, Move and Reset; 2, which is
    /// Replace there, has no member here.
    /// </summary>
    public enum RecordsetChangedAction
    {
		Add = 0,
        Remove = 1,
        Move = 3,
        Reset = 4
    }
}
