using RENVATRA.Data;

namespace LANROTOR.Data
{
	public static class _AssociatedRecordExtensions
	{
		/// <summary>
		/// True when the associated record belongs to the user's module, false when it belongs to
		/// another module, and null when it is no module record. Exports of the user's data take
		/// only the records this answers true for.
		/// </summary>
		public static bool? IsInUserModule(this AssociatedRecord associatedRecord)
		{
			IModuleRecord record = associatedRecord.Record as IModuleRecord;
			if (record == null)
				return null;
			return record.Module == Globals.User;
		}
	}
}
