/*
 * Builds T-SQL command text for schema changes on SQL Server tables and returns it as a string for
 * the caller to run; nothing is executed here. The commands cover dropping tables, indexes,
 * primary keys, unique and named constraints, adding, altering and dropping columns, a row count
 * that tolerates a missing table, and turning identity insert on or off. Identifiers go inside
 * square brackets after EscapeName doubles any ']', and values inside single-quoted literals go
 * through EscapeLiteral, which doubles any quote. GetAlterFieldCommand chains other builders,
 * dropping the column's unique constraints before the ALTER and adding one back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RENVATRA.Data {
	public static class SqlHelper {
		#region Command Strings
		public const string GetServerVersionLegacy = "SELECT @@VERSION";
		public const string GetServerVersion = "SELECT SERVERPROPERTY('productversion')";
		#endregion


		/// <summary>
		/// Example: a table named Order]s gives DROP TABLE [Order]]s], so the bracketed name stays
		/// one identifier.
		/// </summary>
		public static string GetDropTableCommand(string tableName) {
			return string.Format("DROP TABLE [{0}]", EscapeName(tableName));
		}
		public static string GetAddIndexCommand(string tableName, TableIndex tableIndex) {
			return GetAddIndexCommand(tableName, tableIndex.Name, tableIndex.FieldNames, tableIndex.IsUnique, tableIndex.IsClustered);
		}
		/// <summary>
		/// An empty field list returns an empty string, so the caller can skip running it; a null
		/// list throws when Length is read. Field entries go in verbatim, unlike the index and
		/// table names, so any brackets must already be in them. Example: table T, index IX, fields
		/// {"[A]","[B]"}, unique, not clustered gives CREATE UNIQUE INDEX [IX] ON [T] ([A], [B]);
		/// </summary>
		public static string GetAddIndexCommand(string tableName, string indexName, string[] indexedFields, bool isUnique, bool isClustered) {
			if( indexedFields.Length == 0 )
				return "";

			StringBuilder sb = new StringBuilder();
			sb.Append("CREATE");
			if( isUnique )
				sb.Append(" UNIQUE");
			if( isClustered )
				sb.Append(" CLUSTERED");
			sb.Append(" INDEX [");
			sb.Append(EscapeName(indexName));
			sb.Append("] ON [");
			sb.Append(EscapeName(tableName));
			sb.Append("] (");


			// The flag puts a comma before every entry except the first.
			bool addedIndex = false;
			for( int i = 0; i < indexedFields.Length; i++ ) {
				if( addedIndex )
					sb.Append(", ");

				sb.Append(indexedFields[i]);

				addedIndex = true;

			}

			sb.Append(");");

			return sb.ToString();
		}
		/// <summary>
		/// Uses the table.index form of DROP INDEX, so both names are bracketed separately, e.g.
		/// DROP INDEX [T].[IX];
		/// </summary>
		public static string GetDropIndexCommand(string tableName, string indexName) {
			StringBuilder sb = new StringBuilder();
			sb.Append("DROP INDEX [");
			sb.Append(EscapeName(tableName));
			sb.Append("].[");
			sb.Append(EscapeName(indexName));
			sb.Append("];");

			return sb.ToString();
		}
		/// <summary>
		/// An empty key list returns an empty string. The constraint is always named PK_ plus the
		/// table name. Example: table Orders, key {Id, Line}, clustered gives ALTER TABLE [Orders]
		/// ADD CONSTRAINT [PK_Orders] PRIMARY KEY CLUSTERED ([Id], [Line]);
		/// </summary>
		public static string GetAddPrimaryKeyCommand(string tableName, IList<string> primaryKey, bool isPrimaryKeyUnclustered) {
			StringBuilder sb = new StringBuilder();

			if (primaryKey.Count > 0) {
				sb.Append("ALTER TABLE [");
				sb.Append(EscapeName(tableName));
				sb.Append("] ADD CONSTRAINT [PK_");
				sb.Append(EscapeName(tableName));
				sb.Append("] PRIMARY KEY");
				if (isPrimaryKeyUnclustered)
					sb.Append(" NONCLUSTERED");
				else
					sb.Append(" CLUSTERED");
				sb.Append(" (");

				// Unlike the index builder, each key column is bracketed and escaped here.
				for (int i = 0; i < primaryKey.Count; i++) {
					if (i > 0)
						sb.Append(", ");

					sb.Append("[");
					sb.Append(EscapeName(primaryKey[i]));
					sb.Append("]");
				}

				sb.Append(");");
			}

			return sb.ToString();
		}
		/// <summary>
		/// The primary key's name is not known in advance, so the batch looks it up in
		/// sys.key_constraints and drops it through dynamic SQL with QUOTENAME; when the table has
		/// no primary key the variable stays NULL and nothing runs.
		/// </summary>
		public static string GetDropPrimaryKeyCommand(string tableName) {
			StringBuilder sb = new StringBuilder();
			sb.Append("DECLARE @primaryKeyName sysname;");
			sb.Append("SELECT @primaryKeyName = name");
			sb.Append(" FROM sys.key_constraints");
			sb.Append(" WHERE (parent_object_id=OBJECT_ID('");
			sb.Append(EscapeLiteral(tableName));
			sb.Append("')) AND (type='PK');");
			sb.Append("IF NOT @primaryKeyName IS NULL");
			sb.Append(" EXEC( 'ALTER TABLE [");
			// The table name sits inside the EXEC string literal, so it is escaped twice: first
			// for the bracketed identifier, then for the quoted literal that surrounds it.
			sb.Append(EscapeLiteral(EscapeName(tableName)));
			sb.Append("] DROP CONSTRAINT ' + QUOTENAME(@primaryKeyName) + ';' );");

			return sb.ToString();
		}
		/// <summary>
		/// The constraint is named UQ_, the table, an underscore and the column with spaces turned
		/// into underscores. Example: table Users, column E Mail gives ADD CONSTRAINT
		/// [UQ_Users_E_Mail] UNIQUE([E Mail]); A null column name throws at Replace.
		/// </summary>
		public static string GetAddUniqueConstraintCommand(string tableName, string columnName) {
			StringBuilder sb = new StringBuilder();
			sb.Append("ALTER TABLE [");
			sb.Append(EscapeName(tableName));
			sb.Append("] ADD CONSTRAINT [UQ_");
			sb.Append(EscapeName(tableName));
			sb.Append("_");
			sb.Append(EscapeName(columnName.Replace(" ","_")));
			sb.Append("] UNIQUE([");
			sb.Append(EscapeName(columnName));
			sb.Append("]);");

			return sb.ToString();
		}
		/// <summary>
		/// A null or empty column returns an empty string. The lookup keeps only constraints whose
		/// sys.objects type is UQ, and a SELECT assignment leaves a single name in the variable, so
		/// at most one constraint is dropped per run.
		/// </summary>
		public static string GetDropUniqueConstraintCommand(string tableName, string columnName) {
			if (string.IsNullOrEmpty(columnName))
				return "";

			StringBuilder sb = new StringBuilder();
			sb.Append("DECLARE @constraintName sysname;");
			sb.Append("SELECT @constraintName = CONSTRAINT_NAME");
			sb.Append(" FROM INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE");
			sb.Append(" WHERE (TABLE_NAME='");
			sb.Append(EscapeLiteral(tableName));
			sb.Append("') AND (COLUMN_NAME='");
			sb.Append(EscapeLiteral(columnName));
			sb.Append("') AND (CONSTRAINT_NAME IN (SELECT name FROM sys.objects WHERE type='UQ'));");
			sb.Append("IF NOT @constraintName IS NULL");
			sb.Append(" EXEC( 'ALTER TABLE [");
			sb.Append(EscapeLiteral(EscapeName(tableName)));
			sb.Append("] DROP CONSTRAINT ' + QUOTENAME(@constraintName) + ';' );");

			return sb.ToString();
		}
		/// <summary>
		/// Collects every UQ constraint on the column into a table variable numbered 1 to n by its
		/// identity column, then loops over those ids and drops each one through dynamic SQL. Other
		/// constraint types on the column are not touched.
		/// </summary>
		private static string GetDropAllConstraintsCommand(string tableName, string columnName) {
			StringBuilder sb = new StringBuilder();
			sb.Append("DECLARE @i int;");
			sb.Append("DECLARE @numrows int;");
			sb.Append("DECLARE @constraint_name sysname;");
			sb.Append("DECLARE @temp_table TABLE ( id smallint Primary Key IDENTITY(1,1), constraint_name sysname );");
			sb.Append("INSERT INTO @temp_table ");
			sb.Append("SELECT CONSTRAINT_NAME");
			sb.Append(" FROM INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE AS s1");
			sb.Append(" INNER JOIN (");
			sb.Append("  SELECT *");
            sb.Append("   FROM sys.objects");
            sb.Append("   WHERE type='UQ'");
			sb.Append(" ) AS j1");
			sb.Append(" ON s1.CONSTRAINT_NAME=j1.name");
			sb.Append(" WHERE (TABLE_NAME='");
			sb.Append(EscapeLiteral(tableName));
			sb.Append("') AND (COLUMN_NAME='");
			sb.Append(EscapeLiteral(columnName));
			sb.Append("');");
			sb.Append("SET @i = 1;");
			sb.Append("SET @numrows = (SELECT COUNT(*) FROM @temp_table);");
			sb.Append("IF @numrows > 0");
			// The ids run from 1 with no gaps because the table variable is freshly filled in this
			// batch, so stepping @i up to MAX(id) reaches every row.
			sb.Append(" WHILE (@i <= (SELECT MAX(id) FROM @temp_table))");
			sb.Append(" BEGIN");
			sb.Append("  SET @constraint_name = (SELECT constraint_name FROM @temp_table WHERE id = @i);");
			sb.Append("  EXEC( 'ALTER TABLE [");
			sb.Append(EscapeLiteral(EscapeName(tableName)));
			sb.Append("] DROP CONSTRAINT ' + QUOTENAME(@constraint_name) );");
			sb.Append("  SET @i = @i + 1;");
			sb.Append(" END;");

			return sb.ToString();

		}
		public static string GetDropConstraintCommand(string tableName, string constraintName) {
			if (string.IsNullOrEmpty(constraintName))
				return "";

			StringBuilder sb = new StringBuilder();
			sb.Append("ALTER TABLE [");
			sb.Append(EscapeName(tableName));
			sb.Append("] DROP CONSTRAINT [");
			sb.Append(EscapeName(constraintName));
			sb.Append("];");

			return sb.ToString();
		}
		/// <summary>
		/// Unique constraints on the column are dropped first because SQL Server can refuse ALTER
		/// COLUMN on a column a constraint depends on; when intendedField.isUnique is set one is
		/// added back afterwards with the UQ_ naming. The lookup and re-add use intendedField.name.
		/// </summary>
		public static string GetAlterFieldCommand(string tableName, RecordFieldSchema actualField, RecordFieldSchema intendedField) {
			StringBuilder sb = new StringBuilder();

			sb.Append(GetDropAllConstraintsCommand(tableName, intendedField.name));

			sb.Append("ALTER TABLE [");
			sb.Append(EscapeName(tableName));
			sb.Append("] ALTER COLUMN ");
			sb.Append(intendedField.GetColumnSQL(false, false));
			sb.Append(";");

			if (intendedField.isUnique)
				sb.Append(GetAddUniqueConstraintCommand(tableName, intendedField.name));

			return sb.ToString();
		}
		/// <summary>
		/// Passes true for both GetColumnSQL flags, where the alter path passes false for both.
		/// </summary>
		public static string GetAddFieldCommand(string tableName, RecordFieldSchema intendedField) {
			StringBuilder sb = new StringBuilder();

			sb.Append("ALTER TABLE [");
			sb.Append(EscapeName(tableName));
			sb.Append("] ADD ");
			sb.Append(intendedField.GetColumnSQL(true, true));
			sb.Append(";");

			return sb.ToString();
		}
		public static string GetDropFieldCommand(string tableName, string fieldName) {
			StringBuilder sb = new StringBuilder();

			sb.Append("ALTER TABLE [");
			sb.Append(EscapeName(tableName));
			sb.Append("] DROP COLUMN [");
			sb.Append(EscapeName(fieldName));
			sb.Append("];");

			return sb.ToString();
		}

		/// <summary>
		/// Returns a batch that yields 0 instead of failing when the table does not exist. The
		/// existence test matches TABLE_NAME only, across schemas. Example: table Bob's gives the
		/// literal 'Bob''s' and the identifier [Bob's].
		/// </summary>
		public static string GetSafeTableCount(string tableName) {
			return String.Format(
				@"if( exists (select TABLE_NAME FROM INFORMATION_SCHEMA.TABLES where (TABLE_NAME='{0}')) )
 select count(*) from [{1}];
else
 select 0", EscapeLiteral(tableName), EscapeName(tableName));
		}

		/// <summary>
		/// SET IDENTITY_INSERT fails on a table without an identity column, so the batch first
		/// counts identity columns in sys.columns and runs the SET only when there is at least one.
		/// SQL Server allows it ON for one table per session at a time, so callers must turn it OFF
		/// before enabling another table.
		/// </summary>
		public static string GetIdentityInsertCommandText(string tableName, bool value) {
			return string.Format(
@"if(
(select count(object_id)
 from sys.columns
 where (is_identity=1) and (object_id=OBJECT_ID('{0}'))) > 0)
 set IDENTITY_INSERT dbo.[{2}] {1};", EscapeLiteral(tableName), value ? "ON" : "OFF", EscapeName(tableName));
		}

		/// <summary>
		/// Null passes through as null; both Append and string.Format then add nothing for it.
		/// </summary>
		private static string EscapeName(string name) {
			return name == null ? null : name.Replace("]", "]]");
		}
		private static string EscapeLiteral(string value) {
			return value == null ? null : value.Replace("'", "''");
		}
	}
}
