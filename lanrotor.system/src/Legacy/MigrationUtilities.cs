using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

using RENVATRA.Controls;
using RENVATRA.Data;

using LANROTOR.Data;

namespace LANROTOR.Legacy
{
	/// <summary>
	/// Copies the tables of the old Access user database (read through OleDb, so Windows only)
	/// into the tables of the user module. A row is copied column by column, for the columns the
	/// old table and the new table share; rows are matched on the old table's primary key.
	/// </summary>
	public static class MigrationUtilities
	{
		/// <summary>
		/// When true, a copied row replaces the row with the same key in the user module; when false
		/// that row is kept and the old one is skipped.
		/// </summary>
		public static bool OverwriteExistingRecords = false;

		/// <summary>
		/// Opens the Access database at path. Its workgroup file System.mdw stands beside it (see
		/// LegacyPaths.TryGettingDataPath).
		/// </summary>
		public static OleDbConnection GetConnection(string path)
		{
			OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
			builder.Provider = "Microsoft.Jet.OLEDB.4.0";
			builder.DataSource = path;
			builder["Jet OLEDB:System Database"] = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), "System.mdw");

			OleDbConnection connection = new OleDbConnection(builder.ConnectionString);
			connection.Open();
			return connection;
		}

		/// <summary>
		/// Copies the user's common elements.
		/// </summary>
		public static void PopulateUserCommonElements(OleDbConnection connection, ProgressedMethodArgs e)
		{
			MigrateTable(connection, "CommonElements", Globals.User.CommonElements, e);
		}

		/// <summary>
		/// Copies the user's comments, keyed by package.
		/// </summary>
		public static void MigrateComments(OleDbConnection connection, ProgressedMethodArgs e)
		{
			MigrateTable(connection, "Comments", Globals.User.Comments, e);
		}

		/// <summary>
		/// Copies every row of the old table tableName into table. A table the old database lacks is
		/// logged and skipped. Progress runs on the second bar, one step per row; a cancel stops
		/// after the current row.
		/// </summary>
		public static void MigrateTable(OleDbConnection connection, string tableName, TableBase table, ProgressedMethodArgs e)
		{
			e.Log("Migrating " + tableName + "...");
			if (!OleDbDataUtilities.GetTablesInDatabase(connection).Contains(tableName))
			{
				e.Log("\t" + tableName + " not found.", false);
				return;
			}

			DataTable rows = new DataTable();
			using (OleDbCommand command = connection.CreateCommand())
			{
				command.CommandText = "SELECT * FROM [" + tableName.Replace("]", "]]") + "]";
				using (OleDbDataAdapter adapter = new OleDbDataAdapter(command))
				{
					adapter.Fill(rows);
				}
			}

			// Only the columns the new table also has are copied.
			List<string> columns = new List<string>();
			foreach (DataColumn column in rows.Columns)
			{
				if (table.SchemaContains(column.ColumnName))
					columns.Add(column.ColumnName);
			}

			List<string> keys = new List<string>();
			foreach (string key in GetPrimaryKey(connection, tableName))
			{
				if (columns.Contains(key))
					keys.Add(key);
			}

			string target = "[" + table.TableName.Replace("]", "]]") + "]";
			string where = "";
			for (int i = 0; i < keys.Count; i++)
				where += (i == 0 ? " WHERE " : " AND ") + "[" + keys[i].Replace("]", "]]") + "] = @k" + i;

			string names = "";
			string values = "";
			for (int i = 0; i < columns.Count; i++)
			{
				names += (i == 0 ? "" : ", ") + "[" + columns[i].Replace("]", "]]") + "]";
				values += (i == 0 ? "" : ", ") + "@p" + i;
			}
			string insert = "INSERT INTO " + target + " (" + names + ") VALUES (" + values + ")";

			e.Maximum2 = rows.Rows.Count;
			e.Value2 = 0;
			int copied = 0;
			foreach (DataRow row in rows.Rows)
			{
				if (e.UserCancelled)
					return;

				Dictionary<string, object> keyValues = new Dictionary<string, object>();
				for (int i = 0; i < keys.Count; i++)
					keyValues["@k" + i] = row[keys[i]];

				bool exists = keys.Count > 0 &&
					Convert.ToInt32(table.ExecuteScalar("SELECT COUNT(*) FROM " + target + where, keyValues)) > 0;
				if (exists && !OverwriteExistingRecords)
				{
					e.Value2++;
					continue;
				}
				if (exists)
					table.ExecuteScalar("DELETE FROM " + target + where, keyValues);

				Dictionary<string, object> rowValues = new Dictionary<string, object>();
				for (int i = 0; i < columns.Count; i++)
					rowValues["@p" + i] = row[columns[i]];
				table.ExecuteScalar(insert, rowValues);

				copied++;
				e.Value2++;
			}
			e.Log("\t" + copied + " of " + rows.Rows.Count + " records copied.", false);
		}

		/// <summary>
		/// The columns of the old table's primary key, in key order.
		/// </summary>
		private static List<string> GetPrimaryKey(OleDbConnection connection, string tableName)
		{
			DataTable schema = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, new object[] { null, null, tableName });
			DataView view = new DataView(schema);
			view.Sort = "ORDINAL";

			List<string> result = new List<string>();
			foreach (DataRowView key in view)
				result.Add((string)key["COLUMN_NAME"]);
			return result;
		}
	}
}
