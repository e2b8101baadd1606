/*
 * Extension methods on IDbConnection build T-SQL text for SQL Server and run it through one set of
 * ExecuteReader, ExecuteScalar and ExecuteNonQuery helpers, each of which first calls AssertOpen
 * so that a closed connection is opened. The catalog readers (GetColumns, GetIndices,
 * GetIndexColumns, GetPrimaryKeyColumns) query INFORMATION_SCHEMA and sys views and feed
 * GetTableSchema, while the Create, Add, Alter and Drop methods emit DDL. GetDifferenceCount and
 * GetDifferenceReader compare two tables in different databases by the first primary key column.
 * SqlConnectionEx adds database attach, create and detach by file path, and setup of server-side
 * assemblies and aggregates.
 */
using System.Data;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.Linq.Expressions;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Media;
using System.Windows.Forms;
using System.Drawing;
using System;
using System.CodeDom;
using System.Resources;
using System.Security.Permissions;
using RENVATRA.Controls;
using static RENVATRA.AppUtilities;
using RENVATRA.Data;
using System.Diagnostics.Eventing;
using System.Diagnostics.Eventing.Reader;
using System.Security.Principal;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Media;
using System.Xml.Schema;
using System.Timers;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Design.Serialization;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Web.Services;
using System.Windows.Resources;
using System.Windows.Media.Effects;
using System.Data.OleDb;
using System.Text;
using System.Windows.Interop;
using Microsoft.Win32;
using FileIO = Microsoft.VisualBasic.FileIO;
using System.Windows.Markup;
using System.Net.Mail;
using Microsoft.CSharp;
using System.Xml.XPath;
using Point = System.Windows.Point;
using Brushes = System.Windows.Media.Brushes;

namespace System.Data
{
    /// <summary>
    /// Every command here is built as a plain string and sent through the ExecuteReader,
    /// ExecuteScalar or ExecuteNonQuery overloads below. Those overloads create and dispose their
    /// own IDbCommand on each call.
    /// </summary>
    public static class _SystemDataExtensions
    {
       /// <summary>
       /// Uses CommandBehavior.Default and delegates to the behavior overload, which fills in a
       /// 30-second timeout.
       /// </summary>
       public static IDataReader ExecuteReader(this IDbConnection connection, string commandText)
        {
            return connection.ExecuteReader(commandText, CommandBehavior.Default);
        }

        /// <summary>
        /// Keeps the default behavior but takes the caller's timeout in seconds.
        /// GetDifferenceReader calls this overload with 300.
        /// </summary>
        public static IDataReader ExecuteReader(this IDbConnection connection, string commandText, int timeout)
        {
            return connection.ExecuteReader(commandText, CommandBehavior.Default, timeout);
        }

        /// <summary>
        /// Supplies the 30-second timeout, so the single-argument overload also ends up with 30.
        /// </summary>
        public static IDataReader ExecuteReader(this IDbConnection connection, string commandText, CommandBehavior behavior)
        {
            return connection.ExecuteReader(commandText, behavior, 30);
        }

        /// <summary>
        /// This is the full overload that the others reach. The command is disposed in the finally
        /// block once ExecuteReader has returned. The caller owns the returned reader and must
        /// close it; each reader method in this class closes and disposes its reader in its own
        /// finally block.
        /// </summary>
        public static IDataReader ExecuteReader(this IDbConnection connection, string commandText, CommandBehavior behavior, int timeout)
        {
            IDbCommand command = connection.CreateCommand();
            try
            {
                // Opens the connection if it is closed. See AssertOpen for the state rules.
                connection.AssertOpen();

                command = connection.CreateCommand();
                command.CommandText = commandText;
                // CommandTimeout is in seconds.
                command.CommandTimeout = timeout;

                return command.ExecuteReader(behavior);
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }
        }

        /// <summary>
        /// No timeout is set here, so the provider's default command timeout applies. Callers that
        /// run COUNT queries cast the first column of the first row straight to int.
        /// </summary>
        public static object ExecuteScalar(this IDbConnection connection, string commandText)
        {
            IDbCommand command = null;
            try
            {
                connection.AssertOpen();

                command = connection.CreateCommand();
                command.CommandText = commandText;

                return command.ExecuteScalar();
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }
        }

        /// <summary>
        /// Returns the affected-row count that the provider reports for the batch.
        /// </summary>
        public static int ExecuteNonQuery(this IDbConnection connection, string commandText)
        {
            IDbCommand command = null;
            try
            {
                connection.AssertOpen();

                command = connection.CreateCommand();
                command.CommandText = commandText;

                return command.ExecuteNonQuery();
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }
        }

