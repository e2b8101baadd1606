/*
 * Keeps a typed, in-memory list of database records and writes changes back to their table with
 * SQL it builds itself. Open loads rows into List through LoadRecord, using the field order set up
 * in Init. Add, Remove and Revert mark records as added, deleted or reverted, and deleted records
 * wait in DeletedList. Save then sends one INSERT, UPDATE or DELETE per changed record, all
 * sharing one timestamp. An update or delete that does not hit exactly one row goes to the Resolve
 * methods, which may ask the user how to proceed. Package import and export go through Find,
 * Import, Store and Delete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Windows;

using RENVATRA.Controls;
using RENVATRA.Dialogs;

namespace RENVATRA.Data
{
	public abstract class RecordsetBase<RecordT, RecordsetT> : TableBase, IRecordset, ITable, INotifyCollectionChanged, IEnumerable<RecordT>, IEnumerable
		where RecordT : RecordBase<RecordT, RecordsetT>, new()
		where RecordsetT : RecordsetBase<RecordT, RecordsetT>
	{
        /// <summary>
        /// Shortens long hex literals in SQL text, such as for a log. A run starts at a "0x" pair
        /// and ends at the first character that is not a letter or digit. If the run is longer than
        /// 20 characters, counting the "0x", it becomes "[hex]". For example, "0x" followed by 22
        /// hex digits is 24 characters, so it is replaced. A run that reaches the end of the string
        /// has no terminator, so it is left as it is.
        /// </summary>
        public static string CleanSQL(string sql)
        {
            int start = -1;
            for (int i = 0; i < sql.Length; i++)
            {
                if (start > 0 && !char.IsLetterOrDigit(sql[i]))
                {
                    int count = i - start;
                    if (count > 20)
                    {
                        sql = sql.Remove(start, count);
                        sql = sql.Insert(start, "[hex]");
                        // After the splice, index start+5 is the terminator that follows "[hex]",
                        // so scanning resumes just past the replacement.
                        i = start + 5;
                    }
                    start = -1;
                }
                if (sql[i] == 'x' && i > 0 && sql[i - 1] == '0')
                {
                    start = i - 1;
                }
            }
            return sql;
        }

        /// <summary>
        /// Marked NonSerialized so that subscribers are not carried along when the recordset is
        /// serialized.
        /// </summary>
        [ field: NonSerialized ]
		private event NotifyCollectionChangedEventHandler _collectionChanged = null;
		/// <summary>
		/// Implemented explicitly, and raised together with RecordsetChanged by OnRecordsetChanged.
		/// </summary>
		event NotifyCollectionChangedEventHandler INotifyCollectionChanged.CollectionChanged
		{
			add { this._collectionChanged += value; }
			remove { this._collectionChanged -= value; }
		}

		#region instance fields

		/// <summary>
		/// Appended as raw text after the select command in Open, so it must carry its own keyword
		/// and leading space. When empty, nothing is added.
		/// </summary>
		private string            orderBy = "";
		private string            whereClause = "";
		/// <summary>
		/// When false, Open loads nothing, and TryFind queries the database one id at a time.
		/// </summary>
		private bool              loadRecordsOnOpen = true;
		private bool              cacheRecordsInMemory = true;
		/// <summary>
		/// True for writable recordsets. It adds modified3 to the loaded fields and enables the
		/// timestamp check in GetWhereClause.
		/// </summary>
		private bool              includeModified = false;
		
		protected readonly List<RecordT>
		                          List = new List<RecordT>();
		/// <summary>
		/// Records removed from this recordset that still exist in the database. Save issues their
		/// DELETE commands, and entries leave this list only after a delete succeeds.
		/// </summary>
		private readonly List<RecordT>
		                          DeletedList = new List<RecordT>();
		/// <summary>
		/// Filled lazily by GetDefaults. TryFind and ToArray place these records ahead of the
		/// loaded ones.
		/// </summary>
		protected RecordT[]       defaultValues = null;
		/// <summary>
		/// Maps each reader column position to its schema field index. It is built in the same
		/// order as fieldsOnInit.
		/// </summary>
		private int[]             indexMap;
		private string[]          fieldsOnInit;
		private bool              isOpen = false;
		
		// object-oriented event management
		[field: NonSerialized]
		private RecordsChangedEventHandler
		                          recordsChanged = null;
		[field: NonSerialized]
		private RecordCancelEventHandler
		                          recordImporting = null;
		[field: NonSerialized]
		private RecordEventHandler
		                          recordImported = null;
		[field: NonSerialized]
		private RecordsetFieldChangedEventHandler
		                          recordModified = null;

		#endregion instance fields
		#region protected constructors

        protected RecordsetBase(IDataConnection connection, string[] fieldsOnInit)
            : base(connection, RecordBase<RecordT, RecordsetT>.GetRecordSchema(), new[] {"id"}, typeof(RecordsetT).Name)
        {
            Init(fieldsOnInit);
        }

        protected RecordsetBase(IDatabase database, string[] fieldsOnInit)
            : base(database, RecordBase<RecordT, RecordsetT>.GetRecordSchema(), new[] { "id" }, typeof(RecordsetT).Name)
        {
            Init(fieldsOnInit);
        }

        private void Init(string[] fieldsOnInit)
        {
            // This must be set before the array is built, because it decides whether modified3 is
            // inserted.
            includeModified = !IsReadOnly;

			// determine whether id or modified3 are already in this array
			bool hasId = false;
			bool hasModified = false;
			for (int i = 0; i < fieldsOnInit.Length; i++)
			{
				if (fieldsOnInit[i].Equals("id"))
				{
					hasId = true;
				}
				else if (fieldsOnInit[i].Equals("modified3"))
				{
					hasModified = true;
				}
			}

			// make a new array as necessary, inserting id and modified3 as appropriate
			int length = fieldsOnInit.Length;
			if (!hasId)
			{
				length++;
			}
			if (includeModified && !hasModified)
			{
				length++;
			}
			// The order is "id", then "modified3" if it was needed, then the caller's fields. For
			// example, ["name"] in a writable recordset becomes ["id","modified3","name"].
			this.fieldsOnInit = new string[length];
			int j = 0;
			if (!hasId)
			{
				this.fieldsOnInit[j] = "id";
				j++;
			}
			if (includeModified && !hasModified)
			{
				this.fieldsOnInit[j] = "modified3";
				j++;
			}
			fieldsOnInit.CopyTo(this.fieldsOnInit, j);

			// create map for quick translation of reader's fields to our schema's fields
			indexMap = new int[this.fieldsOnInit.Length];
			for (int i = 0; i < this.fieldsOnInit.Length; i++)
			{
				indexMap[i] = SchemaIndexOf(this.fieldsOnInit[i]);
			}
		}

		#endregion protected constructors
		#region object-oriented events

		public event RecordsChangedEventHandler RecordsetChanged
		{
			add { this.recordsChanged += value; }
			remove { this.recordsChanged -= value; }
		}

		public event RecordCancelEventHandler RecordImporting
		{
			add { this.recordImporting += value; }
			remove { this.recordImporting -= value; }
		}

		public event RecordEventHandler RecordImported
		{
			add { this.recordImported += value; }
			remove { this.recordImported -= value; }
		}

		public event RecordsetFieldChangedEventHandler RecordModified
		{
			add { this.recordModified += value; }
			remove { this.recordModified -= value; }
		}

		#endregion object-oriented events
		#region TableBase

		/// <summary>
		/// Counts pending deletions plus every loaded record that is added or has changes. This
		/// matches what Save will try to write.
		/// </summary>
		public override int Changes
		{
			get
			{
				int count = DeletedList.Count;
				for (int i = 0; i < List.Count; i++)
				{
					RecordT record = List[i];
					if (record.HasChanges || record.IsAdded)
					{
						count++;
					}
				}
				return count;
			}
		}

		public override int Count
		{
			get
			{
				// When records are not loaded, or the recordset is closed, List is not the full
				// table, so the count comes from the base class.
				return (loadRecordsOnOpen && isOpen) ? List.Count : base.Count;
			}
		}

		public override bool HasChanges
		{
			get
			{
				// A pending deletion is enough to count as a change, even if no loaded record has
				// changed.
				if (DeletedList.Count > 0)
				{
					return true;
				}
				for (int i = 0; i < List.Count; i++)
				{
					RecordT record = List[i];
					if (record.HasChanges || record.IsAdded)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsOpen
		{
			get
			{
				return isOpen;
			}
		}

		/// <summary>
		/// Defaults come first, and Union drops any record that appears twice. Enumerating this
		/// recordset opens it if it is closed.
		/// </summary>
		public IEnumerable<RecordT>
		       RecordsAndDefaults
		{
			get
			{
				return defaultValues.Union(this);
			}
		}

		public override void Open(bool isReadOnly, IProgress e, double increment)
		{
			// Opening twice does nothing, so records already in List and their pending edits are
			// kept.
			if (isOpen)
			{
				return;
			}
			base.Open(isReadOnly, e, increment);
			List.Clear();
			if (loadRecordsOnOpen)
			{
				IDataReader reader = null;
				try
				{
					// whereClause and orderBy are appended as given. Each row advances the
					// progress value by increment.
					reader = ExecuteReader(GetSelectCommand(fieldsOnInit) + whereClause + orderBy);
					while (reader.Read())
					{
						LoadRecord(reader);
						if (e != null)
						{
							e.Value += increment;
						}
					}
				}
				finally
				{
					if (reader != null)
					{
						// The reader is closed in the finally block, so it is released even if
						// loading a row throws.
						reader.Close();
					}
				}
			}
			// Defaults are computed only once and survive Close and reopen.
			if (defaultValues == null)
			{
				defaultValues = GetDefaults();
			}
			isOpen = true;
		}

		public override void Close()
		{
			// Loaded records are dropped, but DeletedList and defaultValues are kept.
			List.Clear();
			base.Close();
			isOpen = false;
		}

		#endregion TableBase
		#region public methods

		public Type GetRecordType()
		{
			return typeof(RecordT);
		}

		public bool Add(RecordT record)
		{
			return Add(record, false);
		}

		public RecordT Append()
		{
			RecordT record = RecordBase<RecordT, RecordsetT>.Create();
			Add(record);
			return record;
		}

		public virtual RecordT Find(Guid id)
		{
			RecordT result = null;
			// If the id is not found, this returns the first default record, which is null when
			// there are no defaults.
			return TryFind(id, ref result) ? result : GetDefaultValue();
		}

		/// <summary>
		/// Searches the default records first, then List, then the database itself when records are
		/// not loaded on open. It throws if the recordset is closed.
		/// </summary>
		public virtual bool TryFind(Guid id, ref RecordT result)
		{
			if (!IsOpen)
			{
				throw new Exception("Recordset '" + Name + "' is not open.");
			}

			RecordT record;
			int i;
			int j;

			if (defaultValues != null)
			{
				for (i = 0; i < defaultValues.Length; i++)
				{
					Guid defaultId = defaultValues[i].id;
					if (defaultId.Equals(id))
					{
						result = defaultValues[i];
						return true;
					}
				}
			}

			for (j = 0; j < List.Count; j++)
			{
				record = List[j];
				if (record != null)
				{
					if (record.id.Equals(id))
					{
						result = record;
						return true;
					}
				}
			}

			// With lazy loading, a record found by this path goes through LoadRecord, and is added
			// to List only if caching is on.
			if (!loadRecordsOnOpen)
			{
				record = GetRecordDirect(id);
				if (record != null)
				{
					result = record;
					return true;
				}
			}

			return false;
		}

		public RecordT GetDefaultValue()
		{
			if (defaultValues.Length == 0)
			{
				return null;
			}
			return defaultValues[0];
		}

		/// <summary>
		/// Returns true without raising an event for null or already-deleted records. A real
		/// removal raises a Remove change event.
		/// </summary>
		public bool Remove(RecordT record)
		{
			if (IsReadOnly)
			{
				throw new ReadOnlyException();
			}
			if (record == null)
			{
				return true;
			}
			if (record._isDeleted)
			{
				return true;
			}
			if (!RemoveInternal(record))
			{
				return false;
			}
			OnRecordDeleted(record);
			return true;
		}

		/// <summary>
		/// Removes several records but raises a single Remove event listing all of them, instead of
		/// one event per record. Records already deleted are skipped.
		/// </summary>
		public bool RemoveMultiple(IEnumerable<RecordT> records)
		{
			if (IsReadOnly)
			{
				throw new ReadOnlyException();
			}
			if (records == null)
			{
				return true;
			}
			bool result = true;
			List<IRecord> succeeded = new List<IRecord>();

			foreach (RecordT record in records)
			{
				if (record._isDeleted)
				{
					continue;
				}
				if (RemoveInternal(record))
				{
					succeeded.Add(record);
				}
				else
				{
					result = false;
				}
			}

			if (succeeded.Count > 0)
			{
				OnRecordsetChanged(new RecordsetChangedEventArgs(RecordsetChangedAction.Remove, succeeded, new List<IRecord>()));
			}
			return result;
		}

		public RecordT[] ToArray()
		{
			return ToArray(true);
		}

		/// <summary>
		/// When default records are included, they come first. For example, 2 defaults and 3 loaded
		/// records give an array of 5, with the defaults at 0 and 1.
		/// </summary>
		public RecordT[] ToArray(bool includeDefaultValues)
		{
			if (includeDefaultValues)
			{
				if (defaultValues == null)
				{
					defaultValues = GetDefaults();
				}
				if (defaultValues != null && defaultValues.Length > 0)
				{
					RecordT[] array = new RecordT[List.Count + defaultValues.Length];
					defaultValues.CopyTo(array, 0);
					List.CopyTo(array, defaultValues.Length);
					return array;
				}
			}
			return List.ToArray();
		}

		public override void Revert()
		{
			if (IsReadOnly)
			{
				AppUtilities.AppLog.WriteLine(GetType().Name + ".Revert: this table is read only.");
				return;
			}

			// delete must be reverted first so that if any appended records have the
			// id as one of the records being deleted, they don't overwrite
			while (DeletedList.Count > 0)
			{
				RecordT record = DeletedList[0];
				record.Revert();
			}

			// revert the rest: if a record has been added, it must be removed so that if
			// it comes before a record being reverted, it does not use that id
			int i = 0;
			// An added record is taken out of List by RevertInternal, so the next record moves
			// into slot i. That is why the index advances only for records that were not added.
			while (i < List.Count)
			{
				RecordT record = List[i];
				if (!record._isAdded)
				{
					i++;
				}
				RevertInternal(record);
			}
		}

		public override void Save(IProgress e)
		{
			if (IsReadOnly)
			{
				throw new InvalidOperationException("Cannot save changes to a read-only recordset.");
			}
			// One timestamp is shared by every command in this pass, so all rows saved together
			// carry the same modified3 value.
			long timestamp = DataUtilities.GetTimestamp();
			bool? result;
			int i;

			for (i = 0; i < List.Count; i++)
			{
				result = Save(List[i], timestamp);
				// A false result means there was nothing to save, and a null result means the save
				// failed. Only true advances the progress.
				if (result == true && e != null)
				{
					e.Value += 1;
				}
			}

			i = 0;
			// A successful delete removes the record from DeletedList inside Save(record,
			// timestamp), so the next record moves into slot i. Only a failure advances i, which
			// keeps failed deletions in place.
			while (DeletedList.Count > i)
			{
				result = Save(DeletedList[i], timestamp);
				if (result != true)
				{
					i++;
				}
				else if (e != null)
				{
					e.Value += 1;
				}
			}

			// When caching is off, saved records are dropped after saving; any that failed to save
			// stay, as do failed deletions in DeletedList, for a later save.
			if (!cacheRecordsInMemory)
			{
				List.RemoveAll(record => !record.HasChanges && !record.IsAdded);
			}
		}

		#endregion public methods
		#region protected properties
		
		protected bool CacheRecordsInMemory
		{
			get { return this.cacheRecordsInMemory; }
			set { this.cacheRecordsInMemory = value; }
		}

		protected bool LoadRecordsOnOpen
		{
			get { return this.loadRecordsOnOpen; }
			set { this.loadRecordsOnOpen = value; }
		}

		protected string OrderBy
		{
			get { return this.orderBy; }
			set { this.orderBy = value; }
		}

		protected string WhereClause
		{
			get { return this.whereClause; }
			set { this.whereClause = value; }
		}

		/// <summary>
		/// True when records are neither loaded on open nor cached. In that mode AddChangedRecord
		/// keeps only changed records in List so that Save can find them.
		/// </summary>
		public bool CachesOnlyChangedRecords
		{
			get { return !loadRecordsOnOpen && !cacheRecordsInMemory; }
		}

		#endregion protected properties
		#region protected methods

		/// <summary>
		/// Loads the row with the given id, or returns null if the query returns no row.
		/// </summary>
		private RecordT GetRecordDirect(Guid id)
		{
			IDataReader reader = null;
			try
			{
				reader = ExecuteReader(GetSelectCommand(fieldsOnInit) + " WHERE (([id]=" + DataUtilities.FormatSQLValue(id) + "))");
				if (reader.Read())
				{
					return LoadRecord(reader);
				}
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
			return null;
		}

		protected RecordT LoadRecord(IDataRecord reader)
		{
			RecordT record = CreateRecordInternal();
			for (int i = 0; i < indexMap.Length; i++)
			{
				// Column i of the reader is stored into schema field indexMap[i]. A null value is
				// stored as DBNull.
				object value = reader.GetValue(i);
				if (value == null)
				{
					value = DBNull.Value;
				}
				record.InitializeField(indexMap[i], value);
			}
			// The record is attached to this recordset in every case. It joins List only if
			// Assimilate accepts it and caching is on.
			if (Assimilate(record, false) && cacheRecordsInMemory)
			{
				List.Add(record);
			}
			return record;
		}

		/// <summary>
		/// Overridden to supply built-in records. The base version returns an empty array.
		/// </summary>
		protected virtual RecordT[] GetDefaults()
		{
			return new RecordT[0];
		}

		/// <summary>
		/// With the concurrency check, this produces " WHERE (([id]=X) AND ([modified3]=Y))", and
		/// without it " WHERE (([id]=X))". If another user saved the row since it was loaded, its
		/// modified3 no longer matches and the command affects zero rows. Save treats that as a
		/// failure.
		/// </summary>
		protected virtual string GetWhereClause(RecordT record, bool checkConcurrency)
		{
			StringBuilder sql = new StringBuilder();
			sql.Append(" WHERE (([id]=");
			sql.Append(DataUtilities.FormatSQLValue(record.id));
			if (checkConcurrency && includeModified)
			{
				sql.Append(") AND ([modified3]=");
				sql.Append(DataUtilities.FormatSQLValue(record.modified));
			}
			sql.Append("))");
			return sql.ToString();
		}

		protected virtual string GetDeleteCommand(RecordT record, bool checkConcurrency)
		{
			StringBuilder sql = new StringBuilder();
			sql.Append("DELETE FROM [");
			sql.Append(TableName);
			sql.Append("]");
			sql.Append(GetWhereClause(record, checkConcurrency));
			return sql.ToString();
		}

		/// <summary>
		/// Every schema field whose current value is not null is written, through PreSaveField.
		/// modified3 is set to the new timestamp and modifiedBy to username. The WHERE clause still
		/// compares against record.modified as it stands.
		/// </summary>
		protected virtual string GetUpdateCommand(RecordT record, long timestamp, bool checkConcurrency)
		{
			StringBuilder sql = new StringBuilder();
			sql.Append("UPDATE [");
			sql.Append(TableName);
			sql.Append("] SET ");
			RecordFieldSchema fieldSchema;
			string             separator = "";
			object             value;

			for (int i = 0; i < _schema.Length; i++)
			{
				fieldSchema = _schema[i];
				if (fieldSchema.name == "modified3")
				{
					value = timestamp;
				}
                else if (fieldSchema.name == "modifiedBy")
                {
                    value = username;
                }
				else
				{
					value = record.GetFieldCurrentValue(i);
					if (value == null)
					{
						continue;
					}
					value = record.PreSaveField(fieldSchema.name, value);
				}
				sql.Append(separator);
				sql.Append("[");
				sql.Append(fieldSchema.name);
				sql.Append("]=");
				sql.Append(DataUtilities.FormatSQLValue(value, fieldSchema.type, fieldSchema.length));
				separator = ", ";
			}
			sql.Append(GetWhereClause(record, checkConcurrency));
			return sql.ToString();
		}

		/// <summary>
		/// Builds the column list and the value list in two passes, which must skip the same
		/// fields. The audit columns are always included, and other fields are included only when
		/// their PreSaveField result is not null. For example, with fields id, name (null) and
		/// created3, the result is INSERT INTO [T] ([id], [created3]) VALUES (idValue, timestamp).
		/// </summary>
		protected virtual string GetInsertCommand(RecordT record, long timestamp)
		{
			StringBuilder  sql = new StringBuilder();
			sql.Append("INSERT INTO [");
			sql.Append(TableName);
			sql.Append("] ([");

			RecordFieldSchema fieldSchema;
			string            separator = "";
			object[]          values = new object[_schema.Length];

			for (int i = 0; i < _schema.Length; i++)
			{
				fieldSchema = _schema[i];
				// PreSaveField results are kept here so that the second pass can reuse them
				// without calling it again.
				values[i] = record.PreSaveField(fieldSchema.name, record[i]);
				if (fieldSchema.name.Equals("created3") ||
					fieldSchema.name.Equals("modified3") ||
					fieldSchema.name.Equals("createdBy") ||
					fieldSchema.name.Equals("modifiedBy") ||
                    values[i] != null)
				{
					sql.Append(separator);
					sql.Append(fieldSchema.name);
					// This separator closes one bracket and opens the next. Together with the
					// opening "([" and the closing "])", it produces "[a], [b]".
					separator = "], [";
				}
			}

			sql.Append("]) VALUES (");
			separator = "";
			object value;

			for (int i = 0; i < _schema.Length; i++)
			{
				fieldSchema = _schema[i];

				switch (fieldSchema.name)
				{
					case "created3" :
					case "modified3" :
						value = timestamp;
						break;
					case "createdBy" :
					case "modifiedBy" :
						value = username;
						break;
					default:
						value = values[i];
						if (value == null)
							continue;
						break;
				}

				sql.Append(separator);
				sql.Append(DataUtilities.FormatSQLValue(value, fieldSchema.type, fieldSchema.length));
				separator = ", ";
			}
			sql.Append(")");
			return sql.ToString();
		}

		protected virtual void OnRecordAdded(RecordT record)
		{
			OnRecordsetChanged(new RecordsetChangedEventArgs(RecordsetChangedAction.Add, record));
		}

		protected virtual void OnRecordDeleted(RecordT record)
		{
			OnRecordsetChanged(new RecordsetChangedEventArgs(RecordsetChangedAction.Remove, record));
		}

		protected internal virtual void OnRecordImporting(RecordCancelEventArgs e)
		{
			if (recordImporting != null)
			{
				recordImporting(this, e);
			}
		}

		protected internal virtual void OnRecordImported(RecordEventArgs e)
		{
			if (recordImported != null)
			{
				recordImported(this, e);
			}
		}

		protected internal virtual void OnRecordModified(RecordsetFieldChangedEventArgs e)
		{
			if (recordModified != null)
			{
				recordModified(this, e);
			}
		}

		/// <summary>
		/// Raises the typed event first, then the same change as INotifyCollectionChanged
		/// arguments.
		/// </summary>
		protected internal virtual void OnRecordsetChanged(RecordsetChangedEventArgs e)
		{
			if (recordsChanged != null)
			{
				recordsChanged(this, e);
			}
			if (this._collectionChanged != null)
			{
				this._collectionChanged(this, e.ToNotifyCollectionChangedEventArgs());
			}
		}

		protected internal override void Reset()
		{
			base.Reset();
			OnRecordsetChanged(new RecordsetChangedEventArgs(RecordsetChangedAction.Reset));
		}

		/// <summary>
		/// Chooses a command in the order delete, insert, update. It returns false when the record
		/// has nothing to save, null when the command did not affect exactly one row and could not
		/// be resolved, and true on success.
		/// </summary>
		protected internal virtual bool? Save(RecordT record, long timestamp)
		{
			string commandText;
			if (record.IsDeleted)
			{
				commandText = GetDeleteCommand(record, true);
			}
			else if (record.IsAdded)
			{
				commandText = GetInsertCommand(record, timestamp);
			}
			else if (record.HasChanges)
			{
				commandText = GetUpdateCommand(record, timestamp, true);
			}
			else
			{
				return false;
			}

			int rowsAffected = ExecuteNonQuery(commandText);

			if (rowsAffected != 1 && !ResolveFailedCommand(commandText, record, timestamp))
			{
				return null;
			}

			// A successful delete ends the record's life in this recordset: it leaves the pending
			// list and is detached.
			if (DeletedList.Contains(record))
			{
				if (record.IsDeleted)
				{
					DeletedList.Remove(record);
					Unassimilate(record, false);
				}
			}

			record.AcceptChanges(timestamp);
			return true;
		}

		/// <summary>
		/// Picks a resolver from the first keyword of the command text. Any other command counts as
		/// unresolved.
		/// </summary>
		protected bool ResolveFailedCommand(string commandText, RecordT record, long timestamp)
		{
			if (commandText.StartsWith("DELETE", StringComparison.InvariantCultureIgnoreCase))
			{
				return ResolveFailedDelete(commandText, record);
			}
			if (commandText.StartsWith("INSERT", StringComparison.InvariantCultureIgnoreCase))
			{
				return ResolveFailedInsert(commandText, record, timestamp);
			}
			return commandText.StartsWith("UPDATE", StringComparison.InvariantCultureIgnoreCase)
				? ResolveFailedUpdate(commandText, record, timestamp)
				: false;
		}

		protected bool ResolveFailedDelete(string commandText, RecordT record)
		{
			// If the row is already gone, the delete counts as done.
			if (!CheckForIdDirect(record.id))
			{
				return true;
			}

			StringBuilder message = new StringBuilder();
			message.Append("The ");
			message.Append(record.GetType().Name);
			message.Append(" you are about to delete\r\nhas been modified by another user.\r\nWould you like to delete it anyway?");
			if (MessageBox.Show(message.ToString(), "Lutheran Service Builder", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.No)
			{
				return false;
			}

			// The user agreed, so the delete is retried by id alone, without the modified3 check.
			int rowsAffected = ExecuteNonQuery(GetDeleteCommand(record, false));
			return rowsAffected == 1;
		}

		protected bool ResolveFailedInsert(string commandText, RecordT record, long timestamp)
		{
			return ResolveConcurrencyViolation(commandText, record, timestamp);
		}

		/// <summary>
		/// If the row still exists, the timestamp check is what failed, so the user resolves the
		/// conflict. If the row is gone, the record is inserted again. If that insert also fails,
		/// the insert resolver handles it through ResolveFailedCommand.
		/// </summary>
		protected bool ResolveFailedUpdate(string commandText, RecordT record, long timestamp)
		{
			if (CheckForIdDirect(record.id))
			{
				return ResolveConcurrencyViolation(commandText, record, timestamp);
			}
			string insert = GetInsertCommand(record, timestamp);
			int rowsAffected = ExecuteNonQuery(insert);
			return rowsAffected == 1 || ResolveFailedCommand(insert, record, timestamp);
		}

		/// <summary>
		/// Shows the database row's name, time and author to the user. Load replaces the record's
		/// fields with the database values, and Save overwrites the row without the timestamp
		/// check. Any other choice, or a missing row on Load, returns false.
		/// </summary>
		protected bool ResolveConcurrencyViolation(string commandText, RecordT record, long timestamp)
		{
			ResolveConcurrencyViolationDialog dialog = null;
			IDataReader reader = null;

			try
			{
				RecordDescription description = GetRecordDescriptionDirect(record.id);
				dialog = new ResolveConcurrencyViolationDialog(description.name, record.GetType().Name, description.modified.ToString(), description.modifiedBy);
				dialog.ShowDialog();
				switch (dialog.Resolution)
				{
					case ConcurrentModificationResolution.Load :
						reader = ExecuteReader(GetSelectCommand(fieldsOnInit) + GetWhereClause(record, false));
						if (!reader.Read())
						{
							return false;
						}
						for (int i = 0; i < indexMap.Length; i++)
						{
							object value = reader.GetValue(i);
							int index = indexMap[i];
							// Each value goes through PreLoadField and replaces the field in the
							// record that is being kept.
							record[index] = record.PreLoadField(_schema[index], value);
						}
						record.AcceptChanges(timestamp);
						return true;
					case ConcurrentModificationResolution.Save :
						int rowsAffected = ExecuteNonQuery(GetUpdateCommand(record, timestamp, false));
						return rowsAffected == 1;
					default :
						return false;
				}
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Returns true only if the scalar comes back as an int equal to 1. Any other result counts
		/// as zero.
		/// </summary>
		protected bool CheckForIdDirect(Guid id)
		{
			StringBuilder sql = new StringBuilder();
			sql.Append("SELECT Count([id]) FROM [");
			sql.Append(TableName);
			sql.Append("] WHERE ([id]=");
			sql.Append(DataUtilities.FormatSQLValue(id));
			sql.Append(")");
			object o = ExecuteScalar(sql.ToString());
			int count = (o is int) ? (int) o : 0;
			return (count == 1);
		}

		protected RecordDescription GetRecordDescription(DataRow row)
		{
			RecordDescription description = new RecordDescription();
			DataColumnCollection columns = row.Table.Columns;
			if (columns.Contains("name"))
			{
				description.name = row["name"] as string;
			}
			if (columns.Contains("modified3"))
			{
				// This cast requires the modified3 column to hold a 64-bit integer.
				description.modified = DataUtilities.ReadTimestamp((long) row["modified3"]);
			}
			if (columns.Contains("modifiedBy"))
			{
				description.modifiedBy = row["modifiedBy"] as string;
			}
			return description;
		}

		protected virtual RecordDescription GetRecordDescription(RecordT record)
		{
			RecordDescription description = new RecordDescription();
			description.name = record.ToString();
			description.modified = DataUtilities.ReadTimestamp(record.modified);
			description.modifiedBy = record.modifiedBy;
			return description;
		}

		/// <summary>
		/// Selects only the descriptive columns the schema has, then reads them back in the same
		/// order with a running index. If no row matches, the description keeps its default values.
		/// </summary>
		protected virtual RecordDescription GetRecordDescriptionDirect(Guid id)
		{
			RecordDescription description = new RecordDescription();
			StringBuilder sb = new StringBuilder();
			sb.Append("SELECT ");
			string separator = "";
			if (SchemaContains("name"))
			{
				sb.Append(separator);
				sb.Append("[name]");
				separator = ", ";
			}
			if (SchemaContains("modified3"))
			{
				sb.Append(separator);
				sb.Append("[modified3]");
				separator = ", ";
			}
			if (SchemaContains("modifiedBy"))
			{
				sb.Append(separator);
				sb.Append("[modifiedBy]");
				separator = ", ";
			}

			sb.Append(" FROM [");
			sb.Append(TableName);			
			sb.Append("] WHERE ([id]=");
			sb.Append(DataUtilities.FormatSQLValue(id));			
			sb.Append(")");
			IDataReader reader = null;
			int i = 0;
			try
			{
				reader = ExecuteReader(sb.ToString());
				if (reader.Read())
				{
					if (SchemaContains("name"))
					{
						description.name = reader.GetString(i++);
					}
					if (SchemaContains("modified3"))
					{
						description.modified = DataUtilities.ReadTimestamp(reader.GetInt64(i++));
					}
					if (SchemaContains("modifiedBy"))
					{
						description.modifiedBy = reader.GetString(i++);
					}
				}
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
			return description;
		}

		#region private methods

		/// <summary>
		/// Throws for a read-only recordset, and for a record whose runtime type is not exactly
		/// RecordT, so a subclass is rejected too. A record already in List returns true without an
		/// event. The silent flag suppresses the Add event.
		/// </summary>
		protected bool Add(RecordT record, bool silent)
		{
			if (IsReadOnly)
			{
				throw new ReadOnlyException();
			}
			if (record.GetType() != typeof(RecordT))
			{
				throw new Exception("You cannot add a RecordT of that type to this RecordsetBase.");
			}
			if (List.Contains(record))
			{
				return true;
			}
			// A record that was deleted and is added again is restored, not marked as new, so Save
			// does not insert a row that still exists.
			if (Assimilate(record, false))
			{
				List.Add(record);
				if (record._isDeleted)
				{
					record._isDeleted = false;
					DeletedList.Remove(record);
					record.OnUndeleted(EventArgs.Empty);
				}
				else
				{
					record._isAdded = true;
				}
				if (!silent)
				{
					OnRecordAdded(record);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Attaches the record to this recordset. Overrides can return false to refuse a record,
		/// which makes Add and LoadRecord skip it.
		/// </summary>
		protected virtual bool Assimilate(RecordT record, bool onInstantiation)
		{
			if (record != null)
			{
				record.Attach(this as RecordsetT);
			}
			return true;
		}

		protected virtual bool Unassimilate(RecordT record, bool onInstantiation)
		{
			if (record != null)
			{
				record.Detach();
			}
			return true;
		}

		/// <summary>
		/// The factory LoadRecord uses for each row read. Overrides can return a configured
		/// instance.
		/// </summary>
		protected virtual RecordT CreateRecordInternal()
		{
			return new RecordT();
		}

		/// <summary>
		/// An added record was never written to the database, so it is only detached. Any other
		/// record is marked deleted and queued, so that Save issues a DELETE for it.
		/// </summary>
		private bool RemoveInternal(RecordT record)
		{
			if (List.Contains(record))
			{
				List.Remove(record);
			}
			if (record._isAdded)
			{
				record._isAdded = false;
				Unassimilate(record, false);
			}
			else
			{
				record._isDeleted = true;
				DeletedList.Add(record);
			}
			return true;
		}

		#endregion private methods
		#endregion protected methods
		#region internal methods

		/// <summary>
		/// In CachesOnlyChangedRecords mode, a record fetched directly is not in List. This adds it
		/// once it changes, because Save iterates List.
		/// </summary>
		internal void AddChangedRecord(RecordT record)
		{
			if (!CachesOnlyChangedRecords)
			{
				return;
			}
			if (!List.Contains(record))
			{
				List.Add(record);
			}
		}

		internal void AddDeletedRecord(RecordT record)
		{
		}

		#endregion internal methods
		#region TableBase

		protected override void HandleException(object sender, DataExceptionEventArgs e)
		{
			base.HandleException(sender, e);
			// For an out-of-range conversion, the command text is also written to the log.
			if (e.DataExceptionSpecific == DataExceptionSpecific.ConversionResultedInOutOfRangeValue)
			{
				AppUtilities.AppLog.WriteLine(Name + ".HandleException: " + e.CommandText);
			}
		}

		protected override void Delete(IExportable existentEntry)
		{
			// Any entry that is not a RecordT becomes null here, so it is reported the same way as
			// a null argument.
			RecordT record = existentEntry as RecordT;
			if (record == null)
			{
				throw new ArgumentNullException("existentEntry");
			}
			record.Delete();
		}

		protected override IExportable Find(PackagePart part)
		{
			// The part's file name, without its extension, is parsed as the record id. The Guid
			// constructor throws if it is not a Guid.
			string s = System.IO.Path.GetFileNameWithoutExtension(part.Uri.OriginalString);
			Guid id = new Guid(s);
			RecordT r = Find(id);
			// Default records are reported as not found, so an import never treats a built-in
			// record as the existing entry.
			return (r == null || r.IsDefault) ? null : r;
		}

		protected override IExportable Import(PackagePart part)
		{
			return RecordBase<RecordT, RecordsetT>.Import(part);
		}

		/// <summary>
		/// Listeners can cancel the import through RecordImporting. A pending deletion with the
		/// same id is saved first, so that the row it would delete does not clash with the imported
		/// record. The imported record is then added, saved and announced.
		/// </summary>
		protected override bool Store(IExportable import)
		{
			RecordT record = import as RecordT;
			if (record == null)
			{
				throw new ArgumentException("import");
			}

			RecordCancelEventArgs e = new RecordCancelEventArgs(record);
			OnRecordImporting(e);
			if (e.Cancel)
			{
				return false;
			}

			for (int i = 0; i < DeletedList.Count; )
			{
				RecordT r = DeletedList[i];
				if (r.id.Equals(record.id))
				{
					RecordT deleted = DeletedList[i];
					deleted._isDeleted = true;
					// On success, Save removes the record from DeletedList, so the same index is
					// checked again. A null result stops the import.
					bool? found = Save(deleted, DataUtilities.GetTimestamp());
					if (found == null)
					{
						AppUtilities.AppLog.WriteLine(GetType().Name + ".Store: failed to delete a record that has the same id as the imported record.");
						return false;
					}
					AppUtilities.AppLog.WriteLine(GetType().Name + ".Store: deleted a record that has the same id as the imported record.");
				}
				else
				{
					i++;
				}
			}

			if (!Add(record))
			{
				AppUtilities.AppLog.WriteLine(GetType().Name + ".Store: failed to add record.");
				return false;
			}

			record.Save();
			OnRecordImported(new RecordEventArgs(record));
			return true;
		}

		#endregion TableBase

		/// <summary>
		/// An added record is removed. Otherwise the fields are restored, and a deleted record goes
		/// back into List through Add, which clears its deleted mark and raises an Add event.
		/// </summary>
		internal void RevertInternal(RecordT record)
		{
			if (record._isAdded)
			{
				RemoveInternal(record);
			}
			else
			{
				record.RevertFields();
				if (record._isDeleted)
				{
					Add(record);
				}
			}
		}

		#region IRecordset

		IRecord IRecordset.this[int index]
		{
			get { return this[index]; }
		}

		bool IRecordset.Add(IRecord record)
		{
			// An argument of another type returns false instead of throwing.
			return record is RecordT && Add((RecordT) record);
		}

		IRecord IRecordset.Append()
		{
			return Append();
		}

		#endregion IRecordset
		#region IEnumerable<RecordT>

		IEnumerator<RecordT> IEnumerable<RecordT>.GetEnumerator()
		{
			// Enumerating opens the recordset when it is closed, so the caller sees the loaded
			// rows.
			if (!IsOpen)
			{
				Open();
			}
			return List.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			if (!IsOpen)
			{
				Open();
			}
			return List.GetEnumerator();
		}

		#endregion IEnumerable<RecordT>
		#region public properties

        public RecordT this[int index]
        {
            get
            {
                // A negative index is rejected before opening. The upper bound is checked only
                // after Open, because Open is what fills List.
                if (index < 0)
                {
                    throw new IndexOutOfRangeException();
                }
                if (!IsOpen)
                {
                    Open();
                }
                if (index >= List.Count)
                {
                    throw new IndexOutOfRangeException();
                }
                return List[index];
            }
        }

		#endregion public properties
	} // class RecordsetBase<RecordT, RecordsetT>
} // namespace RENVATRA.Data
