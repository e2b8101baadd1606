namespace RENVATRA.Data
{
	/// <summary>
	/// An imported entry that differs from the entry already stored under the same key; handed to
	/// the caller of ITable.Import, which decides whether the existent entry is overwritten.
	/// </summary>
	public class ImportConflict
	{
		public IExportable ImportedEntry { get; set; }
		public IExportable ExistentEntry { get; set; }
	}
}
