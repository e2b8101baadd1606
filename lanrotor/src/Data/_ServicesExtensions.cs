using System.Collections.Generic;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data
{
	/// <summary>
	/// Usage statistics over the user's services, for the stats task, and the content name an
	/// element actually shows.
	/// </summary>
	public static class _ServicesExtensions
	{
		/// <summary>
		/// Maps each of the given hymns (those of the user's hymnals), and any other hymn used in a
		/// service, to the services it was used in, in the order of the services; a hymn never used
		/// maps to an empty list. A hymn chosen twice in one service lists that service once.
		/// </summary>
		public static Dictionary<Hymn, List<Service>> GetHymnStats(this IEnumerable<Service> services, IEnumerable<Hymn> hymns)
		{
			var stats = new Dictionary<Hymn, List<Service>>();
			foreach (Hymn hymn in hymns)
				stats[hymn] = new List<Service>();
			foreach (Service service in services)
			{
				foreach (Hymn hymn in service.Metadata.GetUniqueHymns())
				{
					if (hymn == null)
						continue;
					List<Service> list;
					if (!stats.TryGetValue(hymn, out list))
						stats.Add(hymn, list = new List<Service>());
					list.Add(service);
				}
			}
			return stats;
		}

		/// <summary>
		/// The content name the element shows for the package it actually uses.
		/// </summary>
		public static ContentName GetActualContentName(this ServiceElement element)
		{
			return element.GetActualContentName(element.ActualSelectedPackage);
		}
	}
}