        /// <summary>
        /// The name is escaped with EscapeIdentifier and then wrapped in brackets. A SqlException
        /// whose Number is 1801 is swallowed and the method returns normally. Any other
        /// SqlException is wrapped in HandoffException, and exceptions that are not SqlExceptions
        /// propagate unchanged.
        /// </summary>
        public static void CreateDatabase(this IDbConnection connection, string databaseName)
        {
            try
            {
                AppLog.WriteLine("\tCreating database \"" + databaseName + "\".");
                connection.ExecuteNonQuery("CREATE DATABASE [" + DataUtilities.EscapeIdentifier(databaseName) + "]");
            }
            catch (SqlException sqlError)
            {
                // This is the only error number treated as a non-failure.
                if (sqlError.Number == 1801)
                    return;

                throw new HandoffException(sqlError);
            }
        }

        /// <summary>
        /// The batch switches to master before the DROP, because SQL Server refuses to drop the
        /// database the session is using. The connection stays in master afterwards.
        /// </summary>
        public static void DeleteDatabase(this IDbConnection connection, string databaseName)
        {
            connection.ExecuteNonQuery("USE master; DROP DATABASE [" + DataUtilities.EscapeIdentifier(databaseName) + "];");
        }

        /// <summary>
        /// A null prefix skips the LIKE filter, so every database that passes the owner_sid test is
        /// listed.
        /// </summary>
        public static List<string> GetDatabases(this IDbConnection connection)
        {
            return connection.GetDatabases(null);
        }

        /// <summary>
        /// Rows whose owner_sid equals 0x01 are excluded. A prefix adds a LIKE with a trailing '%'.
        /// For example, "renvatra_" becomes [name] LIKE 'renvatra_%'. Only single quotes are
        /// escaped, so LIKE wildcards in the prefix, such as '_', keep their wildcard meaning.
        /// </summary>
        public static List<string> GetDatabases(this IDbConnection connection, string beginningWith)
        {
            List<string> dbs = new List<string>();

            IDataReader reader = null;

            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("SELECT [name] FROM sys.databases WHERE (owner_sid!=0x01)");

                // A null or empty prefix leaves the query unfiltered by name.
                if (!string.IsNullOrEmpty(beginningWith))
                {
                    sb.Append(" AND ([name] LIKE '"); sb.Append(EscapeSqlLiteral(beginningWith)); sb.Append("%');");
                }

                reader = connection.ExecuteReader(sb.ToString());
                while (reader.Read())
                    dbs.Add(reader.GetString(0));
            }
            finally
            {
                // The reader is closed if still open and then disposed, even when Read or
                // GetString throws.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                        reader.Close();

                    reader.Dispose();
                }
            }

