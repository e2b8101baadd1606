/*
 * Groups a list of hits by context into an Index keyed on iHitContext, adding each hit in list
 * order under its Context.
 */
using System.Collections.Generic;
using RENVATRA.Data;

namespace LANROTOR.Data.Indexing
{
    public static class Extensions
    {
        public static Index<iHitContext, iHit> GroupByContext(this IList<iHit> hits)
        {
            iHit hit;
            Index<iHitContext, iHit> contexts = new Index<iHitContext, iHit>();
            for (int i = 0; i < hits.Count; i++)
            {
                hit = hits[i];
                contexts.Add(hit.Context, hit);
            }
            return contexts;
        }
    }
}
