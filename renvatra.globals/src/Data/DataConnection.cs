using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Runtime.CompilerServices;

namespace RENVATRA.Data
{
    /// <summary>
    /// Represents a connection to a database server.
    /// </summary>
    /// <typeparam name="T">Type of IDbConnection to wrap with this DataConnection instance. Must
    /// provide parameterless constructor.</typeparam>
    public class DataConnection<T>
        : IDataConnection where T : IDbConnection, new()
    {
        // --- constructors ---

        /// <summary>
        /// Creates a new DataConnection instance with the default connection properties.
        /// </summary>
        public DataConnection() : this(new DataConnectionProperties()) { }

        /// <summary>
        /// Creates a new DataConnection instance with the specified connection properties.
        /// </summary>
        /// <param name="properties">DataConnectionProperties object representing connection
        /// properties (server name, credentials) to use with this DataConnection instance.</param>
        public DataConnection(IDataConnectionProperties properties)
        {
            // T's parameterless constructor yields a connection with no connection string; Open
            // assigns it from the properties later.
            this.connection = new T();
            this.properties = properties;
        }

        // --- IDataConnectionProperties ---

        /// <summary>
        /// Gets or sets the server authentication scheme to use when connecting to the
        /// server this connection refers to.
        /// </summary>
        public Authentication Authentication
        {
            get { return this.properties.Authentication; }
            set { this.properties.Authentication = value; }
        }

        /// <summary>
        /// Gets or sets the name of the initial database upon initial post-connect, if applicable to the
        /// underlying IDbConnection implementation. The system may need to close and re-open the
        /// DataConnection instance to set this value.
        /// </summary>
        public string InitialDatabase { get; set; }

        /// <summary>
        /// Gets or sets the authentication scheme password used in conjunction with the Username
        /// property.
        /// </summary>
        public string Password
        {
            get { return this.properties.Password;  }
            set { this.properties.Password = value; }
        }

        /// <summary>
        /// Gets or sets the name of the server this connection references. Syntax depends upon the underlying
        /// IDbConnection implementation in use.
        /// </summary>
        public string ServerName
        {
            get { return this.properties.ServerName; }
            set { this.properties.ServerName = value; }
        }

        /// <summary>
        /// Gets or sets the timeout setting controlling how long the Connection should attempt to connect
        /// to the server before aborting the attempt.
        /// </summary>
        public int Timeout
        {
            get { return this.properties.Timeout; }
            set { this.properties.Timeout = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the DataConnection instance shoud handle
        /// exceptions that are a) thrown by the underlying IDbConnection implementation
        /// but that b) are unhandled by the DataConnection and its aggregate classes via
        /// the default internal message box-generating handler.
        /// </summary>
        public bool UseDefaultExceptionHandler
        {
            get { return this.useDefaultExceptionHandler; }
            set { this.useDefaultExceptionHandler = value; }
        }

        /// <summary>
        /// Gets or sets the authentication scheme username to the use in conjunction with
        /// the Password property.
        /// </summary>
        public string Username
        {
            get { return this.properties.Username; }
            set { this.properties.Username = value; }
        }

        /// <summary>
        /// Gets the connection string built from the connection properties.
        /// </summary>
        public string ConnectionString { get { return this.properties.GetConnectionString(); } }

        public int ConnectionTimeout { get { return this.defaultTimeout; } }
        public string Database { get { return this.connection.Database; } }

        public System.Data.ConnectionState State { get { return this.connection.State; } }

        // --- IDataConnection ---

        public event DataExceptionEventHandler ExceptionHandlers;

        /// <summary>
        /// Gets an object representing the underlying IDbConnection to which the current
        /// DataConnection serves as a wrapper. Useful to aggregate a specific DataConnection
        /// with functionality that can only otherwise be supported by a specific IDbConnection
        /// implementation.
        /// </summary>
        public System.Data.IDbConnection InternalConnection { get { return this.connection; } } 

        /// <summary>
        /// Guarantees a successful connection to the server.
        /// </summary>
        /// <returns>
        /// True if the connection is open afterwards.
        /// </returns>
        public bool AssertOpen()
        {
            Try(delegate {
                ConnectionState state = this.State;
                // Only states not listed here, such as Closed, lead to Open. Connecting, Broken
                // and executing states are only logged.
                switch (state)
                {
                    case ConnectionState.Open:
                        break;

                    case ConnectionState.Open | ConnectionState.Executing:
                        AppUtilities.AppLog.WriteLine("DataConnection.AssertOpen: State = " + state);
                        break;

                    case ConnectionState.Connecting:
                        AppUtilities.AppLog.WriteLine("DataConnection.AssertOpen: State = " + state);
                        break;

                    case ConnectionState.Broken:
                        AppUtilities.AppLog.WriteLine("DataConnection.AssertOpen: State = " + state);
                        break;

                    default:
                        Open();
                        break;
                }
            }, null);

            // A connection that is Connecting, Broken or executing makes this return false without
            // any reopen attempt.
            return this.State == ConnectionState.Open;
        }

        public virtual IDataConnection Clone()
        {
            // The clone starts from default properties, and CopyValuesTo then carries this
            // instance's values over.
            DataConnection<T> clone = new DataConnection<T>();

            CopyValuesTo(clone);

            return clone;
        }

        /// <summary>
        /// Executes the specified query command and returns an IDataReader object containing the results.
        /// CALLER IS RESPONSIBLE FOR DISPOSING RETURNED IDataReader OBJECT. FOR THIS REASON, DO NOT USE A USING STATEMENT.
        /// </summary>
        /// <param name="commandText">SQLCommand text.</param>
        /// <returns>An IDataReader containing the records retrieved.</returns>
        public IDataReader ExecuteReader(string commandText)
        {
            return ExecuteReader(commandText, CommandBehavior.Default, this.defaultTimeout);
        }
        public IDataReader ExecuteReader(string commandText, int timeout)
        {
            return ExecuteReader(commandText, CommandBehavior.Default, timeout);
        }

        /// <summary>
        /// Executes the specified query command and returns an IDataReader object containing the results.
        /// CALLER IS RESPONSIBLE FOR DISPOSING RETURNED IDataReader OBJECT. FOR THIS REASON, DO NOT USE A USING STATEMENT.
        /// </summary>
        /// <param name="commandText">SQLCommand text.</param>
        /// <param name="behavior">Command behavior to apply when executing command.</param>
        /// <returns>An IDataReader containing the records retrieved.</returns>
        public IDataReader ExecuteReader(string commandText, CommandBehavior behavior)
        {
            return ExecuteReader(commandText, behavior, this.defaultTimeout);
        }
        public IDataReader ExecuteReader(string commandText, CommandBehavior behavior, int timeout)
        {
            // The using block disposes the command once the reader is returned. The reader itself
            // stays open and belongs to the caller.
            using (IDbCommand command = this.connection.CreateCommand())
            {
                command.CommandText = commandText;
                command.CommandTimeout = timeout;
                // Commands join the current transaction when one is open. Otherwise the field is
                // null and they run outside any transaction.
                command.Transaction = this.transaction;

                return AssertOpenAndTry(() => { return command.ExecuteReader(behavior); }, command);
            }
        }

        public object ExecuteScalar(string commandText)
        {
            return ExecuteScalar(commandText, this.defaultTimeout);
        }
        /// <summary>
        /// Executes the specified command against the connection and returns the value of
        /// the first column of the first row of the result.
        /// </summary>
        /// <param name="commandText">SQLCommand text.</param>
        /// <returns>Value of the first column of the first row of any resultset returned by
        /// the command.</returns>
        public object ExecuteScalar(string commandText, int timeout)
        {
            return ExecuteScalar(commandText, null, timeout);
        }

        /// <summary>
        /// As ExecuteScalar(commandText, timeout); each value is passed as the parameter of its name
        /// (none when parameters is null).
        /// </summary>
        public object ExecuteScalar(string commandText, IDictionary<string, object> parameters, int timeout)
        {
            IDbCommand command = null;

            try
            {
                command = this.connection.CreateCommand();
                command.CommandText = commandText;
                command.CommandTimeout = timeout;
                command.Transaction = this.transaction;
                foreach (KeyValuePair<string, object> parameter in parameters ?? new Dictionary<string, object>())
                {
                    IDbDataParameter dataParameter = command.CreateParameter();
                    dataParameter.ParameterName = parameter.Key;
                    dataParameter.Value = parameter.Value ?? DBNull.Value;
                    command.Parameters.Add(dataParameter);
                }

                return AssertOpenAndTry(() => { return command.ExecuteScalar(); }, command);
            }
            finally
            {
                if (command != null) { command.Dispose(); }
            }
        }

        public int ExecuteNonQuery(string commandText)
        {
            return ExecuteNonQuery(commandText, this.defaultTimeout);
        }
        /// <summary>
        /// Executes the specified non-query command against the connection and returns the
        /// number of rows affected by the command.
        /// </summary>
        /// <param name="commandText">SQLCommand text.</param>
        /// <returns>The number of rows affected.</returns>
        public int ExecuteNonQuery(string commandText, int timeout)
        {
            IDbCommand command = null;

            try
            {
                command = this.connection.CreateCommand();
                command.CommandText = commandText;
                command.CommandTimeout = timeout;
                command.Transaction = this.transaction;

                return AssertOpenAndTry(() => { return command.ExecuteNonQuery(); }, command);
            }
            finally
            {
                if (command != null) { command.Dispose(); }
            }
        }

        /// <summary>
        /// Executes a batch of commands. Wraps the commands in a transaction.
        /// </summary>
        /// <param name="commands">String collection containing the commands to execute as a batch.</param>
        /// <returns>True if all statements executed successfully.</returns>
        public bool ExecuteBatch(List<string> commands)
        {
            return ExecuteBatch(commands, this.defaultTimeout);
        }
        /// <summary>
        /// Executes a batch of commands. Wraps the commands in a transaction.
        /// </summary>
        /// <param name="commands">String collection containing the commands to execute as a batch.</param>
        /// <returns>True if all statements executed successfully.</returns>
        public bool ExecuteBatch(List<string> commands, int timeout)
        {
            // Throws before any command runs if a transaction is already open on this connection.
            BeginTransaction();

            try
            {
                // Stops at the first command that throws, and the rollback below undoes the
                // commands before it. An empty list commits an empty transaction and returns true.
                foreach (string command in commands) { ExecuteNonQuery(command, timeout); }
                CommitTransaction();
                return true;
            }
            catch (System.Exception ex)
            {
                // Failures are logged and reported as false rather than rethrown, including a
                // failed rollback.
                AppUtilities.AppLog.WriteLine("DataConnection.ExecuteBatch: " + ex.Message);
                AppUtilities.AppLog.WriteLine("\trolling back transaction");

                try
                {
                    RollbackTransaction();
                }
                catch (System.Exception rollbackEx)
                {
                    AppUtilities.AppLog.WriteLine("\tfailed to rollback transaction (" + rollbackEx.Message + ")");
                }

                return false;
            }
        }

        public void BeginTransaction()
        {
            BeginTransaction(IsolationLevel.Unspecified);
        }

        public void BeginTransaction(IsolationLevel il)
        {
            // Only one transaction may be open per connection, because every command is attached
            // to this single field.
            if (this.transaction != null)
            {
                throw new System.InvalidOperationException("Cannot run more than one transaction simultaneously");
            }

            AssertOpenAndTry(delegate { this.transaction = this.connection.BeginTransaction(il); }, null);
        }

        public void CommitTransaction()
        {
            if (this.transaction == null)
            {
                throw new System.InvalidOperationException("There is no open transaction to commit.");
            }

            // The field is cleared only after Commit returns. If Commit throws, the transaction
            // remains set and a later BeginTransaction is refused.
            AssertOpenAndTry(new System.Action(this.transaction.Commit), null);
            this.transaction.Dispose();
            this.transaction = null;
        }

        public void RollbackTransaction()
        {
            if (this.transaction == null)
            {
                throw new System.InvalidOperationException("There is no open transaction to roll back.");
            }

            try
            {
                AssertOpenAndTry(new System.Action(this.transaction.Rollback), null);
            }
            finally
            {
                this.transaction.Dispose();
                this.transaction = null;
            }
        }

        public void ChangeDatabase(string databaseName)
        {
            this.UseDatabase(databaseName);
        }

        public void Close()
        {
            // Close is skipped for a connection that is already closed.
            if (this.connection.State != ConnectionState.Closed) { this.connection.Close(); }
        }

        public void Dispose() { this.connection.Dispose(); }

        public string GetServerVersion()
        {
            object result = this.ExecuteScalar("SELECT SERVERPROPERTY('productversion')");

            // A non-string result such as DBNull gives null, which IsServerTooOld treats as too
            // old.
            if (result is string) { return (string)result; }
            else { return null; }
        }
        
        private void Open()
        {
            // InitialDatabase is cleared while the connection opens and restored in the finally
            // block, even if opening or switching databases throws.
            string initialDatabase = this.InitialDatabase;
            this.InitialDatabase   = null;

            try
            {
                Try(delegate
                {
                    this.connection.ConnectionString = this.ConnectionString;
                    this.connection.Open();
                }, null);

                ChangeDatabase(initialDatabase);
            }
            finally
            {
                this.InitialDatabase = initialDatabase;
            }
        }

        // --- Methods: protected

        protected virtual void CopyValuesTo(IDataConnection that)
        {
            this.CopyTo(that);
        }

        protected void AssertOpenAndTry(Action action, IDbCommand command)
        {
            this.AssertOpen();
            Try(action, command);
        }
        protected void Try(Action action, IDbCommand command)
        {
            // The reopen counter is reset per call, so each operation may attempt one direct
            // reopen after a BadConnection error.
            this.timesTriedReopeningConnection = 0;

            // Retries as long as HandleException returns true. False (handled but unresolved) or
            // null (unhandled) ends the loop with a HandoffException whose third argument records
            // which of the two it was.
            while (true)
            {
                try
                {
                    action();
                    break;
                }
                catch (Exception ex)
                {
                    bool? handled = this.HandleException(ex, command);
                    switch (handled)
                    {
                        case true:
                            // error resolved; try again
                            break;

                        default:
                            throw new HandoffException(ex, true, handled.HasValue);
                    }
                }
            }
        }

        protected TResult AssertOpenAndTry<TResult>(Func<TResult> func, IDbCommand command)
        {
            this.AssertOpen();
            return Try<TResult>(func, command);
        }
        protected TResult Try<TResult>(Func<TResult> func, IDbCommand command)
        {
            // Same retry rules as the Action overload, but returns the function's result.
            this.timesTriedReopeningConnection = 0;
            TResult result;

            while (true)
            {
                try { result = func(); break; }
                catch (Exception ex)
                {
                    bool? handled = this.HandleException(ex, command);
                    switch (handled)
                    {
                        case true:
                            // error resolved; try again
                            break;

                        default:
                            throw new HandoffException(ex, true, handled.HasValue);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Handles the specified exception.
        /// </summary>
        /// <param name="error">Error of interest.</param>
        /// <returns>True if the error was resolved and the action that caused it should be
        /// retried, false if the error was handled but not resolved, and null if it was not
        /// handled.</returns>
        protected virtual bool? HandleException(Exception ex, IDbCommand command)
        {
            try
            {
                // An InvalidOperationException on a closed connection is taken to mean it must be
                // reopened, and the action is retried. On a connection in any other state reopening
                // would throw again, so false is returned. If reopening throws, the error is logged
                // and false is returned.
                if (ex is SqlException)
                {
                    return this.HandleSqlNativeError((SqlException)ex, command);
                }
                else if (ex is InvalidOperationException && this.State == ConnectionState.Closed)
                {
                    // attempt to reopen the connection
                    AppUtilities.AppLog.WriteLine("DataConnection.HandleException: InvalidOperationException; attempting to open connection.");
                    this.Open();
                    return true;
                }
            }
            catch (Exception innerEx) { AppUtilities.AppLog.WriteEx(innerEx, true); }

            return false;
        }
        /// <summary>
        /// Used upon catching SQL exceptions in order to handle them effectively.
        /// </summary>
        /// <param name="ex">SQL exception to handle.</param>
        /// <returns>True if any error was resolved, false if all errors were handled, and null
        /// otherwise.</returns>
        protected virtual bool? HandleSqlNativeError(SqlException ex, IDbCommand command)
        {
            bool isExHandled = true;
            bool isResolved  = false;

            // Every error in the exception is processed. Any resolved error makes the result true,
            // even when other errors had no handler.
            foreach (DataError error in DataError.FromSqlException(ex))
            {
                if (error.ExceptionCategory == DataException.Unrecognized)
                {
                    AppUtilities.AppLog.WriteLine("DataConnection.HandleSqlNativeError: no handler for error " + error.SqlErrorNumber + ": \"" + error.Message + "\".");
                    isExHandled = false;
                    continue;
                }

                // special cases: things we can handle and should not pass onto the user's custom handler
                // if we've previously tried to handle this exception, do not continue
                if (error.SpecificError == DataExceptionSpecific.BadConnection && this.timesTriedReopeningConnection == 0 && !this.reopeningConnection)
                {
                    // connection is bad (e.g. is closed), but we now know it's closed, so directly attempt to reopen it
                    int timesTried = ++this.timesTriedReopeningConnection;
                    this.reopeningConnection = true;
                    try { this.AssertOpen(); }
                    finally
                    {
                        this.reopeningConnection = false;
                        this.timesTriedReopeningConnection = timesTried;
                    }
                    isResolved = true;
                }
                else
                {
                    // the default; just handle the error normally
                    this.HandleDataException(error, command, ref isExHandled, ref isResolved);
                }
            }

            // if any handler failed to resolve its error and no other resolved their errors, we're failure
            if (isResolved) { return true;  }
            else if (isExHandled) { return false; }
            else { return null; }
        }

        protected virtual void HandleDataException(DataError error, IDbCommand command, ref bool allHandled, ref bool anyResolved)
        {
            // The timeout prompt appears only when there is a command to extend. Answering yes
            // adds 60 seconds to that command before the retry, e.g. 30 becomes 90.
            if (error.SpecificError == DataExceptionSpecific.TimeoutExpired && command != null)
            {
                if (command != null && MessageBox.Show(
                    "The operation is taking longer than expected. Would you like to continue waiting for it to finish?", AppUtilities.AppTitle,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    command.CommandTimeout += 60;
                    anyResolved = true;
                }
            }
            else if (this.State == ConnectionState.Open && this.IsServerTooOld())
            {
                this.HandleLegacyServer();
            }
            else
            {
                DataExceptionEventArgs args = new DataExceptionEventArgs(this, error.ExceptionCategory,
                    error.SpecificError, command == null ? null : command.CommandText);

                // When the default handler is in use, subscribed ExceptionHandlers are not
                // invoked.
                if (this.useDefaultExceptionHandler) { args.InvokeDefaultHandler(); }
                else { if (this.ExceptionHandlers != null) { this.ExceptionHandlers(this, args); } }

                // An event left unhandled marks the whole exception as unhandled. A handled and
                // resolved event triggers a retry.
                if (args.Handled == false) { allHandled = false; }
                else
                {
                    if (args.Resolved == true) { anyResolved = true; }
                }
            }
        }

        protected virtual bool IsServerTooOld()
        {
            try
            {
                int[] parsedVersion;
                string version = this.GetServerVersion();

                // An unreadable version, or an error while fetching it, counts as too old.
                // Otherwise only the major number is compared, e.g. "8.00.2039" gives 8, which is
                // below 9.
                if (!AppUtilities.TryParsingVersion(version, out parsedVersion)) { return true; }
                return parsedVersion[0] < 9;
            }
            catch (System.Exception ex) { AppUtilities.AppLog.WriteEx(ex, false); }
            return true;
        }

        protected virtual void HandleLegacyServer()
        {
            MessageBox.Show("It appears that you are running an older version of Microsoft SQL Server. "
                + AppUtilities.AppTitle + " requires SQL Server 2005 or above. For assistance or if you are seeing this "
                + "message erroneously, please contact Northwind Technical Support at support@northwind.example "
                + "or (555) 010-0199.");
        }

        // --- Methods: private/explicit ---

        IDbTransaction System.Data.IDbConnection.BeginTransaction()
        {
            // Explicit interface calls return the transaction stored in the field, so commands
            // issued through this wrapper use it.
            this.BeginTransaction();
            return this.transaction;
        }

        IDbTransaction System.Data.IDbConnection.BeginTransaction(System.Data.IsolationLevel il)
        {
            this.BeginTransaction(il);
            return this.transaction;
        }

        string IDbConnection.ConnectionString
        {
            get { return this.connection.ConnectionString; }
            set { this.connection.ConnectionString = value; }
        }

        IDbCommand IDbConnection.CreateCommand()
        {
            return this.connection.CreateCommand();
        }

        void IDbConnection.Open()
        {
            this.Open();
        }

        private readonly T connection;
        /// <summary>
        /// The default command timeout is 30 seconds. ConnectionTimeout also reports this value.
        /// </summary>
        private int defaultTimeout = 30;
        private IDbTransaction transaction;
        private readonly IDataConnectionProperties properties;
        private bool useDefaultExceptionHandler;
        private int timesTriedReopeningConnection = 0;
        private bool reopeningConnection;
    }
}