            return dbs;
        }

        /// <summary>
        /// This uses the same owner_sid filter as GetDatabases, so a database hidden there also
        /// reports false here. The name is compared exactly after its quotes are doubled. COUNT(*)
        /// comes back as int, which makes the cast valid.
        /// </summary>
        public static bool DatabaseExists(this IDbConnection connection, string databaseName)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("SELECT COUNT(*) FROM sys.databases WHERE (owner_sid!=0x01)");
            sb.Append(" AND ([name]='"); sb.Append(EscapeSqlLiteral(databaseName)); sb.Append("');");

            int count = (int)connection.ExecuteScalar(sb.ToString());
            return count > 0;
        }

        /// <summary>
        /// A fixed prefix through GetDatabases, with the LIKE wildcard behaviour described there.
        /// </summary>
        public static List<string> GetRenvatraDatabases(this IDbConnection connection)
        {
            return connection.GetDatabases("renvatra_");
        }

        public static void KillConnectionsToDatabase(this IDbConnection connection, string database)
        {
            connection.ExecuteNonQuery(
@"
DECLARE @DatabaseName nvarchar(50)
SET @DatabaseName = N'" + EscapeSqlLiteral(database) + @"'

DECLARE @SQL varchar(max)
SET @SQL = ''

SELECT @SQL = @SQL + 'Kill ' + Convert(varchar, SPId) + ';' FROM MASTER..SysProcesses WHERE DBId = DB_ID(@DatabaseName) AND SPId <> @@SPId

EXEC(@SQL)"
            );
        }

        /// <summary>
        /// A null or empty name is a no-op. Otherwise later commands on this same connection run in
        /// the named database.
        /// </summary>
        public static void UseDatabase(this IDbConnection connection, string databaseName)
        {
            if (string.IsNullOrEmpty(databaseName))
                return;

            connection.ExecuteNonQuery("USE [" + DataUtilities.EscapeIdentifier(databaseName) + "]");
        }

        /// <summary>
        /// The CREATE TABLE is built from each DataColumn's GetColumnSQL fragment, joined with ",
        /// ". For example, columns Id and Name give "CREATE TABLE [Orders] ([Id] ..., [Name]
        /// ...);". The primary key is added afterwards as a separate ALTER TABLE. If that step
        /// fails, the new table is dropped and the key error is rethrown wrapped in
        /// HandoffException.
        /// </summary>
        public static void CreateTable(this IDbConnection connection, string tableName, DataTable schema)
        {
            AppLog.WriteLine("\tCreating " + tableName + "...");

            // Construct a query to create it.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("CREATE TABLE [{0}]", tableName);
            sb.Append(" (");
            DataColumnCollection columns = schema.Columns;
            for (int i = 0; i < columns.Count; i++)
            {
                if (i > 0)
                    sb.Append(", ");

                sb.Append(columns[i].GetColumnSQL());
            }
            sb.Append(");");
            
            AppLog.WriteLine("\t" + sb.ToString());

            connection.ExecuteNonQuery(sb.ToString());

            // An empty DataTable.PrimaryKey makes AddPrimaryKey return without doing anything, so
            // the table is kept with no key.
            try
            {
                // Copy the primary key columns to an array of strings.
                string[] primaryKey = new string[schema.PrimaryKey.Length];
                for (int i = 0; i < schema.PrimaryKey.Length; i++)
                    primaryKey[i] = schema.PrimaryKey[i].ColumnName;

                // Passing false requests a CLUSTERED key.
                connection.AddPrimaryKey(tableName, primaryKey, false);
            }
            catch (Exception e)
            {
                AppLog.WriteLine("\tfailed to add primary key: " + e.Message);

                try
                {
                    // Removes the table created above, so a failed key does not leave a keyless
                    // table behind. A failure here is only logged, so that the key error is the
                    // one thrown.
                    connection.DropTable(tableName);
                }
                catch(Exception e2)
                {
                    AppLog.WriteLine("\tUnable to drop table: " + e2.Message);
                }

                throw new HandoffException(e);
            }
        }

        public static void DropTable(this IDbConnection connection, string tableName)
        {
            connection.ExecuteNonQuery(SqlHelper.GetDropTableCommand(tableName));
        }

        /// <summary>
        /// Any exception, including one for a missing table, gives 0. A result of 0 therefore does
        /// not tell an empty table apart from one that could not be counted.
        /// </summary>
        public static int GetTableCountSafe(this IDbConnection connection, string tableName)
        {
            try
            {
                return (int)connection.ExecuteScalar("SELECT Count(*) FROM [" + tableName + "]");
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// There is no TABLE_TYPE filter, so views listed in INFORMATION_SCHEMA.TABLES are returned
        /// along with base tables. Names come from the connection's current database.
        /// </summary>
        public static List<string> GetTablesInDatabase(this IDbConnection connection)
        {
            List<string> tables = new List<string>();

            IDataReader reader = null;
            try
            {
                reader = connection.ExecuteReader("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES");
                while (reader.Read())
                    tables.Add(reader.GetString(0));
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                        reader.Close();

                    reader.Dispose();
                }
            }

            return tables;
        }

        /// <summary>
        /// Runs three separate catalog queries (columns, indices, primary key columns) against the
        /// current database and gathers their results into one TableSchema.
        /// </summary>
        public static TableSchema GetTableSchema(this IDbConnection connection, string tableName)
        {
            TableSchema schema = new TableSchema();
            schema.Name = tableName;
            schema.Fields.Add(connection.GetColumns(tableName));
            schema.Indices.Add(connection.GetIndices(tableName));
            schema.PrimaryKey.Add(connection.GetPrimaryKeyColumns(tableName));
            return schema;
        }

        /// <summary>
        /// Produces "ALTER TABLE [t] ADD " followed by the column fragment from GetColumnSQL, so
        /// NOT NULL and UNIQUE are included when the DataColumn sets them.
        /// </summary>
        public static void AddColumn(this IDbConnection connection, string tableName, DataColumn columnSchema)
        {
            AppLog.WriteLine(
                string.Format("\tAdding {0} to {1}...", columnSchema.ColumnName, tableName)
            );

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("ALTER TABLE [");
            sb.Append(tableName);
            sb.Append("] ADD ");
            sb.Append(columnSchema.GetColumnSQL());

            connection.ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// Reuses the same GetColumnSQL fragment as AddColumn, including its bracketed name, type,
        /// NOT NULL and UNIQUE parts.
        /// </summary>
        public static void AlterColumn(this IDbConnection connection, string tableName, DataColumn columnSchema)
        {
            AppLog.WriteLine(
                string.Format("Altering {0} in {1}...", columnSchema.ColumnName, tableName)
            );

            connection.ExecuteNonQuery(
                string.Format("ALTER TABLE [{0}] ALTER COLUMN {1};", tableName, columnSchema.GetColumnSQL())
            );
        }

        /// <summary>
        /// Only COLUMN_NAME, DATA_TYPE and CHARACTER_MAXIMUM_LENGTH are read, although more columns
        /// are selected. Each row becomes a RecordFieldSchema with the mapped CLR type and a
        /// length.
        /// </summary>
        public static List<RecordFieldSchema> GetColumns(this IDbConnection connection, string tableName)
        {
            List<RecordFieldSchema> columns = new List<RecordFieldSchema>();

            IDataReader reader = null;

            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("SELECT COLUMN_NAME, COLUMN_DEFAULT, IS_NULLABLE, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, DATETIME_PRECISION");
                sb.Append(" FROM INFORMATION_SCHEMA.COLUMNS WHERE (TABLE_NAME='");
                sb.Append(EscapeSqlLiteral(tableName));
                sb.Append("');");

                reader = connection.ExecuteReader(sb.ToString());
                while (reader.Read())
                {
                    string name = reader.GetString(0);
                    // Maps the DATA_TYPE text to a CLR type through the private GetType table.
                    Type type = GetType(reader.GetString(3));

                    int maxLength;
                    if (type.Name.Equals("String"))
                    {
                        maxLength = reader.GetInt32(4);
                        // Length rule: a string column stores CHARACTER_MAXIMUM_LENGTH, and a
                        // negative value, which SQL Server reports for (max) types, becomes
                        // int.MaxValue. So nvarchar(50) gives 50, nvarchar(max) gives
                        // int.MaxValue, and int gives -1.
                        if (maxLength < 0)
                            maxLength = int.MaxValue;
                    }
                    else
                        maxLength = -1;

                    columns.Add(new RecordFieldSchema(name, type, maxLength));
                }
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                        reader.Close();

                    reader.Dispose();
                }
            }

            return columns;
        }

        public static void DropColumn(this IDbConnection connection, string tableName, string columnName)
        {
            AppLog.WriteLine(
                string.Format("Dropping {0} from {1}...", columnName, tableName)
            );

            connection.ExecuteNonQuery(SqlHelper.GetDropFieldCommand(tableName, columnName));
        }

        /// <summary>
        /// Counts identity columns for the table's OBJECT_ID. An unknown table name makes OBJECT_ID
        /// null, which matches no rows, so the method returns false.
        /// </summary>
        public static bool HasIdentityColumn(this IDbConnection connection, string tableName)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("SELECT Count(object_id) FROM sys.columns WHERE (is_identity=1) AND (object_id=OBJECT_ID('");
            sb.Append(EscapeSqlLiteral(tableName));
            sb.Append("'));");
            
            return (int)connection.ExecuteScalar(sb.ToString()) > 0;
        }

        /// <summary>
        /// An empty key array is a no-op. The constraint is named "PK_" plus the table name. For
        /// example, "Orders", {"Id","Line"}, false gives "ALTER TABLE [Orders] ADD CONSTRAINT
        /// PK_Orders PRIMARY KEY CLUSTERED ([Id], [Line]);".
        /// </summary>
        public static void AddPrimaryKey(this IDbConnection connection, string tableName, string[] primaryKey, bool isPrimaryKeyUnclustered)
        {
            if (primaryKey.Length == 0)
                return;

            AppLog.WriteLine("\tSetting primary key of " + tableName + "...");

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("ALTER TABLE [");
            sb.Append(tableName);
            sb.Append("] ADD CONSTRAINT PK_");
            sb.Append(tableName);
            sb.Append(" PRIMARY KEY");

            if (isPrimaryKeyUnclustered)
                sb.Append(" NONCLUSTERED");
            else
                sb.Append(" CLUSTERED");

            sb.Append(" (");
            for (int i = 0; i < primaryKey.Length; i++)
            {
                if (i > 0)
                    sb.Append(", ");

                sb.Append("[");
                sb.Append(primaryKey[i]);
                sb.Append("]");
            }

            sb.Append(");");

            connection.ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// A null or empty constraint name is a no-op, so the result of GetPrimaryKeyName can be
        /// passed in even when no key exists.
        /// </summary>
        public static void DropConstraint(this IDbConnection connection, string tableName, string constraintName)
        {
            if (string.IsNullOrEmpty(constraintName))
                return;

            AppLog.WriteLine("\tDropping constraint from " + tableName + "...");

            connection.ExecuteNonQuery(SqlHelper.GetDropConstraintCommand(tableName, constraintName));
        }

        public static void DropPrimaryKey(this IDbConnection connection, string tableName)
        {
            AppLog.WriteLine("\tDropping primary key from " + tableName + "...");

            connection.ExecuteNonQuery(SqlHelper.GetDropPrimaryKeyCommand(tableName));
        }

        /// <summary>
        /// ExecuteScalar returns null when no row matches, and 'as string' keeps that null, so a
        /// table without a primary key gives null.
        /// </summary>
        public static string GetPrimaryKeyName(this IDbConnection connection, string tableName)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("SELECT CONSTRAINT_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE (TABLE_NAME='");
            sb.Append(EscapeSqlLiteral(tableName));
            sb.Append("') AND (CONSTRAINT_TYPE='PRIMARY KEY');");
            
            return connection.ExecuteScalar(sb.ToString()) as string;
        }

        /// <summary>
        /// Returns one name per primary key column of the table. The query has no ORDER BY, so the
        /// order is whatever the server returns.
        /// </summary>
        public static List<string> GetPrimaryKeyColumns(this IDbConnection connection, string tableName)
        {
            List<string> primaryKeyColumns = new List<string>();

            IDataReader reader = null;

            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("SELECT COL_NAME( ic.object_id, ic.column_id ) AS column_name");
                sb.Append(" FROM sys.indexes AS i");
                sb.Append(" INNER JOIN sys.index_columns AS ic");
                sb.Append(" ON i.object_id = ic.object_id AND i.index_id = ic.index_id");
                sb.Append(" WHERE (i.is_primary_key = 1) AND (i.object_id = OBJECT_ID('");
                sb.Append(EscapeSqlLiteral(tableName));
                sb.Append("'));");

                reader = connection.ExecuteReader(sb.ToString());
                while (reader.Read())
                    primaryKeyColumns.Add(reader.GetString(0));
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                        reader.Close();

                    reader.Dispose();
                }
            }

            return primaryKeyColumns;
        }

        /// <summary>
        /// Forwards the TableIndex's name, field names and unique/clustered flags to the explicit
        /// overload.
        /// </summary>
        public static void AddIndex(this IDbConnection connection, string tableName, TableIndex index)
        {
            connection.AddIndex(tableName, index.Name, index.FieldNames, index.IsUnique, index.IsClustered);
        }

        /// <summary>
        /// An empty field array is a no-op. Field names are written without brackets, unlike the
        /// index and table names. For example, ("IX_A", {"A","B"}, true, false) on T gives "CREATE
        /// UNIQUE INDEX [IX_A] ON [T] (A, B);".
        /// </summary>
        public static void AddIndex(this IDbConnection connection, string tableName, string indexName, string[] indexedFields, bool isUnique, bool isClustered)
        {
            if (indexedFields.Length == 0)
                return;

            AppLog.WriteLine("\tSetting index on " + tableName + "...");
            
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("CREATE");
            if (isUnique)
                sb.Append(" UNIQUE");
            if (isClustered)
                sb.Append(" CLUSTERED");

            sb.Append(" INDEX [");
            sb.Append(indexName);
            sb.Append("] ON [");
            sb.Append(tableName);
            sb.Append("] (");
            // The flag makes the separator appear only between fields, never before the first.
            bool wrote = false;
            for (int i = 0; i < indexedFields.Length; i++)
            {
                if (wrote)
                    sb.Append(", ");

                sb.Append(indexedFields[i]);
                wrote = true;
            }
            sb.Append(");");

            connection.ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// The index name is rebuilt by joining the fields with underscores, so {"A","B"} targets
        /// index "A_B". That only matches an index created under exactly that name.
        /// </summary>
        public static void DropIndex(this IDbConnection connection, string tableName, string[] indexedFields)
        {
            if (indexedFields.Length == 0)
                return;

            connection.DropIndex(tableName, GetIndexName(indexedFields));
        }

        /// <summary>
        /// Uses the DROP INDEX [table].[index] form.
        /// </summary>
        public static void DropIndex(this IDbConnection connection, string tableName, string indexName)
        {
            AppLog.WriteLine("\tDropping index from " + tableName + "...");
           
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("DROP");
            sb.Append(" INDEX [");
            sb.Append(tableName);
            sb.Append("].[");
            sb.Append(indexName);
            sb.Append("];");

            connection.ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// Lists the rows in sys.indexes for the table, leaving out unique constraints, so the
        /// primary key index is included. Rows with a null or empty name are skipped. The [type]
        /// byte compared with 1 and the is_unique flag become the two booleans. For each index, a
        /// second query for its columns runs while this reader is still open.
        /// </summary>
        public static List<TableIndex> GetIndices(this IDbConnection connection, string tableName)
        {
            List<TableIndex> indices = new List<TableIndex>();

            IDataReader reader = null;

            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("SELECT [name], [type], [is_unique] FROM sys.indexes WHERE (object_id = OBJECT_ID('");
                sb.Append(EscapeSqlLiteral(tableName));
                sb.Append("')) AND (is_unique_constraint=0);");

                reader = connection.ExecuteReader(sb.ToString());
                while (reader.Read())
                {
                    string name = reader.GetValue(0) as string;
                    if (!string.IsNullOrEmpty(name))
                    {
                        TableIndex indexSchema = new TableIndex(name, reader.GetByte(1) == 1, reader.GetBoolean(2), connection.GetIndexColumns(tableName, name).ToArray());
                        indices.Add(indexSchema);
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                        reader.Close();

                    reader.Dispose();
                }
            }

            return indices;
        }

        /// <summary>
        /// Joins sys.indexes to sys.index_columns for one named index on one table and returns its
        /// column names.
        /// </summary>
        public static List<string> GetIndexColumns(this IDbConnection connection, string tableName, string indexName)
        {
            List<string> columns = new List<string>();

            IDataReader reader = null;

            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("SELECT COL_NAME( ic.object_id, ic.column_id ) AS column_name");
                sb.Append(" FROM sys.indexes AS i");
                sb.Append(" INNER JOIN sys.index_columns AS ic");
                sb.Append(" ON i.object_id = ic.object_id AND i.index_id = ic.index_id");
                sb.Append(" WHERE (i.[name]='");
                sb.Append(EscapeSqlLiteral(indexName));
                sb.Append("') AND (i.object_id = OBJECT_ID('");
                sb.Append(EscapeSqlLiteral(tableName));
                sb.Append("'));");

                reader = connection.ExecuteReader(sb.ToString());
                while (reader.Read())
                    columns.Add(reader.GetString(0));
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                        reader.Close();

                    reader.Dispose();
                }
            }

            return columns;
        }

        /// <summary>
        /// Counts the distinct first-primary-key values found in either table. UNION removes
        /// duplicates, so origin keys {1,2,3} and target keys {2,3,4} give {1,2,3,4}, which is 4.
        /// The target must have at least one primary key column, and the key column must also exist
        /// in the origin table.
        /// </summary>
        public static int GetDifferenceCount(this IDbConnection connection,
            string originDatabase, TableSchema originTable,
            string targetDatabase, TableSchema targetTable)
        {
            string targetIdName = targetTable.PrimaryKey[0];

            string commandText = string.Format(
@"select count(temp.{0}) from
(
 select {0} from {1}.dbo.{2}
 union
 select {0} from {3}.dbo.{4}
) as temp",
 targetIdName, originDatabase, originTable.Name, targetDatabase, targetTable.Name);

            return (int)connection.ExecuteScalar(commandText);
        }

        /// <summary>
        /// The template has placeholders: {0} is the key, {1}.{2} is the target database and table,
        /// and {3}.{4} is the origin. Target rows are left-joined to origin by key and labelled
        /// 'update' on a match or 'insert' otherwise. Keys present only in origin (EXCEPT) come
        /// back as 'delete' rows with all value columns NULL. With target {2,3,4} and origin
        /// {1,2,3}, this gives 2 and 3 as update, 4 as insert and 1 as delete.
        /// </summary>
        public static IDataReader GetDifferenceReader(this IDbConnection connection,
            string originDatabase, TableSchema originTable,
            string targetDatabase, TableSchema targetTable)
        {
            string targetIdName = targetTable.PrimaryKey[0];

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(
@"
select 
 target.{0},
 (CASE WHEN origin.{0} IS NULL THEN 'insert' ELSE 'update' END) as command_type");

            foreach (RecordFieldSchema targetField in targetTable.Fields)
            {
                // AppendFormat substitutes the field name at once, while the literal {0}..{4}
                // elsewhere stay in the text until the final string.Format.
                sb.Append(",");
                sb.AppendFormat("target.[{0}] as target_{0}", targetField.name);
            }

            foreach (RecordFieldSchema targetField in targetTable.Fields)
            {
                sb.Append(",");
                // When the origin schema has no field with this name, the query selects NULL under
                // the origin_ alias, so both halves of the UNION keep the same column count.
                if (originTable.Fields.Contains<RecordFieldSchema, string>(targetField.name, originField => originField.name))
                    sb.AppendFormat("\r\n origin.[{0}] as origin_{0}", targetField.name);
                else
                    sb.AppendFormat("\r\n NULL as origin_{0}", targetField.name);
            }

            sb.Append(
@"
from {1}.dbo.{2} as target
left outer join {3}.dbo.{4} as origin
on (target.{0} = origin.{0})
union
select
 temp.{0},
 'delete' as command_type");

            // The 'delete' half needs exactly as many columns as the first half: one NULL per
            // target_ alias and one per origin_ alias.
            foreach (RecordFieldSchema targetField in targetTable.Fields)
            {
                sb.Append(",");
                sb.AppendFormat("\r\n NULL as target_{0}", targetField.name);
            }

            foreach (RecordFieldSchema targetField in targetTable.Fields)
            {
                sb.Append(",");
                sb.AppendFormat("\r\n NULL as origin_{0}", targetField.name);
            }

            sb.Append(
@"
 from
(
select {0}
from {3}.dbo.{4}
except
select {0}
from {1}.dbo.{2}
) as temp
");

            string commandText = string.Format(sb.ToString(),
               targetIdName, targetDatabase, targetTable.Name, originDatabase, originTable.Name);

            // A 300-second timeout is passed explicitly rather than using the 30-second default.
            // The caller owns and must close the returned reader.
            return connection.ExecuteReader(commandText, 300/*don't use default!*/);
        }

        /// <summary>
        /// Joins the field names with underscores, so {"A","B"} gives "A_B" and an empty array
        /// gives "".
        /// </summary>
        private static string GetIndexName(string[] indexedFields)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            bool wrote = false;
            for (int i = 0; i < indexedFields.Length; i++)
            {
                if(wrote)
                    sb.Append("_");

                sb.Append(indexedFields[i]);
                wrote = true;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Doubles single quotes for use inside a '...' literal, so O'Brien becomes O''Brien. Null
        /// stays null, and StringBuilder.Append(null) then adds nothing.
        /// </summary>
        internal static string EscapeSqlLiteral(string value)
        {
            if (value == null)
                return null;

            return value.Replace("'", "''");
        }

        /// <summary>
        /// The match ignores case. Any type not listed returns null.
        /// </summary>
        private static Type GetType(string sqlTypeName)
        {
            // Lowercases with the current culture before matching. Char, nchar, varchar and
            // nvarchar all map to string, and float and double precision both map to double.
            switch (sqlTypeName.ToLower())
            {
                case "bigint"   : return typeof(long);
                case "bit"      : return typeof(bool);
                case "char"     : case "nchar" : return typeof(string);
                case "datetime" : case "datetime2" : return typeof(DateTime);
                case "decimal"  : return typeof(decimal);
                case "double"   : case "double precision" : return typeof(double);
                case "float"    : return typeof(double);
                case "int"      : return typeof(int);
                case "nvarchar" : return typeof(string);
                case "smallint" : return typeof(short);
                case "tinyint"  : return typeof(byte);
                case "uniqueidentifier" : return typeof(Guid);
                case "varbinary" : return typeof(byte[]);
                case "varchar" : return typeof(string);
            }

            return null;
        }

        /// <summary>
        /// Produces "[Name] &lt;type&gt;", adding " NOT NULL" and " UNIQUE" when set. The type text
        /// comes from GetSQLTypeName with the column's MaxLength. A nullable column gets no NULL
        /// keyword, so the server's default nullability applies.
        /// </summary>
        public static string GetColumnSQL(this DataColumn columnSchema)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("[");
            sb.Append(columnSchema.ColumnName);
            sb.Append("] ");
            sb.Append(columnSchema.DataType.GetSQLTypeName(columnSchema.MaxLength));

            if (!columnSchema.AllowDBNull)
            {
                sb.Append(" NOT NULL");
            }

            if (columnSchema.Unique)
            {
                sb.Append(" UNIQUE");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Any non-bool value, including DBNull, gives the default. For example, DBNull with
        /// default true returns true.
        /// </summary>
        public static bool GetBoolean(this IDataReader reader, int columnNumber, bool defaultValue)
        {
            object value = reader.GetValue(columnNumber);
            if (value is bool)
                return (bool)value;

            return defaultValue;
        }

        /// <summary>
        /// Open, Open|Executing and Connecting return true. Connecting counts as open without
        /// waiting. Broken is logged and returns false. Any other state, such as Closed, calls Open
        /// and then checks again by recursion. An exception from Open propagates to the caller.
        /// </summary>
        public static bool AssertOpen(this IDbConnection connection)
        {
            switch (connection.State)
            {
                case ConnectionState.Open:
                    {
                        return true;
                    }
                case ConnectionState.Open | ConnectionState.Executing:
                    {
                        return true;
                    }
                case ConnectionState.Connecting:
                    {
                        return true;
                    }
                case ConnectionState.Broken:
                    {
                        AppLog.WriteLine("IDbConnection.AssertOpen: connection.State = " + connection.State);
                        return false;
                    }
                default:
                    {
                        connection.Open();
                        return connection.AssertOpen();
                    }
            }
        }

        /// <summary>
        /// Returns the productversion value if it arrives as a string, and null otherwise.
        /// </summary>
        public static string GetServerVersion(this IDbConnection connection)
        {
            return connection.ExecuteScalar("SELECT SERVERPROPERTY('productversion')") as string;
        }

        public static string GetServerVersionLegacy(this IDbConnection connection)
        {
            return connection.ExecuteScalar("SELECT @@VERSION") as string;
        }
    }
}

namespace RENVATRA.Data
{
    /// <summary>
    /// A DataConnection over SqlConnection that adds database attach, create and detach by file
    /// path, and setup of server assemblies and aggregates.
    /// </summary>
    public class SqlConnectionEx : DataConnection<SqlConnection>
    {
        public SqlConnectionEx()
            : base()
        {
        }

        public SqlConnectionEx(IDataConnectionProperties properties) : base(properties)
        {
        }

        /// <summary>
        /// Builds a fresh instance with the parameterless constructor and copies this instance's
        /// values into it, so the clone is a separate connection object.
        /// </summary>
        public override IDataConnection Clone()
        {
            SqlConnectionEx ret = new SqlConnectionEx();
            this.CopyValuesTo(ret);
            return ret;
        }

        /// <summary>
        /// Uses the same error handling as CreateDatabase: Number 1801 is swallowed, and any other
        /// SqlException is wrapped in HandoffException, here with the extra true argument.
        /// </summary>
        public void AttachDatabase(string database, string mdfPath, string ldfPath)
        {
            try
            {
                this.ExecuteNonQuery(DataUtilities.GetAttachDatabaseCommand(database, mdfPath, ldfPath));
            }
            catch (SqlException sqlError)
            {
                if (sqlError.Number == 1801)
                    return;

                throw new HandoffException(sqlError, true);
            }
        }

        /// <summary>
        /// Creates the database from explicit file paths through DataUtilities. Number 1801 returns
        /// quietly and any other SqlException is wrapped, as in the path-less extension
        /// CreateDatabase.
        /// </summary>
        public void CreateDatabase(string databaseName, string mdfPath, string ldfPath)
        {
            try
            {
                AppLog.WriteLine("\tCreating database \"" + databaseName + "\".");
                this.ExecuteNonQuery(DataUtilities.GetCreateDatabaseCommand(databaseName, mdfPath, ldfPath));
            }
            catch (SqlException sqlError)
            {
                if (sqlError.Number == 1801)
                    return;

                throw new HandoffException(sqlError);
            }
        }

        /// <summary>
        /// Other sessions are killed first so they are cleared before the detach command runs. If
        /// that step fails, Try returns false, which is only logged, and the detach is still
        /// attempted.
        /// </summary>
        public void DetachDatabase(string database)
        {
            if (!_SystemExtensions.Try<IDataConnection, string>(_SystemDataExtensions.KillConnectionsToDatabase, this, database))
            {
                AppLog.WriteLine("SqlConnectionEx.DetachDatabase: failed to kill connections to database.");
            }

            this.ExecuteNonQuery(DataUtilities.GetDetachDatabaseCommand(database));
        }

        /// <summary>
        /// Each row read is a type byte followed by a path. Type 0 sets mdfPath, type 1 sets
        /// ldfPath, and other types are ignored. If several rows share a type, the last one wins. A
        /// path with no matching row stays null.
        /// </summary>
        public void GetDatabaseFiles(out string mdfPath, out string ldfPath)
        {
            IDataReader reader = null;
            mdfPath = null;
            ldfPath = null;

            try
            {
                reader = this.ExecuteReader(DataUtilities.GetGetDatabaseFilesCommand());
                while (reader.Read())
                {
                    byte type = reader.GetByte(0);

                    switch (type)
                    {
                        case 0: mdfPath = reader.GetString(1); break;
                        case 1: ldfPath = reader.GetString(1); break;
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                        reader.Close();

                    reader.Dispose();
                }
            }
        }

        /// <summary>
        /// Looks in the master database.
        /// </summary>
        public bool AggregatorExists(string aggregatorName)
        {
            return this.AggregatorExists("master", aggregatorName);
        }

        /// <summary>
        /// Counts objects of type 'AF' with the given name in the named database's sys.objects. The
        /// database name is bracketed, while the aggregate name is quote-escaped.
        /// </summary>
        public bool AggregatorExists(string database, string aggregatorName)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("SELECT COUNT(*) FROM [");
            sb.Append(database);
            sb.Append("].sys.objects WHERE type='AF' AND name='");
            sb.Append(_SystemDataExtensions.EscapeSqlLiteral(aggregatorName));
            sb.Append("';");

            int count = (int)this.ExecuteScalar(sb.ToString());
            return count > 0;
        }

        public bool AssemblyExists(string assemblyName)
        {
            return this.AssemblyExists("master", assemblyName);
        }

        /// <summary>
        /// Counts rows in the named database's sys.assemblies whose name matches.
        /// </summary>
        public bool AssemblyExists(string database, string assemblyName)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("SELECT COUNT(*) FROM [");
            sb.Append(database);
            sb.Append("].sys.assemblies WHERE name='");
            sb.Append(_SystemDataExtensions.EscapeSqlLiteral(assemblyName));
            sb.Append("';");

            int count = (int)this.ExecuteScalar(sb.ToString());
            return count > 0;
        }

        public void CreateAggregator(string aggregatorName, string assemblyName, string inputType, string returnType)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("CREATE AGGREGATE ");
            sb.Append(aggregatorName);
            sb.Append("(@input ");
            sb.Append(inputType);
            sb.Append(") RETURNS ");
            sb.Append(returnType);
            sb.Append(" EXTERNAL NAME [");
            sb.Append(assemblyName);
            sb.Append("].[");
            sb.Append(aggregatorName);
            sb.Append("];");
            sb.Append("ALTER AUTHORIZATION ON OBJECT::");
            sb.Append(aggregatorName);
            sb.Append(" TO [public];");

            this.ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// The SQL Server process reads the assembly from the given path, not the client, so the
        /// path must be reachable from the server. Quotes in the path are doubled, and the assembly
        /// is registered with PERMISSION_SET=SAFE and owned by public.
        /// </summary>
        public void CreateAssembly(string assemblyName, string assemblyPath)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("CREATE ASSEMBLY [");
            sb.Append(assemblyName);
            sb.Append("] AUTHORIZATION [public] FROM '");
            sb.Append(_SystemDataExtensions.EscapeSqlLiteral(assemblyPath));
            sb.Append("' WITH PERMISSION_SET=SAFE;");

            this.ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// Sets the 'clr enabled' option and then runs reconfigure in the same batch, which applies
        /// the new value.
        /// </summary>
        public void EnableClrExecution()
        {
            this.ExecuteNonQuery("sp_configure 'clr enabled', 1;reconfigure;");
        }

        /// <summary>
        /// Runs the same productversion query as the GetServerVersion extension and returns null
        /// when the value is not a string.
        /// </summary>
        public string GetSeverVersion()
        {
            return this.ExecuteScalar("SELECT SERVERPROPERTY('productversion')") as string;
        }
    }
}
