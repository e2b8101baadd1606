using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.Globalization;
using RENVATRA.IO;
using RENVATRA.Data;

namespace LANROTOR.Legacy
{
	public static class OleDbDataUtilities
	{
		public static List<string> GetTablesInDatabase(OleDbConnection connection)
		{
			//
			// Field Name			Type
			// TABLE_CATALOG
			// TABLE_SCHEMA
			// TABLE_NAME
			// TABLE_TYPE			Can be any combination of types SYSTEM, ACCESS, ALIAS, TABLE, SYNONYM, VIEW, GLOBAL TEMPORARY, LOCAL TEMPORARY, EXTERNAL.
			// TABLE_GUID
			// DESCRIPTION
			// TABLE_PROPID
			// DATE_CREATED
			// DATE_MODIFIED
			//
			object[] restrictions = new object[] { null, null, null, "TABLE" };
			// The fourth restriction is TABLE_TYPE, so system tables and views are left out of the
			// list.
			DataTable schemaTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, restrictions);

			List<string> result = new List<string>();

			DataRowCollection rows = schemaTable.Rows;
			for (int row = 0; row < rows.Count; row++)
			{
				result.Add((string)rows[row]["TABLE_NAME"]);
			}
			return result;
		}

		/// <summary>
		/// This method tries to discover which columns have primary keys on them
		/// and then drops the primary keys.  This is often necessary to enable
		/// normal SQL behaviors like an insert not failing when the inserted
		/// record shares identical values in a column that includes the primary key.
		/// If this method fails, false is returned.
		/// </summary>
		static bool DropPrimaryKey(OleDbConnection connection, string tableName)
		{
			RENVATRA.AppUtilities.AppLog.WriteLine("Dropping primary key from " + tableName + "...");
			using (OleDbCommand cmd = connection.CreateCommand())
			{
				try
				{
					object[] restrictions = new object[] { null, null, null, null, null, tableName, "PRIMARY KEY" };
					DataTable table = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Table_Constraints, restrictions);

					// A table without a primary key counts as success, since there is nothing to
					// drop.
					if (table.Rows.Count == 0)
					{
						RENVATRA.AppUtilities.AppLog.WriteLine("DataUtilities.DropPrimaryKey: no primary key found for " + tableName);
						return true; // We should never get here, but bail to avoid an exception below.
					}

					if (table.Rows.Count > 1)
					{
						RENVATRA.AppUtilities.AppLog.WriteLine("DataUtilities.DropPrimaryKey: " + table.Rows.Count + " primary keys in " + tableName + "??");
					}

					// The constraint is dropped by the name PrimaryKey, whatever name the schema
					// row reports. Closing brackets are stripped so the name cannot end the [ ]
					// delimiter early.
					cmd.CommandText = string.Format("ALTER TABLE [{0}] DROP CONSTRAINT PrimaryKey", tableName == null ? null : tableName.Replace("]", ""));
					cmd.Connection = connection;
					cmd.ExecuteNonQuery();
				}
				catch (OleDbException x)
				{
					for (int i = 0; i < x.Errors.Count; i++)
					{
						RENVATRA.AppUtilities.AppLog.WriteLine("DataUtilities.DropPrimaryKey: " + x.Errors[i].NativeError + " (" + x.Errors[i].Message + ")");
					}
					RENVATRA.AppUtilities.AppLog.WriteLine("TableName: " + tableName);
					// Failures are logged and reported as false rather than thrown.
					return false;
				}
				catch (Exception x)
				{
					RENVATRA.AppUtilities.AppLog.WriteLine("DataUtilities.DropPrimaryKey: " + x.Message);
					RENVATRA.AppUtilities.AppLog.WriteLine("TableName: " + tableName);
					return false;
				}
			}
			return true;
		}

		public static DbType GetDbType(Type type)
		{
			// Matching is on Type.Name alone, so the namespace is ignored, and types such as
			// Nullable`1 fall through to the unhandled case.
			switch (type.Name)
			{
				case "Array":
				case "Byte[]":
					return DbType.Binary;

				case "Boolean":
					return DbType.Boolean;

				case "Byte":
					return DbType.Byte;

				case "Char":
					// Char is sent as a 16-bit unsigned number, not as text.
					return DbType.UInt16;

				case "DateTime":
					return DbType.DateTime;

				case "Decimal":
					return DbType.Decimal;

				case "Double":
					return DbType.Double;

				case "Guid":
					return DbType.Guid;

				case "Int16":
					return DbType.Int16;

				case "Int32":
					return DbType.Int32;

				case "Int64":
					return DbType.Int64;

				case "SByte":
					return DbType.SByte;

				case "Single":
					return DbType.Single;

				case "String":
					return DbType.String;

				case "UInt16":
					return DbType.UInt16;

				case "UInt32":
					return DbType.UInt32;

				case "UInt64":
					return DbType.UInt64;
			}
			// Unknown types are logged and mapped to Object rather than raising an error.
			RENVATRA.AppUtilities.AppLog.WriteLine("Recordset.GetDbType. Unhandled type: " + type.Name);
			return DbType.Object;
		}

		public static OleDbType GetOleDbType(Type type)
		{
			switch (type.Name)
			{
				case "Array":
				case "Byte[]":
					return OleDbType.Binary;

				case "Boolean":
					return OleDbType.Boolean;

				case "Char":
					return OleDbType.Char;

				case "DateTime":
					return OleDbType.Date;

				case "Decimal":
					return OleDbType.Decimal;

				case "Double":
					return OleDbType.Double;

				case "Guid":
					return OleDbType.Guid;

				case "Int16":
					return OleDbType.SmallInt;

				case "Int32":
					return OleDbType.Integer;

				case "Int64":
					return OleDbType.BigInt;

				case "SByte":
					return OleDbType.TinyInt;

				case "Single":
					return OleDbType.Single;

				case "String":
					return OleDbType.VarChar;

				case "UInt16":
					return OleDbType.UnsignedSmallInt;

				case "UInt32":
					return OleDbType.UnsignedInt;

				case "UInt64":
					return OleDbType.UnsignedBigInt;
			}
			// Unknown types are logged and mapped to OleDbType.Error.
			RENVATRA.AppUtilities.AppLog.WriteLine("Recordset.GetOleDbType. Unhandled type: " + type.Name);
			return OleDbType.Error;
		}

		public static System.Data.SqlDbType GetSqlDbType(Type type)
		{
			switch (type.Name)
			{
				case "Array":
				case "Byte[]":
					return System.Data.SqlDbType.Image;

				case "Boolean":
					return System.Data.SqlDbType.Bit;

				case "Char":
					return System.Data.SqlDbType.Char;

				case "DateTime":
					return System.Data.SqlDbType.DateTime;

				case "Decimal":
					return System.Data.SqlDbType.Decimal;

				case "Double":
					return System.Data.SqlDbType.Float;

				case "Guid":
					return System.Data.SqlDbType.UniqueIdentifier;

				case "Int16":
					return System.Data.SqlDbType.SmallInt;

				case "Int32":
					return System.Data.SqlDbType.Int;

				case "Int64":
					return System.Data.SqlDbType.BigInt;

				case "SByte":
					return System.Data.SqlDbType.TinyInt;

				case "Single":
					return System.Data.SqlDbType.Float;

				case "String":
					return System.Data.SqlDbType.VarChar;

				// Unsigned types map to the signed SQL type of the same width.
				case "UInt16":
					return System.Data.SqlDbType.SmallInt;

				case "UInt32":
					return System.Data.SqlDbType.Int;

				case "UInt64":
					return System.Data.SqlDbType.BigInt;
			}
			RENVATRA.AppUtilities.AppLog.WriteLine("Recordset.GetSqlDbType. Unhandled type: " + type.Name);
			return System.Data.SqlDbType.Variant;
		}

		/// <summary>
		/// A facade for FormatSQLValue(object, Type, int length) with default value of 0 provided for length.
		/// As such, any string values will be streamed in entirely.
		/// </summary>
		public static string FormatSQLValueForAccess(object value)
		{
			// Checked here because value.GetType() below would throw on null.
			if (value == null)
			{
				return "Null";
			}

			return FormatSQLValueForAccess(value, value.GetType(), 0);
		}

		/// <summary>
		/// A facade for FormatSQLValue(object, Type, int length) with default value of 0 provided for length.
		/// As such, any string values will be streamed in entirely.
		/// </summary>
		public static string FormatSQLValueForAccess(object value, Type type)
		{
			return FormatSQLValueForAccess(value, type, 0);
		}

		public static string FormatSQLValueForAccess(object value, Type type, int length)
		{
			// Both null and DBNull give the SQL literal Null whatever the declared type.
			bool valueIsNull = value == null || value == System.DBNull.Value;
			if (valueIsNull)
			{
				return "Null";
			}

			switch (type.Name)
			{
				case "Array":
				case "Byte[]":
					if (valueIsNull)
					{
						return "Null";
					}
					else
					{
						// Binary values become the hex text produced by DataUtilities.BinaryToHex.
						return DataUtilities.BinaryToHex(value as byte[]);
					}
					
				case "Byte":
				case "Decimal":
				case "Int16":
				case "Int32":
				case "Int64":
				case "SByte":
				case "Single":
				case "UInt16":
				case "UInt32":
				case "UInt64":
					if (valueIsNull)
					{
						return "0";
					}
					else
					{
						return Convert.ToString(value, CultureInfo.InvariantCulture);
					}
					
				case "Double":
					if (valueIsNull)
					{
						return "0";
					}
					else
					{
						return Convert.ToString(value, CultureInfo.InvariantCulture);
					}
					
				case "Boolean":
					if (valueIsNull)
					{
						return "0";
					}
					else
					{
						// Booleans are written as 1 or 0, not as True or False.
						return (bool)value ? "1" : "0";
					}
					
				case "Char":
				case "String":
					if (valueIsNull)
					{
						return "''";
					}
					else
					{
						// Single quotes are doubled, so O'Neil becomes 'O''Neil'. A length of 0 or
						// less means no truncation.
						string result = value.ToString();

						if ((length > 0) && (result.Length > length))
						{
							result = result.Substring(0, length);
						}

						return ("'" + result.Replace("'", "''") + "'");
					}
					
				case "DateTime":
					if (valueIsNull)
					{
						return "''";
					}
					else
					{
						//This format is required for the Update command to succeed with the Jet OLEDB provider.
						return "'" + value.ToString() + "'";
					}
					
				case "Guid":
					if (valueIsNull)
					{
						value = Guid.Empty;
					}
					
					//https://stackoverflow.com/questions/15234635/how-to-create-guid-function-in-queries-in-ms-access
					return "{guid {" + value.ToString() + "}}";
			}

			RENVATRA.AppUtilities.AppLog.WriteLine("DataUtilities.FormatSQLValue: Unhandled type: '" + type.Name + "'");
			return "Null";
		}
	}
}
