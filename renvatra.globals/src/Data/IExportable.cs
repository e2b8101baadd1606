/*
 * Something exported to a package and compared with another, tied to its ITable.
 */
using System.IO.Packaging;

namespace RENVATRA.Data
{
	public interface IExportable
	{
        ITable Table { get; }

        void ExportTo(Package package);
        bool Compare(IExportable exportable);
	}
}
