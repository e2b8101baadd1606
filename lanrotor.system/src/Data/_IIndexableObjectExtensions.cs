/*
 * Gets the first indicated text of an indexable object. Returns null when the object is null or
 * yields no text.
 */
using System.Collections.Generic;

using LANROTOR.Data.Indexing;


namespace LANROTOR.Data
{
    public static class _IIndexableObjectExtensions
    {
        public static string GetTextIndicated(this IIndexableObject iio, iHitContext context)
        {
            if (iio == null) return null;
            // Calls the two-argument overload with null as the second argument.
            IList<string> list = iio.GetTextIndicated(context, null);
            if (list.Count > 0) return list[0];
            return null;
        }
    }
}
