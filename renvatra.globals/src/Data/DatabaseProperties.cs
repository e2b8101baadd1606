namespace RENVATRA.Data
{
	/// <summary>
	/// The table of named values every database keeps about itself, such as its display name
	/// and its state; each value is held as bytes.
	/// </summary>
	public sealed class DatabaseProperties : DictionaryBase<string, byte[]>
	{
		private static readonly RecordFieldSchema[] schema = new RecordFieldSchema[]
		{
			new RecordFieldSchema("name", typeof(string), 50, true, false),
			new RecordFieldSchema("value", typeof(byte[]))
		};

		public DatabaseProperties(IDatabase database)
			: base(database, schema, "Properties", "name", "value")
		{
		}

		protected override byte[] PreLoadValue(object value)
		{
			return DataUtilities.PreLoadBinary(value);
		}
	}
}
