using System.Collections.Generic;

namespace RENVATRA.Data
{
	/// <summary>
	/// The records that go along with a record when it is exported, each with its association.
	/// </summary>
	public class AssociatedRecordCollection : List<AssociatedRecord>
	{
	}
}
