using System;
using System.Management;

namespace RENVATRA {
	/// <summary>
	/// Lookup that reports a missing property instead of throwing as the indexer does.
	/// </summary>
	public static class _PropertyDataCollectionExtensions {
		/// <summary>
		/// Returns true if the PropertyDataCollection contains a data item with the name provided; otherwise false.  The "value" 
		/// parameter provided a pass-by-reference way to return the property value. 
		/// </summary>
		public static bool TryGettingProperty(this PropertyDataCollection pdc, string name, out object value) {
			value = null;
			foreach (PropertyData p in pdc) {
				// Matching is ordinal and case-sensitive. A property can exist and still have a
				// null value, with true returned.
				if (p.Name.Equals(name)) {
					value = p.Value;
					return true;
				}
			}
			return false;
		}
	}
}
