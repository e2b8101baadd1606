/*
 * Holds a kind of schema change and a column name in a small mutable struct filled by its
 * constructor.
 */
namespace RENVATRA.Data
{
	public enum DataSchemaChangeType { TableAdded, ColumnAdded, ColumnDropped, ColumnRenamed, Modified, Unknown, TableDropped };

	public struct DataSchemaChangedEventArgs
	{
		public DataSchemaChangeType type;
		public string columnName;

		public DataSchemaChangedEventArgs(DataSchemaChangeType type, string columnName)
		{
			this.type = type;
			this.columnName = columnName;
		}
	}
}
