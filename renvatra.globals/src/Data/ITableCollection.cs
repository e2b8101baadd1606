using System.Collections.Generic;

namespace RENVATRA.Data
{
	/// <summary>
	/// Manages a collection of ITable objects.
	/// Usage: new ITableCollection( table1, table2, ... )
	/// </summary>
	public class ITableCollection : List<ITable>
	{
		#region Public
		#region ITableCollection (table1, table2, table3...)
		/// <summary>
		/// Initializes a new instance of the ITableCollection class.
		/// </summary>
		/// <param name="tables">One or more tables.</param>
		internal ITableCollection( params ITable[] tables )
		{
			// The params array must not be null, or the foreach throws. The tables are kept in the
			// order given.
			foreach ( ITable t in tables ) Add( t );
		}
		#endregion
		#endregion
	}
}
