/*
 * Contract for a database seen as a sequence of ITable objects. It opens its connection and
 * tables, saves or reverts changes with optional progress reporting, and attaches, detaches,
 * renames and shrinks its files. It also imports a package. Open and OpenConnection return lists
 * of DataError, and Import returns a list of exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO.Packaging;
using RENVATRA.Controls;

namespace RENVATRA.Data
{
	public interface IDatabase : IEnumerable<ITable>
	{
		event EventHandler Deleted;
		event EventHandler NameChanged;

		ITable this[int index] { get; }

		string ActualLdfPath { get; }
		string ActualMdfPath { get; }
		ITableCollection AllTables { get; }
		IDataConnection Connection { get; }
		int Count { get; }
		string DatabaseName { get; }
		string DefaultLdfPath { get; }
		string DefaultMdfPath { get; }
		bool HasChanges { get; }
		bool IsDeleted { get; }
		bool IsOpen { get; }
		string Name { get; set; }
		DatabaseProperties Properties { get; } 
		IRecordsetCollection Recordsets { get; }
		long State { get; set; }
		string StateString { get; set; }

		bool Attach();
		bool Attach(string mdfPath, string ldfPath);
		void Close();
		bool ContainsTable<T>() where T : ITable;
		bool Detach();
		/// <summary>
		/// Tables are fetched by type, so GetTable&lt;T&gt; reaches one table per type T.
		/// </summary>
		T GetTable<T>() where T : ITable;
		List<Exception> Import(Package package);
		bool LoadState(string path);
		List<DataError> Open();
		List<DataError> Open(IProgress progress, double incrementPerTable);
		List<DataError> OpenConnection();
		bool Rename(string name);
		void Revert(IProgress e);
		void Revert();
		void Save(IProgress e);
		void Save();
		bool SaveState();
		void Shrink();
		bool TryOpeningConnection();
	}
}
