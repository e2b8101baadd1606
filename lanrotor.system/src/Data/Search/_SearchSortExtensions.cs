/*
 * Turns a SearchSort choice into a comparison for search-result tree nodes. Relevance defers to
 * the results' own CompareTo. Alphabetical and numeric order share AlphabeticalCustomSorter, which
 * orders verses by number, then collects or hymns from packages of the same type with the
 * comparers passed in, and otherwise compares node text. The comparer delegates return null when
 * they cannot decide, handing the pair to the next fallback.
 */
using LANROTOR.Controls;
using LANROTOR.Data.Indexing;
using System;
using LANROTOR.Data.Packages;
using RENVATRA.Controls;

namespace LANROTOR.Data.Search
{
	public static class _SearchSortExtensions
	{
        #region Private values
        /// <summary>
        /// Null when either collect is missing; otherwise names are compared by StringComparer,
        /// which ignores punctuation and case.
        /// </summary>
        static Func<Collect, Collect, int?> customCollect = (collect1, collect2) =>
        {
            if (collect1 == null || collect2 == null) return null;

            return StringComparer(collect1.Name, collect2.Name);
        };

        static Func<Hymn, Hymn, int?> customHymn = (hymn1, hymn2) =>
        {
            if (hymn1 == null || hymn2 == null) return null;
            
            return StringComparer(hymn1.Name, hymn2.Name);
        };

        /// <summary>
        /// Compares collects by index strings parsed as integers, so "3" sorts before "12" (3 - 12
        /// = -9) where text order would put "12" first; either value failing to parse returns null.
        /// </summary>
        static Func<Collect, Collect, int?> customCollectByNumber = (collect1, collect2) =>
        {
            if (collect1 == null || collect2 == null) return null;

            int index1;
            int index2;
            if (!int.TryParse(collect1.index, out index1) || !int.TryParse(collect2.index, out index2)) return null;

            return index1 - index2;
        };

        static Func<Hymn, Hymn, int?> customHymnByNumber = (hymn1, hymn2) =>
        {
            if (hymn1 == null || hymn2 == null) return null;
            
            int index1;
            int index2;
            if (!int.TryParse(hymn1.number, out index1) || !int.TryParse(hymn2.number, out index2)) return null;

            return index1 - index2;
        };
        #endregion

        /// <summary>
        /// Any value other than the three handled ones maps to VoidResultSorter.
        /// </summary>
        public static Func<ITreeNode, ITreeNode, int> ToNodeSorter(this SearchSort sort)
		{
			switch (sort)
			{
				case SearchSort.Alphabetically:
					return AlphabeticalResultSorter;
				case SearchSort.ByRelevance:
					return RelevanceResultSorter;
                case SearchSort.ByNumber:
                    return NumericalResultSorter;
				default:
					return VoidResultSorter;
			}
		}

		/// <summary>
		/// Treats every pair as equal.
		/// </summary>
		public static int VoidResultSorter (ITreeNode node1, ITreeNode node2)
		{
			return 0;
		}

		/// <summary>
		/// Pairs where either node is not a SearchResultNode compare equal; otherwise the results'
		/// CompareTo decides.
		/// </summary>
		public static int RelevanceResultSorter (ITreeNode node1, ITreeNode node2)
		{
			SearchResultNode resultNode1 = node1 as SearchResultNode;
			SearchResultNode resultNode2 = node2 as SearchResultNode;

			if (resultNode1 == null || resultNode2 == null)
			{
				return 0;
			}

            return resultNode1.Result.CompareTo( resultNode2.Result );
		}

		public static int AlphabeticalResultSorter (ITreeNode node1, ITreeNode node2)
		{
            return AlphabeticalCustomSorter(node1, node2, customCollect, customHymn);
		}

        public static int NumericalResultSorter (ITreeNode node1, ITreeNode node2)
        {
            return AlphabeticalCustomSorter(node1, node2, customCollectByNumber, customHymnByNumber);
        }
		#region Private Methods

