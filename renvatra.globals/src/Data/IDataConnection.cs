/*
 * Connection contract that extends IDbConnection with its own connection settings and an exception
 * event. It adds shortcut methods that run command text directly as readers, scalars, non-queries
 * or batches, each with an optional timeout.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Controls.Primitives;

namespace RENVATRA.Data
{
	public interface IDataConnection : IDbConnection, IDataConnectionProperties
	{
        event DataExceptionEventHandler ExceptionHandlers;

		/// <summary>
		/// Get-only here; IDbConnection's settable ConnectionString is still reachable through a
		/// cast to IDbConnection.
		/// </summary>
		string ConnectionString { get; }
		IDbConnection InternalConnection { get; }

        bool AssertOpen();
		IDataConnection Clone();

        IDataReader ExecuteReader(string commandText);
        IDataReader ExecuteReader(string commandText, int timeout);
        IDataReader ExecuteReader(string commandText, CommandBehavior behavior);
        IDataReader ExecuteReader(string commandText, CommandBehavior behavior, int timeout);
        object ExecuteScalar(string commandText);
        object ExecuteScalar(string commandText, int timeout);
        /// <summary>
        /// Each value is passed as the parameter of its name.
        /// </summary>
        object ExecuteScalar(string commandText, IDictionary<string, object> parameters, int timeout);
        int ExecuteNonQuery(string commandText);
        int ExecuteNonQuery(string commandText, int timeout);
        bool ExecuteBatch(List<string> commands);
        bool ExecuteBatch(List<string> commands, int timeout);
        /// <summary>
        /// The server's product version, or null when it can't be read.
        /// </summary>
        string GetServerVersion();
		
		/// <summary>
		/// This void, parameterless method hides IDbConnection.BeginTransaction(), so calls through
		/// this interface get no IDbTransaction object back.
		/// </summary>
		void BeginTransaction();
		void CommitTransaction();
		void RollbackTransaction();
	}
}
