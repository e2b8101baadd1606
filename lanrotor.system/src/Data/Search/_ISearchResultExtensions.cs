/*
 * Compares search results by score, so that sorting puts higher scores first.
 */
namespace LANROTOR.Data.Search
{
    using RENVATRA;
    using System;
    public static class _ISearchResultExtensions
    {
        public static Int32 CompareTo(this ISearchResult result1, ISearchResult result)
        {
            return result.GetScore() - result1.GetScore();
        }
    }
}