        /// <summary>
        /// Orders two verse results by number difference; null unless both are verses, so other
        /// results go on to the next comparison.
        /// </summary>
        static Int32? VerseComparer (VerseSearchResult verse1, VerseSearchResult verse2)
        {
            if (verse1 == null || verse2 == null)
            {
                return null;
            }

            return verse1.VerseNumber - verse2.VerseNumber;
        }
        
        /// <summary>
        /// Skips every character that is neither a letter, a digit nor a space and compares the
        /// rest case-insensitively: "O Lord!" and "O, Lord" match on O, space, L, o, r, d, then
        /// both end and give 0. A null on either side also gives 0.
        /// </summary>
        static int StringComparer(string text1, string text2)
        {
            if (text1 == null || text2 == null) return 0;
            
            int index1 = 0;
            int index2 = 0;
            int compare;
            while (true)
            {
                while (index1 < text1.Length && !char.IsLetterOrDigit(text1[index1]) && text1[index1] != ' ')
                {
                    index1++;
                }

                while (index2 < text2.Length && !char.IsLetterOrDigit(text2[index2]) && text2[index2] != ' ')
                {
                    index2++;
                }

                // Both strings ending together compare as 0; the one that ends first sorts first.
                if (index1 >= text1.Length)
                {
                    return index2 >= text2.Length ? 0 : -1;
                }

                if (index2 >= text2.Length)
                {
                    return 1;
                }
                
                // The result is the difference of the uppercase character codes, not just -1 or 1.
                compare = char.ToUpperInvariant(text1[index1]) - char.ToUpperInvariant(text2[index2]);
                if (compare != 0)
                {
                    return compare;
                }

                index1++;
                index2++;
            }
        }

        /// <summary>
        /// Verses first; then, for two object results whose content packages share a type, the
        /// collect or hymn comparer. A null from these steps, or nodes that are not search results,
        /// falls through to text comparison.
        /// </summary>
        static int AlphabeticalCustomSorter(ITreeNode node1, ITreeNode node2, Func<Collect, Collect, int?> collectComparer, Func<Hymn, Hymn, int?> hymnComparer)
        {
            SearchResultNode resultNode1 = node1 as SearchResultNode;
            SearchResultNode resultNode2 = node2 as SearchResultNode;
            
            if (resultNode1 != null && resultNode2 != null)
            {
                Int32? compare = VerseComparer(resultNode1.Result as VerseSearchResult, resultNode2.Result as VerseSearchResult);
                if (compare != null)
                {
                    return compare.Value;
                }
                
                ObjectSearchResult objectResult1 = resultNode1.Result as ObjectSearchResult;
                ObjectSearchResult objectResult2 = resultNode2.Result as ObjectSearchResult;
                
                if (objectResult1 != null && objectResult2 != null)
                {
                    IContentPackage package1 = objectResult1.Package.ToContentPackage();
                    IContentPackage package2 = objectResult2.Package.ToContentPackage();
                    
                    // Requiring the same concrete type lets package2 be cast to the same package
                    // kind as package1 below.
                    if (package1 != null && package2 != null && package1.GetType().Equals(package2.GetType()))
                    {
                        CollectPackage collectPackage1 = package1 as CollectPackage;
                        CollectPackage collectPackage2;
                        
                        if (collectPackage1 != null)
                        {
                            collectPackage2 = package2 as CollectPackage;
                            compare = collectComparer(collectPackage1.Collect, collectPackage2.Collect);
                            
                            if (compare != null)
                            {
                                return compare.Value;
                            }
                        }

                        HymnPackage hymnPackage1 = package1 as HymnPackage;
                        if (hymnPackage1 != null)
                        {
                            HymnPackage hymnPackage2 = package2 as HymnPackage;
                            compare = hymnComparer(hymnPackage1.Hymn, hymnPackage2.Hymn);
                            
                            if (compare != null)
                            {
                                return compare.Value;
                            }
                        }
                    }
                }
            }

            // Final fallback, also used for nodes that are not search results.
            return StringComparer(node1.Text, node2.Text);
        }
        #endregion
    }
}
