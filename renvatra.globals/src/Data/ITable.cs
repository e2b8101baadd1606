/*
 * Table contract: open with a progress reporter and an increment, save, revert, close, create, and
 * import from a package part. TryOpening returns a bool where Open returns nothing, and
 * ImportPriority gives each table an import rank.
 */
using System;
using RENVATRA.Controls;
using System.IO.Packaging;

namespace RENVATRA.Data
{
    public interface ITable
    {
        int Changes { get; }
        int Count { get; }
        IDatabase Database { get; }
		bool HasChanges { get; }
        ImportPriority ImportPriority { get; }
        bool IsOpen { get; }
        string Name { get; }
		string TableName { get; }

        void Close();
		void CreateTable();
		bool Import(PackagePart part, Func<ImportConflict, bool> overwriteConflict);
        void Open(bool isReadOnly, IProgress e, double increment);
		void Revert();
		void Save();
        void Save(IProgress e);
        bool TryOpening(bool isReadOnly, IProgress e, double increment);
    }
}
