/*
 * Search result for a single verse of a Bible; Equals and GetHashCode use the verse number alone.
 * It holds the IDs of the word-index entries that matched. The passage, reading package, hits by
 * word and flat hit list are derived lazily and cached on first read. MergeHits grows the ID list,
 * while CreateTooltip and GetScore read the hits through WixHits.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;

using LANROTOR.Data;
using LANROTOR.Data.Indexing;
using LANROTOR.Data.BibleML;
using LANROTOR.Data.Packages;

using RENVATRA;
using RENVATRA.Data;


namespace LANROTOR.Data.Search
{
    public sealed class VerseSearchResult : ISearchResult
    {
        Bible bible;
        int verseNumber;
        Pericope pericope;
        ReadingPackage package;

        RENVATRA.Data.Index<string, iHit> hitsByWord;
        List<iHit> allHits;

        /// <summary>
        /// IDs of matching word-index entries. MergeHits appends to this list without duplicates.
        /// </summary>
        List<int> wordIndexEntryIDs = new List<int>();

        public VerseSearchResult(Bible bible, int verseNumber)
        {
            this.bible = bible;
            this.verseNumber = verseNumber;
        }

        public Bible Bible
        {
            get { return bible; }
        }

        public Pericope Pericope
        {
            get
            {
                if (pericope == null)
                    pericope = new Pericope(this.VerseNumber);
                return pericope;
            }
        }

        public int VerseNumber
        {
            get { return verseNumber; }
        }

        public List<int> WixEntries
        {
            get { return wordIndexEntryIDs; }
        }

        public List<iHit> AllHits
        {
            get
            {
                // Flattened once from WixHits by concatenating the per-word lists in the order
                // Values yields them.
                if (allHits == null)
                {
                    allHits = new List<iHit>();
                    foreach(List<iHit> hits in this.WixHits.Values)
                        allHits.AddRange(hits);
                }
                return allHits;
            }
        }

        public string Group
        {
            get { return bible.Name; }
        }

        public IModule Module
        {
            get { return bible; }
        }

        public IPackage Package
        {
            get
            {
                if (package == null)
                    package = ReadingPackage.Create(this.Pericope);
                return package;
            }
        }

        public string RecordsetName
        {
            get { return "BibleText"; }
        }

        public IModuleRecord Record
        {
            // Verse results have no module record.
            get { return null; }
        }

        public string Title
        {
            get { return this.Pericope.WellFormatedPassage; }
        }

        public Index<string, iHit> WixHits
        {
            get
            {
                // Fetched from the Bible's index once. Entries merged into WixEntries after the
                // first read do not change the cached index.
                if (hitsByWord == null)
                    hitsByWord = this.Bible.Index.GetHits(this.WixEntries);
                return hitsByWord;
            }
        }

        public override bool Equals(object obj)
        {
            VerseSearchResult input = obj as VerseSearchResult;
            return Equals(input);
        }

        public bool Equals(VerseSearchResult that)
        {
            if (that == null) return false;
            // The Bible is not compared, so equal verse numbers from two Bibles count as the same
            // result.
            return this.verseNumber == that.verseNumber;
        }

        public override int GetHashCode()
        {
            return this.verseNumber.GetHashCode();
        }

        #region ISearchResult Members

        public object CreateTooltip()
        {
            // The text comes from Globals.DefaultBible, not from this result's Bible.
            string s = Globals.DefaultBible.GetTextOfPassage(this.Pericope, false);
            string b = new BmlToTextTranslator().Translate(s);
            Index<string, iHit> h = this.WixHits;
            List<string> l = new List<string>();
            // The hit words are the index keys, and these are what gets highlighted.
            foreach (string t in h.Keys) l.Add(t);
            TextBlock q = new TextBlock();
            q.Inlines.Add(new Bold(new Run(this.Title)));
            // Splitting on both '\r' and '\n' leaves an empty piece inside each CRLF pair; the
            // length check skips those.
            foreach (string line in b.Split(new char[] { '\r', '\n' }))
                if (line.Length > 0)
                    SearchUtilities.HighlightResults(line, l, q.Inlines, false, true, true, true);
            return q;
        }

        public int GetScore()
        {
            // The score is the index's ValueCount.
            return WixHits.ValueCount;
        }

        public string GetXamlIndicated(iHitContext context)
        {
            // context is not used; the whole passage is translated to XAML.
            string content = this.Bible.GetTextOfPassage(this.Pericope, false);
            return new BmlToXamlTranslator().Translate(content);
        }

        public void MergeHits(ISearchResult result)
        {
            // Results of any other type are ignored.
            VerseSearchResult other = result as VerseSearchResult;
            if (other == null) return;

            int id;
            List<int> otherIDs = other.WixEntries;
            for (int i = 0; i < otherIDs.Count; i++)
            {
                id = otherIDs[i];
                if (!this.wordIndexEntryIDs.Contains(id))
                    this.wordIndexEntryIDs.Add(id);
            }
        }
        #endregion ISearchResult Members
    }
}
