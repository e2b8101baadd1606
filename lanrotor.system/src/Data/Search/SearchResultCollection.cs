/*
 * Holds search results and narrows them by recordset category, by field or by exact phrase, and
 * finds entries by equality, verse number or position. Filter keeps results whose recordset name
 * belongs to a flagged category; FilterByField and FilterByPhrase prune each result's hit lists
 * and keep results that still have hits. Phrase matching anchors on the first indexable phrase
 * word and follows consecutive word positions in the same content, field and stanza through
 * GetExactPhrase. When some phrase words produced no hits, it confirms the phrase in the result's
 * text with IsExactPhraseInText.
 */
using LANROTOR.Data.Indexing;
using System;
using System.Collections.Generic;

using RENVATRA.Data;

namespace LANROTOR.Data.Search
{
    /// <summary>
    /// Specialized list of SearchResult objects returned by
    /// ContentManager.SearchRecordset.
    /// </summary>
    public class SearchResultCollection : List<ISearchResult>
    {
        /// <summary>
        /// Each set flag adds its recordset names, and Elements alone adds four; Hymns with
        /// Collects, for example, keeps results named "Hymns" or "Collects". Names match exactly
        /// and case-sensitively, source order is kept, and no known flag gives an empty collection.
        /// </summary>
        public SearchResultCollection Filter (SearchRecordsetFilter filter)
        {
            List<string> recordsetNames = new List<string>();

            if ((filter & SearchRecordsetFilter.Hymns) == SearchRecordsetFilter.Hymns)
            {
                recordsetNames.Add("Hymns");
            }

            if ((filter & SearchRecordsetFilter.Elements) == SearchRecordsetFilter.Elements)
            {
                recordsetNames.Add("Liturgies");
                recordsetNames.Add("Common Elements");
                recordsetNames.Add("Rites");
                recordsetNames.Add("Services");
            }

            if ((filter & SearchRecordsetFilter.Collects) == SearchRecordsetFilter.Collects)
            {
                recordsetNames.Add("Collects");
            }

            if ((filter & SearchRecordsetFilter.Propers) == SearchRecordsetFilter.Propers)
            {
                recordsetNames.Add("Holidays");
            }

            if ((filter & SearchRecordsetFilter.Scripture) == SearchRecordsetFilter.Scripture)
            {
                recordsetNames.Add("BibleText");
            }

            SearchResultCollection filtered = new SearchResultCollection();
            ISearchResult result;
            int index;

            for (index = 0; index < this.Count; index++)
            {
                result = this[index];
                if (recordsetNames.Contains(result.RecordsetName))
                {
                    filtered.Add(result);
                }
            }

            return filtered;
        }

        /// <summary>
        /// A null field returns this same collection, not a copy. "Holiday", in any case, keeps
        /// only holiday-instance results; any other field keeps only object results with at least
        /// one hit in that field and drops other result types.
        /// </summary>
        public SearchResultCollection FilterByField (string fieldDelineator)
        {
            if (fieldDelineator == null)
            {
                return this;
            }

            // Special field deliniators we deal with
            if (fieldDelineator.Equals("Holiday", StringComparison.InvariantCultureIgnoreCase))
            {
                var filtered = new SearchResultCollection();
                foreach (ISearchResult result in this)
                {
                    if (result is HolidayInstanceSearchResult)
                    {
                        filtered.Add(result);
                    }
                }
                return filtered;
            }

            ObjectSearchResult objectResult;
            int index;
            iHit hit;
            List<iHit> wixHits;

            var filteredResults = new SearchResultCollection();
            foreach (ISearchResult result in this)
            {
                if ((objectResult = result as ObjectSearchResult) != null)
                {
                    wixHits = objectResult.AllHits;
                    index = 0;
                    // The index advances only on a kept hit because RemoveAt shifts later hits
                    // down: fields title, text, title filtered by "title" keep index 0, remove
                    // "text", then keep the hit now at index 1.
                    while (index < wixHits.Count)
                    {
                        hit = wixHits[index];

                        if (hit.Field.Equals(fieldDelineator, StringComparison.InvariantCultureIgnoreCase))
                        {
                            index++;
                        }
                        else
                        {
                            wixHits.RemoveAt(index);
                        }
                    }

                    if (wixHits.Count > 0)
                    {
                        filteredResults.Add(result);
                    }
                }
            }

            return filteredResults;
        }

