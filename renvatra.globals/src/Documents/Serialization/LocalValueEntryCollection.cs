/*
 * Exposes a list of local property entries read-only; it wraps the given list and does not copy
 * it.
 */
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace RENVATRA.Documents.Serialization
{
	public class LocalValueEntryCollection : ReadOnlyCollection<LocalValueEntry>
	{
		public LocalValueEntryCollection(IList<LocalValueEntry> properties)
			: base(properties)
		{
		}
	}
}
