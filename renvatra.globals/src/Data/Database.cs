/*
 * Wraps one SQL Server database reached through a single SqlConnectionEx and exposes the table
 * helpers returned by GetAllTables as an enumerable collection. Open asserts the connection,
 * switches to the database and opens every table with shared progress reporting, while Save,
 * Revert and Close loop over the same lazily built table list. A DatabaseProperties table, the
 * only entry of that list in the base implementation, stores the display name and the state string
 * as UTF-8 bytes. Saving or loading a state closes, detaches, copies or replaces the .mdf/.ldf
 * files, then reattaches and reopens. Connection errors go to HandleException, which can reattach
 * or recreate a missing database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;

namespace RENVATRA.Data
{
    /// <summary>
    /// Represents a database in Microsoft SQL Server.
    /// </summary>
    /// <remarks>
    ///     <para><strong>Database</strong> manages a set of data-helpers,
    ///     represented in code as implementations of <see cref="ITable"/>.</para>
    /// </remarks>
    public class Database : IDatabase, IEnumerable<ITable>
    {
        /// <summary>
        /// Created once in the constructor with the database as its initial catalog; Attach and
        /// Detach temporarily clear InitialDatabase on it.
        /// </summary>
        private readonly SqlConnectionEx connection;
        private DatabaseProperties properties;
        /// <summary>
        /// Built on first use of AllTables by GetAllTables and cached from then on.
        /// </summary>
        private ITableCollection _tables;
        private IRecordsetCollection _recordsets;
        private string databaseName;
        /// <summary>
        /// isOpen is set only at the end of a successful Open and cleared by CloseTables;
        /// isReadOnly is passed to every table's Open.
        /// </summary>
        private bool isOpen, isReadOnly;
        /// <summary>
        /// Filled together by one GetDatabaseFiles call the first time either Actual path is read.
        /// </summary>
        private string mdfPath, ldfPath;
        protected bool isDeleted;
        private string _name;

        public Database(string databaseName, string serverPath)
            : this(databaseName, new DataConnectionProperties { ServerName = serverPath })
        {
        }

        public Database(string databaseName, IDataConnectionProperties connectionProperties)
        {
            // The connection starts pointed at this database, so later queries run against it
            // unless UseDatabase or InitialDatabase changes the target.
            connection = new SqlConnectionEx(connectionProperties)
            {
                InitialDatabase = databaseName
            };

            // Subscribed before any connection use, so a missing database or bad login met during
            // Open reaches HandleException.
            connection.ExceptionHandlers += HandleException;

            this.databaseName = databaseName;

            // The properties table needs the owning database, so it is created here rather than in
            // GetAllTables.
            properties = new DatabaseProperties(this);
        }

        #region Events

        public event EventHandler Deleted;
        public event EventHandler NameChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Positional access into AllTables; reading it builds the table list if it does not exist
        /// yet.
        /// </summary>
        public ITable this[int index]
        {
            get
            {
                return AllTables[index];
            }
        }

        public ITableCollection AllTables
        {
            get
            {
                // GetAllTables is virtual, so subclasses decide which tables exist; the result is
                // kept for the object's lifetime.
                if (_tables == null)
                {
                    _tables = GetAllTables();
                }

                return _tables;
            }
        }

        public Authentication Authentication
        {
            get { return connection.Authentication; }
            protected set { connection.Authentication = value; }
        }

        public IDataConnection Connection
        {
            get { return connection; }
        }

        public int Count
        {
            get { return AllTables.Count; }
        }

        public string DatabaseName { get { return databaseName; } }

        public bool HasChanges
        {
            get
            {
                ITable table;
                // True as soon as any table reports changes; an empty list gives false.
                for (int i = 0; i < AllTables.Count; i++)
                {
                    table = AllTables[i];
                    if (table.HasChanges)
                        return true;
                }

                return false;
            }
        }

        public bool IsDeleted { get { return isDeleted; } }

        public bool IsOpen { get { return isOpen; } }

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            protected set { isReadOnly = value; }
        }

        public virtual string Name
        {
            get
            {
                // Cached after the first read; with no stored "name" entry the display name falls
                // back to the database name.
                if (_name == null)
                {
                    byte[] nameBytes = Properties["name"];
                    if (nameBytes == null)
                        _name = databaseName;
                    else
                        _name = Encoding.UTF8.GetString(nameBytes);
                }

                return _name;
            }

            set
            {
                // A null name is ignored; otherwise the cached value and the stored bytes are both
                // replaced.
                if (value != null)
                {
                    _name = value;
                    Properties["name"] = DataUtilities.PreSaveString(value);
                }
            }
        }

        public string Password
        {
            get { return connection.Password; }
            protected set { connection.Password = value; }
        }

        public IRecordsetCollection Recordsets
        {
            get
            {
                if (_recordsets == null)
                {
                    // Filled once from AllTables with the tables that also implement IRecordset,
                    // then cached.
                    _recordsets = new IRecordsetCollection(new IRecordset[0]);

                    var allTables = AllTables;

                    ITable table;
                    for (int i = 0; i < allTables.Count; i++)
                    {
                        table = allTables[i];
                        if (table is IRecordset)
                            _recordsets.Add((IRecordset)table);
                    }
                } 

                return _recordsets;
            }
        }

        public string ServerPath
        {
            get { return connection.ServerName; }
            protected set { connection.ServerName = value; }
        }

        public long State
        {
            // The numeric state is kept as text in the "state" entry and converted through
            // DataUtilities in both directions.
            get { return DataUtilities.PreLoadState(StateString); }
            set { StateString = DataUtilities.PreSaveState(value); }
        }

        public string StateString
        {
            get
            {
                var bytes = Properties["state"];
                // A missing "state" entry reads as an empty string.
                return bytes == null ? "" : Encoding.UTF8.GetString(bytes);
            }

            // Goes through SetStateString, so every assignment is saved to the database
            // immediately.
            set { SetStateString(value); }
        }

        public string Username
        {
            get { return connection.Username; }
            protected set { connection.Username = value; }
        }

        public string ActualMdfPath
        {
            get
            {
                // Asks the server for the attached file paths, so it needs an attached database on
                // first use; both paths are cached afterwards.
                if (mdfPath == null)
                    connection.GetDatabaseFiles(out mdfPath, out ldfPath);

                return mdfPath;
            }
        }

        public string ActualLdfPath
        {
            get
            {
                if (ldfPath == null)
                    connection.GetDatabaseFiles(out mdfPath, out ldfPath);

                return ldfPath;
            }
        }

        public string DefaultMdfPath
        {
            // Plain concatenation, so AppDataPath must end with a separator; for a database named
            // Sales this gives AppDataPath + "Sales.mdf".
            get { return AppUtilities.AppDataPath + databaseName + ".mdf"; }
        }

        public string DefaultLdfPath
        {
            get { return AppUtilities.AppDataPath + databaseName + "_log.LDF"; }
        }

        // N.B. Always use instead of properties.
        public DatabaseProperties Properties
        {
            get
            {
                // Opens the properties table without progress the first time it is reached, so
                // callers can read entries before Open has run.
                if (!properties.IsOpen)
                    OpenTable(properties);

                return properties;
            }
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }

        #region Methods

        public bool Attach()
        {
            return Attach(DefaultMdfPath, DefaultLdfPath);
        }

        public bool Attach(string mdfPath, string ldfPath)
        {
            // Returns false without touching the server when the database is already open.
            if (IsOpen)
                return false;

            try
            {
                // Cleared while attaching, because the database being attached cannot be the
                // connection's initial catalog yet; restored on success.
                connection.InitialDatabase = null;
                connection.AttachDatabase(databaseName, mdfPath, ldfPath);
                connection.InitialDatabase = databaseName;
                return true;
            }
            catch (Exception ex)
            {
                AppUtilities.AppLog.WriteLine(Name + ".Attach: " + ex.Message);
                return false;
            }
        }

        public void Close()
        {
            // CloseTables also clears isOpen before the connection is closed.
            CloseTables();

            if (connection.State != ConnectionState.Closed)
                connection.Close();
        }

        public bool ContainsTable<T>() where T : ITable
        {
            return GetTable<T>() != null;
        }

        public bool ContainsTable(string tableTypeName)
        {
            return GetTable(tableTypeName) != null;
        }

        public void Delete()
        {
            CloseTables();
            // Switches the connection to master and ends other sessions first, since a database in
            // use cannot be dropped.
            connection.UseDatabase("master");
            connection.KillConnectionsToDatabase(databaseName);
            connection.DeleteDatabase(databaseName);
        }

        public bool Detach()
        {
            // Tables and connection are closed before detaching; the finally block closes the
            // connection whether detaching succeeded or failed.
            if (IsOpen)
                Close();

            try
            {
                connection.InitialDatabase = null;
                connection.DetachDatabase(databaseName);
                connection.InitialDatabase = databaseName;
                return true;
            }
            catch (Exception ex)
            {
                AppUtilities.AppLog.WriteLine(Name + ".Detach: " + ex.Message);

                return false;
            }
            finally
            {
                // No matter what we don't need it anymore.
                connection.Close();
            }
        }

        public T GetTable<T>() where T : ITable
        {
            // Returns the first table assignable to T, or default(T) when none matches.
            foreach (var table in AllTables)
            {
                if (table is T)
                    return (T)table;
            }

            return default(T);
        }

        public ITable GetTable(string tableTypeName)
        {
            foreach (var table in AllTables)
            {
                // Compares the short type name without namespace, case-sensitive, so
                // "customerstable" does not match CustomersTable.
                if (table.GetType().Name.Equals(tableTypeName))
                    return table;
            }

            return null;
        }

        public List<Exception> Import(Package package)
        {
            bool? overwriteConflicts = null;
            bool userCancelled = false;

            string uri;
            string typeName;
            ITable qiTable;
            var exceptions = new List<Exception>();

            // Sort tables by priority to ensure correct importing.
            var queuedImports = new List<QueuedImport>();
            // Each package part is matched to a table by its folder: a part at
            // "/Customers/data.xml" gives the directory "\Customers", trimmed to "Customers".
            // Parts whose folder names no table are logged and skipped.
            foreach (PackagePart part in package.GetParts())
            {
                uri = part.Uri.OriginalString;
                typeName = Path.GetDirectoryName(uri).Trim(new[] { '\\', '/' });

                qiTable = GetTable(typeName);
                if (qiTable == null)
                {
                    AppUtilities.AppLog.WriteLine(GetType().Name
                        + ".Import: unable to find table of type \"" + typeName + "\"");
                    continue;
                }

                queuedImports.Add(new QueuedImport
                    {
                        Table = qiTable,
                        Data = part
                    });

                if (userCancelled)
                    break;
            }

            // Orders tables by ascending ImportPriority so lower values import first; List.Sort is
            // unstable, so tables of equal priority have no guaranteed order.
            queuedImports.Sort((qi1, qi2) => (int)qi1.Table.ImportPriority - (int)qi2.Table.ImportPriority);

            // Actually do the importing in order.
            foreach (var qi in queuedImports)
            {
                try
                {
                    var table = qi.Table;
                    var part = qi.Data;

                    // The callback decides each conflict: a remembered "same for all" answer is
                    // reused; otherwise a dialog asks, and closing it without confirming stops the
                    // whole import after this table.
                    table.Import(part, conflict =>
                        {
                            if (overwriteConflicts != null)
                                return overwriteConflicts.Value;

                            var confirmDialog = new RENVATRA.Dialogs.ReplaceDataDialog(qi.Table.Name, null, null);
                            if (!confirmDialog.ShowDialog().GetValueOrDefault())
                            {
                                // Don't keep bothering the user.
                                userCancelled = true;
                                return false;
                            }

                            if (confirmDialog.DoTheSameForAll)
                                overwriteConflicts = confirmDialog.OverwriteConflict;

                            return confirmDialog.OverwriteConflict;
                        });
                }
                catch (Exception ex)
                {
                    AppUtilities.AppLog.WriteLine(GetType().Name + ".Import: failed to import to \""
                        + qi.Table.GetType().Name + "\": " + ex.Message);
                    // A failing table is logged and collected, and importing continues with the
                    // next one; the caller receives all collected exceptions.
                    exceptions.Add(ex);
                }

                if (userCancelled)
                    break;
            }

            return exceptions;
        }

        public bool KillConnections()
        {
            try
            {
                // Failure to end other sessions is only logged; the connection is closed and true
                // returned in every case.
                Connection.KillConnectionsToDatabase(DatabaseName);
            }
            catch (Exception ex)
            {
                AppUtilities.AppLog.WriteEx(ex, false);
            }
            
            Connection.Close();
            return true;
        }

        public bool LoadState(string path)
        {
            // Runs progressLoadState_DoWork under a progress dialog; that handler reads the
            // archive path from its argument.
            var dialog = new RENVATRA.Dialogs.ProgressDialog();
            dialog.DoWork += progressLoadState_DoWork;
            dialog.ShowDialog(path);

            return true;
        }

        public List<DataError> Open()
        {
            return Open(null, 1);
        }

        public List<DataError> Open(RENVATRA.Controls.IProgress e, double incrementPerTable)
        {
            // AssertOpen signals failure by throwing, so the list returned here is empty in the
            // shown code.
            var dataErrors = OpenConnection();

            if (dataErrors.Count > 0)
                return dataErrors;

            connection.UseDatabase(databaseName);

            // Each table's start value is saved and the bar is set to start + incrementPerTable
            // afterwards, so four tables at 0.25 move the bar from 0 to 1 whatever each table
            // reported.
            double value = 0;
            foreach (var table in AllTables)
            {
                if (e != null)
                    value = e.Value;

                // Tables already open, such as the properties table opened through Properties, are
                // skipped but still advance the bar.
                if (!table.IsOpen)
                {
                    if (e != null)
                        e.Label = "Loading " + table.Name + " from " + Name + "...";

                    OpenTable(table, e, incrementPerTable);
                }

                if (e != null)
                    e.Value = value + incrementPerTable;
            }

            isOpen = true;

            return new List<DataError>();
        }

        public List<DataError> OpenConnection()
        {
            connection.AssertOpen();

            return new List<DataError>();
        }

        public bool Rename(string name)
        {
            Name = name;
            return true;
        }

        public void Revert()
        {
            Revert(null);
        }

        public void Revert(RENVATRA.Controls.IProgress e)
        {
            // A read-only database only logs the request and leaves every table untouched.
            if (IsReadOnly)
            {
                AppUtilities.AppLog.WriteLine("Database.Revert: " + DatabaseName + " is read only.");
                return;
            }

            var tables = AllTables;

            if (e != null)
            {
                // The maximum is the table count and the value rises once per table, including
                // tables with nothing to revert.
                e.Maximum = tables.Count;
                e.Value = 0;
            }

            ITable table;
            for (int i = 0; i < tables.Count; i++)
            {
                table = tables[i];

                if (table != null && table.HasChanges)
                {
                    if (e != null)
                        e.Label = "Reverting " + table.Name + "...";

                    table.Revert();
                }

                if (e != null)
                    e.Value++;
            }
        }

        public void Save()
        {
            Save(null);
        }

        public void Save(RENVATRA.Controls.IProgress e)
        {
            // Unlike Revert, saving a read-only database throws.
            if (IsReadOnly)
                throw new InvalidOperationException("Cannot save changes to a read-only database.");

            var tables = AllTables;

            // Get all possible changes.
            ITable table;
            if (e != null)
            {
                e.Value = 0;
                // The maximum is the total of all tables' Changes, and each table's Save receives
                // the same progress object, so the bar counts changes rather than tables.
                e.Maximum = 0;
                for (int i = 0; i < tables.Count; i++)
                {
                    table = tables[i];
                    if (table != null)
                        e.Maximum += table.Changes;
                }
            }

            // Commit each table.
            for (int i = 0; i < tables.Count; i++)
            {
                table = tables[i];

                if (table != null && table.HasChanges)
                {
                    if (e != null)
                        e.Label = "Saving " + table.Name + "...";

                    table.Save(e);
                }
            }
        }

        public bool SaveState()
        {
            var dialog = new RENVATRA.Dialogs.ProgressDialog();
            dialog.DoWork += progressSaveState_DoWork;
            dialog.ShowDialog();

            return true;
        }

        public void Shrink()
        {
            // Single quotes in the name are doubled so it stays one SQL string literal; 600 is
            // passed as the command timeout argument.
            connection.ExecuteNonQuery(@"DBCC SHRINKDATABASE('" + databaseName.Replace("'", "''") + @"') WITH NO_INFOMSGS", 600);
        }

        public bool TryOpeningConnection()
        {
            try
            {
                OpenConnection();
                return true;
            }
            catch (Exception ex)
            {
                AppUtilities.AppLog.WriteLine("Database.TryOpeningConnection: " + ex.Message);
                return false;
            }
        }

        protected virtual ITableCollection GetAllTables()
        {
            // The base list holds only the properties table; the field is used, not the Properties
            // getter, so building the list does not open that table.
            return new ITableCollection(new ITable[] { properties });
        }

        protected virtual void HandleException(object sender, DataExceptionEventArgs e)
        {
            // Server and login problems use the default handler; a missing database is resolved
            // only if recovery succeeds; InvalidValue and any other kind are left unresolved.
            switch (e.DataException)
            {
                case DataException.ServerInaccessible:
                    {
                        e.InvokeDefaultHandler();
                        return;
                    }
                case DataException.DatabaseMissing:
                    {
                        if (HandleDatabaseNotFound())
                            e.Resolved = true;

                        return;
                    }
                case DataException.LoginInvalid:
                    {
                        e.InvokeDefaultHandler();
                        return;
                    }
                case DataException.InvalidValue:
                    {
                        return;
                    }
            }
        }

        protected virtual bool HandleDatabaseNotFound()
        {
            try
            {
                // With both default files present the database was only detached, so it is
                // reattached from them.
                if (File.Exists(DefaultMdfPath) && File.Exists(DefaultLdfPath))
                {
                    // Not attached and default files: reattach those.
                    connection.AttachDatabase(databaseName, DefaultMdfPath, DefaultLdfPath);

                    return true;
                }

                // A lone leftover file would block creating new files at the same path, so it is
                // deleted first; if the delete fails the recovery gives up and logs.
                if (File.Exists(DefaultMdfPath) && !_SystemExtensions.Try<string>(File.Delete, DefaultMdfPath))
                {
                    AppUtilities.AppLog.WriteLine("Database" + 
                        ".HandleDatabaseNotFound: The file \"" + DefaultMdfPath + "\" is unattached" +
                        " from SQL Server but is in use by another program.");
                    return false;
                }

                if (File.Exists(DefaultLdfPath) && !_SystemExtensions.Try<string>(File.Delete, DefaultLdfPath))
                {
                    AppUtilities.AppLog.WriteLine("Database" +
                        ".HandleDatabaseNotFound: The file \"" + DefaultLdfPath + "\" is unattached" +
                        " from SQL Server but is in use by another program.");
                    return false;
                }

                return CreateDatabase();
            }
            catch (Exception ex)
            {
                AppUtilities.AppLog.WriteLine("Database.HandleDatabaseNotFound: " + ex.Message);
                return false;
            }
        }

        protected virtual bool CreateDatabase()
        {
            // The new database becomes current before tables are created, so each CreateTable runs
            // inside it.
            connection.CreateDatabase(databaseName, DefaultMdfPath, DefaultLdfPath);
            connection.UseDatabase(DatabaseName);

            foreach (var table in AllTables)
                table.CreateTable();

            return true;
        }

        void progressLoadState_DoWork(object sender, RENVATRA.Controls.ProgressedMethodArgs e)
        {
            // Six steps: close, unpack, delete, move, attach and reload.
            e.Maximum = 6;
            e.Value = 0;
            e.ShowValue2 = true;

            string path = (string)e.Argument;
            // For an archive named Backup.zip the expected extracted files are Backup.mdf and
            // Backup_log.ldf in the temp folder, matching the names progressSaveState_DoWork gives
            // the files it zips.
            string stateName = Path.GetFileNameWithoutExtension(path);
            string tempPath = AppUtilities.AppTempPath;
            var progress = e.GetIProgressForValue2();
            // Read before detaching, while the server still knows the attached files.
            var wasMdfPath = ActualMdfPath;
            var wasLdfPath = ActualLdfPath;
            var nowMdfPath = tempPath + stateName + ".mdf";
            var nowLdfPath = tempPath + stateName + "_log.ldf";
            bool loaded = false;
            // A missing archive ends the handler before anything is closed.
            if (!File.Exists(path)) return;
            e.Label = "Closing module";
            Close();
            e.Value++;

            if (!e.UserCancelled)
            {
                e.Label = "Detaching module";
                // If detaching fails, the files are left as they are and the handler skips to
                // reopening.
                if (!Detach())
                {
                    System.Windows.MessageBox.Show(AppUtilities.AppTitle + " was unable to load the state of " + Name + "." +
                        "\r\nFor more information, refer to:\r\n\"" + AppUtilities.AppLogPath + "\"");
                }
                else
                {
                    if (!e.UserCancelled)
                    {
                        try
                        {
                            e.Label = "Unpacking state";
                            RENVATRA.IO.ZipUtilities.Extract(path, tempPath, progress);
                            e.Value++;
                            if (!File.Exists(nowMdfPath) || !File.Exists(nowLdfPath))
                                throw new FileNotFoundException("The state archive does not contain the expected database files.");
                            // The current files are deleted only after a detach succeeds, since
                            // the server holds attached files open, and only when neither is held by another
                            // program, so a failed delete cannot leave one of them behind.
                            using (File.Open(wasMdfPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                            using (File.Open(wasLdfPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                            File.Delete(wasMdfPath);
                            File.Delete(wasLdfPath);
                            e.Value++;
                            e.Label = "Moving files";
                            File.Move(nowMdfPath, wasMdfPath);
                            File.Move(nowLdfPath, wasLdfPath);
                            e.Value++;
                            loaded = true;
                        }
                        catch (Exception ex)
                        {
                            // Any failure while unpacking or replacing files is only logged;
                            // loaded stays false, so the state name is not changed.
                            AppUtilities.AppLog.WriteLine(
                                "Editor.progressLoadState_DoWork: " + ex.Message);
                        }
                    }

                    e.Label = "Attaching module";
                    // The files are reattached at their original paths whether or not the new
                    // state was copied in; if that fails the handler returns without reopening.
                    if (!Attach(wasMdfPath, wasLdfPath))
                    {
                        System.Windows.MessageBox.Show(AppUtilities.AppTitle + " was able to load the state of " +
                            Name + "\r\nbut was unable to resume using that database." +
                            "\r\n" + AppUtilities.AppTitle + " must be restarted.");
                        return;
                    }

                    e.Value++;
                }
            }

            e.Label = "Reloading module";
            Open(progress, 1);
            // Each TableBase is reset after the reopen, since the files underneath may have
            // changed.
            foreach (TableBase rs in AllTables.OfType<TableBase>())
                rs.Reset();
            e.Value++;
            // The state name is recorded only when the files were replaced and the user did not
            // cancel.
            if (!e.UserCancelled && loaded)
            {
                StateString = stateName;
                Properties.Save();
            }
        }

        void progressSaveState_DoWork(object sender, RENVATRA.Controls.ProgressedMethodArgs e)
        {
            // Eight steps: shrink, close, detach, copy, compress, clean up, attach and reload.
            e.Maximum = 8;
            e.Value = 0;
            e.ShowValue2 = true;
            var progress = e.GetIProgressForValue2();
            var nowState = DataUtilities.GetState();
            var wasState = StateString;
            var tempPath = AppUtilities.AppTempPath;
            bool undo = false;
            var wasMdfPath = ActualMdfPath;
            var wasLdfPath = ActualLdfPath;
            var nowMdfPath = tempPath + nowState + ".mdf";
            var nowLdfPath = tempPath + nowState + "_log.ldf";
            // The new state name is written before copying so the saved files carry it; undo
            // restores the old name if compression is cancelled.
            StateString = nowState;
            Properties.Save();
            e.Label = "Compressing database";
            // Shrinking first makes the copied files, and so the archive, smaller.
            Shrink();
            e.Value++;

            if (e.UserCancelled) return;

            e.Label = "Closing module";
            Close();
            e.Value++;

            if (!e.UserCancelled)
            {
                e.Label = "Detaching module";
                if (!Detach())
                {
                    System.Windows.MessageBox.Show(AppUtilities.AppTitle + " was unable to save the state of " + Name + "." +
                        "\r\nFor more information, refer to:\r\n\"" + AppUtilities.AppLogPath + "\"");
                }
                else
                {
                    e.Value++;

                    if (!e.UserCancelled)
                    {
                        e.Label = "Copying state";
                        // The files are copied only after detaching, since the server keeps
                        // attached files open.
                        File.Copy(wasMdfPath, nowMdfPath);
                        File.Copy(wasLdfPath, nowLdfPath);
                        e.Value++;

                        if (!e.UserCancelled)
                        {
                            e.Label = "Compressing state";
                            ZipState(DatabaseName, nowState, nowMdfPath, nowLdfPath, progress);
                            e.Value++;

                            if (e.UserCancelled)
                                undo = true;
                        }

                        e.Label = "Cleaning up";
                        // Deleting the temporary copies is best effort; errors are ignored.
                        try
                        {
                            File.Delete(nowMdfPath);
                            File.Delete(nowLdfPath);
                        }
                        catch (Exception)
                        {
                        }
                        e.Value++;
                    }

                    e.Label = "Attaching module";
                    if (!Attach(wasMdfPath, wasLdfPath))
                    {
                        System.Windows.MessageBox.Show(AppUtilities.AppTitle + " was able to load the state of " +
                            Name + "\r\nbut was unable to resume using that database." +
                            "\r\n" + AppUtilities.AppTitle + " must be restarted.");
                        return;
                    }

                    e.Value++;
                }
            }

            e.Label = "Reloading module";
            Open(progress, 1);
            foreach (TableBase rs in AllTables.OfType<TableBase>())
                rs.Reset();
            e.Value++;

            if (undo)
            {
                // Restores the previous state name when the user cancelled during compression.
                StateString = wasState;
                Properties.Save();
            }
        }

        private static void ZipState(string databaseName, string state, string mdfPath, string ldfPath, RENVATRA.Controls.IProgress e)
        {
            // For database Sales and state S1 the archive is AppDataPath + "States\Sales\S1.zip";
            // the folder is created if missing.
            string stateListFolder = AppUtilities.AppDataPath + @"States\" + databaseName;
            string zipPath = stateListFolder + @"\" + state +  ".zip";

            if (!Directory.Exists(stateListFolder))
                Directory.CreateDirectory(stateListFolder);

            RENVATRA.IO.ZipUtilities.Zip(zipPath, e, new[] { mdfPath, ldfPath });
        }

        private void CloseTables()
        {
            // Null entries are skipped; isOpen is cleared even when there are no tables.
            foreach (var table in AllTables)
            {
                if (table != null)
                    table.Close();
            }

            isOpen = false;
        }

        internal void MarkDeleted()
        {
            // Sets the flag before raising Deleted, so handlers see IsDeleted as true.
            isDeleted = true;
            OnDeleted(EventArgs.Empty);
        }

        private void OpenTable(ITable table)
        {
            // Opens without progress; used by the Properties getter.
            OpenTable(table, null, 0);
        }

        public void OpenTable(ITable table, RENVATRA.Controls.IProgress progress, double incrementPerTable)
        {
            double value = progress == null ? 0d : progress.Value;
            double countTable = 0d, incrementPerRecord = 0d;

            // For recordsets the table's share is spread over its rows: 0.25 per table and 50 rows
            // gives 0.005 per record. Empty tables and other tables get 0.
            if (progress != null && table is IRecordset)
            {
                countTable = connection.GetTableCountSafe(table.TableName);
                if (countTable > 0d)
                    incrementPerRecord = incrementPerTable / countTable;
            }

            table.Open(IsReadOnly, progress, incrementPerRecord);

            // Sets the bar to the table's full share afterwards, whatever the table reported per
            // record.
            if (progress != null)
                progress.Value = value + incrementPerTable;
        }

        public void SetStateString(string state)
        {
            // Written and saved at once, so the state survives even if the rest of the database is
            // never saved.
            Properties["state"] = Encoding.UTF8.GetBytes(state);
            Properties.Save();
        }

        #endregion

        protected void OnDeleted(EventArgs e)
        {
            if (Deleted != null)
                Deleted(this, e);
        }

        protected void OnNameChanged(EventArgs e)
        {
            if (NameChanged != null)
                NameChanged(this, e);
        }

        IEnumerator<ITable> IEnumerable<ITable>.GetEnumerator()
        {
            // Enumerating builds the table list if it does not exist yet.
            return AllTables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return AllTables.GetEnumerator();
        }

        /// <summary>
        /// Pairs a table with its package part so imports can be sorted by priority before any data
        /// is read.
        /// </summary>
        private class QueuedImport
        {
            public ITable Table;
            public PackagePart Data;
        }
    }
}