        /// <summary>
        /// Each result's WixHits index is pruned to the hits that form the phrase, and the result
        /// is kept if any word key survives.
        /// </summary>
        public SearchResultCollection FilterByPhrase (List<string> phrase)
        {
            var filtered = new SearchResultCollection();
            ISearchResult result;
            int index;
            Index<string, iHit> hitsByWord;

            for (index = 0; index < this.Count; index++)
            {
                result = this[index];
                hitsByWord = result.WixHits;

				RemoveHitsNotInExactPhrase(hitsByWord, phrase, result);
				if (hitsByWord.KeyCount > 0)
				{
					filtered.Add(result);
				}
            }

            return filtered;
        }

        /// <summary>
        /// Returns the first stored element that Equals the argument, which may be a different
        /// instance, or null when none matches.
        /// </summary>
        public ISearchResult FindResult (ISearchResult result)
        {
            int index;
            ISearchResult search;

            for (index = 0; index < this.Count; index++)
            {
                search = this[index];

                if (search.Equals(result))
                {
                    return search;
                }
            }

            return null;
        }

        /// <summary>
        /// Non-verse results are skipped; the first verse with the number wins, else null.
        /// </summary>
        public VerseSearchResult FindVerseNumber (int verseNumber)
        {
            int index;
            ISearchResult result;
            VerseSearchResult verseResult;

            for (index = 0; index < this.Count; index++)
            {
                result = this[index];

                if (result is VerseSearchResult)
                {
                    verseResult = (VerseSearchResult)result;

                    if (verseResult.VerseNumber.Equals(verseNumber))
                    {
                        return verseResult;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Capacity is set once to the final count before appending, then items go to the base Add
        /// one at a time in order.
        /// </summary>
        public void Add (IList<ObjectSearchResult> results)
        {
            var indexCount = this.Count;
            int index;

            this.Capacity = indexCount + results.Count;

            for (index = 0; index < results.Count; index++)
            {
                this.Add(results[index]);
            }
        }

        public void Add (IList<VerseSearchResult> results)
        {
            var indexCount = this.Count;
            int index;

            this.Capacity = indexCount + results.Count;

            for (index = 0; index < results.Count; index++)
            {
                this.Add(results[index]);
            }
        }

        /// <summary>
        /// Each element is cast with as, so elements of other types are compared against null; a
        /// null argument or no match gives -1.
        /// </summary>
        public int IndexOf (ObjectSearchResult result)
        {
            int index;

            if (result != null)
            {
                for (index = 0; index < this.Count; index++)
                {
                    if (result.Equals(this[index] as ObjectSearchResult))
                    {
                        return index;
                    }
                }
            }

            return -1;
        }

        public int IndexOf (VerseSearchResult result)
        {
            int index;

            if (result != null)
            {
                for (index = 0; index < this.Count; index++)
                {
                    if (result.Equals(this[index] as VerseSearchResult))
                    {
                        return index;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// An empty phrase, or one with no word that IsIndexableWord accepts, clears every hit so
        /// the caller drops the result. Otherwise each hit of the first indexable word starts a
        /// candidate match, and only hits in confirmed matches remain.
        /// </summary>
        private static void RemoveHitsNotInExactPhrase (Index<string, iHit> hits, List<string> exactPhrase, ISearchResult result)
		{
			string firstWord;
			int wordIndex;
			List<iHit> firstHits;
            List<iHit> discoveredPhrase;
            iHit firstHit;
            int hitIndex;
            string text;
            int keyIndex;

			if (exactPhrase.Count < 1)
			{
				hits.Clear();
				return;
			}

			// Get first word in phrase that won't be trimmed by the search engine
			wordIndex = 0;
			// wordIndex keeps the anchor's position in the phrase, so matching continues from the
			// word after it.
			while (!(firstWord = exactPhrase[wordIndex]).IsIndexableWord())
			{
				wordIndex++;
				if (wordIndex >= exactPhrase.Count)
				{
					hits.Clear();
					return;
				}
			}

			// Get all list of hits containing first word
			var confirmedHits = new List<iHit>();
			if (hits.Contains(firstWord))
			{
				firstHits = hits[firstWord];
                discoveredPhrase = new List<iHit>();

				// Loop through all hits, verifying exact phrase
				for (hitIndex = 0; hitIndex < firstHits.Count; hitIndex++)
				{
					firstHit = firstHits[hitIndex];
                    discoveredPhrase.Clear();

                    if (GetExactPhrase(firstHit, hits, firstHit.WordIndex + 1, exactPhrase, wordIndex + 1, ref discoveredPhrase))
					{
                        discoveredPhrase.Insert(0, firstHit);
						// Fewer hits than phrase words means some words were not indexable, so
						// hits alone cannot prove adjacency; a three-word phrase with one such
						// word yields two hits, and the phrase is then sought in the context's
						// indicated text.
						if (discoveredPhrase.Count < exactPhrase.Count)
						{
							text = result.GetXamlIndicated( firstHit.Context );
							if (text == null || !IsExactPhraseInText(text, exactPhrase))
							{
								continue;
							}
						}
                        confirmedHits.Add(discoveredPhrase);
					}
				}
			}

			// Remove hits that are not part of the phrase
			List<String> keysToRemove = new List<string>();
			List<iHit> hitsByWord;
			foreach (var wordHits in hits)
			{
				hitsByWord = wordHits.Value;
				hitsByWord.Cull( (hit) => { return confirmedHits.Contains(hit); } );
				// Emptied words are collected here and removed after the enumeration rather than
				// while it runs over the index.
				if (hitsByWord.Count == 0)
				{
					keysToRemove.Add(wordHits.Key);
				}
			}

			// Remove words missing hits
			for (keyIndex = 0; keyIndex < keysToRemove.Count; keyIndex++)
			{
				hits.Remove(keysToRemove[keyIndex]);
			}
		}

		/// <summary>
		/// Recursive; reaching the end of the phrase means success. An indexable word needs a hit
		/// at exactly wordIndex with the anchor's ContentName, Field and StanzaID; that hit is
		/// appended and the rest is tried from the next position, and only the first such hit is
		/// tried. A word that is not indexable adds no hit and moves on to the next phrase word.
		/// </summary>
		private static bool GetExactPhrase (iHit firstHit, Index<string, iHit> hitsByWord, int wordIndex, List<string> phrase, int phraseIndex, ref List<iHit> discoveredPhrase)
		{
			iHit hit;
			List<iHit> hits;
			string nextWord;
			int hitIndex;

			if (phraseIndex < phrase.Count)
			{
				nextWord = phrase[phraseIndex];
                if (nextWord.IsIndexableWord())
                {
                    hits = hitsByWord[nextWord];
                    for (hitIndex = 0; hitIndex < hits.Count; hitIndex++)
                    {
                        hit = hits[hitIndex];

                        if (hit.WordIndex.Equals(wordIndex) && hit.ContentName.Equals(firstHit.ContentName) &&
							hit.Field.Equals(firstHit.Field))
                        {
                            if (hit.StanzaID.Equals(firstHit.StanzaID))
                            {
								discoveredPhrase.Add(hit);

                                if (GetExactPhrase(firstHit, hitsByWord, hit.WordIndex + 1, phrase, phraseIndex + 1, ref discoveredPhrase))
                                {
                                    return true;
                                }
								break;
							}
                        }
                    }
                }
                // Search engine trims whitespace and non-word characters
                else if (GetExactPhrase(firstHit, hitsByWord, wordIndex < 0 ? wordIndex : wordIndex + 1, phrase, phraseIndex + 1, ref discoveredPhrase))
                {
                    return true;
                }
			}
			else
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Walks the text's words, skipping empty ones, and advances through the phrase on each
		/// exact, case-sensitive match; a mismatch resets to the phrase start. For text "a b c" and
		/// phrase b, c: "a" misses, "b" moves to 1, "c" reaches 2, the phrase length, and returns
		/// true.
		/// </summary>
		private static bool IsExactPhraseInText (string text, IList<string> exactPhrase)
		{
			IList<string> words = text.SplitWords();
			int index;
			int pindex = 0;

			for (index = 0; index < words.Count; index++)
			{
				if (words[index].Length == 0) continue;
				if (words[index].Equals(exactPhrase[pindex]))
				{
					do
					{
						pindex++;
						if (pindex >= exactPhrase.Count)
						{
							return true;
						}
					} while (exactPhrase[pindex].Length == 0);
				}
				else
				{
					pindex = 0;
				}
			}

			return false;
		}

    }
}
