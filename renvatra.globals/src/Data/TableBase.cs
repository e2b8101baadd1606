#pragma warning disable 1591

namespace RENVATRA.Data
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Data;
    using System.IO;
    using System.IO.Packaging;
    using System.Text;

    using RENVATRA.Controls;

    /// <summary> Common behaviors of database tables.
    /// </summary>
    public abstract class TableBase : ITable
    {
        /// <summary>
        /// database
        /// </summary>
        private IDatabase database;

        private IDataConnection _connection;

        protected readonly RecordFieldSchema[] _schema;

        private readonly TableSchema intendedSchema;

        /// <summary> Gets the name of the table.
        /// </summary>
        private readonly string tableName;

        private string name;

        protected string username;

        private bool isReadOnly;

        private bool isOpen;

        #region Constant members

        /// <summary> Handles exceptions raised by the connection.
        /// </summary>
        private readonly DataExceptionEventHandler handler;
        #endregion

        /// <summary>
        /// Gets the changes count.
        /// </summary>
        public abstract int Changes { get; }

        public abstract void Revert();
        public abstract void Save(IProgress e);

        protected abstract void Delete(IExportable existentEntry);

        protected abstract IExportable Find(PackagePart part);

        protected abstract IExportable Import(PackagePart part);

        protected abstract bool Store(IExportable import);

        /// <summary>
        /// Initializes a new instance with the given connection,
        /// field names, primary key and table name.
        /// </summary>
        protected TableBase(IDataConnection connection, RecordFieldSchema[] schema, string[] primaryKey, string tableName)
        {
            handler = this.HandleException;
            _connection = connection;
            intendedSchema = new TableSchema();
            intendedSchema.Name = tableName;
            intendedSchema.PrimaryKey.Add(primaryKey);
            intendedSchema.Fields.Add(schema);
            this._schema = schema;
            this.tableName = tableName;
            this.name = tableName;
            username = Environment.UserName;
        }

        protected TableBase(IDatabase database, RecordFieldSchema[] schema, string[] primaryKey, string tableName)
            : this(database.Connection, schema, primaryKey, tableName)
        {
            this.database = database;
        }

        /// <summary>
        /// Gets the number of rows in this table.
        /// </summary>
        public virtual int Count
        {
            get
            {
                // Runs a count query each time it is read.
                return Connection.GetTableCountSafe(TableName);
            }
        }

        private int defaultTimeout = 30;

        /// <summary>
        /// Gets or sets the default timeout.
        /// </summary>
        public int DefaultTimeout
        {
            get
            {
                return this.defaultTimeout;
            }
            set
            {
                this.defaultTimeout = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the table has changes.
        /// </summary>
        public virtual bool HasChanges
        {
            get { return this.Changes > 0; }
        }

        /// <summary>
        /// Gets the table indices.
        /// </summary>
        public List<TableIndex> Indices
        {
            get { return this.intendedSchema.Indices; }
        }

        /// <summary>
        /// Gets the import priority for this <see cref="ITable"/>.
        /// </summary>
        public virtual ImportPriority ImportPriority
        {
            get { return ImportPriority.Normal; }
        }

        /// <summary>
        /// Gets a value indicating whether the table is open.
        /// </summary>
        public bool IsOpen
        {
            get { return this.isOpen; }
        }

        /// <summary>
        /// Gets a value indicating whether the table was opened in a read-only state.
        /// </summary>
        public bool IsReadOnly
        {
            get { return this.isReadOnly; }
        }

        /// <summary>
        /// Gets the table name.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            protected set { this.name = value; }
        }

        /// <summary>
        /// Gets the table name.
        /// </summary>
        public string TableName
        {
            get { return intendedSchema.Name; }
        }

        /// <summary>
        /// Gets or sets the user name used to commit updates.
        /// </summary>
        public string Username
        {
            get
            {
                return this.username;
            }
            set
            {
                this.username = value;
            }
        }

        /// <summary> Marks the table as closed.
        /// </summary>
        public virtual void Close()
        {
            this.isOpen = false;
        }

        /// <summary>
        /// Opens the table.
        /// </summary>
        public void Open()
        {
            this.Open(false);
        }

        /// <summary>
        /// Opens the table.
        /// </summary>
        public void Open(bool isReadOnly)
        {
            this.Open(isReadOnly, null, 0);
        }

        public virtual void Open(bool isReadOnly, IProgress e, double increment)
        {
            // Opening an open table does nothing, so a second call does not change the read-only
            // flag.
            if (this.isOpen)
                return;

            // The flag is stored before the schema check, so it keeps the requested value even
            // when the check throws.
            this.isReadOnly = isReadOnly;
            this.AssertSchema();
            this.isOpen = true;
        }

        /// <summary>
        /// Opens the table safely.
        /// </summary>
        public bool TryOpening()
        {
            return this.TryOpening(false);
        }

        /// <summary>
        /// Opens the table safely.
        /// </summary>
        public bool TryOpening(bool isReadOnly)
        {
            return this.TryOpening(isReadOnly, null, 0);
        }

        /// <summary>
        /// Opens the table safely.
        /// </summary>
        public bool TryOpening(bool isReadOnly, IProgress e, double increment)
        {
            try
            {
                this.Open(isReadOnly, e, increment);
                return true;
            }
            catch (Exception ex)
            {
                AppUtilities.AppLog.WriteLine(this.Name + ".TryOpening: " + ex.Message);
                return false;
            }
        }

        public bool SchemaContains(string fieldName)
        {
            return this.SchemaIndexOf(fieldName) >= 0;
        }

        public int SchemaIndexOf(string fieldName)
        {
            for (int i = 0; i < _schema.Length; i++)
                if (_schema[i].name.Equals(fieldName))
                    return i;
            return -1;
        }

        /// <summary>
        /// Executes the given command.
        /// </summary>
        public int ExecuteNonQuery(string commandText)
        {
            try
            {
                // The table's handler is attached only while the call runs and is always removed
                // in finally, so connection exceptions reach this table only during its own
                // commands.
                _connection.ExceptionHandlers += this.handler;
                return this.Connection.ExecuteNonQuery(commandText, this.defaultTimeout);
            }
            finally
            {
                _connection.ExceptionHandlers -= this.handler;
            }
        }

        /// <summary>
        /// Executes the given command.
        /// </summary>
        public IDataReader ExecuteReader(string commandText)
        {
            return this.ExecuteReader(commandText, CommandBehavior.Default);
        }

        /// <summary>
        /// Executes the given command.
        /// </summary>
        public IDataReader ExecuteReader(string commandText, CommandBehavior behavior)
        {
            try
            {
                _connection.ExceptionHandlers += this.handler;
                // The reader is returned before the handler is removed, so exceptions raised later
                // while reading are not routed to this table.
                return this.Connection.ExecuteReader(commandText, behavior, this.defaultTimeout);
            }
            finally
            {
                _connection.ExceptionHandlers -= this.handler;
            }
        }

        /// <summary>
        /// Executes the given command.
        /// </summary>
        public object ExecuteScalar(string commandText)
        {
            try
            {
                _connection.ExceptionHandlers += this.handler;
                return this.Connection.ExecuteScalar(commandText, this.defaultTimeout);
            }
            finally
            {
                _connection.ExceptionHandlers -= this.handler;
            }
        }
        /// <summary>
        /// Executes the given command; each value is passed as the parameter of its name.
        /// </summary>
        public object ExecuteScalar(string commandText, IDictionary<string, object> parameters)
        {
            try
            {
                _connection.ExceptionHandlers += this.handler;
                return this.Connection.ExecuteScalar(commandText, parameters, this.defaultTimeout);
            }
            finally
            {
                _connection.ExceptionHandlers -= this.handler;
            }
        }
        #region IUpdatableDatabaseTable Implementations

        /// <summary> Commits changes made to this entire data table.
        /// </summary>
        public void Save()
        {
            Save(null);
        }

        public virtual bool Import(PackagePart part, Func<ImportConflict, bool> overwriteConflict)
        {
            IExportable import = this.Import(part);
            if (import == null)
            {
                return false;
            }
            IExportable existentEntry = Find(part);
            // An existing entry that compares equal to the import is not deleted, and Store still
            // runs.
            if (existentEntry != null && !existentEntry.Compare(import))
            {
                ImportConflict ic = new ImportConflict
                {
                    ImportedEntry = import,
                    ExistentEntry = existentEntry
                };
                // The callback decides each conflict; on true the existing entry is deleted before
                // the new one is stored, and on false nothing changes and the method returns
                // false.
                bool overwrite = overwriteConflict(ic);
                if (overwrite)
                {
                    Delete(existentEntry);
                }
                else
                {
                    return false;
                }
            }
            return Store(import);
        }

        #endregion


        /// <summary> Optimistically verifies and corrects the database schema
        /// to the intended schema (with external precedence over internal).
        /// </summary>
        /// <exception cref="Exception">When the table does not support the intended schema.</exception>
        public void RepairSchema()
        {
            this.CarefullyAssertSchema();
        }

        /// <summary>
        /// Drafts a table on the schema with the given parameter on the server's database to which it is intended.
        /// </summary>
        public void CreateTable()
        {
            this.Create(true);
        }

        /// <summary> Verifies that the intended fields can be selected from the table.
        /// </summary>
        /// <exception cref="Exception">When the selection of the intended fields fails.</exception>
        protected void AssertSchema()
        {
            this.QuicklyAssertSchema();
        }

        private void CarefullyAssertSchema()
        {
            TableSchema currentSchema = this.Connection.GetTableSchema(this.TableName);
            // Compares against the live schema; after a repair the schema is read again, and an
            // exception is thrown if it still differs or the repair failed.
            if (currentSchema.Equals(this.intendedSchema))
            {
                return;
            }

            if (this.HandleBadSchema())
            {
                currentSchema = this.Connection.GetTableSchema(this.TableName);
                if (currentSchema.Equals(this.intendedSchema))
                {
                    return;
                }
            }
            string dbname = this.database == null ? "an unknown database" : this.database.Name;
            throw new Exception("The table " + this.TableName + " in " + dbname + " does not have the intended schema.");
        }

        private void QuicklyAssertSchema()
        {
            IDataReader dr = null;
            var fieldNames = new string[_schema.Length];
            for (int i = 0; i < _schema.Length; i++)
            {
                fieldNames[i] = _schema[i].name;
            }
            string commandText = this.GetSelectCommand(fieldNames);
            try
            {
                // SchemaOnly selects the intended columns without reading rows, so a missing
                // column or table fails here and Open does not mark the table open.
                dr = this.ExecuteReader(commandText, CommandBehavior.SchemaOnly);
            }
            catch (Exception ex)
            {
                AppUtilities.AppLog.WriteLine(name + ".QuicklyAssertSchema: " + ex.Message);
                AppUtilities.AppLog.WriteLine("\tCommandText: " + commandText);
                // The failure is logged with its command text before being wrapped.
                throw new HandoffException(ex);
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                        dr.Close();
                    dr.Dispose();
                }
            }
        }
        #region Overridable Methods

        protected virtual void HandleException(object sender, DataExceptionEventArgs e)
        {
            switch (e.DataException)
            {
                case DataException.ObjectMissing:
                    if (this.HandleMissingTable())
                    {
                        e.Resolved = true;
                        break;
                    }
                    break;
                case DataException.SchemaInvalid:
                    if (this.HandleBadSchema())
                        e.Resolved = true;
                    break;
            }
        }

        protected virtual bool HandleMissingTable()
        {
            var connBefore = Connection.Database;
            // If the connection points at another database, the fix is to switch databases; the
            // table is created only when the connection already uses the intended database or none
            // is known.
            if (database != null && !connBefore.Equals(database.DatabaseName))
            {
                AppUtilities.AppLog.WriteLine(Name + ".HandleMissingTable: connection was using the database \"" + connBefore + "\"; changing to \"" + database.DatabaseName + "\".");
                Connection.UseDatabase(database.DatabaseName);
                return Connection.Database.Equals(database.DatabaseName);
            }
            else
            {
                this.Create(true);
                return true;
            }
        }

        /// <summary> Optimistically verifies and corrects the database schema
        /// to the intended schema (with external precedence over internal).
        /// </summary>
        /// <returns><see langword="false"/> when the schema could not be altered.</returns>
        protected bool HandleBadSchema()
        {
            return this.HandleBadSchema(this.Connection.GetTableSchema(this.TableName), this.intendedSchema);
        }

        protected virtual bool HandleBadSchema(TableSchema actualSchema, TableSchema intendedSchema)
        {
            List<string> commands;
            try
            {
                // The commands are logged before they run, so a failed batch still leaves the
                // attempted statements in the log.
                commands = actualSchema.GetAlterSchemaCommands(intendedSchema);
                AppUtilities.AppLog.Write("Altering ");
                if (database != null)
                    AppUtilities.AppLog.Write("[" + database.DatabaseName + "].");
                AppUtilities.AppLog.WriteLine(tableName + ":");
                foreach (string c in commands)
                    AppUtilities.AppLog.WriteLine("\t" + c);
                this.Connection.ExecuteBatch(commands);
            }
            catch (Exception ex)
            {
                AppUtilities.AppLog.WriteEx(ex, true);
                return false;
            }
            return true;
        }

        protected virtual string GetSelectCommand(string[] fieldNames)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT ");
            if (fieldNames.Length == 0)
            {
                builder.Append("*");
            }
            else
            {
                // Builds a bracketed, comma-separated column list: fields a and b give SELECT [a],
                // [b] FROM [table]; no fields gives SELECT *.
                int endIndex = fieldNames.Length;
                for (int i = 0; ; )
                {
                    builder.Append("[");
                    builder.Append(fieldNames[i]);
                    builder.Append("]");
                    i++;
                    if (i >= endIndex)
                        break;
                    builder.Append(", ");
                }
            }
            builder.Append(" FROM [");
            builder.Append(this.tableName);
            builder.Append("]");
            return builder.ToString();
        }
        #endregion

        protected virtual void OnCreated()
        {
        }

        protected virtual void OnDataSchemaChanged(DataSchemaChangedEventArgs e)
        {
        }

        /// <summary> Drafts a table on the schema with the given parameter on the server's database to which it is intended.
        /// </summary>
        protected virtual void Create(bool createIndices)
        {
            AppUtilities.AppLog.WriteLine(this.Name + "Create: creating \"" + this.tableName + "\"...");
            this.ExecuteNonQuery(this.intendedSchema.GetCreateTableCommand(createIndices));
            this.OnCreated();
        }

        public void CreateIndices()
        {
            foreach (TableIndex index in Indices)
            {
                this.Connection.AddIndex(tableName, index);
            }
        }

        /// <summary> Deletes the table.
        /// </summary>
        protected void Drop()
        {
            this.Connection.DropTable(tableName);
        }

        protected bool IsPrimaryKeyUnclustered
        {
            get
            {
                return this.intendedSchema.IsPrimaryKeyUnclustered;
            }
            set
            {
                this.intendedSchema.IsPrimaryKeyUnclustered = value;
            }
        }

        private IDataConnection Connection
        {
            get { return this._connection; }
        }

        protected internal virtual void Reset()
        {
        }

        IDatabase ITable.Database
        {
            get 
            {
                return this.database; 
            }
        }
    }
}

#pragma warning restore 1591
