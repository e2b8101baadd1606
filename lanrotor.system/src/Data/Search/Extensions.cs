/*
 * Adds search results to a list without duplicates. The hits of an incoming result that equals one
 * already present are folded into the existing entry.
 */
using System;
using System.Collections.Generic;

using RENVATRA;
using RENVATRA.Data;

using LANROTOR.Data;


namespace LANROTOR.Data.Search
{
    public static class Extensions
    {
        public static void Merge(this List<ObjectSearchResult> results, ObjectSearchResult result)
        {
            ObjectSearchResult r;
            for (int i = 0; i < results.Count; i++)
            {
                r = results[i];
                // Equality uses the result type's Equals; for VerseSearchResult that compares the
                // verse number alone.
                if (result.Equals(r))
                {
                    r.MergeHits(result);
                    return;
                }
            }
            // No equal result was found, so the new one is appended at the end.
            results.Add(result);
        }

        public static void Merge(this List<VerseSearchResult> results, VerseSearchResult result)
        {
            VerseSearchResult r;
            for (int i = 0; i < results.Count; i++)
            {
                r = results[i];
                if (result.Equals(r))
                {
                    r.MergeHits(result);
                    return;
                }
            }
            results.Add(result);
        }
    }
}
