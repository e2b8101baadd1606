using System;
using System.Collections.Generic;
using RENVATRA.Data;

namespace LANROTOR.Data
{
    /// <summary>
    /// Provides lookup helpers for sequences of tables.
    /// </summary>
    public static class _IEnumerableITableExtensions
    {
        /// <summary>
        /// Finds the first table with the specified name, or returns null if there is none.
        /// </summary>
        /// <param name="tables"></param>
        /// <param name="recordsetName"></param>
        /// <returns></returns>
        public static ITable Find(this IEnumerable<ITable> tables, string recordsetName)
        {
            foreach (ITable table in tables)
            {
                if (table.Name.Equals(recordsetName))
                {
                    return table;
                }
            }

            return null;
        }
    }
}
