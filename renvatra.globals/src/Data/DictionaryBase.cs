/*
 * Maps keys to single values stored in one key column and one value column of a database table.
 * Each change is written straight away, or in deferred mode it is held in memory until Save. In
 * deferred mode every touched value lives in the cache and its key is queued in the pending
 * delete, insert or update list. Save replays those lists as SQL and AcceptChanges empties them.
 * Reads check pending deletes and the cache before querying the table. Entries can also be
 * exported as one text part per key in a package and imported back, with the part's file name
 * carrying the key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using System.IO.Packaging;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Data;

namespace RENVATRA.Data
{
    public abstract class DictionaryBase<KeyT, ValueT> : TableBase
    {
        #region Fields

        /// <summary>
        /// Holds loaded values when caching is on. In deferred mode it holds the only copy of every
        /// pending insert and update, which Save reads back by key.
        /// </summary>
        private readonly Dictionary<KeyT, ValueT> cache = new Dictionary<KeyT, ValueT>();
        protected readonly string keyFieldName;
        protected readonly string valueFieldName;
        /// <summary>
        /// The caching choice set by a subclass; the CachesValues property forces caching on while
        /// deferred regardless of this field.
        /// </summary>
        private bool cachesValues = false;
        /// <summary>
        /// Each pending list holds a key at most once. DeleteValue takes a key out of the inserts
        /// and InsertValue takes it out of the deletes, so a key is never queued for both.
        /// </summary>
        private readonly List<KeyT> unsavedDeletes = new List<KeyT>();
        private readonly List<KeyT> unsavedInserts = new List<KeyT>();
        private readonly List<KeyT> unsavedUpdates = new List<KeyT>();
        /// <summary>
        /// When true, DeleteValue, InsertValue and UpdateValue only touch the cache and pending
        /// lists; nothing reaches the table until Save.
        /// </summary>
        private bool waitsForSave = false;

        #endregion


        #region Constructors

        /// <summary>
        /// Uses the key column alone as the primary key.
        /// </summary>
        protected DictionaryBase(
            IDataConnection connection,
            RecordFieldSchema[] schema,
            string tableName,
            string keyName,
            string valueName
        )
            : this(connection, schema, new[] { keyName }, tableName, keyName, valueName)
        {
        }

        protected DictionaryBase(
            IDataConnection connection,
            RecordFieldSchema[] schema,
            string[] primaryKey,
            string tableName,
            string keyName,
            string valueName
        )
            : base(connection, schema, primaryKey, tableName)
        {
            this.keyFieldName = keyName;
            this.valueFieldName = valueName;
        }

        protected DictionaryBase(
            IDatabase database,
            RecordFieldSchema[] schema,
            string tableName,
            string keyName,
            string valueName
        )
            : this(database, schema, new[] { keyName }, tableName, keyName, valueName)
        {
        }

        protected DictionaryBase(
            IDatabase database,
            RecordFieldSchema[] schema,
            string[] primaryKey,
            string tableName,
            string keyName,
            string valueName
        )
            : base(database, schema, primaryKey, tableName)
        {
            this.keyFieldName = keyName;
            this.valueFieldName = valueName;
        }

        #endregion


        #region Events

        private RecordFieldChangedEventHandler valueChangedHandler;
        /// <summary>
        /// Occurs when a value is set.
        /// </summary>
        public event RecordFieldChangedEventHandler ValueChanged
        {
            // Synchronized accessors lock the instance while the handler chain is combined or
            // split, so concurrent subscriptions are not lost.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { valueChangedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { valueChangedHandler -= value; }
        }

        #endregion


        #region Properties

        /// <summary>
        /// Getting a missing key returns default(ValueT); setting null removes the key, as SetValue
        /// describes.
        /// </summary>
        public ValueT this[KeyT key]
        {
            get { return GetValue(key); }
            set { SetValue(key, value); }
        }

        /// <summary>
        /// One per pending key, which is also the number of statements Save runs and progress steps
        /// it reports. Outside deferred mode nothing is queued, so this is zero.
        /// </summary>
        public override int Changes
        {
            get
            {
                if (!waitsForSave) { return 0; }
                return unsavedDeletes.Count + unsavedInserts.Count + unsavedUpdates.Count;
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Discards pending changes without saving them and empties the cache before the base
        /// closes the table.
        /// </summary>
        public override void Close()
        {
            cache.Clear();
            unsavedDeletes.Clear();
            unsavedInserts.Clear();
            unsavedUpdates.Clear();
            AcceptChanges();
            base.Close();
        }

        /// <summary>
        /// Asks the table, not the cache or pending lists, so until Save a deferred insert is not
        /// found and a deferred delete is still found.
        /// </summary>
        public bool ContainsKey(KeyT key)
        {
            if (!ValidateKey(ref key)) { return false; }
            return ExecuteContainsKey(key);
        }

        public void DeleteValue(KeyT key)
        {
            if (!ValidateKey(ref key)) { return; }
            if (CachesValues || waitsForSave)
            {
                if (cache.ContainsKey(key))
                {
                    cache.Remove(key);
                }
            }
            if (waitsForSave)
            {
                // A key inserted only in memory never reached the table, so dropping its pending
                // insert is enough and no delete is queued.
                if (unsavedInserts.Contains(key))
                {
                    unsavedInserts.Remove(key);
                    return;
                }
                // An update of a row about to be deleted is dropped before the delete is queued,
                // so Save does not run both.
                if (unsavedUpdates.Contains(key))
                {
                    unsavedUpdates.Remove(key);
                }
                if (!unsavedDeletes.Contains(key))
                {
                    unsavedDeletes.Add(key);
                    return;
                }
            }
            else
            {
                // Immediate mode: the row is deleted now; the cache entry was already removed
                // above when caching is on.
                ExecuteDeleteValue(key);
            }
        }

        /// <summary>
        /// Deletes every row at once, even in deferred mode, then discards the cache and all
        /// pending changes.
        /// </summary>
        public void Erase()
        {
            ExecuteDeleteAllValues();
            cache.Clear();
            unsavedDeletes.Clear();
            unsavedInserts.Clear();
            unsavedUpdates.Clear();
        }

        public ValueT GetValue(KeyT key)
        {
            if (!ValidateKey(ref key)) { return default(ValueT); }
            // A value deleted but not yet saved is gone, although its row is still in the table.
            if (waitsForSave && unsavedDeletes.Contains(key)) { return default(ValueT); }
            ValueT value;
            // In deferred mode CachesValues is true, so pending inserts and updates are served
            // from here rather than from the table.
            if (CachesValues && cache.ContainsKey(key))
            {
                value = cache[key];
                return value;
            }
            bool found;
            value = ExecuteSelectValue(key, out found);
            // Only found values are cached, so a missing key or a NULL column is queried again on
            // every call.
            if (CachesValues)
            {
                if (found)
                {
                    cache.Add(key, value);
                }
            }
            return value;
        }

        /// <summary>
        /// Reads keys from the table only, so pending deferred changes are not reflected.
        /// </summary>
        public List<KeyT> ReadKeys()
        {
            return ExecuteReadKeys();
        }

        /// <summary>
        /// Picks the operation from whether the table already has the key: present with non-null
        /// updates, present with null deletes, absent with non-null inserts. Example in deferred
        /// mode: setting new key K to 5 queues an insert. Setting K to 7 still finds no row, so
        /// InsertValue runs again and only replaces the cached value. Setting K to null then
        /// cancels the pending insert.
        /// </summary>
        public void SetValue(KeyT key, ValueT value)
        {
            if (!this.ValidateKey(ref key)) { return; }
            if (this.ContainsKey(key))
            {
                if (value == null)
                {
                    DeleteValue(key);
                }
                else
                {
                    UpdateValue(key, value);
                }
            }
            else
            {
                if (value != null)
                {
                    InsertValue(key, value);
                }
                else if (unsavedInserts.Contains(key))
                {
                    DeleteValue(key);
                }
            }
            // Raised after every validated call, even when nothing was stored. The key's text
            // serves as the field name and the old value is always passed as null.
            this.OnValueChanged(new RecordFieldChangedEventArgs(key.ToString(), null, value));
        }

        /// <summary>
        /// Only empties the pending lists and writes nothing. While deferred, the cache is kept
        /// because CachesValues is still true.
        /// </summary>
        public override void Revert()
        {
            AcceptChanges();
        }

        /// <summary>
        /// Runs deletes, then inserts, then updates, one statement per pending key, adding one to
        /// the progress value for each. Inserts and updates take their values from the cache, which
        /// deferred mode keeps filled for every pending key. Example: two pending deletes and one
        /// update move progress by 3.
        /// </summary>
        public override void Save(RENVATRA.Controls.IProgress e)
        {
            if (IsReadOnly) { return; }
            if (!HasChanges) { return; }
            KeyT key;
            for (int i = 0; i < unsavedDeletes.Count; i++)
            {
                key = unsavedDeletes[i];
                ExecuteDeleteValue(key);
                if (e != null)
                { e.Value += 1; }
            }
            for (int i = 0; i < unsavedInserts.Count; i++)
            {
                key = unsavedInserts[i];
                ExecuteInsertValue(key, cache[key]);
                if (e != null)
                { e.Value += 1; }
            }
            for (int i = 0; i < unsavedUpdates.Count; i++)
            {
                key = unsavedUpdates[i];
                ExecuteUpdateValue(key, cache[key]);
                if (e != null)
                { e.Value += 1; }
            }
            // Reached only if every statement succeeded; if one throws, the pending lists keep all
            // their keys, including those already written.
            AcceptChanges();
        }

        /// <summary>
        /// The entry captures the value current at creation time, read through the indexer.
        /// </summary>
        public IExportable GetExportableEntry(KeyT key)
        {
            return new DictionaryEntry(this, key);
        }

        /// <summary>
        /// Forgets pending changes. The cache is emptied only when caching is off, so in deferred
        /// mode it keeps the values just saved.
        /// </summary>
        protected void AcceptChanges()
        {
            unsavedDeletes.Clear();
            unsavedInserts.Clear();
            unsavedUpdates.Clear();
            if (!CachesValues) { cache.Clear(); }
        }

        protected void InsertValue(KeyT key, ValueT value)
        {
            if (!ValidateKey(ref key)) { return; }
            if (CachesValues || waitsForSave)
            {
                if (cache.ContainsKey(key))
                {
                    cache[key] = value;
                }
                else
                {
                    cache.Add(key, value);
                }
            }
            if (waitsForSave)
            {
                // Queued once however often the key is inserted; the latest value is the one in
                // the cache.
                if (!unsavedInserts.Contains(key))
                {
                    unsavedInserts.Add(key);
                }
                // An insert cancels a pending delete of the same key.
                if (unsavedDeletes.Contains(key))
                {
                    unsavedDeletes.Remove(key);
                    return;
                }
            }
            else
            {
                ExecuteInsertValue(key, value);
            }
        }

        protected void UpdateValue(KeyT key, ValueT value)
        {
            if (!ValidateKey(ref key)) { return; }
            if (CachesValues || waitsForSave)
            {
                if (cache.ContainsKey(key))
                {
                    ValueT v = cache[key];
                    // An unchanged cached value is skipped entirely, with no queueing and no
                    // UPDATE. Example: the cache holds 4 for key K, so updating K to 4 returns
                    // here. Without a cached value the write always happens.
                    if (DataUtilities.AreValuesEqual(v, value, EqualityFlags.Default)) { return; }
                    cache[key] = value;
                }
                else
                {
                    cache.Add(key, value);
                }
            }
            if (waitsForSave)
            {
                if (!unsavedUpdates.Contains(key))
                {
                    unsavedUpdates.Add(key);
                }
                if (unsavedDeletes.Contains(key))
                {
                    unsavedDeletes.Remove(key);
                    return;
                }
            }
            else
            {
                ExecuteUpdateValue(key, value);
            }
        }

        /// <summary>
        /// Deferred mode forces caching on, because pending values exist only in the cache.
        /// </summary>
        protected bool CachesValues
        {
            get
            {
                if (waitsForSave) { return true; }
                return cachesValues;
            }
            set { cachesValues = value; }
        }

        /// <summary>
        /// Leaving deferred mode saves pending changes first, while the flag is still set; once it
        /// is cleared, Changes reads zero. The cache is then cleared unless caching was enabled on
        /// its own.
        /// </summary>
        protected bool WaitsForSave
        {
            get { return waitsForSave; }
            set
            {
                if (!value && this.HasChanges) { Save(); }
                waitsForSave = value;
                if (!CachesValues) { cache.Clear(); }
            }
        }

        /// <summary>
        /// Counts rows matching the key. Only an Int32 scalar above zero means present; any other
        /// result type, or null, gives false.
        /// </summary>
        protected virtual bool ExecuteContainsKey(KeyT key)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT Count([");
            sql.Append(keyFieldName);
            sql.Append("]) FROM [");
            sql.Append(TableName);
            sql.Append("] ");
            sql.Append(GetWhereClause(key, false));
            object result = ExecuteScalar(sql.ToString());
            if (result is int)
            {
                int count = (int)result;
                return (count > 0);
            }
            return false;
        }

        /// <summary>
        /// No WHERE clause, so every row of the table is removed.
        /// </summary>
        protected virtual void ExecuteDeleteAllValues()
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("DELETE FROM [");
            sql.Append(TableName);
            sql.Append("]");
            ExecuteNonQuery(sql.ToString());
        }

        protected virtual void ExecuteDeleteValue(KeyT key)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("DELETE FROM [");
            sql.Append(TableName);
            sql.Append("]");
            sql.Append(GetWhereClause(key, false));
            ExecuteNonQuery(sql.ToString());
        }

        /// <summary>
        /// Key and value pass through PreSaveKey and PreSaveValue and are then written into the
        /// statement text as literals by DataUtilities.FormatSQLValue.
        /// </summary>
        protected virtual void ExecuteInsertValue(KeyT key, ValueT value)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("INSERT INTO [");
            sql.Append(TableName);
            sql.Append("] ([");
            sql.Append(keyFieldName);
            sql.Append("], [");
            sql.Append(valueFieldName);
            sql.Append("]) VALUES (");
            sql.Append(DataUtilities.FormatSQLValue(PreSaveKey(key)));
            sql.Append(", ");
            sql.Append(DataUtilities.FormatSQLValue(PreSaveValue(value)));
            sql.Append(");");
            ExecuteNonQuery(sql.ToString());
        }

        /// <summary>
        /// Returns keys in ascending order of the key column. Raw values go through PreLoadKey, so
        /// a column type that differs from KeyT yields default(KeyT) entries. The reader is closed
        /// in finally even when reading throws.
        /// </summary>
        protected virtual List<KeyT> ExecuteReadKeys()
        {
            List<KeyT> keys = new List<KeyT>();
            IDataReader reader = null;
            try
            {
                StringBuilder sql = new StringBuilder();
                sql.Append("SELECT [");
                sql.Append(keyFieldName);
                sql.Append("] FROM [");
                sql.Append(TableName);
                sql.Append("]");
                sql.Append(" ORDER BY [");
                sql.Append(keyFieldName);
                sql.Append("] ASC;");
                object keyValue;
                reader = ExecuteReader(sql.ToString());
                while (reader.Read())
                {
                    keyValue = reader.GetValue(0);
                    keys.Add(PreLoadKey(keyValue));
                }
            }
            finally
            {
                if (reader != null) { reader.Close(); }
            }
            return keys;
        }

        /// <summary>
        /// found is false both when no row matches (null scalar) and when the column is NULL
        /// (DBNull). In either case PreLoadValue turns the result into default(ValueT).
        /// </summary>
        protected virtual ValueT ExecuteSelectValue(KeyT key, out bool found)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT [");
            sql.Append(valueFieldName);
            sql.Append("] FROM [");
            sql.Append(TableName);
            sql.Append("]");
            sql.Append(GetWhereClause(key, false));
            object result = ExecuteScalar(sql.ToString());
            found = (result != null && !(result is DBNull));
            return PreLoadValue(result);
        }

        protected virtual void ExecuteUpdateValue(KeyT key, ValueT value)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("UPDATE [");
            sql.Append(TableName);
            sql.Append("] SET [");
            sql.Append(valueFieldName);
            sql.Append("]=");
            sql.Append(DataUtilities.FormatSQLValue(PreSaveValue(value)));
            sql.Append(GetWhereClause(key, false));
            ExecuteNonQuery(sql.ToString());
        }

        /// <summary>
        /// Builds " WHERE (([key column]=" followed by the formatted pre-saved key and "))". The
        /// leading space lets callers append it straight after the table name.
        /// </summary>
        protected virtual string GetWhereClause(KeyT key, bool checkConcurrency)
        {
            StringBuilder where = new StringBuilder();
            where.Append(" WHERE ");
            where.Append("(");
            where.Append("(");
            where.Append("[");
            where.Append(keyFieldName);
            where.Append("]=");
            where.Append(DataUtilities.FormatSQLValue(PreSaveKey(key)));
            where.Append(")");
            where.Append(")");
            return where.ToString();
        }

        /// <summary>
        /// By default the raw value must already be a KeyT. For example, with KeyT int a boxed long
        /// 5 is not an int and becomes 0; subclasses override this to convert.
        /// </summary>
        protected virtual KeyT PreLoadKey(object key)
        {
            if (key is KeyT) { return (KeyT)key; }
            return default(KeyT);
        }

        /// <summary>
        /// Identity by default. Its result is what every statement, where clause and export path
        /// uses for the key.
        /// </summary>
        protected virtual object PreSaveKey(KeyT key)
        {
            return key;
        }

        protected virtual ValueT PreLoadValue(object value)
        {
            if (value is ValueT) { return (ValueT)value; }
            return default(ValueT);
        }

        protected virtual object PreSaveValue(ValueT value)
        {
            return value;
        }

        /// <summary>
        /// Runs before each public key operation. Returning false turns reads into default results
        /// and writes into no-ops, and the ref parameter lets an override normalise the key first.
        /// </summary>
        protected virtual bool ValidateKey(ref KeyT key)
        {
            return true;
        }

        #endregion


        #region Event Handling

        /// <summary>
        /// Invokes subscribers synchronously on the caller's thread.
        /// </summary>
        protected void OnValueChanged(RecordFieldChangedEventArgs e)
        {
            if (valueChangedHandler != null) { valueChangedHandler(this, e); }
        }

        #endregion


        #region Import/Export

        /// <summary>
        /// Only a DictionaryEntry of the same key and value types is accepted; anything else throws
        /// ArgumentException.
        /// </summary>
        protected override void Delete(IExportable existentEntry)
        {
            DictionaryEntry e = existentEntry as DictionaryEntry;
            if (e == null) { throw new ArgumentException("existentEntry"); }
            this.DeleteValue(e.Key);
        }

        /// <summary>
        /// Matches a package part to an existing entry by parsing the part's file name, minus
        /// extension, as the key column's type. Returns null when parsing fails or the table lacks
        /// that key, mirroring ExportTo's naming of parts after keys.
        /// </summary>
        protected override IExportable Find(PackagePart part)
        {
            string fileName = Path.GetFileNameWithoutExtension(part.Uri.OriginalString);
            RecordFieldSchema schema = this._schema[SchemaIndexOf(keyFieldName)];
            object keyObj;
            if (Extensions.TryParsingToType(fileName, schema.type, out keyObj))
            {
                KeyT preKey = PreLoadKey(keyObj);
                if (ContainsKey(preKey))
                {
                    return this.GetExportableEntry(preKey);
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds an entry from a part written by ExportTo: the key comes from the file name and
        /// the value from the whole text, each parsed to its column's schema type. Returns null if
        /// either parse fails; nothing is stored here.
        /// </summary>
        protected override IExportable Import(PackagePart part)
        {
            RecordFieldSchema keySchema = this._schema[SchemaIndexOf(keyFieldName)];
            RecordFieldSchema valueSchema = this._schema[SchemaIndexOf(valueFieldName)];
            string fileName = Path.GetFileNameWithoutExtension(part.Uri.OriginalString);
            object keyObj;
            if (!Extensions.TryParsingToType(fileName, keySchema.type, out keyObj)) { return null; }
            KeyT key = PreLoadKey(keyObj);
            string text = part.ReadAllText();
            object preValueObj;
            if (!Extensions.TryParsingToType(text, valueSchema.type, out preValueObj)) { return null; }
            ValueT value = PreLoadValue(preValueObj);
            return new DictionaryEntry(this, key, value);
        }

        /// <summary>
        /// Writes through the indexer, so a null value removes the key, then saves at once; it
        /// always reports success.
        /// </summary>
        protected override bool Store(IExportable import)
        {
            DictionaryEntry entry = import as DictionaryEntry;
            if (entry == null) { throw new ArgumentException("import"); }
            this[entry.Key] = entry.Value;
            this.Save();
            return true;
        }

        /// <summary>
        /// Snapshot of one key and value tied to its dictionary. Equality and hash code use the key
        /// only, while IExportable.Compare also requires equal values.
        /// </summary>
        public class DictionaryEntry : IExportable
        {
            #region Fields

            private DictionaryBase<KeyT, ValueT> dictionary;
            private KeyT key;
            private ValueT value;

            #endregion


            #region Constructors

            internal DictionaryEntry(DictionaryBase<KeyT, ValueT> dictionary, KeyT key)
                : this(dictionary, key, dictionary[key])
            {
            }

            internal DictionaryEntry(DictionaryBase<KeyT, ValueT> dictionary, KeyT key, ValueT value)
            {
                this.dictionary = dictionary;
                this.key = key;
                this.value = value;
            }

            #endregion


            #region Properties

            public ITable Table { get { return this.dictionary; } }

            public KeyT Key { get { return this.key; } }

            public ValueT Value { get { return this.value; } }

            #endregion


            #region Methods

            public override bool Equals(object obj)
            {
                DictionaryEntry other = obj as DictionaryEntry;
                if (other == null) { return false; }
                return EqualityComparer<KeyT>.Default.Equals(this.key, other.key);
            }

            bool IExportable.Compare(IExportable exportable)
            {
                DictionaryEntry other = exportable as DictionaryEntry;
                if (other == null) { return false; }
                if (!EqualityComparer<KeyT>.Default.Equals(this.key, other.key)) { return false; }
                if (!DataUtilities.AreValuesEqual(this.value, other.value, EqualityFlags.Default)) { return false; }
                return true;
            }

            public override int GetHashCode()
            {
                if (key == null) { return 0; }
                return key.GetHashCode();
            }

            /// <summary>
            /// Writes the pre-saved value as text to part "/&lt;concrete dictionary type
            /// name&gt;/&lt;pre-saved key&gt;.txt"; for example, key 12 in a class named Notes goes
            /// to "/Notes/12.txt". Any exception is logged and swallowed, so one failed entry does
            /// not stop the caller's export.
            /// </summary>
            public void ExportTo(Package package)
            {
                try
                {
                    object preKey = dictionary.PreSaveKey(key);
                    object preValue = dictionary.PreSaveValue(value);
                    string path;
                    path = "/" + dictionary.GetType().Name;
                    path = path + "/" + preKey.ToString();
                    path = path + ".txt";
                    string text = preValue.ToUnparsedText();
                    package.CreatePart(path, text, "text/plain");
                }
                catch (Exception ex)
                {
                    AppUtilities.AppLog.WriteLine(dictionary.GetType().Name + ".DictionaryEntry.Export: " + ex.Message);
                }
            }

            public override string ToString()
            {
                return key.ToString();
            }

            #endregion
        }

        #endregion
    }
}
