/*
 * Enum distinguishing a recordset's actual schema from its intended one.
 */
using System.Data.Common;

namespace RENVATRA.Data
{
	public enum RecordsetSchema { Actual, Intended}
}
