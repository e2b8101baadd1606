/*
 * Contract for a row-like object identified by a Guid. It belongs to a recordset and can be saved
 * or deleted. It reports attach, detach and field changes, and it exports itself to a package,
 * optionally with its associated records.
 */
using System;
using RENVATRA.Controls;

namespace RENVATRA.Data
{
    public interface IRecord : IExportable
    {
		event RecordFieldChangedEventHandler AfterFieldChanged;
        event RecordAttachedEventHandler Attached;
        event EventHandler Deleted;
        event RecordEventHandler Detached;

        bool HasChanges { get; }
        Guid id { get; }
        bool IsAttached { get; }
        bool IsDeleted { get; }
		IRecordset Recordset { get; }
		string RecordsetName { get; }

		void Delete();
        void ExportAllTo(System.IO.Packaging.Package package);
        void ExportAllTo(System.IO.Packaging.Package package, Func<AssociatedRecord, bool> predicate);
        AssociatedRecordCollection GetAssociatedRecords();
		void Save();
    }
}
