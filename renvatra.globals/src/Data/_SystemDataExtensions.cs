/*
 * Extension methods on IDataConnection that build T-SQL text and run it through ExecuteNonQuery,
 * ExecuteReader or ExecuteScalar to create, inspect and change databases, tables, columns, primary
 * keys and indices. The read methods query the catalog views (sys.* and INFORMATION_SCHEMA), and
 * GetTableSchema combines their results into one TableSchema. The write methods take DataColumn or
 * DataTable schemas and render each column through GetColumnSQL, so CreateTable, AddColumn and
 * AddColumn's siblings produce the same column text. Values placed inside quoted literals pass
 * through EscapeSqlLiteral, and database names placed in brackets pass through
 * DataUtilities.EscapeIdentifier. No state is kept between calls, but the catalog queries resolve
 * table names in the connection's current database, so UseDatabase has to run first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using static RENVATRA.AppUtilities;

namespace RENVATRA.Data
{
	/// <summary>
	/// Routines to ease the job of creating and manipulating Sql Databases.
	/// </summary>
	public static class _SystemDataExtensions
	{
		#region IDataConnection

		/// <summary>
		/// Returns false if the connection can't be opened; otherwise, returns true.
		/// </summary>
		public static bool AssertOpen(this IDataConnection connection)
		{
			// Open, Open combined with Executing, and Connecting count as usable, and Broken is
			// logged and reported as false. Any other state, such as Closed, makes the method call
			// Open and then evaluate the switch again through recursion, so the result reflects
			// the state after opening.
			switch (connection.State)
			{
				case ConnectionState.Open:
				case ConnectionState.Open | ConnectionState.Executing:
				case ConnectionState.Connecting:
					return true;

				case ConnectionState.Broken:
					AppLog.WriteLine("IDataConnection.AssertOpen: connection.State = " + connection.State.ToString());
					return false;

				default:
					connection.Open();
					return AssertOpen(connection);
			}
		}

		/// <summary>
		/// The database name is escaped for use inside square brackets before being placed in the
		/// CREATE DATABASE statement.
		/// </summary>
		public static void CreateDatabase(this IDataConnection connection, string databaseName)
		{
			try
			{
				AppLog.WriteLine("\tCreating database \"" + databaseName + "\".");
				connection.ExecuteNonQuery(@"CREATE DATABASE [" + DataUtilities.EscapeIdentifier(databaseName) + "]");
			}
			catch (SqlException ex)
			{
				// A SqlException with error number 1801 ends the call quietly. Every other
				// SqlException is wrapped in a HandoffException, and non-SQL exceptions pass
				// through unchanged.
				if (ex.Number == 1801)
					return;
				else
					throw new HandoffException(ex);
			}
		}

		public static void DeleteDatabase(this IDataConnection connection, string databaseName)
		{
			// The batch switches to master first, because SQL Server will not drop the database
			// that the session is currently using.
			connection.ExecuteNonQuery("USE master; DROP DATABASE [" + DataUtilities.EscapeIdentifier(databaseName) + "];");
		}

		public static List<string> GetDatabases(this IDataConnection connection)
		{
			return GetDatabases(connection, null);
		}

		/// <summary>
		/// A null or empty beginningWith adds no name filter. Otherwise the prefix becomes a LIKE
		/// pattern: "renvatra_" gives LIKE 'renvatra_%', and a quote is doubled, so "o'x" gives
		/// 'o''x%'.
		/// </summary>
		public static List<string> GetDatabases(this IDataConnection connection, string beginningWith)
		{
			List<string> result = new List<string>();

			StringBuilder builder = new StringBuilder();
			builder.Append(@"SELECT [name] FROM sys.databases WHERE (owner_sid!=0x01)");
			if (!String.IsNullOrEmpty(beginningWith))
			{
				builder.Append(" AND ([name] LIKE '");
				builder.Append(EscapeSqlLiteral(beginningWith));
				builder.Append("%');");
			}

			using (IDataReader reader = connection.ExecuteReader(builder.ToString()))
			{
				while (reader.Read())
				{
					result.Add(reader.GetString(0));
				}
			}

			return result;
		}
		public static List<string> GetRenvatraDatabases(this IDataConnection connection)
		{
			return GetDatabases(connection, "renvatra_");
		}

		public static void KillConnectionsToDatabase(this IDataConnection connection, string database)
		{
			connection.ExecuteNonQuery(
@"
DECLARE @SQL varchar(max)
SET @SQL = ''
SELECT @SQL = @SQL + 'Kill ' + Convert(varchar, SPId) + ';' FROM MASTER..SysProcesses WHERE (DBId = DB_ID(N'" + EscapeSqlLiteral(database) + @"')) AND (SPId <> @@SPId)
EXEC(@SQL)");
		}

		public static void UseDatabase(this IDataConnection connection, string databaseName)
		{
			// A null or empty name leaves the connection on its current database instead of
			// issuing USE.
			if (String.IsNullOrEmpty(databaseName))
				return;

			connection.ExecuteNonQuery("USE [" + DataUtilities.EscapeIdentifier(databaseName) + "]");
		}

		/// <summary>
		/// Creates the table from the DataTable's columns and then adds schema.PrimaryKey as a
		/// clustered PK_&lt;table&gt; constraint. If the table has two columns, the text is "CREATE
		/// TABLE [T] (&lt;col1&gt;, &lt;col2&gt;);", with ", " written only before the second and
		/// later columns.
		/// </summary>
		public static void CreateTable(this IDataConnection connection, string tableName, DataTable schema)
		{
			AppLog.WriteLine("\tCreating " + tableName + "...");

			StringBuilder builder = new StringBuilder();

			builder.AppendFormat(@"CREATE TABLE [{0}]", tableName);
			builder.Append(" (");
			DataColumnCollection columns = schema.Columns;
			for (int i = 0; i < columns.Count; i++)
			{
				if (i > 0)
					builder.Append(", ");
				builder.Append(GetColumnSQL(columns[i]));
			}
			builder.Append(");");
			AppLog.WriteLine("\t" + builder.ToString());

			connection.ExecuteNonQuery(builder.ToString());

			try
			{
				// An empty PrimaryKey array gives an empty name list, and AddPrimaryKey returns
				// without changing the table.
				string[] primaryKey = new string[schema.PrimaryKey.Length];
				for (int i = 0; i < schema.PrimaryKey.Length; ++i)
				{
					primaryKey[i] = schema.PrimaryKey[i].ColumnName;
				}
				AddPrimaryKey(connection, tableName, primaryKey, false);
			}
			catch (Exception ex)
			{
				AppLog.WriteLine("\tfailed to add primary key: " + ex.Message);

				try
				{
					DropTable(connection, tableName);
				}
				catch (Exception ex2)
				{
					AppLog.WriteLine("\tUnable to drop table: " + ex2.Message);
				}

				throw new HandoffException(ex);
			}
		}

		public static void DropTable(this IDataConnection connection, string tableName)
		{
			connection.ExecuteNonQuery(SqlHelper.GetDropTableCommand(tableName));
		}

		public static int GetTableCountSafe(this IDataConnection connection, string tableName)
		{
			// The scalar is cast straight to int, so the command has to return an int value.
			return (int)connection.ExecuteScalar(SqlHelper.GetSafeTableCount(tableName));
		}

		public static List<string> GetTablesInDatabase(this IDataConnection connection)
		{
			List<string> result = new List<string>();

			using (IDataReader reader = connection.ExecuteReader("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES"))
			{
				while (reader.Read())
				{
					result.Add(reader.GetString(0));
				}
			}

			return result;
		}

		/// <summary>
		/// Each part of the schema comes from its own round trip: columns, secondary indices,
		/// primary-key columns and the clustered flag of the key.
		/// </summary>
		public static TableSchema GetTableSchema(this IDataConnection connection, string tableName)
		{
			TableSchema result = new TableSchema();
			result.Name = tableName;

			result.Fields.Add(GetColumns(connection, tableName));
			result.Indices.Add(GetIndices(connection, tableName));
			result.PrimaryKey.Add(GetPrimaryKeyColumns(connection, tableName));
			result.IsPrimaryKeyUnclustered = IsPrimaryKeyUnclustered(connection, tableName);

			return result;
		}

		/// <summary>
		/// The column text comes from GetColumnSQL, so the added column gets the same type, NOT
		/// NULL and UNIQUE rendering as in CreateTable.
		/// </summary>
		public static void AddColumn(this IDataConnection connection, string tableName, DataColumn columnSchema)
		{
			AppLog.WriteLine(String.Format("\tAdding {0} to {1}...", columnSchema.ColumnName, tableName));

			StringBuilder builder = new StringBuilder();
			builder.Append(@"ALTER TABLE [");
			builder.Append(tableName);
			builder.Append(@"] ADD ");
			builder.Append(GetColumnSQL(columnSchema));

			connection.ExecuteNonQuery(builder.ToString());
		}

		public static void AlterColumn(this IDataConnection connection, string tableName, DataColumn columnSchema)
		{
			AppLog.WriteLine(String.Format("Altering {0} in {1}...", columnSchema.ColumnName, tableName));

			connection.ExecuteNonQuery(
			  String.Format("ALTER TABLE [{0}] ALTER COLUMN {1};", tableName, GetColumnSQL(columnSchema)));
		}

		/// <summary>
		/// Returns one RecordFieldSchema per row of sys.columns for the table. The SQL type name is
		/// mapped through GetType, which gives null for unlisted types. isUnique is true when
		/// INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE lists the column under any constraint,
		/// because CONVERT(bit, count) turns any count above zero into 1; a count of 2 also gives
		/// true.
		/// </summary>
		public static List<RecordFieldSchema> GetColumns(this IDataConnection connection, string tableName)
		{
			List<RecordFieldSchema> result = new List<RecordFieldSchema>();

			using (IDataReader reader = connection.ExecuteReader(
				@"SELECT name, TYPE_NAME(system_type_id), max_length, is_nullable, is_identity, CONVERT(bit,COALESCE(j.constraint_count, 0)) as is_unique" +
				 @" FROM sys.columns AS cols" +
				 @" LEFT OUTER JOIN (" +
 "  SELECT COUNT(*) as constraint_count, TABLE_NAME, COLUMN_NAME" +
 "   FROM INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE" +
 "   GROUP BY TABLE_NAME, COLUMN_NAME" +
				 @" ) as j" +
				 @" ON (j.TABLE_NAME='" + EscapeSqlLiteral(tableName) + @"') AND (j.COLUMN_NAME=cols.name)" +
				 @" WHERE object_id=OBJECT_ID('" + EscapeSqlLiteral(tableName) + @"');"))
			{
				while (reader.Read())
				{
					string columnName = reader.GetString(0);
					string typeName = reader.GetString(1);
					Type columnType = GetType(typeName);
					// max_length is a smallint in sys.columns, so it is read as Int16.
					int columnSize = reader.GetInt16(2);
					bool allowNull = reader.GetBoolean(3);
					bool autonumber = reader.GetBoolean(4);
					bool isUnique = reader.GetBoolean(5);

					// An identity column is reported as Autonumber whatever its SQL type is, so
					// GetType's mapping is replaced here.
					if (autonumber)
						columnType = typeof(Autonumber);

					// Halving applies only to two-byte character types, for example nvarchar(50) has
					// max_length 100 and gives 50. Other types keep max_length as is.
					// max_length -1 (MAX) stays at -1.
					if (columnSize > 0 && (typeName == "nvarchar" || typeName == "nchar"))
						columnSize /= 2; // max_length returns number of bytes; we want number of characters

					result.Add(new RecordFieldSchema(columnName, columnType, columnSize, isUnique, allowNull));
				}
			}

			return result;
		}

		public static void DropColumn(this IDataConnection connection, string tableName, string columnName)
		{
			AppLog.WriteLine(String.Format("Dropping {0} from {1}...", columnName, tableName));

			connection.ExecuteNonQuery(String.Format("ALTER TABLE [{0}] DROP COLUMN [{1}]", tableName, columnName));
		}

		/// <summary>
		/// Examines the table schema in the database for any columns that are identity.
		/// If there are, returns true; otherwise, returns false.
		/// </summary>
		public static bool HasIdentityColumn(this IDataConnection connection, string tableName)
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("SELECT Count(object_id) FROM sys.columns WHERE (is_identity=1) AND (object_id=OBJECT_ID('");
			builder.Append(EscapeSqlLiteral(tableName));
			builder.Append("'));");

			// COUNT always returns an int, so the cast holds even when the table has no identity
			// column, in which case the count is 0 and the result is false.
			return ((int)connection.ExecuteScalar(builder.ToString()) > 0);
		}

		/// <summary>
		/// An empty key array returns without issuing a statement. For table Orders with keys {A,
		/// B} and a clustered key, the text is "ALTER TABLE [Orders] ADD CONSTRAINT PK_Orders
		/// PRIMARY KEY CLUSTERED ([A], [B]);".
		/// </summary>
		public static void AddPrimaryKey(this IDataConnection connection, string tableName, string[] primaryKey, bool isPrimaryKeyUnclustered)
		{
			if (primaryKey.Length == 0)
				return;

			AppLog.WriteLine("\tSetting primary key of " + tableName + "...");

			StringBuilder builder = new StringBuilder();
			builder.Append(@"ALTER TABLE [");
			builder.Append(tableName);
			builder.Append(@"] ADD CONSTRAINT PK_");
			builder.Append(tableName);
			builder.Append(@" PRIMARY KEY");
			if (isPrimaryKeyUnclustered)
				builder.Append(@" NONCLUSTERED");
			else
				builder.Append(@" CLUSTERED");
			builder.Append(@" (");
			for (int i = 0; i < primaryKey.Length; ++i)
			{
				if (i > 0)
					builder.Append(", ");

				builder.Append("[");
				builder.Append(primaryKey[i]);
				builder.Append("]");
			}
			builder.Append(@");");

			connection.ExecuteNonQuery(builder.ToString());
		}

		public static void DropConstraint(this IDataConnection connection, string tableName, string constraintName)
		{
			// A null or empty name returns without doing anything. DropPrimaryKey relies on this
			// when GetPrimaryKeyName finds no key and returns null.
			if (String.IsNullOrEmpty(constraintName))
				return;

			AppLog.WriteLine("\tDropping constraint from " + tableName + "...");

			StringBuilder builder = new StringBuilder();
			builder.Append(@"ALTER TABLE [");
			builder.Append(tableName);
			builder.Append(@"] DROP CONSTRAINT ");
			builder.Append(constraintName);
			builder.Append(@";");

			connection.ExecuteNonQuery(builder.ToString());
		}

		public static void DropPrimaryKey(this IDataConnection connection, string tableName)
		{
			string primaryKey = GetPrimaryKeyName(connection, tableName);

			DropConstraint(connection, tableName, primaryKey);
		}

		/// <summary>
		/// Returns name of primary key constraint, or null if there is none.
		/// </summary>
		public static string GetPrimaryKeyName(this IDataConnection connection, string tableName)
		{
			StringBuilder builder = new StringBuilder();

			builder.Append(@"SELECT CONSTRAINT_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE (TABLE_NAME='");
			builder.Append(EscapeSqlLiteral(tableName));
			builder.Append(@"') AND (CONSTRAINT_TYPE='PRIMARY KEY');");

			// The "as string" cast gives null both when no row comes back and when the value is
			// DBNull.
			return (connection.ExecuteScalar(builder.ToString()) as string);
		}

		public static List<string> GetPrimaryKeyColumns(this IDataConnection connection, string tableName)
		{
			List<string> result = new List<string>();

			using (IDataReader reader = connection.ExecuteReader(
				@"SELECT COL_NAME( ic.object_id, ic.column_id ) AS column_name" +
				@" FROM sys.indexes AS i" +
				@" INNER JOIN sys.index_columns AS ic" +
				@" ON i.object_id = ic.object_id AND i.index_id = ic.index_id" +
				@" WHERE (i.is_primary_key = 1) AND (i.object_id = OBJECT_ID('" + EscapeSqlLiteral(tableName) + @"'));"))
			{
				while (reader.Read())
				{
					result.Add(reader.GetString(0));
				}
			}

			return result;
		}

		public static bool IsPrimaryKeyUnclustered(this IDataConnection connection, string tableName)
		{
			StringBuilder builder = new StringBuilder();

			builder.Append(@"SELECT [type] FROM sys.indexes WHERE (object_id = OBJECT_ID('");
			builder.Append(EscapeSqlLiteral(tableName));
			builder.Append(@"')) and (is_primary_key=1);");

			// sys.indexes.type is a tinyint and arrives as a byte. When the table has no primary
			// key the scalar is null, the byte test fails, and the result is false.
			object o = connection.ExecuteScalar(builder.ToString());
			if (o is byte)
			{
				byte b = (byte)o;
				// Following the type codes noted in GetIndices, 2 marks the key as unclustered.
				if (b == 2)
					return true;
			}

			return false;
		}

		public static void AddIndex(this IDataConnection connection, string tableName, TableIndex index)
		{
			AddIndex(connection, tableName, index.Name, index.FieldNames, index.IsUnique, index.IsClustered);
		}

		public static void AddIndex(this IDataConnection connection, string tableName, string indexName, string[] indexedFields, bool isUnique, bool isClustered)
		{
			// An empty field list returns without sending any command.
			if (indexedFields.Length == 0)
				return;

			AppLog.WriteLine("\tSetting index on " + tableName + "...");

			connection.ExecuteNonQuery(SqlHelper.GetAddIndexCommand(tableName, indexName, indexedFields, isUnique, isClustered));
		}

		public static void DropIndex(this IDataConnection connection, string tableName, string[] indexedFields)
		{
			if (indexedFields.Length == 0)
				return;

			// The index name is rebuilt by joining the field names with underscores, so {A, B}
			// looks for an index named "A_B". An index with any other name is not matched by this
			// overload.
			DropIndex(connection, tableName, GetIndexName(indexedFields));
		}

		public static void DropIndex(this IDataConnection connection, string tableName, string indexName)
		{
			AppLog.WriteLine("\tDropping index from " + tableName + "...");

			StringBuilder builder = new StringBuilder();
			builder.Append(@"DROP");
			builder.Append(@" INDEX [");
			builder.Append(tableName);
			builder.Append(@"].[");
			builder.Append(indexName);
			builder.Append(@"];");

			connection.ExecuteNonQuery(builder.ToString());
		}

		public static List<TableIndex> GetIndices(this IDataConnection connection, string tableName)
		{
			List<TableIndex> result = new List<TableIndex>();

			// Primary-key and unique-constraint indexes are filtered out, so only standalone
			// indices are returned. The nameless row that sys.indexes holds for a heap is skipped
			// by the null check below.
			using (IDataReader reader = connection.ExecuteReader(
			 @"SELECT [name], [type], [is_unique] FROM sys.indexes WHERE (object_id = OBJECT_ID('" + EscapeSqlLiteral(tableName) + @"')) and (is_primary_key=0) and (is_unique_constraint=0);"))
			{
				while (reader.Read())
				{
					string indexName = reader.GetValue(0) as string;
					if (indexName != null)
					{
						// type = 1 is clustered; type = 2 is unclustered
						TableIndex index = new TableIndex(indexName, reader.GetByte(1) == 1, reader.GetBoolean(2), GetIndexColumns(connection, tableName, indexName).ToArray());
						result.Add(index);
					}
				}
			}

			return result;
		}

		public static List<string> GetIndexColumns(this IDataConnection connection, string tableName, string indexName)
		{
			List<string> result = new List<string>();

			using (IDataReader reader = connection.ExecuteReader(
				@"SELECT COL_NAME( ic.object_id, ic.column_id ) AS column_name" +
				@" FROM sys.indexes AS i" +
				@" INNER JOIN sys.index_columns AS ic" +
				@" ON i.object_id = ic.object_id AND i.index_id = ic.index_id" +
				@" WHERE (i.[name]='" + EscapeSqlLiteral(indexName) + @"') AND (i.object_id = OBJECT_ID('" + EscapeSqlLiteral(tableName) + @"'));"))
			{
				while (reader.Read())
				{
					result.Add(reader.GetString(0));
				}
			}

			return result;
		}

		#endregion

		/// <summary>
		/// UNION removes duplicates, so the result is the number of distinct values of the target's
		/// first primary-key column across both tables. For example, origin keys {1, 2, 3} and
		/// target keys {2, 3, 4} give 4.
		/// </summary>
		public static int GetDifferenceCount(this IDataConnection connection, string originDatabase, TableSchema originTable,
						string targetDatabase, TableSchema targetTable)
		{
			string columnName = targetTable.PrimaryKey[0];
			string commandText = String.Format(
@"select count(temp.{0}) from
(
 select {0} from {1}.dbo.{2}
 union
 select {0} from {3}.dbo.{4}
) as temp",
				columnName,
				originDatabase, originTable.Name,
				targetDatabase, targetTable.Name);

			return (int)connection.ExecuteScalar(commandText);
		}

		/// <summary>
		/// Returns rows keyed on the target's first primary-key column. A target row with no
		/// matching origin key is marked 'insert', and every matched row is marked 'update' whether
		/// or not its values differ. A key that exists only in origin is marked 'delete', with NULL
		/// in all value columns. Each row carries the key, command_type, a target_&lt;field&gt;
		/// column for each target field and an origin_&lt;field&gt; column for each target field.
		/// </summary>
		public static IDataReader GetDifferenceReader(this IDataConnection connection, string originDatabase, TableSchema originTable,
						string targetDatabase, TableSchema targetTable)
		{
			string primaryKey = targetTable.PrimaryKey[0];

			StringBuilder commandTextBuilder = new StringBuilder();

			// Everything changed in any of the updated and inserted rows
			commandTextBuilder.Append(@"
select 
 target.{0},
 (CASE WHEN origin.{0} IS NULL THEN 'insert' ELSE 'update' END) as command_type");
			foreach (RecordFieldSchema field in targetTable.Fields)
			{
				commandTextBuilder.Append(",");
				commandTextBuilder.AppendFormat("target.[{0}] as target_{0}", field.name);
			}

			foreach (RecordFieldSchema field in targetTable.Fields)
			{
				commandTextBuilder.Append(",");
				// A field that the origin table lacks is selected as NULL, so both halves of the
				// UNION still have the same column count and names.
				if (originTable.Fields.Contains(field.name, schema => schema.name))
					commandTextBuilder.AppendFormat(@"
 origin.[{0}] as origin_{0}", field.name);
				else
					commandTextBuilder.AppendFormat(@"
 NULL as origin_{0}", field.name);
			}
			commandTextBuilder.Append(
@"
from {1}.dbo.{2} as target
left outer join {3}.dbo.{4} as origin
on (target.{0} = origin.{0})
union
select
 temp.{0},
 'delete' as command_type");

			// Delete command
			foreach (RecordFieldSchema field in targetTable.Fields)
			{
				commandTextBuilder.Append(",");
				commandTextBuilder.AppendFormat(@"
 NULL as target_{0}", field.name);
			}
			foreach (RecordFieldSchema field in targetTable.Fields)
			{

				commandTextBuilder.Append(",");
				commandTextBuilder.AppendFormat(
					@"
 NULL as origin_{0}", field.name);
			}
			commandTextBuilder.Append(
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

			// The placeholders are filled as follows: {0} is the key column, {1} and {2} are the
			// target database and table, and {3} and {4} are the origin database and table. This
			// is the reverse of the order GetDifferenceCount uses for its arguments.
			string commandText = String.Format(commandTextBuilder.ToString(),
				primaryKey,
				targetDatabase, targetTable.Name,
				originDatabase, originTable.Name);

			return connection.ExecuteReader(commandText);
		}

		/// <summary>
		/// Joins the names with "_" and no leading separator, so {A, B, C} gives "A_B_C".
		/// </summary>
		private static string GetIndexName(string[] indexedFields)
		{
			StringBuilder builder = new StringBuilder();
			bool firstAppended = false;
			for (int i = 0; i < indexedFields.Length; ++i)
			{
				if (firstAppended)
					builder.Append("_");
				builder.Append(indexedFields[i]);
				firstAppended = true;
			}

			return builder.ToString();
		}

		/// <summary>
		/// Doubling each single quote lets the value sit inside a '...' literal; "O'Brien" becomes
		/// "O''Brien". A null value is returned as null.
		/// </summary>
		internal static string EscapeSqlLiteral(string value)
		{
			return (value == null) ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// The name is lower-cased before matching, so "NVARCHAR" and "nvarchar" both map to
		/// string.
		/// </summary>
		private static Type GetType(string sqlTypeName)
		{
			// Every type not listed here maps to null.
			switch (sqlTypeName.ToLower())
			{
				case "bigint":
					return typeof(long);

				case "bit":
					return typeof(bool);

				case "char":
				case "nchar":
					return typeof(string);

				case "datetime":
				case "datetime2":
					return typeof(DateTime);

				case "decimal":
					return typeof(decimal);

				case "double":
				case "double precision":
					return typeof(double);

				case "float":
					return typeof(double);

				case "int":
					return typeof(int);

				case "nvarchar":
					return typeof(string);

				case "smallint":
					return typeof(Int16);

				case "tinyint":
					return typeof(byte);

				case "uniqueidentifier":
					return typeof(Guid);

				case "varbinary":
					return typeof(byte[]);

				case "varchar":
					return typeof(string);
			}

			return null;
		}

		/// <summary>
		/// Produces "[Name] &lt;type&gt;", where the type text is built from DataType and
		/// MaxLength, then appends " NOT NULL" when AllowDBNull is false and " UNIQUE" when Unique
		/// is true. A non-null unique column therefore gets both.
		/// </summary>
		public static string GetColumnSQL(this DataColumn columnSchema)
		{
			StringBuilder builder = new StringBuilder();

			builder.Append("[");
			builder.Append(columnSchema.ColumnName);
			builder.Append("] ");
			builder.Append(columnSchema.DataType.GetSQLTypeName(columnSchema.MaxLength));
			if (!columnSchema.AllowDBNull)
			{
				builder.Append(" NOT NULL");
			}
			if (columnSchema.Unique)
			{
				builder.Append(" UNIQUE");
			}

			return builder.ToString();
		}
	}
}
