/*
 * Turns free-text Bible references such as "John 3:16-18" into sorted lists of integer verse ids,
 * and formats those lists back into a normalized display string. Each id packs book, chapter and
 * verse as book * 1000000 + chapter * 1000 + verse. Static tables of abbreviations, display names,
 * chapter counts and per-chapter verse counts bound every value; the verse-count dictionary is
 * filled by the static constructor before any use. Parse finds a book name with FindBookName and
 * passes the rest to ParseReference, which calls AddRange for each finished number.
 * WellFormatedPassage merges and prints the ranges, and Equals, GetHashCode and ToString all use
 * its output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static RENVATRA.AppUtilities;

namespace LANROTOR.Data
{
    /// <summary>
    /// Represents one or more scriptural passages in a particular book of the Bible.
    /// </summary>
    public sealed class Pericope
    {
        #region Constants
        /// <summary>
        /// Sizes the three per-book arrays and sets the upper limit for book numbers. GetVerseID
        /// clamps or rejects any book above 66, and the checks in the id constructor, Parse,
        /// IsValid and GetBookName accept only books 1 through 66. Every array lookup of the form
        /// [book - 1] depends on this limit.
        /// </summary>
        private const int MAX_BOOK = 66;
        /// <summary>
        /// GetVerseID looks up a chapter count only when the chapter is greater than this value.
        /// Chapters 0 and 1 are therefore passed through without a lookup. Chapter 1 exists in
        /// every book's count, so passing it through never produces an id outside the tables.
        /// </summary>
        private const int MIN_MAX_CHAPTER = 1;
        /// <summary>
        /// Verse 0 or 1 likewise skips the verse-count lookup. GetVersesInChapter relies on this:
        /// it builds its dictionary key by asking GetVerseID for verse 0. Because verse 0 skips the
        /// lookup, building the key never calls back into GetVersesInChapter.
        /// </summary>
        private const int MIN_MAX_VERSE = 1;
        #endregion

        /// <summary>
        /// Cached parse text.
        /// </summary>
        private string initialPassage;

        /// <summary>
        /// String representation of the parsed pericope.
        /// </summary>
        private string parsedPassage;

        /// <summary>
        /// Allow parsing of a book name only - i.e. Genesis, Mark, or John.
        /// </summary>
        private bool allowBookOnly;

        /// <summary>
        /// One-based book number, 1 for Genesis through 66 for Revelation; the static arrays are
        /// indexed with book - 1. Parse leaves this at -1 when FindBookName finds no name. The id
        /// constructor leaves it at 0 for an id below 1000000. IsValid rejects both values.
        /// </summary>
        private int book;
        /// <summary>
        /// Cached bookChapterCount entry for this book. A value of 1 makes WellFormatedPassage
        /// leave out chapter numbers and join every range with a comma.
        /// </summary>
        private int chaptersInBook;

        #region Static Properties
        // All possible abbreviations in a Bible study software document.
        // This collection must use lower case letters only.
        private static readonly string[][] bookAbbreviations = new string[MAX_BOOK][]
        {
            new string[] {"genesis", "gen" },
            new string[] {"exodus", "ex" },
            new string[] {"leviticus", "lev", "lv" },
            new string[] {"numbers", "num" },
            new string[] {"deuteronomy", "deut", "dt" }, 
            new string[] {"joshua", "josh", "jsha" },
            new string[] {"judges", "jdgs" },
            new string[] {"ruth", "ru", "rth" },
            new string[] {"1 samuel", "1 sam", "1samuel", "1sam" },
            new string[] {"2 samuel", "2 sam", "2samuel", "2sam" },
            new string[] {"1 kings", "1kings" },
            new string[] {"2 kings", "2kings" },
            new string[] {"1 chronicles", "1chronicles", "1 chron", "1chron", "1 ch", "1ch",  "first chronicles" },
            new string[] {"2 chronicles", "2chronicles", "2 chron", "2chron", "2 ch", "2ch",  "second chronicles" },
            new string[] {"ezra", "ez" },
            new string[] {"nehemiah", "neh" },
            new string[] {"esther", "est", "es" },
            new string[] {"job" },
            new string[] {"psalms", "psalm", "psa", "ps" },
            new string[] {"proverbs", "prov", "prvbs" },
            new string[] {"ecclesiastes", "ecc", "ec" },
            new string[] {"song of songs", "song of solomon", "songs", "song", "ss" },
            new string[] {"isaiah", "isiaah", "isaaih", "isah", "isa", "is" },
            new string[] {"jeremiah", "jermeiah", "jrmh", "jer", "je" },
            new string[] {"lamentations", "lament", "lmtns", "lam", "la" },
            new string[] {"ezekiel", "ezekeil", "ezkl", "ezk", "eze", "ez" },
            new string[] {"daniel", "danl", "dan", "da" },
            new string[] {"hosea", "hos", "ho", "hs" },
            new string[] {"joel", "jo", "jl" },
            new string[] {"amos", "ams", "am" },
            new string[] {"obadiah", "obad", "ob", "o" },
            new string[] {"jonah", "jnh", "jon", "jh" },
            new string[] {"micah", "micha", "mic", "mch", "mc" },
            new string[] {"nahum", "nah", "nhm", "na" },
            new string[] {"habakkuk", "habbakkuk", "hbkk", "hab", "ha" },
            new string[] {"zephaniah", "zeph", "zphnh", "zpnh", "zep", "ze" },
            new string[] {"haggai", "hag", "ha", "hg" },
            new string[] {"zechariah", "zchr", "zech", "zec" },
            new string[] {"malachi", "mlch", "mal", "ma" },
            new string[] {"matthew", "mthw", "matt", "mat", "mt" },
            new string[] {"mark", "mar", "mk" },
            new string[] {"luke", "lu", "lk" },
            new string[] {"john", "jhn", "jon", "jn" },
            new string[] {"acts", "act", "ac" },
            new string[] {"romans", "rmns", "rom", "ro", "rm", "r" },
            new string[] {"1 corinthians", "1corinthians", "1 cor", "1cor", "first corinthians", "first cor" },
            new string[] {"2 corinthians", "2corinthians", "2 cor", "2cor", "second corinthians", "second cor" },
            new string[] {"galatians", "gltns", "gltn", "gal", "ga" },
            new string[] {"ephesians", "ephsns", "ephsn", "eph", "ep" },
            new string[] {"philippians", "phlpns", "phlp", "phil", "phl", "php", "ph" },
            new string[] {"colossians", "clssns", "clss", "col", "co" },
            new string[] {"1 thessalonians", "1thessalonians", "first thessalonians", "1 thess", "1thess", "1 th", "1th" },
            new string[] {"2 thessalonians", "2thessalonians", "second thessalonians", "2 thess", "2thess", "2 th", "2th" },
            new string[] {"1 timothy", "1timothy", "1 tim", "1tim" },
            new string[] {"2 timothy", "2timothy", "2 tim", "2tim" },
            new string[] {"titus", "tit", "ti" },
            new string[] {"philemon", "phlmn", "phe", "phm" },
            new string[] {"hebrews", "hbrws", "heb", "he", "hb" },
            new string[] {"james", "jms", "jas", "ja", "jm" },
            new string[] {"1 peter", "1peter", "1 pet", "1pet", "1ptr", "1pe", "1pt", "1p" },
            new string[] {"2 peter", "2peter", "2 pet", "2pet", "2ptr", "2pe", "2pt", "2p" },
            new string[] {"1 john", "1john", "1 jhn", "1jhn", "1 jon", "1jon", "1 jn", "1jn" },
            new string[] {"2 john", "2john", "2 jhn", "2jhn", "2 jon", "2jon", "2 jn", "2jn" },
            new string[] {"3 john", "3john", "3 jhn", "3jhn", "3 jon", "3jon", "3 jn", "3jn" },
            new string[] {"jude", "jud", "jde", "jd" },
            new string[] {"revelation", "revelations", "rvltn", "rev", "rv", "re", "rn" }
        };

        // All possible partials to book name abbreviations.
        // This collection must use lower case letters only.
        private static readonly string[] bookNameFragments = new string[11]
        {
            "1", 
            "2", 
            "3", 
            "i", 
            "ii", 
            "iii", 
            "first", 
            "second", 
            "third", 
            "song",
            "song of"
        };

        // All Bible English book names.
        private static readonly string[] bookNames = new string[MAX_BOOK]
        {
            "Genesis", 
            "Exodus", 
            "Leviticus", 
            "Numbers", 
            "Deuteronomy", 
            "Joshua", 
            "Judges", 
            "Ruth", 
            "1 Samuel", 
            "2 Samuel", 
            "1 Kings",
            "2 Kings", 
            "1 Chronicles", 
            "2 Chronicles", 
            "Ezra", 
            "Nehemiah", 
            "Esther", 
            "Job", 
            "Psalm", 
            "Proverbs", 
            "Ecclesiastes",
            "Song of Songs", 
            "Isaiah", 
            "Jeremiah", 
            "Lamentations", 
            "Ezekiel", 
            "Daniel", 
            "Hosea", 
            "Joel", 
            "Amos", 
            "Obadiah", 
            "Jonah",
            "Micah", 
            "Nahum", 
            "Habakkuk", 
            "Zephaniah", 
            "Haggai", 
            "Zechariah", 
            "Malachi", 
            "Matthew", 
            "Mark", 
            "Luke",
            "John", 
            "Acts", 
            "Romans", 
            "1 Corinthians", 
            "2 Corinthians", 
            "Galatians", 
            "Ephesians", 
            "Philippians", 
            "Colossians", 
            "1 Thessalonians", 
            "2 Thessalonians", 
            "1 Timothy", 
            "2 Timothy", 
            "Titus", 
            "Philemon", 
            "Hebrews", 
            "James", 
            "1 Peter", 
            "2 Peter", 
            "1 John ", 
            "2 John", 
            "3 John", 
            "Jude", 
            "Revelation"
        };

        // The number of chapters in a book.
        private static readonly int[] bookChapterCount = new int[MAX_BOOK] 
        {
            50, 40, 27, 36, 34, 24, 21, 4, 31, 24, 22, 25, 29, 36, 10, 13, 10, 42, 150, 31, 12, 8, 66, 52, 5, 48, 
            12, 14, 3, 9, 1, 4, 7, 3, 3, 3, 2, 14, 4, 28, 16, 24, 21, 28, 16, 16, 13, 6, 6, 4, 4, 5, 3, 6, 4, 3, 1, 
            13, 5, 5, 3, 5, 1, 1, 1, 22 
        };

        // Number of verses in a chapter.
        private static Dictionary<int, int> chapterVerseCount = new Dictionary<int, int>();

        // The chapter of the last range that was added.
        private static int lastParsedChapter = 0;
        #endregion

        #region Constructors
        /// <summary>
        /// Runs once, before any static member or instance is used, so GetVersesInChapter can index
        /// chapterVerseCount without checking that it has been filled. The field initializers,
        /// including the empty dictionary, run before this body. A repeated key in
        /// PopulateChapterVerseCount would make Dictionary.Add throw here, and every later use of
        /// the type would then fail with TypeInitializationException.
        /// </summary>
        static Pericope()
        {
            // Populate the default number of verses in each chapter.
            PopulateChapterVerseCount();
        }

        // Private constructor to prevent instantiation without Book.
        private Pericope()
        {
        }

        /// <summary>
        /// Builds a one-verse pericope from a packed id. For example, 43003016 gives book 43 and
        /// the single range 43003016–43003016, which prints as "John 3:16". Only the book part of
        /// the id is range-checked; the chapter and verse parts are not compared with the tables.
        /// For a book outside 1–66 the range list stays empty, so IsValid is false.
        /// </summary>
        public Pericope(int id)
        {
            // An id-built pericope has no source text. parsedPassage is not assigned here, so it
            // stays null.
            this.initialPassage = "";
            // Only the AllowBookOnly property reads this value; nothing in this constructor uses
            // it.
            this.allowBookOnly = true;

            // GetBook divides by 1000000 with integer division. Any id below 1000000 therefore
            // gives 0, and an id of 67000000 or more gives a book above 66; both fail the check
            // below.
            this.book = GetBook(id);
            if (this.book > 0 && this.book <= Pericope.MAX_BOOK)
            {
                this.chaptersInBook = Pericope.bookChapterCount[this.book - 1];
                // The field initializer created rangeList before this body ran, so Clear finds
                // nothing to remove. The single id becomes both the low and the high end of the
                // only range.
                this.rangeList.Clear();
                this.rangeList.Add(new IntRange(id, id));
            }
        }
        #endregion

        #region Attributes
        /// <summary>
        /// Sorted list of verse-id ranges; each range that AddRange creates stays within one
        /// chapter. Every instance starts with an empty list. Parse replaces it with the list that
        /// ParseReference returns. If no book name is found, the empty list remains and IsValid is
        /// false.
        /// </summary>
        private IntRangeCollection rangeList = new IntRangeCollection();

        /// <summary>
        /// Reports the allowBookOnly argument given to Parse, or true after the id constructor.
        /// Parse itself reads its own method argument, not this property.
        /// </summary>
        public bool AllowBookOnly
        {
            get 
            {
                return this.allowBookOnly;
            }
        }
        
        /// <summary>
        /// Raw book number: 1–66 for a found book, -1 after Parse found no name, and possibly 0 or
        /// a value above 66 from the id constructor. Check IsValid before using it as an index.
        /// </summary>
        public int Book
        {
            get 
            {
                return this.book; 
            }
        }

        /// <summary>
        /// True only when the book is 1–66 and at least one range exists. Parse returns an invalid
        /// pericope in two cases: the text has no book name (book -1), or it has a name but no
        /// numbers were accepted and allowBookOnly was false.
        /// </summary>
        public bool IsValid
        {
            get 
            {
                return this.book > 0 && this.book <= MAX_BOOK && this.rangeList.Count > 0; 
            }
        }

        /// <summary>
        /// The part of the parsed text that runs from the start of the book name through the last
        /// accepted reference character. For example, "see John 3:16 and more" gives "John 3:16".
        /// GetPericopes removes exactly this many characters. The value is null for the id
        /// constructor and for text with no book name.
        /// </summary>
        public string ParsedPassage
        {
            get 
            {
                return this.parsedPassage;
            }
        }

        /// <summary>
        /// Returns the instance's own collection, not a copy. Changes made through it show up in
        /// WellFormatedPassage, Equals, GetHashCode, FirstChapter and CompareAgainst.
        /// </summary>
        public IntRangeCollection RangeList
        {
            get 
            {
                return this.rangeList;
            }
        }

        /// <summary>
        /// Builds the display string again on every read. It writes the book name, then each range
        /// after merging ranges that continue across a chapter end. Ranges in the same start
        /// chapter are joined by ", ", and a range in a new chapter starts with "; ". An en dash
        /// marks a span within a chapter and an em dash a span into another chapter. For example,
        /// ranges 43003016, 43003018–43003020 and 43004001 print as "John 3:16, 18–20; 4:1".
        /// </summary>
        public string WellFormatedPassage
        {
            get
            {
                var passage = new StringBuilder();
                // -1 means no range has been printed yet. It selects the single space after the
                // book name instead of a separator.
                var lastChapter = -1;

                // IsValid ensures the book is 1–66 before bookNames is indexed. An invalid
                // pericope skips all of this and returns an empty string.
                if (this.IsValid)
                {
                    passage.Append(bookNames[this.book - 1]);

                    int startChapter;
                    int startVerse;
                    int endChapter;
                    int endVerse;
                    bool avoidColon;
                    // Working copy that the merge step shrinks, so the stored rangeList keeps its
                    // split into one range per chapter.
                    var localList = new IntRangeCollection();

                    // Clone the range list that is cached to ensure we do not modify the collection from here.
                    // We will not lock, because there should be no side-effects if the list is modified concurrently.
                    for (var index = 0; index < this.rangeList.Count; index++)
                    {
                        localList.Add(this.rangeList[index]);
                    }

                    // If a verse range is sequentially followed by a verse range, they must be merged.
                    IntRange thisRange, nextRange;
                    // The merge walks adjacent pairs of ranges. The loop bound reads Count again
                    // on each pass because a merge removes an entry.
                    var mergeIndex = 0;
                    while (mergeIndex < localList.Count - 1)
                    {
                        thisRange = localList[mergeIndex];
                        nextRange = localList[mergeIndex + 1];

                        // Compares the chapter where the current range ends with the chapter where
                        // the next range starts.
                        startChapter = GetChapter(thisRange.high);
                        endChapter = GetChapter(nextRange.low);

                        // Only a next range that starts in the very next chapter can join. This
                        // relies on the sorted order that ParseReference leaves in the list.
                        if (startChapter + 1 == endChapter)
                        {
                            endVerse = GetVerse(nextRange.low);

                            // If the next range starts after verse 1, there is a gap between the
                            // two ranges, so they stay separate.
                            if (endVerse == 1)
                            {
                                startVerse = GetVerse(thisRange.high);

                                // The first range must end on the chapter's last verse. For
                                // example, 43003036 followed by 43004001 in John merges, because
                                // chapter 3 has 36 verses. AddRange stores those ends through
                                // GetVerseID with verse coercion, so ranges covering whole
                                // chapters pass this test.
                                if (startVerse == GetVersesInChapter(this.book, startChapter))
                                {
                                    // Merge the two verse ranges.
                                    thisRange.high = nextRange.high;
                                    // The widened range takes the first slot and its neighbour is
                                    // removed, so the list shrinks by one entry per merge.
                                    localList[mergeIndex] = thisRange;
                                    localList.RemoveAt(mergeIndex + 1);
                                    // The index is not advanced, so the widened range is compared
                                    // with the range that now follows it. This lets three or more
                                    // consecutive whole chapters collapse into one range.
                                    continue;
                                }
                            }
                        }

                        // No merge at this position, so move on to the next pair.
                        mergeIndex++;
                    }

                    // Single-chapter books print verses without a chapter number, for example
                    // "Jude 3–5" rather than "Jude 1:3–5".
                    var isMultiChapter = this.chaptersInBook > 1;

                    for (var index = 0; index < localList.Count; index++)
                    {
                        // Each merged range is split back into chapter and verse for printing.
                        startChapter = GetChapter(localList[index].low);
                        startVerse = GetVerse(localList[index].low);

                        endChapter = GetChapter(localList[index].high);
                        endVerse = GetVerse(localList[index].high);

                        // Chooses the separator before the range. The first range gets a space
                        // after the book name. A range that starts in the previous range's start
                        // chapter, or any range in a one-chapter book, gets a comma. A range that
                        // starts in a different chapter gets a semicolon.
                        if (lastChapter == -1)
                        {
                            passage.Append(" ");
                        }
                        else if (lastChapter == startChapter || !isMultiChapter)
                        {
                            passage.Append(", ");
                        }
                        else
                        {
                            passage.Append("; ");
                        }

                        // A range from verse 1 to verse 999 stands for a whole chapter and prints
                        // as the chapter number alone; 43003001–43003999 prints as "John 3". Ids
                        // built through GetVerseID with verse coercion hold the chapter's real
                        // last verse instead, such as 43003036, so those ranges still print with
                        // verse numbers.
                        avoidColon = startVerse == 1 && endVerse == 999; 

                        // The chapter and its colon are written only when the chapter changes.
                        // That is why "3:16, 18–20" does not repeat the 3.
                        if (startChapter != lastChapter)
                        {
                            if (isMultiChapter)
                            {
                                // In a one-chapter book the chapter number is never printed, only
                                // verses.
                                passage.Append(startChapter);
                                if (!avoidColon)
                                {
                                    // The colon is left out for a whole-chapter range, so the
                                    // output is "3" and not "3:".
                                    passage.Append(":");
                                }
                            }
                        }

                        if (!avoidColon)
                        {
                            passage.Append(startVerse);
                        }

                        // Records the start chapter, not the end chapter, of the range just
                        // written. The next range's separator and chapter prefix are compared with
                        // this value.
                        lastChapter = startChapter;

                        // A single-verse range is complete at this point; only a span gets an end
                        // part.
                        if (localList[index].low != localList[index].high)
                        {
                            // Within one chapter, only the end verse follows an en dash, as in
                            // "18–20". A whole-chapter range has already printed its chapter
                            // number and prints nothing more.
                            if (startChapter == endChapter)
                            {
                                if (!avoidColon)
                                {
                                    passage.Append("–");
                                }
                            }
                            else
                            {
                                // A span into another chapter prints an em dash and the end
                                // chapter. For example, "3:16—4:2" results after the merge joined
                                // 43003016–43003036 and 43004001–43004002.
                                if (isMultiChapter)
                                {
                                    passage.Append("—");
                                    passage.Append(endChapter);
                                    if (!avoidColon)
                                    {
                                        passage.Append(":");
                                    }
                                }
                                else
                                {
                                    // When chapter numbers are not printed, a span is written
                                    // simply as verse–verse.
                                    passage.Append("–");
                                }
                            }

                            if (!avoidColon)
                            {
                                passage.Append(endVerse);
                            }
                        }                        
                    }
                }

                return passage.ToString();
            }
        }

        /// <summary>
        /// Display name from bookNames. It is an empty string when Book is outside 1–66, for
        /// example -1 after a failed Parse.
        /// </summary>
        public string BookName
        {
            get
            {
                var book = this.Book;
                return GetBookName(book);
            }
        }

        /// <summary>
        /// Return the first chapter in the pericope passage.
        /// Return 0 if no chapter exists.
        /// </summary>
        public int FirstChapter
        {
            get
            {
                // Reads the chapter of the first range's low id. Parsed lists are sorted, so for
                // them this is the lowest chapter referenced.
                if (this.rangeList.Count > 0)
                {
                    return GetChapter(this.rangeList[0].low);
                }

                // An empty list, which every invalid parse has, gives 0.
                return 0;
            }
        }
        #endregion

        #region Object Overrides
        /// <summary>
        /// Determine whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>true if the specified System.Object is equal to the current System.Object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // The as-cast gives null for any other type, and the typed overload treats null as not
            // equal.
            return this.Equals(obj as Pericope);
        }

        /// <summary>
        /// Determinate whether the specified Pericope is equal to the current Pericope.
        /// </summary>
        /// <param name="that"></param>
        /// <returns>true if the specified Pericope is equal to the current Pericope; otherwise, false.</returns>
        public bool Equals(Pericope that)
        {
            //Check for null.
            if (that == null)
            {
                return false;
            }

            // Two pericopes are equal when they format to the same string. Lists split differently
            // that merge to the same text therefore compare equal. Any two invalid pericopes also
            // compare equal, because both format to an empty string.
            return this.WellFormatedPassage.Equals(that.WellFormatedPassage);
        }

        /// <summary>
        /// Return the hash code for the current Pericope.
        /// </summary>
        /// <returns>The hash code for the current Pericope.</returns>
        public override int GetHashCode()
        {
            // Hashes the same formatted string that Equals compares, so equal pericopes get equal
            // hash codes. Each call rebuilds the string.
            return this.WellFormatedPassage.GetHashCode();
        }

        /// <summary>
        /// Return the pericope display value.
        /// </summary>
        /// <returns>The pericope display value.</returns>
        public override string ToString()
        {
            // Same text as WellFormatedPassage, for example "John 3:16, 18–20; 4:1".
            return this.WellFormatedPassage;
        }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// Parse a passage of scripture.
        /// </summary>
        /// <param name="text"></param>
        /// <returns>Parsed Pericope object.</returns>
        public static Pericope Parse(string text)
        {
            // Defaults: text with only a book name is not expanded to the whole book, and
            // coerceReferenceRanges is passed as true.
            return Parse(text, false, true);
        }

        /// <summary>
        /// Parse a passage of scripture.
        /// The start of the given text must begin with a book name.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="allowBookOnly">Allow Book only passages to be parsed, e.g. Mark, Matthew, John, etc.</param>
        /// <param name="coerceReferenceRanges">Ignore bogus book chapter:verse ranges and reduce to fit the boundaries.</param>
        /// <returns>Parsed Pericope object.</returns>
        public static Pericope Parse(string text, bool allowBookOnly, bool coerceReferenceRanges)
        {
            // The private constructor leaves an empty range list. If parsing stops early, the
            // caller gets an invalid pericope, never null.
            var pericope = new Pericope();
            // initialPassage keeps the whole input text, including anything before the book name.
            pericope.initialPassage = text;
            pericope.allowBookOnly = allowBookOnly;

            string input = "";

            try
            {
                string abbreviation;

                // Find the first instance of a valid book name.
                var bookIndex = FindBookName(text, out pericope.book, out abbreviation);

                // FindBookName sets the book to -1 and returns -1 when no name is found. This
                // check then skips all parsing, and the result stays invalid.
                if (pericope.book > 0 && pericope.book <= Pericope.MAX_BOOK)
                {
                    // Buffer the rest of the text into input.
                    var chapterIndex = bookIndex + abbreviation.Length;
                    // The found abbreviation includes its trailing space, so input starts right
                    // after that space. For "John 3:16" at index 0, "john " has length 5 and input
                    // is "3:16".
                    input = text.Substring(chapterIndex);

                    // Parse the reference.
                    pericope.chaptersInBook = Pericope.bookChapterCount[pericope.book - 1];
                    string extraText;

                    // ParseReference returns the sorted ranges. Through extraText it also returns
                    // the start of input that it accepted. Both values are used below.
                    pericope.rangeList = ParseReference(pericope.book, pericope.chaptersInBook, input, coerceReferenceRanges, out extraText);

                    // If nothing was pared, but there is a requested book name only, then take the extra text as the book name
                    // as well.
                    if (pericope.rangeList.Count == 0 && allowBookOnly)
                    {
                        IntRange range;

                        // Text with only a book name expands to one range per chapter, 1 through
                        // chaptersInBook. Each range runs from verse 1 to the chapter's last
                        // verse.
                        for (var index = 1; index <= pericope.chaptersInBook; index++)
                        {
                            range = new IntRange();

                            // Get the verse range for the book name, convert into verse ids.
                            range.low = GetVerseID(pericope.book, index, 1);
                            // GetVerseID coerces verse 999 to the chapter's real last verse; Mark
                            // chapter 1 gives 41001045. The chapter ranges therefore meet the
                            // merge test in WellFormatedPassage, and "Mark " prints as "Mark
                            // 1:1—16:20".
                            range.high = GetVerseID(pericope.book, index, 999);

                            // Add the range to the master collection.
                            pericope.rangeList.Add(range);
                        }
                    }

                    // The length runs from the book name through the accepted reference text. For
                    // "see John 3:16 and more", bookIndex is 4, chapterIndex is 9 and extraText is
                    // "3:16", giving "John 3:16".
                    pericope.parsedPassage = text.Substring(bookIndex, chapterIndex + extraText.Length - bookIndex);
                }
            }
            catch (ArgumentException ae)
            {
                // A Substring error surfaces as ArgumentOutOfRangeException, which derives from
                // ArgumentException and is caught here. The partly filled pericope is still
                // returned.
                AppLog.WriteLine("Pericope.Parse: " + ae.Message);
            }

            return pericope;
        }

        /// <summary>
        /// Compare this pericope to another.
        /// </summary>
        /// <param name="testPericope">The Pericope to compare to.</param>
        /// <returns>True if this Pericope intersect testPericope.</returns>
        public bool CompareAgainst(Pericope testPericope)
        {
            // Returns false when either side is null or invalid, so only two usable pericopes are
            // compared.
            if (!this.IsValid || testPericope == null || !testPericope.IsValid)
            {
                return false;
            }

            // If the Pericopes are from a different book, then they cannot intersect.
            if (this.Book != testPericope.Book)
            {
                // Ids from different books never share a value, so ranges from different books
                // cannot overlap.
                return false;
            }

            // IntRangeCollection.Intersects decides overlap on the packed ids of the two lists.
            return this.RangeList.Intersects(testPericope.RangeList);
        }

        /// <summary>
        /// Get the book of the Bible given the retrieval id path.
        /// </summary>
        /// <param name="id">The book/chapter/verse retrieval id path.</param>
        /// <returns>The book of the Bible as an integer value. 0 if the search failed.</returns>
        public static int GetBook(int id)
        {
            // Integer division drops chapter and verse: 43003016 / 1000000 = 43.
            return id / 1000000;
        }

        /// <summary>
        /// Get the chapter of the Bible given the retrieval id path.
        /// </summary>
        /// <param name="id">The book/chapter/verse retrieval id path.</param>
        /// <returns>The chapter of the Bible as an integer value. 0 if the search failed.</returns>
        public static int GetChapter(int id)
        {
            // Removes the book and then the verse: 43003016 % 1000000 = 3016, and 3016 / 1000 = 3.
            return id % 1000000 / 1000;
        }

        /// <summary>
        /// Get the verse of the Bible given the retrieval id path.
        /// </summary>
        /// <param name="id">The book/chapter/verse retrieval id path.</param>
        /// <returns>TheVerse of the Bible as an integer value. 0 if the search failed.</returns>
        public static int GetVerse(int id)
        {
            // Keeps the lowest three digits: 43003016 % 1000 = 16. This split works only while
            // verses stay below 1000; 999 is the largest verse value that fits.
            return id % 1000;
        }

        /// <summary>
        /// Retrieve the retrieval id for the given book, chapter, verse.
        /// </summary>
        /// <param name="book">The Book of the Bible.</param>
        /// <param name="chapter">The Chapter of the Bible.</param>
        /// <param name="verse">The Verse of the Bible.</param>
        /// <returns>The Bible retrieval id. Returns -1 if the triple did not represent a valid value.</returns>
        public static int GetVerseID(int book, int chapter, int verse)
        {
            // Coerces all three parts, so values out of range are clamped rather than rejected.
            // For example, (43, 3, 999) becomes 43003036, because John 3 has 36 verses.
            return GetVerseID(book, chapter, verse, true, true, true);
        }

        /// <summary>
        /// Retrieve the retrieval id for the given book, chapter, verse.
        /// </summary>
        /// <param name="book">The Book of the Bible.</param>
        /// <param name="chapter">The Chapter of the Bible.</param>
        /// <param name="verse">The Verse of the Bible.</param>
        /// <returns>The Bible retrieval id. Returns -1 if the triple did not represent a valid value.</returns>
        public static int GetVerseID(int book, int chapter, int verse, bool coerceBook, bool coerceChapter, bool coerceVerse)
        {
            // Only upper limits are checked; zero or negative parts go straight into the packed
            // result. When a coerce flag is false, a part over its limit makes the method return
            // -1 instead of clamping it.
            if (book > Pericope.MAX_BOOK)
            {
                if (coerceBook)
                {
                    // With coercion, a book above 66 becomes Revelation.
                    book = Pericope.MAX_BOOK;
                }
                else
                {
                    // -1 tells the caller that the triple cannot be stored; AddRange then skips
                    // the value.
                    return -1;
                }
            }

            // Chapters 0 and 1 skip the lookup. For a larger chapter, the book must be 1–66,
            // because GetChaptersInBook indexes bookChapterCount[book - 1]. A book above 66 has
            // already been clamped or rejected above.
            if (chapter > MIN_MAX_CHAPTER)
            {
                var maxChapter = GetChaptersInBook(book);

                if (chapter > maxChapter)
                {
                    if (coerceChapter)
                    {
                        chapter = maxChapter;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }

            // The verse check uses the chapter after any clamping above. For example, (19, 151,
            // 999) first clamps the chapter to 150 and then the verse to Psalm 150's 6, giving
            // 19150006.
            if (verse > MIN_MAX_VERSE)
            {
                var maxVerse = GetVersesInChapter(book, chapter);

                if (verse > maxVerse)
                {
                    if (coerceVerse)
                    {
                        verse = maxVerse;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }

            // Packs the parts: 43 * 1000000 + 3 * 1000 + 16 = 43003016. Chapter and verse counts
            // in the tables both stay below 1000, so the decimal fields never overlap.
            return book * 1000000 + chapter * 1000 + verse;
        }

        /// <summary>
        /// Retrieve the number of verses in a chapter for a given book.
        /// </summary>      
        /// <param name="book">The Book of the Bible.</param>
        /// <param name="chapter">The Chapter of the Bible.</param>
        /// <returns>The number of verses in that chapter in that book of the Bible.</returns>
        public static int GetVersesInChapter(int book, int chapter)
        {
            // Builds the dictionary key by asking for verse 0, which skips the verse lookup and so
            // does not call back into this method. For example, (43, 3) gives key 43003000 and
            // returns 36. A chapter above the book's count is first clamped to the book's last
            // chapter.
            int id = GetVerseID(book, chapter, 0);
            // The indexer throws KeyNotFoundException for a key that was never added, such as
            // chapter 0 (key 43000000).
            return chapterVerseCount[id];
        }

        /// <summary>
        /// Retrieve the number of chapters in a book of the Bible.
        /// </summary>      
        /// <param name="book">The Book of the Bible represented by an enumeration.</param>
        /// <returns>The number of chapters in the book.</returns>
        public static int GetChaptersInBook(int book)
        {
            // Plain array lookup: 19 gives 150. The book must be 1–66; any other value falls
            // outside the array and throws IndexOutOfRangeException.
            return Pericope.bookChapterCount[book - 1];
        }

        /// <summary>
        /// Get the display name of the Bible Book by its id.
        /// </summary>      
        /// <param name="bookNumber">The Book of the Bible.</param>
        /// <returns>The name of the Book.</returns>
        public static string GetBookName(int bookNumber)
        {
            // Unlike GetChaptersInBook, this checks the bounds, so any int is accepted and a book
            // out of range gives an empty string.
            if (bookNumber > 0 && bookNumber <= Pericope.MAX_BOOK)
            {
                return Pericope.bookNames[bookNumber - 1];
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// The count of verses in the Book.
        /// </summary>
        /// <param name="bookNumber">The Book of the Bible.</param>
        /// <returns>The count of verses in the Book..</returns>
        public static int GetVersesInBook(int bookNumber)
        {
            // Adds up the per-chapter counts from the dictionary. Jude (65) has one chapter of 25
            // verses, so it gives 25; Ruth (8) gives 22 + 23 + 18 + 22 = 85.
            var chapterCount = GetChaptersInBook(bookNumber);
            var cumulativeVerseCount = 0;

            for (var chapterIndex = 0; chapterIndex < chapterCount; chapterIndex++)
            {
                // Chapters are numbered from 1, hence chapterIndex + 1.
                cumulativeVerseCount += Pericope.GetVersesInChapter(bookNumber, chapterIndex + 1);
            }

            return cumulativeVerseCount;
        }

        /// <summary>
        /// Find the first book name in the given text.
        /// </summary>
        /// <param name="text">The text to search</param>
        /// <param name="book">The book property (as an int).</param>
        /// <param name="abbreviation">The book abbreviation that was found.</param>
        /// <returns>The index of the abbreviation in the text. -1 if not found.</returns>        
        public static int FindBookName(string text, out int book, out string abbreviation)
        {
            // Searches the whole text, starting at index 0.
            return FindBookName(text, 0, out book, out abbreviation);
        }

        /// <summary>
        /// Find the first book name in the given text.
        /// </summary>
        /// <param name="text">The text to search</param>
        /// <param name="startIndex">The index postion to start searching.</param>
        /// <param name="book">The book property (as an int).</param>
        /// <param name="abbreviation">The book abbreviation that was found.</param>
        /// <returns>The index of the abbreviation in the text. -1 if not found.</returns>
        public static int FindBookName(string text, int startIndex, out int book, out string abbreviation)
        {
            // Searches for every abbreviation of every book with a space added at the end,
            // ignoring case, and keeps the match with the smallest index. A name at the very end
            // of the text, with nothing after it, is therefore not found, and neither is
            // "John3:16". When nothing matches, or the arguments are out of range, book stays -1
            // and abbreviation stays empty.
            book = -1;
            abbreviation = "";

            // Validation.
            if (text == null || startIndex < 0 || startIndex >= text.Length)
            {
                // A null text, a negative start, or a start at or beyond the end returns -1
                // without searching. GetPericopes's loop therefore ends once its index reaches the
                // length of the text.
                return -1;
            }

            // Find the first book abbreviation.
            string testAbbreviation;
            int testIndex;

            // Default minimum value.
            var currentIndex = -1;

            // Go through all books.
            for (var bookIndex = 0; bookIndex < bookAbbreviations.Length; bookIndex++)
            {
                // Go through each abbreviation in the book.
                foreach (var abbreviationEntry in bookAbbreviations[bookIndex])
                {
                    testAbbreviation = abbreviationEntry;
                    // The added space marks the end of a word, so "job" inside "jobs " does not
                    // match. It also separates the book name from the reference that follows.
                    testAbbreviation += " ";

                    // Search for index position of the test abbreviation with a space at the end.
                    testIndex = text.IndexOf(testAbbreviation, startIndex, StringComparison.InvariantCultureIgnoreCase);
                    // A match that starts inside a longer word is skipped, so "ex " inside
                    // "complex " is not taken as a book name.
                    while (testIndex > 0 && char.IsLetter(text[testIndex - 1]))
                    {
                        // Searches again from the next position. The loop stops at the first match
                        // that starts the text or follows a non-letter, or at -1 when no more
                        // matches remain. Digits and punctuation before a match are allowed, so
                        // "(John 3:16)" still matches.
                        testIndex = text.IndexOf(testAbbreviation, testIndex + 1, StringComparison.InvariantCultureIgnoreCase);
                    }
                    // A book with no acceptable match leaves the current best match unchanged.
                    if (testIndex >= 0)
                    {
                        // Closer to the start, or first found abbreviation.
                        if (currentIndex == -1 || testIndex < currentIndex)
                        {
                            // Only a strictly smaller index replaces the current best match, so
                            // when two books match at the same position the earlier book in the
                            // table keeps it. "jon " matches Jonah before John, "ez " Ezra before
                            // Ezekiel, and "ha " Habakkuk before Haggai. For "1 John 2:1", "1 john
                            // " at index 0 beats "john " at index 2.
                            currentIndex = testIndex;
                            // The saved abbreviation includes the added space, so Parse can step
                            // past the name and the space using one length.
                            abbreviation = testAbbreviation;
                            // bookIndex counts from 0, so the book number is one higher.
                            book = bookIndex + 1;
                        }
                    }
                }
            }

            // Return the index of the closest abbreviation.
            return currentIndex;

        }

        /// <summary>
        /// Get all book pericopes within the given text.
        /// </summary>
        /// <param name="text">The text to search and possibly alter.</param>
        /// <param name="removePericopesFromText">True if the text should be stripped of all pericopes found.</param>
        /// <returns>A collection of Pericope classes.</returns>
        public static PericopeCollection GetPericopes(ref string text, bool removePericopesFromText)
        {
            // Finds each book name from the current index, parses the text from there, and keeps
            // every valid result in the order found. With removePericopesFromText, each matched
            // passage is cut out of text, and the caller sees the change through ref. For "Read
            // John 3:16 today" the result holds John 3:16 and text becomes "Read  today". The loop
            // ends when FindBookName returns -1.
            var collection = new PericopeCollection();
            Pericope parsedPericope;
            string input;
            // Start position for the next search; it moves forward after each match so the same
            // position is not parsed again.
            int index = 0;

            int book;
            string abbreviation;
            // FindBookName returns the absolute position of the next name at or after index, so
            // the Substring below starts at the name itself.
            while ((index = FindBookName(text, index, out book, out abbreviation)) >= 0)
            {
                input = text.Substring(index);
                // Parse receives text that starts at the name, so its own search matches at index
                // 0 and its parsedPassage starts there too. Book-only names are not expanded here.
                // A short abbreviation that matches an ordinary word, such as "is " for Isaiah in
                // "this is fine", produces no ranges and is dropped.
                parsedPericope = Pericope.Parse(input, false, true);

                if (parsedPericope.IsValid)
                {
                    // Invalid results are not collected and leave the text unchanged.
                    collection.Add(parsedPericope);
                }

                if (removePericopesFromText && parsedPericope.IsValid)
                {
                    // Removes parsedPassage.Length characters starting at index, the same span
                    // that Parse measured from the start of the name. The text after it moves left
                    // to take its place.
                    text = text.Remove(index, parsedPericope.parsedPassage.Length);
                }

                // After a removal, text[index] is the first character that followed the passage,
                // and this increment moves the search one character past it. Without a removal,
                // the increment moves just past the first character of the name.
                index++;
            }

            // Return the collection of Pericopes.
            return collection;
        }

        /// <summary>
        /// Determine whether the string is one of the book name abbreviations.
        /// The string cannot contain a preceeding space.
        /// </summary>
        /// <param name="word">The given string to look for a match.</param>
        /// <returns>True if the string is a book name abbreviation.</returns>
        public static bool IsBookName(string word)
        {
            // Need a comparison of the books.
            foreach (var abbreviationList in bookAbbreviations)
            {
                // Compares exactly and with case, against tables that hold only lower-case
                // entries. "john" and "1 jn" match, but "John" does not. A leading or trailing
                // space also prevents a match, because the entries have none.
                for (var index = 0; index < abbreviationList.Length; index++)
                {
                    // word must not be null, because Equals is called on it. Inner spacing must
                    // also match exactly: "1 sam" matches, "1  sam" does not.
                    if (word.Equals(abbreviationList[index]))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Find a book name fragment within a string.
        /// </summary>
        /// <param name="word">The string to compare to the collection of book name fragments to.</param>
        /// <returns>True if the book name is within the fragments list.</returns>
        public static bool IsBookNameFragment(string word)
        {
            // Same exact lower-case comparison, against bookNameFragments. That list holds the
            // leading parts of multi-word names, such as "1", "ii" or "song of". "song of"
            // matches, but "song of songs" does not.
            for (var index = 0; index < bookNameFragments.Length; index++)
            {
                // word must not be null here either, since Equals is called on it.
                if (word.Equals(bookNameFragments[index]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Decrement a verse by 1, factoring in chapter and book boundaries.
        /// </summary>
        /// <param name="verseID"></param>
        /// <returns></returns>
        public static int DecrementVerse(int verseID)
        {
            // Steps back one verse across chapter and book boundaries. 43004001 becomes 43003036,
            // and 2001001 becomes Genesis 50:26 (1050026). Stepping back from Genesis 1:1 returns
            // 0.
            int book = GetBook(verseID);
            int chapter = GetChapter(verseID);
            int verse = GetVerse(verseID);

            verse--;

            // Verse 0 means moving to the last verse of the previous chapter. That verse is looked
            // up after the chapter, and possibly the book, has been moved back.
            if (verse < 1)
            {
                chapter--;

                if (chapter < 1)
                {
                    book--;
                    if (book < 1)
                    {
                        // 0 signals a step before Genesis 1:1; it is not a usable id.
                        return 0;
                    }

                    // Crossing into the previous book lands on that book's last chapter, for
                    // example from Exodus 1:1 to Genesis chapter 50.
                    chapter = Pericope.GetChaptersInBook(book);
                }

                verse = GetVersesInChapter(book, chapter);
            }

            // Goes through the coercing overload, so an input whose parts exceed the tables comes
            // back clamped.
            return GetVerseID(book, chapter, verse);
        }

        /// <summary>
        /// Increment a verse by 1, factoring in chapter and book boundaries
        /// </summary>
        /// <param name="verseID"></param>
        /// <returns></returns>
        public static int IncrementVerse(int verseID)
        {
            // Steps forward one verse, moving into the next chapter or book when needed. 43003036
            // becomes 43004001, 1050026 becomes 2001001, and Revelation 22:21 (66022021) returns
            // 0.
            int book = GetBook(verseID);
            int chapter = GetChapter(verseID);
            int verse = GetVerse(verseID);

            verse++;

            // verse is greater than 1 unless the input had verse 0. In that case verse 1 is
            // returned without looking up a count.
            if (verse > 1)
            {
                int verseCount = GetVersesInChapter(book, chapter);

                // Past the chapter's last verse, continue at verse 1 of the next chapter. Past the
                // book's last chapter, continue at chapter 1 of the next book.
                if (verse > verseCount)
                {
                    verse = 1;
                    chapter++;

                    int chapterCount = GetChaptersInBook(book);

                    if (chapter > chapterCount)
                    {
                        chapter = 1;
                        book++;

                        if (book > MAX_BOOK)
                        {
                            // 0 signals a step past Revelation 22:21.
                            return 0;
                        }
                    }
                }
            }

            return GetVerseID(book, chapter, verse);
        }
        #endregion

        #region Private Static Methods
        /// <summary>
        /// Initialize the maximum verse counts for each book chapter in the Bible.
        /// </summary>
        private static void PopulateChapterVerseCount()
        {
            // Genesis
            Pericope.chapterVerseCount.Add(1001000, 31);
            // Each key is GetVerseID(book, chapter, 0), that is book * 1000000 + chapter * 1000,
            // so this entry is Genesis chapter 2 with 25 verses. Every value must stay below 1000
            // to fit the verse field of an id.
            Pericope.chapterVerseCount.Add(1002000, 25);
            Pericope.chapterVerseCount.Add(1003000, 24);
            Pericope.chapterVerseCount.Add(1004000, 26);
            Pericope.chapterVerseCount.Add(1005000, 32);
            Pericope.chapterVerseCount.Add(1006000, 22);
            Pericope.chapterVerseCount.Add(1007000, 24);
            Pericope.chapterVerseCount.Add(1008000, 22);
            Pericope.chapterVerseCount.Add(1009000, 29);
            Pericope.chapterVerseCount.Add(1010000, 32);
            Pericope.chapterVerseCount.Add(1011000, 32);
            Pericope.chapterVerseCount.Add(1012000, 20);
            Pericope.chapterVerseCount.Add(1013000, 18);
            Pericope.chapterVerseCount.Add(1014000, 24);
            Pericope.chapterVerseCount.Add(1015000, 21);
            Pericope.chapterVerseCount.Add(1016000, 16);
            Pericope.chapterVerseCount.Add(1017000, 27);
            Pericope.chapterVerseCount.Add(1018000, 33);
            Pericope.chapterVerseCount.Add(1019000, 38);
            Pericope.chapterVerseCount.Add(1020000, 18);
            Pericope.chapterVerseCount.Add(1021000, 34);
            Pericope.chapterVerseCount.Add(1022000, 24);
            Pericope.chapterVerseCount.Add(1023000, 20);
            Pericope.chapterVerseCount.Add(1024000, 67);
            Pericope.chapterVerseCount.Add(1025000, 34);
            Pericope.chapterVerseCount.Add(1026000, 35);
            Pericope.chapterVerseCount.Add(1027000, 46);
            Pericope.chapterVerseCount.Add(1028000, 22);
            Pericope.chapterVerseCount.Add(1029000, 35);
            Pericope.chapterVerseCount.Add(1030000, 43);
            Pericope.chapterVerseCount.Add(1031000, 55);
            Pericope.chapterVerseCount.Add(1032000, 32);
            Pericope.chapterVerseCount.Add(1033000, 20);
            Pericope.chapterVerseCount.Add(1034000, 31);
            Pericope.chapterVerseCount.Add(1035000, 29);
            Pericope.chapterVerseCount.Add(1036000, 43);
            Pericope.chapterVerseCount.Add(1037000, 36);
            Pericope.chapterVerseCount.Add(1038000, 30);
            Pericope.chapterVerseCount.Add(1039000, 23);
            Pericope.chapterVerseCount.Add(1040000, 23);
            Pericope.chapterVerseCount.Add(1041000, 57);
            Pericope.chapterVerseCount.Add(1042000, 38);
            Pericope.chapterVerseCount.Add(1043000, 34);
            Pericope.chapterVerseCount.Add(1044000, 34);
            Pericope.chapterVerseCount.Add(1045000, 28);
            Pericope.chapterVerseCount.Add(1046000, 34);
            Pericope.chapterVerseCount.Add(1047000, 31);
            Pericope.chapterVerseCount.Add(1048000, 22);
            Pericope.chapterVerseCount.Add(1049000, 33);
            Pericope.chapterVerseCount.Add(1050000, 26);

            // Exodus
            Pericope.chapterVerseCount.Add(2001000, 22);
            Pericope.chapterVerseCount.Add(2002000, 25);
            Pericope.chapterVerseCount.Add(2003000, 22);
            Pericope.chapterVerseCount.Add(2004000, 31);
            Pericope.chapterVerseCount.Add(2005000, 23);
            Pericope.chapterVerseCount.Add(2006000, 30);
            Pericope.chapterVerseCount.Add(2007000, 25);
            Pericope.chapterVerseCount.Add(2008000, 32);
            Pericope.chapterVerseCount.Add(2009000, 35);
            Pericope.chapterVerseCount.Add(2010000, 29);
            Pericope.chapterVerseCount.Add(2011000, 10);
            Pericope.chapterVerseCount.Add(2012000, 51);
            Pericope.chapterVerseCount.Add(2013000, 22);
            Pericope.chapterVerseCount.Add(2014000, 31);
            Pericope.chapterVerseCount.Add(2015000, 27);
            Pericope.chapterVerseCount.Add(2016000, 36);
            Pericope.chapterVerseCount.Add(2017000, 16);
            Pericope.chapterVerseCount.Add(2018000, 27);
            Pericope.chapterVerseCount.Add(2019000, 25);
            Pericope.chapterVerseCount.Add(2020000, 26);
            Pericope.chapterVerseCount.Add(2021000, 36);
            Pericope.chapterVerseCount.Add(2022000, 31);
            Pericope.chapterVerseCount.Add(2023000, 33);
            Pericope.chapterVerseCount.Add(2024000, 18);
            Pericope.chapterVerseCount.Add(2025000, 40);
            Pericope.chapterVerseCount.Add(2026000, 37);
            Pericope.chapterVerseCount.Add(2027000, 21);
            Pericope.chapterVerseCount.Add(2028000, 43);
            Pericope.chapterVerseCount.Add(2029000, 46);
            Pericope.chapterVerseCount.Add(2030000, 38);
            Pericope.chapterVerseCount.Add(2031000, 18);
            Pericope.chapterVerseCount.Add(2032000, 35);
            Pericope.chapterVerseCount.Add(2033000, 23);
            Pericope.chapterVerseCount.Add(2034000, 35);
            Pericope.chapterVerseCount.Add(2035000, 35);
            Pericope.chapterVerseCount.Add(2036000, 38);
            Pericope.chapterVerseCount.Add(2037000, 29);
            Pericope.chapterVerseCount.Add(2038000, 31);
            Pericope.chapterVerseCount.Add(2039000, 43);
            Pericope.chapterVerseCount.Add(2040000, 38);

            // Leviticus
            Pericope.chapterVerseCount.Add(3001000, 17);
            Pericope.chapterVerseCount.Add(3002000, 16);
            Pericope.chapterVerseCount.Add(3003000, 17);
            Pericope.chapterVerseCount.Add(3004000, 35);
            Pericope.chapterVerseCount.Add(3005000, 19);
            Pericope.chapterVerseCount.Add(3006000, 30);
            Pericope.chapterVerseCount.Add(3007000, 38);
            Pericope.chapterVerseCount.Add(3008000, 36);
            Pericope.chapterVerseCount.Add(3009000, 24);
            Pericope.chapterVerseCount.Add(3010000, 20);
            Pericope.chapterVerseCount.Add(3011000, 47);
            Pericope.chapterVerseCount.Add(3012000, 8);
            Pericope.chapterVerseCount.Add(3013000, 59);
            Pericope.chapterVerseCount.Add(3014000, 57);
            Pericope.chapterVerseCount.Add(3015000, 33);
            Pericope.chapterVerseCount.Add(3016000, 34);
            Pericope.chapterVerseCount.Add(3017000, 16);
            Pericope.chapterVerseCount.Add(3018000, 30);
            Pericope.chapterVerseCount.Add(3019000, 37);
            Pericope.chapterVerseCount.Add(3020000, 27);
            Pericope.chapterVerseCount.Add(3021000, 24);
            Pericope.chapterVerseCount.Add(3022000, 33);
            Pericope.chapterVerseCount.Add(3023000, 44);
            Pericope.chapterVerseCount.Add(3024000, 23);
            Pericope.chapterVerseCount.Add(3025000, 55);
            Pericope.chapterVerseCount.Add(3026000, 46);
            Pericope.chapterVerseCount.Add(3027000, 34);

            // Numbers
            Pericope.chapterVerseCount.Add(4001000, 54);
            Pericope.chapterVerseCount.Add(4002000, 34);
            Pericope.chapterVerseCount.Add(4003000, 51);
            Pericope.chapterVerseCount.Add(4004000, 49);
            Pericope.chapterVerseCount.Add(4005000, 31);
            Pericope.chapterVerseCount.Add(4006000, 27);
            Pericope.chapterVerseCount.Add(4007000, 89);
            Pericope.chapterVerseCount.Add(4008000, 26);
            Pericope.chapterVerseCount.Add(4009000, 23);
            Pericope.chapterVerseCount.Add(4010000, 36);
            Pericope.chapterVerseCount.Add(4011000, 35);
            Pericope.chapterVerseCount.Add(4012000, 16);
            Pericope.chapterVerseCount.Add(4013000, 33);
            Pericope.chapterVerseCount.Add(4014000, 45);
            Pericope.chapterVerseCount.Add(4015000, 41);
            Pericope.chapterVerseCount.Add(4016000, 50);
            Pericope.chapterVerseCount.Add(4017000, 13);
            Pericope.chapterVerseCount.Add(4018000, 32);
            Pericope.chapterVerseCount.Add(4019000, 22);
            Pericope.chapterVerseCount.Add(4020000, 29);
            Pericope.chapterVerseCount.Add(4021000, 35);
            Pericope.chapterVerseCount.Add(4022000, 41);
            Pericope.chapterVerseCount.Add(4023000, 30);
            Pericope.chapterVerseCount.Add(4024000, 25);
            Pericope.chapterVerseCount.Add(4025000, 18);
            Pericope.chapterVerseCount.Add(4026000, 65);
            Pericope.chapterVerseCount.Add(4027000, 23);
            Pericope.chapterVerseCount.Add(4028000, 31);
            Pericope.chapterVerseCount.Add(4029000, 40);
            Pericope.chapterVerseCount.Add(4030000, 16);
            Pericope.chapterVerseCount.Add(4031000, 54);
            Pericope.chapterVerseCount.Add(4032000, 42);
            Pericope.chapterVerseCount.Add(4033000, 56);
            Pericope.chapterVerseCount.Add(4034000, 29);
            Pericope.chapterVerseCount.Add(4035000, 34);
            Pericope.chapterVerseCount.Add(4036000, 13);

            // Deuteronomy
            Pericope.chapterVerseCount.Add(5001000, 46);
            Pericope.chapterVerseCount.Add(5002000, 37);
            Pericope.chapterVerseCount.Add(5003000, 29);
            Pericope.chapterVerseCount.Add(5004000, 49);
            Pericope.chapterVerseCount.Add(5005000, 33);
            Pericope.chapterVerseCount.Add(5006000, 25);
            Pericope.chapterVerseCount.Add(5007000, 26);
            Pericope.chapterVerseCount.Add(5008000, 20);
            Pericope.chapterVerseCount.Add(5009000, 29);
            Pericope.chapterVerseCount.Add(5010000, 22);
            Pericope.chapterVerseCount.Add(5011000, 32);
            Pericope.chapterVerseCount.Add(5012000, 32);
            Pericope.chapterVerseCount.Add(5013000, 18);
            Pericope.chapterVerseCount.Add(5014000, 29);
            Pericope.chapterVerseCount.Add(5015000, 23);
            Pericope.chapterVerseCount.Add(5016000, 22);
            Pericope.chapterVerseCount.Add(5017000, 20);
            Pericope.chapterVerseCount.Add(5018000, 22);
            Pericope.chapterVerseCount.Add(5019000, 21);
            Pericope.chapterVerseCount.Add(5020000, 20);
            Pericope.chapterVerseCount.Add(5021000, 23);
            Pericope.chapterVerseCount.Add(5022000, 30);
            Pericope.chapterVerseCount.Add(5023000, 25);
            Pericope.chapterVerseCount.Add(5024000, 22);
            Pericope.chapterVerseCount.Add(5025000, 19);
            Pericope.chapterVerseCount.Add(5026000, 19);
            Pericope.chapterVerseCount.Add(5027000, 26);
            Pericope.chapterVerseCount.Add(5028000, 68);
            Pericope.chapterVerseCount.Add(5029000, 29);
            Pericope.chapterVerseCount.Add(5030000, 20);
            Pericope.chapterVerseCount.Add(5031000, 30);
            Pericope.chapterVerseCount.Add(5032000, 52);
            Pericope.chapterVerseCount.Add(5033000, 29);
            Pericope.chapterVerseCount.Add(5034000, 12);

            // Joshua
            Pericope.chapterVerseCount.Add(6001000, 18);
            Pericope.chapterVerseCount.Add(6002000, 24);
            Pericope.chapterVerseCount.Add(6003000, 17);
            Pericope.chapterVerseCount.Add(6004000, 24);
            Pericope.chapterVerseCount.Add(6005000, 15);
            Pericope.chapterVerseCount.Add(6006000, 27);
            Pericope.chapterVerseCount.Add(6007000, 26);
            Pericope.chapterVerseCount.Add(6008000, 35);
            Pericope.chapterVerseCount.Add(6009000, 27);
            Pericope.chapterVerseCount.Add(6010000, 43);
            Pericope.chapterVerseCount.Add(6011000, 23);
            Pericope.chapterVerseCount.Add(6012000, 24);
            Pericope.chapterVerseCount.Add(6013000, 33);
            Pericope.chapterVerseCount.Add(6014000, 15);
            Pericope.chapterVerseCount.Add(6015000, 63);
            Pericope.chapterVerseCount.Add(6016000, 10);
            Pericope.chapterVerseCount.Add(6017000, 18);
            Pericope.chapterVerseCount.Add(6018000, 28);
            Pericope.chapterVerseCount.Add(6019000, 51);
            Pericope.chapterVerseCount.Add(6020000, 9);
            Pericope.chapterVerseCount.Add(6021000, 45);
            Pericope.chapterVerseCount.Add(6022000, 34);
            Pericope.chapterVerseCount.Add(6023000, 16);
            Pericope.chapterVerseCount.Add(6024000, 33);

            // Judges
            Pericope.chapterVerseCount.Add(7001000, 36);
            Pericope.chapterVerseCount.Add(7002000, 23);
            Pericope.chapterVerseCount.Add(7003000, 31);
            Pericope.chapterVerseCount.Add(7004000, 24);
            Pericope.chapterVerseCount.Add(7005000, 31);
            Pericope.chapterVerseCount.Add(7006000, 40);
            Pericope.chapterVerseCount.Add(7007000, 25);
            Pericope.chapterVerseCount.Add(7008000, 35);
            Pericope.chapterVerseCount.Add(7009000, 57);
            Pericope.chapterVerseCount.Add(7010000, 18);
            Pericope.chapterVerseCount.Add(7011000, 40);
            Pericope.chapterVerseCount.Add(7012000, 15);
            Pericope.chapterVerseCount.Add(7013000, 25);
            Pericope.chapterVerseCount.Add(7014000, 20);
            Pericope.chapterVerseCount.Add(7015000, 20);
            Pericope.chapterVerseCount.Add(7016000, 31);
            Pericope.chapterVerseCount.Add(7017000, 13);
            Pericope.chapterVerseCount.Add(7018000, 31);
            Pericope.chapterVerseCount.Add(7019000, 30);
            Pericope.chapterVerseCount.Add(7020000, 48);
            Pericope.chapterVerseCount.Add(7021000, 25);

            // RUTH
            Pericope.chapterVerseCount.Add(8001000, 22);
            Pericope.chapterVerseCount.Add(8002000, 23);
            Pericope.chapterVerseCount.Add(8003000, 18);
            Pericope.chapterVerseCount.Add(8004000, 22);

            // 1 Samuel
            Pericope.chapterVerseCount.Add(9001000, 28);
            Pericope.chapterVerseCount.Add(9002000, 36);
            Pericope.chapterVerseCount.Add(9003000, 21);
            Pericope.chapterVerseCount.Add(9004000, 22);
            Pericope.chapterVerseCount.Add(9005000, 12);
            Pericope.chapterVerseCount.Add(9006000, 21);
            Pericope.chapterVerseCount.Add(9007000, 17);
            Pericope.chapterVerseCount.Add(9008000, 22);
            Pericope.chapterVerseCount.Add(9009000, 27);
            Pericope.chapterVerseCount.Add(9010000, 27);
            Pericope.chapterVerseCount.Add(9011000, 15);
            Pericope.chapterVerseCount.Add(9012000, 25);
            Pericope.chapterVerseCount.Add(9013000, 23);
            Pericope.chapterVerseCount.Add(9014000, 52);
            Pericope.chapterVerseCount.Add(9015000, 35);
            Pericope.chapterVerseCount.Add(9016000, 23);
            Pericope.chapterVerseCount.Add(9017000, 58);
            Pericope.chapterVerseCount.Add(9018000, 30);
            Pericope.chapterVerseCount.Add(9019000, 24);
            Pericope.chapterVerseCount.Add(9020000, 42);
            Pericope.chapterVerseCount.Add(9021000, 15);
            Pericope.chapterVerseCount.Add(9022000, 23);
            Pericope.chapterVerseCount.Add(9023000, 29);
            Pericope.chapterVerseCount.Add(9024000, 22);
            Pericope.chapterVerseCount.Add(9025000, 44);
            Pericope.chapterVerseCount.Add(9026000, 25);
            Pericope.chapterVerseCount.Add(9027000, 12);
            Pericope.chapterVerseCount.Add(9028000, 25);
            Pericope.chapterVerseCount.Add(9029000, 11);
            Pericope.chapterVerseCount.Add(9030000, 31);
            Pericope.chapterVerseCount.Add(9031000, 13);

            // 2 Samuel
            Pericope.chapterVerseCount.Add(10001000, 27);
            Pericope.chapterVerseCount.Add(10002000, 32);
            Pericope.chapterVerseCount.Add(10003000, 39);
            Pericope.chapterVerseCount.Add(10004000, 12);
            Pericope.chapterVerseCount.Add(10005000, 25);
            Pericope.chapterVerseCount.Add(10006000, 23);
            Pericope.chapterVerseCount.Add(10007000, 29);
            Pericope.chapterVerseCount.Add(10008000, 18);
            Pericope.chapterVerseCount.Add(10009000, 13);
            Pericope.chapterVerseCount.Add(10010000, 19);
            Pericope.chapterVerseCount.Add(10011000, 27);
            Pericope.chapterVerseCount.Add(10012000, 31);
            Pericope.chapterVerseCount.Add(10013000, 39);
            Pericope.chapterVerseCount.Add(10014000, 33);
            Pericope.chapterVerseCount.Add(10015000, 37);
            Pericope.chapterVerseCount.Add(10016000, 23);
            Pericope.chapterVerseCount.Add(10017000, 29);
            Pericope.chapterVerseCount.Add(10018000, 33);
            Pericope.chapterVerseCount.Add(10019000, 43);
            Pericope.chapterVerseCount.Add(10020000, 26);
            Pericope.chapterVerseCount.Add(10021000, 22);
            Pericope.chapterVerseCount.Add(10022000, 51);
            Pericope.chapterVerseCount.Add(10023000, 39);
            Pericope.chapterVerseCount.Add(10024000, 25);

            // 1 Kings
            Pericope.chapterVerseCount.Add(11001000, 53);
            Pericope.chapterVerseCount.Add(11002000, 46);
            Pericope.chapterVerseCount.Add(11003000, 28);
            Pericope.chapterVerseCount.Add(11004000, 34);
            Pericope.chapterVerseCount.Add(11005000, 18);
            Pericope.chapterVerseCount.Add(11006000, 38);
            Pericope.chapterVerseCount.Add(11007000, 51);
            Pericope.chapterVerseCount.Add(11008000, 66);
            Pericope.chapterVerseCount.Add(11009000, 28);
            Pericope.chapterVerseCount.Add(11010000, 29);
            Pericope.chapterVerseCount.Add(11011000, 43);
            Pericope.chapterVerseCount.Add(11012000, 33);
            Pericope.chapterVerseCount.Add(11013000, 34);
            Pericope.chapterVerseCount.Add(11014000, 31);
            Pericope.chapterVerseCount.Add(11015000, 34);
            Pericope.chapterVerseCount.Add(11016000, 34);
            Pericope.chapterVerseCount.Add(11017000, 24);
            Pericope.chapterVerseCount.Add(11018000, 46);
            Pericope.chapterVerseCount.Add(11019000, 21);
            Pericope.chapterVerseCount.Add(11020000, 43);
            Pericope.chapterVerseCount.Add(11021000, 29);
            Pericope.chapterVerseCount.Add(11022000, 53);

            // 2 Kings
            Pericope.chapterVerseCount.Add(12001000, 18);
            Pericope.chapterVerseCount.Add(12002000, 25);
            Pericope.chapterVerseCount.Add(12003000, 27);
            Pericope.chapterVerseCount.Add(12004000, 44);
            Pericope.chapterVerseCount.Add(12005000, 27);
            Pericope.chapterVerseCount.Add(12006000, 33);
            Pericope.chapterVerseCount.Add(12007000, 20);
            Pericope.chapterVerseCount.Add(12008000, 29);
            Pericope.chapterVerseCount.Add(12009000, 37);
            Pericope.chapterVerseCount.Add(12010000, 36);
            Pericope.chapterVerseCount.Add(12011000, 21);
            Pericope.chapterVerseCount.Add(12012000, 21);
            Pericope.chapterVerseCount.Add(12013000, 25);
            Pericope.chapterVerseCount.Add(12014000, 29);
            Pericope.chapterVerseCount.Add(12015000, 38);
            Pericope.chapterVerseCount.Add(12016000, 20);
            Pericope.chapterVerseCount.Add(12017000, 41);
            Pericope.chapterVerseCount.Add(12018000, 37);
            Pericope.chapterVerseCount.Add(12019000, 37);
            Pericope.chapterVerseCount.Add(12020000, 21);
            Pericope.chapterVerseCount.Add(12021000, 26);
            Pericope.chapterVerseCount.Add(12022000, 20);
            Pericope.chapterVerseCount.Add(12023000, 37);
            Pericope.chapterVerseCount.Add(12024000, 20);
            Pericope.chapterVerseCount.Add(12025000, 30);

            // 1 Chronicles
            Pericope.chapterVerseCount.Add(13001000, 54);
            Pericope.chapterVerseCount.Add(13002000, 55);
            Pericope.chapterVerseCount.Add(13003000, 24);
            Pericope.chapterVerseCount.Add(13004000, 43);
            Pericope.chapterVerseCount.Add(13005000, 26);
            Pericope.chapterVerseCount.Add(13006000, 81);
            Pericope.chapterVerseCount.Add(13007000, 40);
            Pericope.chapterVerseCount.Add(13008000, 40);
            Pericope.chapterVerseCount.Add(13009000, 44);
            Pericope.chapterVerseCount.Add(13010000, 14);
            Pericope.chapterVerseCount.Add(13011000, 47);
            Pericope.chapterVerseCount.Add(13012000, 40);
            Pericope.chapterVerseCount.Add(13013000, 14);
            Pericope.chapterVerseCount.Add(13014000, 17);
            Pericope.chapterVerseCount.Add(13015000, 29);
            Pericope.chapterVerseCount.Add(13016000, 43);
            Pericope.chapterVerseCount.Add(13017000, 27);
            Pericope.chapterVerseCount.Add(13018000, 17);
            Pericope.chapterVerseCount.Add(13019000, 19);
            Pericope.chapterVerseCount.Add(13020000, 8);
            Pericope.chapterVerseCount.Add(13021000, 30);
            Pericope.chapterVerseCount.Add(13022000, 19);
            Pericope.chapterVerseCount.Add(13023000, 32);
            Pericope.chapterVerseCount.Add(13024000, 31);
            Pericope.chapterVerseCount.Add(13025000, 31);
            Pericope.chapterVerseCount.Add(13026000, 32);
            Pericope.chapterVerseCount.Add(13027000, 34);
            Pericope.chapterVerseCount.Add(13028000, 21);
            Pericope.chapterVerseCount.Add(13029000, 30);

            // 2 Chronicles
            Pericope.chapterVerseCount.Add(14001000, 17);
            Pericope.chapterVerseCount.Add(14002000, 18);
            Pericope.chapterVerseCount.Add(14003000, 17);
            Pericope.chapterVerseCount.Add(14004000, 22);
            Pericope.chapterVerseCount.Add(14005000, 14);
            Pericope.chapterVerseCount.Add(14006000, 42);
            Pericope.chapterVerseCount.Add(14007000, 22);
            Pericope.chapterVerseCount.Add(14008000, 18);
            Pericope.chapterVerseCount.Add(14009000, 31);
            Pericope.chapterVerseCount.Add(14010000, 19);
            Pericope.chapterVerseCount.Add(14011000, 23);
            Pericope.chapterVerseCount.Add(14012000, 16);
            Pericope.chapterVerseCount.Add(14013000, 22);
            Pericope.chapterVerseCount.Add(14014000, 15);
            Pericope.chapterVerseCount.Add(14015000, 19);
            Pericope.chapterVerseCount.Add(14016000, 14);
            Pericope.chapterVerseCount.Add(14017000, 19);
            Pericope.chapterVerseCount.Add(14018000, 34);
            Pericope.chapterVerseCount.Add(14019000, 11);
            Pericope.chapterVerseCount.Add(14020000, 37);
            Pericope.chapterVerseCount.Add(14021000, 20);
            Pericope.chapterVerseCount.Add(14022000, 12);
            Pericope.chapterVerseCount.Add(14023000, 21);
            Pericope.chapterVerseCount.Add(14024000, 27);
            Pericope.chapterVerseCount.Add(14025000, 28);
            Pericope.chapterVerseCount.Add(14026000, 23);
            Pericope.chapterVerseCount.Add(14027000, 9);
            Pericope.chapterVerseCount.Add(14028000, 27);
            Pericope.chapterVerseCount.Add(14029000, 36);
            Pericope.chapterVerseCount.Add(14030000, 27);
            Pericope.chapterVerseCount.Add(14031000, 21);
            Pericope.chapterVerseCount.Add(14032000, 33);
            Pericope.chapterVerseCount.Add(14033000, 25);
            Pericope.chapterVerseCount.Add(14034000, 33);
            Pericope.chapterVerseCount.Add(14035000, 27);
            Pericope.chapterVerseCount.Add(14036000, 23);

            // EZRA
            Pericope.chapterVerseCount.Add(15001000, 11);
            Pericope.chapterVerseCount.Add(15002000, 70);
            Pericope.chapterVerseCount.Add(15003000, 13);
            Pericope.chapterVerseCount.Add(15004000, 24);
            Pericope.chapterVerseCount.Add(15005000, 17);
            Pericope.chapterVerseCount.Add(15006000, 22);
            Pericope.chapterVerseCount.Add(15007000, 28);
            Pericope.chapterVerseCount.Add(15008000, 36);
            Pericope.chapterVerseCount.Add(15009000, 15);
            Pericope.chapterVerseCount.Add(15010000, 44);

            // Nehemiah
            Pericope.chapterVerseCount.Add(16001000, 11);
            Pericope.chapterVerseCount.Add(16002000, 20);
            Pericope.chapterVerseCount.Add(16003000, 32);
            Pericope.chapterVerseCount.Add(16004000, 23);
            Pericope.chapterVerseCount.Add(16005000, 19);
            Pericope.chapterVerseCount.Add(16006000, 19);
            Pericope.chapterVerseCount.Add(16007000, 73);
            Pericope.chapterVerseCount.Add(16008000, 18);
            Pericope.chapterVerseCount.Add(16009000, 38);
            Pericope.chapterVerseCount.Add(16010000, 39);
            Pericope.chapterVerseCount.Add(16011000, 36);
            Pericope.chapterVerseCount.Add(16012000, 47);
            Pericope.chapterVerseCount.Add(16013000, 31);

            // Esther
            Pericope.chapterVerseCount.Add(17001000, 22);
            Pericope.chapterVerseCount.Add(17002000, 23);
            Pericope.chapterVerseCount.Add(17003000, 15);
            Pericope.chapterVerseCount.Add(17004000, 17);
            Pericope.chapterVerseCount.Add(17005000, 14);
            Pericope.chapterVerseCount.Add(17006000, 14);
            Pericope.chapterVerseCount.Add(17007000, 10);
            Pericope.chapterVerseCount.Add(17008000, 17);
            Pericope.chapterVerseCount.Add(17009000, 32);
            Pericope.chapterVerseCount.Add(17010000, 3);

            // Job
            Pericope.chapterVerseCount.Add(18001000, 22);
            Pericope.chapterVerseCount.Add(18002000, 13);
            Pericope.chapterVerseCount.Add(18003000, 26);
            Pericope.chapterVerseCount.Add(18004000, 21);
            Pericope.chapterVerseCount.Add(18005000, 27);
            Pericope.chapterVerseCount.Add(18006000, 30);
            Pericope.chapterVerseCount.Add(18007000, 21);
            Pericope.chapterVerseCount.Add(18008000, 22);
            Pericope.chapterVerseCount.Add(18009000, 35);
            Pericope.chapterVerseCount.Add(18010000, 22);
            Pericope.chapterVerseCount.Add(18011000, 20);
            Pericope.chapterVerseCount.Add(18012000, 25);
            Pericope.chapterVerseCount.Add(18013000, 28);
            Pericope.chapterVerseCount.Add(18014000, 22);
            Pericope.chapterVerseCount.Add(18015000, 35);
            Pericope.chapterVerseCount.Add(18016000, 22);
            Pericope.chapterVerseCount.Add(18017000, 16);
            Pericope.chapterVerseCount.Add(18018000, 21);
            Pericope.chapterVerseCount.Add(18019000, 29);
            Pericope.chapterVerseCount.Add(18020000, 29);
            Pericope.chapterVerseCount.Add(18021000, 34);
            Pericope.chapterVerseCount.Add(18022000, 30);
            Pericope.chapterVerseCount.Add(18023000, 17);
            Pericope.chapterVerseCount.Add(18024000, 25);
            Pericope.chapterVerseCount.Add(18025000, 6);
            Pericope.chapterVerseCount.Add(18026000, 14);
            Pericope.chapterVerseCount.Add(18027000, 23);
            Pericope.chapterVerseCount.Add(18028000, 28);
            Pericope.chapterVerseCount.Add(18029000, 25);
            Pericope.chapterVerseCount.Add(18030000, 31);
            Pericope.chapterVerseCount.Add(18031000, 40);
            Pericope.chapterVerseCount.Add(18032000, 22);
            Pericope.chapterVerseCount.Add(18033000, 33);
            Pericope.chapterVerseCount.Add(18034000, 37);
            Pericope.chapterVerseCount.Add(18035000, 16);
            Pericope.chapterVerseCount.Add(18036000, 33);
            Pericope.chapterVerseCount.Add(18037000, 24);
            Pericope.chapterVerseCount.Add(18038000, 41);
            Pericope.chapterVerseCount.Add(18039000, 30);
            Pericope.chapterVerseCount.Add(18040000, 24);
            Pericope.chapterVerseCount.Add(18041000, 34);
            Pericope.chapterVerseCount.Add(18042000, 17);

            // Psalms
            Pericope.chapterVerseCount.Add(19001000, 6);
            Pericope.chapterVerseCount.Add(19002000, 12);
            Pericope.chapterVerseCount.Add(19003000, 8);
            Pericope.chapterVerseCount.Add(19004000, 8);
            Pericope.chapterVerseCount.Add(19005000, 12);
            Pericope.chapterVerseCount.Add(19006000, 10);
            Pericope.chapterVerseCount.Add(19007000, 17);
            Pericope.chapterVerseCount.Add(19008000, 9);
            Pericope.chapterVerseCount.Add(19009000, 20);
            Pericope.chapterVerseCount.Add(19010000, 18);
            Pericope.chapterVerseCount.Add(19011000, 7);
            Pericope.chapterVerseCount.Add(19012000, 8);
            Pericope.chapterVerseCount.Add(19013000, 6);
            Pericope.chapterVerseCount.Add(19014000, 7);
            Pericope.chapterVerseCount.Add(19015000, 5);
            Pericope.chapterVerseCount.Add(19016000, 11);
            Pericope.chapterVerseCount.Add(19017000, 15);
            Pericope.chapterVerseCount.Add(19018000, 50);
            Pericope.chapterVerseCount.Add(19019000, 14);
            Pericope.chapterVerseCount.Add(19020000, 9);
            Pericope.chapterVerseCount.Add(19021000, 13);
            Pericope.chapterVerseCount.Add(19022000, 31);
            Pericope.chapterVerseCount.Add(19023000, 6);
            Pericope.chapterVerseCount.Add(19024000, 10);
            Pericope.chapterVerseCount.Add(19025000, 22);
            Pericope.chapterVerseCount.Add(19026000, 12);
            Pericope.chapterVerseCount.Add(19027000, 14);
            Pericope.chapterVerseCount.Add(19028000, 9);
            Pericope.chapterVerseCount.Add(19029000, 11);
            Pericope.chapterVerseCount.Add(19030000, 12);
            Pericope.chapterVerseCount.Add(19031000, 24);
            Pericope.chapterVerseCount.Add(19032000, 11);
            Pericope.chapterVerseCount.Add(19033000, 22);
            Pericope.chapterVerseCount.Add(19034000, 22);
            Pericope.chapterVerseCount.Add(19035000, 28);
            Pericope.chapterVerseCount.Add(19036000, 12);
            Pericope.chapterVerseCount.Add(19037000, 40);
            Pericope.chapterVerseCount.Add(19038000, 22);
            Pericope.chapterVerseCount.Add(19039000, 13);
            Pericope.chapterVerseCount.Add(19040000, 17);
            Pericope.chapterVerseCount.Add(19041000, 13);
            Pericope.chapterVerseCount.Add(19042000, 11);
            Pericope.chapterVerseCount.Add(19043000, 5);
            Pericope.chapterVerseCount.Add(19044000, 26);
            Pericope.chapterVerseCount.Add(19045000, 17);
            Pericope.chapterVerseCount.Add(19046000, 11);
            Pericope.chapterVerseCount.Add(19047000, 9);
            Pericope.chapterVerseCount.Add(19048000, 14);
            Pericope.chapterVerseCount.Add(19049000, 20);
            Pericope.chapterVerseCount.Add(19050000, 23);
            Pericope.chapterVerseCount.Add(19051000, 19);
            Pericope.chapterVerseCount.Add(19052000, 9);
            Pericope.chapterVerseCount.Add(19053000, 6);
            Pericope.chapterVerseCount.Add(19054000, 7);
            Pericope.chapterVerseCount.Add(19055000, 23);
            Pericope.chapterVerseCount.Add(19056000, 13);
            Pericope.chapterVerseCount.Add(19057000, 11);
            Pericope.chapterVerseCount.Add(19058000, 11);
            Pericope.chapterVerseCount.Add(19059000, 17);
            Pericope.chapterVerseCount.Add(19060000, 12);
            Pericope.chapterVerseCount.Add(19061000, 8);
            Pericope.chapterVerseCount.Add(19062000, 12);
            Pericope.chapterVerseCount.Add(19063000, 11);
            Pericope.chapterVerseCount.Add(19064000, 10);
            Pericope.chapterVerseCount.Add(19065000, 13);
            Pericope.chapterVerseCount.Add(19066000, 20);
            Pericope.chapterVerseCount.Add(19067000, 7);
            Pericope.chapterVerseCount.Add(19068000, 35);
            Pericope.chapterVerseCount.Add(19069000, 36);
            Pericope.chapterVerseCount.Add(19070000, 5);
            Pericope.chapterVerseCount.Add(19071000, 24);
            Pericope.chapterVerseCount.Add(19072000, 20);
            Pericope.chapterVerseCount.Add(19073000, 28);
            Pericope.chapterVerseCount.Add(19074000, 23);
            Pericope.chapterVerseCount.Add(19075000, 10);
            Pericope.chapterVerseCount.Add(19076000, 12);
            Pericope.chapterVerseCount.Add(19077000, 20);
            Pericope.chapterVerseCount.Add(19078000, 72);
            Pericope.chapterVerseCount.Add(19079000, 13);
            Pericope.chapterVerseCount.Add(19080000, 19);
            Pericope.chapterVerseCount.Add(19081000, 16);
            Pericope.chapterVerseCount.Add(19082000, 8);
            Pericope.chapterVerseCount.Add(19083000, 18);
            Pericope.chapterVerseCount.Add(19084000, 12);
            Pericope.chapterVerseCount.Add(19085000, 13);
            Pericope.chapterVerseCount.Add(19086000, 17);
            Pericope.chapterVerseCount.Add(19087000, 7);
            Pericope.chapterVerseCount.Add(19088000, 18);
            Pericope.chapterVerseCount.Add(19089000, 52);
            Pericope.chapterVerseCount.Add(19090000, 17);
            Pericope.chapterVerseCount.Add(19091000, 16);
            Pericope.chapterVerseCount.Add(19092000, 15);
            Pericope.chapterVerseCount.Add(19093000, 5);
            Pericope.chapterVerseCount.Add(19094000, 23);
            Pericope.chapterVerseCount.Add(19095000, 11);
            Pericope.chapterVerseCount.Add(19096000, 13);
            Pericope.chapterVerseCount.Add(19097000, 12);
            Pericope.chapterVerseCount.Add(19098000, 9);
            Pericope.chapterVerseCount.Add(19099000, 9);
            Pericope.chapterVerseCount.Add(19100000, 5);
            Pericope.chapterVerseCount.Add(19101000, 8);
            Pericope.chapterVerseCount.Add(19102000, 28);
            Pericope.chapterVerseCount.Add(19103000, 22);
            Pericope.chapterVerseCount.Add(19104000, 35);
            Pericope.chapterVerseCount.Add(19105000, 45);
            Pericope.chapterVerseCount.Add(19106000, 48);
            Pericope.chapterVerseCount.Add(19107000, 43);
            Pericope.chapterVerseCount.Add(19108000, 13);
            Pericope.chapterVerseCount.Add(19109000, 31);
            Pericope.chapterVerseCount.Add(19110000, 7);
            Pericope.chapterVerseCount.Add(19111000, 10);
            Pericope.chapterVerseCount.Add(19112000, 10);
            Pericope.chapterVerseCount.Add(19113000, 9);
            Pericope.chapterVerseCount.Add(19114000, 8);
            Pericope.chapterVerseCount.Add(19115000, 18);
            Pericope.chapterVerseCount.Add(19116000, 19);
            Pericope.chapterVerseCount.Add(19117000, 2);
            Pericope.chapterVerseCount.Add(19118000, 29);
            // 176 is the largest count in the table and still below 999. A verse of 999 is
            // therefore always clamped to a real last verse whenever verse coercion applies.
            Pericope.chapterVerseCount.Add(19119000, 176);
            Pericope.chapterVerseCount.Add(19120000, 7);
            Pericope.chapterVerseCount.Add(19121000, 8);
            Pericope.chapterVerseCount.Add(19122000, 9);
            Pericope.chapterVerseCount.Add(19123000, 4);
            Pericope.chapterVerseCount.Add(19124000, 8);
            Pericope.chapterVerseCount.Add(19125000, 5);
            Pericope.chapterVerseCount.Add(19126000, 6);
            Pericope.chapterVerseCount.Add(19127000, 5);
            Pericope.chapterVerseCount.Add(19128000, 6);
            Pericope.chapterVerseCount.Add(19129000, 8);
            Pericope.chapterVerseCount.Add(19130000, 8);
            Pericope.chapterVerseCount.Add(19131000, 3);
            Pericope.chapterVerseCount.Add(19132000, 18);
            Pericope.chapterVerseCount.Add(19133000, 3);
            Pericope.chapterVerseCount.Add(19134000, 3);
            Pericope.chapterVerseCount.Add(19135000, 21);
            Pericope.chapterVerseCount.Add(19136000, 26);
            Pericope.chapterVerseCount.Add(19137000, 9);
            Pericope.chapterVerseCount.Add(19138000, 8);
            Pericope.chapterVerseCount.Add(19139000, 24);
            Pericope.chapterVerseCount.Add(19140000, 13);
            Pericope.chapterVerseCount.Add(19141000, 10);
            Pericope.chapterVerseCount.Add(19142000, 7);
            Pericope.chapterVerseCount.Add(19143000, 12);
            Pericope.chapterVerseCount.Add(19144000, 15);
            Pericope.chapterVerseCount.Add(19145000, 21);
            Pericope.chapterVerseCount.Add(19146000, 10);
            Pericope.chapterVerseCount.Add(19147000, 20);
            Pericope.chapterVerseCount.Add(19148000, 14);
            Pericope.chapterVerseCount.Add(19149000, 9);
            Pericope.chapterVerseCount.Add(19150000, 6);

            // Provebs
            Pericope.chapterVerseCount.Add(20001000, 33);
            Pericope.chapterVerseCount.Add(20002000, 22);
            Pericope.chapterVerseCount.Add(20003000, 35);
            Pericope.chapterVerseCount.Add(20004000, 27);
            Pericope.chapterVerseCount.Add(20005000, 23);
            Pericope.chapterVerseCount.Add(20006000, 35);
            Pericope.chapterVerseCount.Add(20007000, 27);
            Pericope.chapterVerseCount.Add(20008000, 36);
            Pericope.chapterVerseCount.Add(20009000, 18);
            Pericope.chapterVerseCount.Add(20010000, 32);
            Pericope.chapterVerseCount.Add(20011000, 31);
            Pericope.chapterVerseCount.Add(20012000, 28);
            Pericope.chapterVerseCount.Add(20013000, 25);
            Pericope.chapterVerseCount.Add(20014000, 35);
            Pericope.chapterVerseCount.Add(20015000, 33);
            Pericope.chapterVerseCount.Add(20016000, 33);
            Pericope.chapterVerseCount.Add(20017000, 28);
            Pericope.chapterVerseCount.Add(20018000, 24);
            Pericope.chapterVerseCount.Add(20019000, 29);
            Pericope.chapterVerseCount.Add(20020000, 30);
            Pericope.chapterVerseCount.Add(20021000, 31);
            Pericope.chapterVerseCount.Add(20022000, 29);
            Pericope.chapterVerseCount.Add(20023000, 35);
            Pericope.chapterVerseCount.Add(20024000, 34);
            Pericope.chapterVerseCount.Add(20025000, 28);
            Pericope.chapterVerseCount.Add(20026000, 28);
            Pericope.chapterVerseCount.Add(20027000, 27);
            Pericope.chapterVerseCount.Add(20028000, 28);
            Pericope.chapterVerseCount.Add(20029000, 27);
            Pericope.chapterVerseCount.Add(20030000, 33);
            Pericope.chapterVerseCount.Add(20031000, 31);

            // Ecclesistates
            Pericope.chapterVerseCount.Add(21001000, 18);
            Pericope.chapterVerseCount.Add(21002000, 26);
            Pericope.chapterVerseCount.Add(21003000, 22);
            Pericope.chapterVerseCount.Add(21004000, 16);
            Pericope.chapterVerseCount.Add(21005000, 20);
            Pericope.chapterVerseCount.Add(21006000, 12);
            Pericope.chapterVerseCount.Add(21007000, 29);
            Pericope.chapterVerseCount.Add(21008000, 17);
            Pericope.chapterVerseCount.Add(21009000, 18);
            Pericope.chapterVerseCount.Add(21010000, 20);
            Pericope.chapterVerseCount.Add(21011000, 10);
            Pericope.chapterVerseCount.Add(21012000, 14);

            // Songs of Songs
            Pericope.chapterVerseCount.Add(22001000, 17);
            Pericope.chapterVerseCount.Add(22002000, 17);
            Pericope.chapterVerseCount.Add(22003000, 11);
            Pericope.chapterVerseCount.Add(22004000, 16);
            Pericope.chapterVerseCount.Add(22005000, 16);
            Pericope.chapterVerseCount.Add(22006000, 13);
            Pericope.chapterVerseCount.Add(22007000, 13);
            Pericope.chapterVerseCount.Add(22008000, 14);

            // Isaiah
            Pericope.chapterVerseCount.Add(23001000, 31);
            Pericope.chapterVerseCount.Add(23002000, 22);
            Pericope.chapterVerseCount.Add(23003000, 26);
            Pericope.chapterVerseCount.Add(23004000, 6);
            Pericope.chapterVerseCount.Add(23005000, 30);
            Pericope.chapterVerseCount.Add(23006000, 13);
            Pericope.chapterVerseCount.Add(23007000, 25);
            Pericope.chapterVerseCount.Add(23008000, 22);
            Pericope.chapterVerseCount.Add(23009000, 21);
            Pericope.chapterVerseCount.Add(23010000, 34);
            Pericope.chapterVerseCount.Add(23011000, 16);
            Pericope.chapterVerseCount.Add(23012000, 6);
            Pericope.chapterVerseCount.Add(23013000, 22);
            Pericope.chapterVerseCount.Add(23014000, 32);
            Pericope.chapterVerseCount.Add(23015000, 9);
            Pericope.chapterVerseCount.Add(23016000, 14);
            Pericope.chapterVerseCount.Add(23017000, 14);
            Pericope.chapterVerseCount.Add(23018000, 7);
            Pericope.chapterVerseCount.Add(23019000, 25);
            Pericope.chapterVerseCount.Add(23020000, 6);
            Pericope.chapterVerseCount.Add(23021000, 17);
            Pericope.chapterVerseCount.Add(23022000, 25);
            Pericope.chapterVerseCount.Add(23023000, 18);
            Pericope.chapterVerseCount.Add(23024000, 23);
            Pericope.chapterVerseCount.Add(23025000, 12);
            Pericope.chapterVerseCount.Add(23026000, 21);
            Pericope.chapterVerseCount.Add(23027000, 13);
            Pericope.chapterVerseCount.Add(23028000, 29);
            Pericope.chapterVerseCount.Add(23029000, 24);
            Pericope.chapterVerseCount.Add(23030000, 33);
            Pericope.chapterVerseCount.Add(23031000, 9);
            Pericope.chapterVerseCount.Add(23032000, 20);
            Pericope.chapterVerseCount.Add(23033000, 24);
            Pericope.chapterVerseCount.Add(23034000, 17);
            Pericope.chapterVerseCount.Add(23035000, 10);
            Pericope.chapterVerseCount.Add(23036000, 22);
            Pericope.chapterVerseCount.Add(23037000, 38);
            Pericope.chapterVerseCount.Add(23038000, 22);
            Pericope.chapterVerseCount.Add(23039000, 8);
            Pericope.chapterVerseCount.Add(23040000, 31);
            Pericope.chapterVerseCount.Add(23041000, 29);
            Pericope.chapterVerseCount.Add(23042000, 25);
            Pericope.chapterVerseCount.Add(23043000, 28);
            Pericope.chapterVerseCount.Add(23044000, 28);
            Pericope.chapterVerseCount.Add(23045000, 25);
            Pericope.chapterVerseCount.Add(23046000, 13);
            Pericope.chapterVerseCount.Add(23047000, 15);
            Pericope.chapterVerseCount.Add(23048000, 22);
            Pericope.chapterVerseCount.Add(23049000, 26);
            Pericope.chapterVerseCount.Add(23050000, 11);
            Pericope.chapterVerseCount.Add(23051000, 23);
            Pericope.chapterVerseCount.Add(23052000, 15);
            Pericope.chapterVerseCount.Add(23053000, 12);
            Pericope.chapterVerseCount.Add(23054000, 17);
            Pericope.chapterVerseCount.Add(23055000, 13);
            Pericope.chapterVerseCount.Add(23056000, 12);
            Pericope.chapterVerseCount.Add(23057000, 21);
            Pericope.chapterVerseCount.Add(23058000, 14);
            Pericope.chapterVerseCount.Add(23059000, 21);
            Pericope.chapterVerseCount.Add(23060000, 22);
            Pericope.chapterVerseCount.Add(23061000, 11);
            Pericope.chapterVerseCount.Add(23062000, 12);
            Pericope.chapterVerseCount.Add(23063000, 19);
            Pericope.chapterVerseCount.Add(23064000, 12);
            Pericope.chapterVerseCount.Add(23065000, 25);
            Pericope.chapterVerseCount.Add(23066000, 24);

            // Jeremiah
            Pericope.chapterVerseCount.Add(24001000, 19);
            Pericope.chapterVerseCount.Add(24002000, 37);
            Pericope.chapterVerseCount.Add(24003000, 25);
            Pericope.chapterVerseCount.Add(24004000, 31);
            Pericope.chapterVerseCount.Add(24005000, 31);
            Pericope.chapterVerseCount.Add(24006000, 30);
            Pericope.chapterVerseCount.Add(24007000, 34);
            Pericope.chapterVerseCount.Add(24008000, 22);
            Pericope.chapterVerseCount.Add(24009000, 26);
            Pericope.chapterVerseCount.Add(24010000, 25);
            Pericope.chapterVerseCount.Add(24011000, 23);
            Pericope.chapterVerseCount.Add(24012000, 17);
            Pericope.chapterVerseCount.Add(24013000, 27);
            Pericope.chapterVerseCount.Add(24014000, 22);
            Pericope.chapterVerseCount.Add(24015000, 21);
            Pericope.chapterVerseCount.Add(24016000, 21);
            Pericope.chapterVerseCount.Add(24017000, 27);
            Pericope.chapterVerseCount.Add(24018000, 23);
            Pericope.chapterVerseCount.Add(24019000, 15);
            Pericope.chapterVerseCount.Add(24020000, 18);
            Pericope.chapterVerseCount.Add(24021000, 14);
            Pericope.chapterVerseCount.Add(24022000, 30);
            Pericope.chapterVerseCount.Add(24023000, 40);
            Pericope.chapterVerseCount.Add(24024000, 10);
            Pericope.chapterVerseCount.Add(24025000, 38);
            Pericope.chapterVerseCount.Add(24026000, 24);
            Pericope.chapterVerseCount.Add(24027000, 22);
            Pericope.chapterVerseCount.Add(24028000, 17);
            Pericope.chapterVerseCount.Add(24029000, 32);
            Pericope.chapterVerseCount.Add(24030000, 24);
            Pericope.chapterVerseCount.Add(24031000, 40);
            Pericope.chapterVerseCount.Add(24032000, 44);
            Pericope.chapterVerseCount.Add(24033000, 26);
            Pericope.chapterVerseCount.Add(24034000, 22);
            Pericope.chapterVerseCount.Add(24035000, 19);
            Pericope.chapterVerseCount.Add(24036000, 32);
            Pericope.chapterVerseCount.Add(24037000, 21);
            Pericope.chapterVerseCount.Add(24038000, 28);
            Pericope.chapterVerseCount.Add(24039000, 18);
            Pericope.chapterVerseCount.Add(24040000, 16);
            Pericope.chapterVerseCount.Add(24041000, 18);
            Pericope.chapterVerseCount.Add(24042000, 22);
            Pericope.chapterVerseCount.Add(24043000, 13);
            Pericope.chapterVerseCount.Add(24044000, 30);
            Pericope.chapterVerseCount.Add(24045000, 5);
            Pericope.chapterVerseCount.Add(24046000, 28);
            Pericope.chapterVerseCount.Add(24047000, 7);
            Pericope.chapterVerseCount.Add(24048000, 47);
            Pericope.chapterVerseCount.Add(24049000, 39);
            Pericope.chapterVerseCount.Add(24050000, 46);
            Pericope.chapterVerseCount.Add(24051000, 64);
            Pericope.chapterVerseCount.Add(24052000, 34);

            // Lamentations
            Pericope.chapterVerseCount.Add(25001000, 22);
            Pericope.chapterVerseCount.Add(25002000, 22);
            Pericope.chapterVerseCount.Add(25003000, 66);
            Pericope.chapterVerseCount.Add(25004000, 22);
            Pericope.chapterVerseCount.Add(25005000, 22);

            // Ezekiel
            Pericope.chapterVerseCount.Add(26001000, 28);
            Pericope.chapterVerseCount.Add(26002000, 10);
            Pericope.chapterVerseCount.Add(26003000, 27);
            Pericope.chapterVerseCount.Add(26004000, 17);
            Pericope.chapterVerseCount.Add(26005000, 17);
            Pericope.chapterVerseCount.Add(26006000, 14);
            Pericope.chapterVerseCount.Add(26007000, 27);
            Pericope.chapterVerseCount.Add(26008000, 18);
            Pericope.chapterVerseCount.Add(26009000, 11);
            Pericope.chapterVerseCount.Add(26010000, 22);
            Pericope.chapterVerseCount.Add(26011000, 25);
            Pericope.chapterVerseCount.Add(26012000, 28);
            Pericope.chapterVerseCount.Add(26013000, 23);
            Pericope.chapterVerseCount.Add(26014000, 23);
            Pericope.chapterVerseCount.Add(26015000, 8);
            Pericope.chapterVerseCount.Add(26016000, 63);
            Pericope.chapterVerseCount.Add(26017000, 24);
            Pericope.chapterVerseCount.Add(26018000, 32);
            Pericope.chapterVerseCount.Add(26019000, 14);
            Pericope.chapterVerseCount.Add(26020000, 49);
            Pericope.chapterVerseCount.Add(26021000, 32);
            Pericope.chapterVerseCount.Add(26022000, 31);
            Pericope.chapterVerseCount.Add(26023000, 49);
            Pericope.chapterVerseCount.Add(26024000, 27);
            Pericope.chapterVerseCount.Add(26025000, 17);
            Pericope.chapterVerseCount.Add(26026000, 21);
            Pericope.chapterVerseCount.Add(26027000, 36);
            Pericope.chapterVerseCount.Add(26028000, 26);
            Pericope.chapterVerseCount.Add(26029000, 21);
            Pericope.chapterVerseCount.Add(26030000, 26);
            Pericope.chapterVerseCount.Add(26031000, 18);
            Pericope.chapterVerseCount.Add(26032000, 32);
            Pericope.chapterVerseCount.Add(26033000, 33);
            Pericope.chapterVerseCount.Add(26034000, 31);
            Pericope.chapterVerseCount.Add(26035000, 15);
            Pericope.chapterVerseCount.Add(26036000, 38);
            Pericope.chapterVerseCount.Add(26037000, 28);
            Pericope.chapterVerseCount.Add(26038000, 23);
            Pericope.chapterVerseCount.Add(26039000, 29);
            Pericope.chapterVerseCount.Add(26040000, 49);
            Pericope.chapterVerseCount.Add(26041000, 26);
            Pericope.chapterVerseCount.Add(26042000, 20);
            Pericope.chapterVerseCount.Add(26043000, 27);
            Pericope.chapterVerseCount.Add(26044000, 31);
            Pericope.chapterVerseCount.Add(26045000, 25);
            Pericope.chapterVerseCount.Add(26046000, 24);
            Pericope.chapterVerseCount.Add(26047000, 23);
            Pericope.chapterVerseCount.Add(26048000, 35);

            // Daniel
            Pericope.chapterVerseCount.Add(27001000, 21);
            Pericope.chapterVerseCount.Add(27002000, 49);
            Pericope.chapterVerseCount.Add(27003000, 30);
            Pericope.chapterVerseCount.Add(27004000, 37);
            Pericope.chapterVerseCount.Add(27005000, 31);
            Pericope.chapterVerseCount.Add(27006000, 28);
            Pericope.chapterVerseCount.Add(27007000, 28);
            Pericope.chapterVerseCount.Add(27008000, 27);
            Pericope.chapterVerseCount.Add(27009000, 27);
            Pericope.chapterVerseCount.Add(27010000, 21);
            Pericope.chapterVerseCount.Add(27011000, 45);
            Pericope.chapterVerseCount.Add(27012000, 13);

            // Hosea
            Pericope.chapterVerseCount.Add(28001000, 11);
            Pericope.chapterVerseCount.Add(28002000, 23);
            Pericope.chapterVerseCount.Add(28003000, 5);
            Pericope.chapterVerseCount.Add(28004000, 19);
            Pericope.chapterVerseCount.Add(28005000, 15);
            Pericope.chapterVerseCount.Add(28006000, 11);
            Pericope.chapterVerseCount.Add(28007000, 16);
            Pericope.chapterVerseCount.Add(28008000, 14);
            Pericope.chapterVerseCount.Add(28009000, 17);
            Pericope.chapterVerseCount.Add(28010000, 15);
            Pericope.chapterVerseCount.Add(28011000, 12);
            Pericope.chapterVerseCount.Add(28012000, 14);
            Pericope.chapterVerseCount.Add(28013000, 16);
            Pericope.chapterVerseCount.Add(28014000, 9);

            // Joel
            Pericope.chapterVerseCount.Add(29001000, 20);
            Pericope.chapterVerseCount.Add(29002000, 32);
            Pericope.chapterVerseCount.Add(29003000, 21);

            // Amos
            Pericope.chapterVerseCount.Add(30001000, 15);
            Pericope.chapterVerseCount.Add(30002000, 16);
            Pericope.chapterVerseCount.Add(30003000, 15);
            Pericope.chapterVerseCount.Add(30004000, 13);
            Pericope.chapterVerseCount.Add(30005000, 27);
            Pericope.chapterVerseCount.Add(30006000, 14);
            Pericope.chapterVerseCount.Add(30007000, 17);
            Pericope.chapterVerseCount.Add(30008000, 14);
            Pericope.chapterVerseCount.Add(30009000, 15);

            // Obadiah
            Pericope.chapterVerseCount.Add(31001000, 21);

            // Jonah
            Pericope.chapterVerseCount.Add(32001000, 17);
            Pericope.chapterVerseCount.Add(32002000, 10);
            Pericope.chapterVerseCount.Add(32003000, 10);
            Pericope.chapterVerseCount.Add(32004000, 11);

            // Micah
            Pericope.chapterVerseCount.Add(33001000, 16);
            Pericope.chapterVerseCount.Add(33002000, 13);
            Pericope.chapterVerseCount.Add(33003000, 12);
            Pericope.chapterVerseCount.Add(33004000, 13);
            Pericope.chapterVerseCount.Add(33005000, 15);
            Pericope.chapterVerseCount.Add(33006000, 16);
            Pericope.chapterVerseCount.Add(33007000, 20);

            // Nahum
            Pericope.chapterVerseCount.Add(34001000, 15);
            Pericope.chapterVerseCount.Add(34002000, 13);
            Pericope.chapterVerseCount.Add(34003000, 19);

            // Habakkuk
            Pericope.chapterVerseCount.Add(35001000, 17);
            Pericope.chapterVerseCount.Add(35002000, 20);
            Pericope.chapterVerseCount.Add(35003000, 19);

            // Zephaniah
            Pericope.chapterVerseCount.Add(36001000, 18);
            Pericope.chapterVerseCount.Add(36002000, 15);
            Pericope.chapterVerseCount.Add(36003000, 20);

            // Haggai
            Pericope.chapterVerseCount.Add(37001000, 15);
            Pericope.chapterVerseCount.Add(37002000, 23);

            // Zechariah
            Pericope.chapterVerseCount.Add(38001000, 21);
            Pericope.chapterVerseCount.Add(38002000, 13);
            Pericope.chapterVerseCount.Add(38003000, 10);
            Pericope.chapterVerseCount.Add(38004000, 14);
            Pericope.chapterVerseCount.Add(38005000, 11);
            Pericope.chapterVerseCount.Add(38006000, 15);
            Pericope.chapterVerseCount.Add(38007000, 14);
            Pericope.chapterVerseCount.Add(38008000, 23);
            Pericope.chapterVerseCount.Add(38009000, 17);
            Pericope.chapterVerseCount.Add(38010000, 12);
            Pericope.chapterVerseCount.Add(38011000, 17);
            Pericope.chapterVerseCount.Add(38012000, 14);
            Pericope.chapterVerseCount.Add(38013000, 9);
            Pericope.chapterVerseCount.Add(38014000, 21);

            // Malachi
            Pericope.chapterVerseCount.Add(39001000, 14);
            Pericope.chapterVerseCount.Add(39002000, 17);
            Pericope.chapterVerseCount.Add(39003000, 18);
            Pericope.chapterVerseCount.Add(39004000, 6);

            // Matthew
            Pericope.chapterVerseCount.Add(40001000, 25);
            Pericope.chapterVerseCount.Add(40002000, 23);
            Pericope.chapterVerseCount.Add(40003000, 17);
            Pericope.chapterVerseCount.Add(40004000, 25);
            Pericope.chapterVerseCount.Add(40005000, 48);
            Pericope.chapterVerseCount.Add(40006000, 34);
            Pericope.chapterVerseCount.Add(40007000, 29);
            Pericope.chapterVerseCount.Add(40008000, 34);
            Pericope.chapterVerseCount.Add(40009000, 38);
            Pericope.chapterVerseCount.Add(40010000, 42);
            Pericope.chapterVerseCount.Add(40011000, 30);
            Pericope.chapterVerseCount.Add(40012000, 50);
            Pericope.chapterVerseCount.Add(40013000, 58);
            Pericope.chapterVerseCount.Add(40014000, 36);
            Pericope.chapterVerseCount.Add(40015000, 39);
            Pericope.chapterVerseCount.Add(40016000, 28);
            Pericope.chapterVerseCount.Add(40017000, 27);
            Pericope.chapterVerseCount.Add(40018000, 35);
            Pericope.chapterVerseCount.Add(40019000, 30);
            Pericope.chapterVerseCount.Add(40020000, 34);
            Pericope.chapterVerseCount.Add(40021000, 46);
            Pericope.chapterVerseCount.Add(40022000, 46);
            Pericope.chapterVerseCount.Add(40023000, 39);
            Pericope.chapterVerseCount.Add(40024000, 51);
            Pericope.chapterVerseCount.Add(40025000, 46);
            Pericope.chapterVerseCount.Add(40026000, 75);
            Pericope.chapterVerseCount.Add(40027000, 66);
            Pericope.chapterVerseCount.Add(40028000, 20);

            // Mark
            Pericope.chapterVerseCount.Add(41001000, 45);
            Pericope.chapterVerseCount.Add(41002000, 28);
            Pericope.chapterVerseCount.Add(41003000, 35);
            Pericope.chapterVerseCount.Add(41004000, 41);
            Pericope.chapterVerseCount.Add(41005000, 43);
            Pericope.chapterVerseCount.Add(41006000, 56);
            Pericope.chapterVerseCount.Add(41007000, 37);
            Pericope.chapterVerseCount.Add(41008000, 38);
            Pericope.chapterVerseCount.Add(41009000, 50);
            Pericope.chapterVerseCount.Add(41010000, 52);
            Pericope.chapterVerseCount.Add(41011000, 33);
            Pericope.chapterVerseCount.Add(41012000, 44);
            Pericope.chapterVerseCount.Add(41013000, 37);
            Pericope.chapterVerseCount.Add(41014000, 72);
            Pericope.chapterVerseCount.Add(41015000, 47);
            Pericope.chapterVerseCount.Add(41016000, 20);

            // Luke
            Pericope.chapterVerseCount.Add(42001000, 80);
            Pericope.chapterVerseCount.Add(42002000, 52);
            Pericope.chapterVerseCount.Add(42003000, 38);
            Pericope.chapterVerseCount.Add(42004000, 44);
            Pericope.chapterVerseCount.Add(42005000, 39);
            Pericope.chapterVerseCount.Add(42006000, 49);
            Pericope.chapterVerseCount.Add(42007000, 50);
            Pericope.chapterVerseCount.Add(42008000, 56);
            Pericope.chapterVerseCount.Add(42009000, 62);
            Pericope.chapterVerseCount.Add(42010000, 42);
            Pericope.chapterVerseCount.Add(42011000, 54);
            Pericope.chapterVerseCount.Add(42012000, 59);
            Pericope.chapterVerseCount.Add(42013000, 35);
            Pericope.chapterVerseCount.Add(42014000, 35);
            Pericope.chapterVerseCount.Add(42015000, 32);
            Pericope.chapterVerseCount.Add(42016000, 31);
            Pericope.chapterVerseCount.Add(42017000, 37);
            Pericope.chapterVerseCount.Add(42018000, 43);
            Pericope.chapterVerseCount.Add(42019000, 48);
            Pericope.chapterVerseCount.Add(42020000, 47);
            Pericope.chapterVerseCount.Add(42021000, 38);
            Pericope.chapterVerseCount.Add(42022000, 71);
            Pericope.chapterVerseCount.Add(42023000, 56);
            Pericope.chapterVerseCount.Add(42024000, 53);

            // John
            Pericope.chapterVerseCount.Add(43001000, 51);
            Pericope.chapterVerseCount.Add(43002000, 25);
            Pericope.chapterVerseCount.Add(43003000, 36);
            Pericope.chapterVerseCount.Add(43004000, 54);
            Pericope.chapterVerseCount.Add(43005000, 47);
            Pericope.chapterVerseCount.Add(43006000, 71);
            Pericope.chapterVerseCount.Add(43007000, 53);
            Pericope.chapterVerseCount.Add(43008000, 59);
            Pericope.chapterVerseCount.Add(43009000, 41);
            Pericope.chapterVerseCount.Add(43010000, 42);
            Pericope.chapterVerseCount.Add(43011000, 57);
            Pericope.chapterVerseCount.Add(43012000, 50);
            Pericope.chapterVerseCount.Add(43013000, 38);
            Pericope.chapterVerseCount.Add(43014000, 31);
            Pericope.chapterVerseCount.Add(43015000, 27);
            Pericope.chapterVerseCount.Add(43016000, 33);
            Pericope.chapterVerseCount.Add(43017000, 26);
            Pericope.chapterVerseCount.Add(43018000, 40);
            Pericope.chapterVerseCount.Add(43019000, 42);
            Pericope.chapterVerseCount.Add(43020000, 31);
            Pericope.chapterVerseCount.Add(43021000, 25);

            // Acts
            Pericope.chapterVerseCount.Add(44001000, 26);
            Pericope.chapterVerseCount.Add(44002000, 47);
            Pericope.chapterVerseCount.Add(44003000, 26);
            Pericope.chapterVerseCount.Add(44004000, 37);
            Pericope.chapterVerseCount.Add(44005000, 42);
            Pericope.chapterVerseCount.Add(44006000, 15);
            Pericope.chapterVerseCount.Add(44007000, 60);
            Pericope.chapterVerseCount.Add(44008000, 40);
            Pericope.chapterVerseCount.Add(44009000, 43);
            Pericope.chapterVerseCount.Add(44010000, 48);
            Pericope.chapterVerseCount.Add(44011000, 30);
            Pericope.chapterVerseCount.Add(44012000, 25);
            Pericope.chapterVerseCount.Add(44013000, 52);
            Pericope.chapterVerseCount.Add(44014000, 28);
            Pericope.chapterVerseCount.Add(44015000, 41);
            Pericope.chapterVerseCount.Add(44016000, 40);
            Pericope.chapterVerseCount.Add(44017000, 34);
            Pericope.chapterVerseCount.Add(44018000, 28);
            Pericope.chapterVerseCount.Add(44019000, 41);
            Pericope.chapterVerseCount.Add(44020000, 38);
            Pericope.chapterVerseCount.Add(44021000, 40);
            Pericope.chapterVerseCount.Add(44022000, 30);
            Pericope.chapterVerseCount.Add(44023000, 35);
            Pericope.chapterVerseCount.Add(44024000, 27);
            Pericope.chapterVerseCount.Add(44025000, 27);
            Pericope.chapterVerseCount.Add(44026000, 32);
            Pericope.chapterVerseCount.Add(44027000, 44);
            Pericope.chapterVerseCount.Add(44028000, 31);

            // Romans
            Pericope.chapterVerseCount.Add(45001000, 32);
            Pericope.chapterVerseCount.Add(45002000, 29);
            Pericope.chapterVerseCount.Add(45003000, 31);
            Pericope.chapterVerseCount.Add(45004000, 25);
            Pericope.chapterVerseCount.Add(45005000, 21);
            Pericope.chapterVerseCount.Add(45006000, 23);
            Pericope.chapterVerseCount.Add(45007000, 25);
            Pericope.chapterVerseCount.Add(45008000, 39);
            Pericope.chapterVerseCount.Add(45009000, 33);
            Pericope.chapterVerseCount.Add(45010000, 21);
            Pericope.chapterVerseCount.Add(45011000, 36);
            Pericope.chapterVerseCount.Add(45012000, 21);
            Pericope.chapterVerseCount.Add(45013000, 14);
            Pericope.chapterVerseCount.Add(45014000, 23);
            Pericope.chapterVerseCount.Add(45015000, 33);
            Pericope.chapterVerseCount.Add(45016000, 27);

            // 1 Corinthians
            Pericope.chapterVerseCount.Add(46001000, 31);
            Pericope.chapterVerseCount.Add(46002000, 16);
            Pericope.chapterVerseCount.Add(46003000, 23);
            Pericope.chapterVerseCount.Add(46004000, 21);
            Pericope.chapterVerseCount.Add(46005000, 13);
            Pericope.chapterVerseCount.Add(46006000, 20);
            Pericope.chapterVerseCount.Add(46007000, 40);
            Pericope.chapterVerseCount.Add(46008000, 13);
            Pericope.chapterVerseCount.Add(46009000, 27);
            Pericope.chapterVerseCount.Add(46010000, 33);
            Pericope.chapterVerseCount.Add(46011000, 34);
            Pericope.chapterVerseCount.Add(46012000, 31);
            Pericope.chapterVerseCount.Add(46013000, 13);
            Pericope.chapterVerseCount.Add(46014000, 40);
            Pericope.chapterVerseCount.Add(46015000, 58);
            Pericope.chapterVerseCount.Add(46016000, 24);

            // 2 Corinthians
            Pericope.chapterVerseCount.Add(47001000, 24);
            Pericope.chapterVerseCount.Add(47002000, 17);
            Pericope.chapterVerseCount.Add(47003000, 18);
            Pericope.chapterVerseCount.Add(47004000, 18);
            Pericope.chapterVerseCount.Add(47005000, 21);
            Pericope.chapterVerseCount.Add(47006000, 18);
            Pericope.chapterVerseCount.Add(47007000, 16);
            Pericope.chapterVerseCount.Add(47008000, 24);
            Pericope.chapterVerseCount.Add(47009000, 15);
            Pericope.chapterVerseCount.Add(47010000, 18);
            Pericope.chapterVerseCount.Add(47011000, 33);
            Pericope.chapterVerseCount.Add(47012000, 21);
            Pericope.chapterVerseCount.Add(47013000, 14);

            // Galatians
            Pericope.chapterVerseCount.Add(48001000, 24);
            Pericope.chapterVerseCount.Add(48002000, 21);
            Pericope.chapterVerseCount.Add(48003000, 29);
            Pericope.chapterVerseCount.Add(48004000, 31);
            Pericope.chapterVerseCount.Add(48005000, 26);
            Pericope.chapterVerseCount.Add(48006000, 18);

            // Ephesians
            Pericope.chapterVerseCount.Add(49001000, 23);
            Pericope.chapterVerseCount.Add(49002000, 22);
            Pericope.chapterVerseCount.Add(49003000, 21);
            Pericope.chapterVerseCount.Add(49004000, 32);
            Pericope.chapterVerseCount.Add(49005000, 33);
            Pericope.chapterVerseCount.Add(49006000, 24);

            // Philippians
            Pericope.chapterVerseCount.Add(50001000, 30);
            Pericope.chapterVerseCount.Add(50002000, 30);
            Pericope.chapterVerseCount.Add(50003000, 21);
            Pericope.chapterVerseCount.Add(50004000, 23);

            // Colossians
            Pericope.chapterVerseCount.Add(51001000, 29);
            Pericope.chapterVerseCount.Add(51002000, 23);
            Pericope.chapterVerseCount.Add(51003000, 25);
            Pericope.chapterVerseCount.Add(51004000, 18);

            // 1 Thessalonians
            Pericope.chapterVerseCount.Add(52001000, 10);
            Pericope.chapterVerseCount.Add(52002000, 20);
            Pericope.chapterVerseCount.Add(52003000, 13);
            Pericope.chapterVerseCount.Add(52004000, 18);
            Pericope.chapterVerseCount.Add(52005000, 28);

            // 2 Thesslalonians
            Pericope.chapterVerseCount.Add(53001000, 12);
            Pericope.chapterVerseCount.Add(53002000, 17);
            Pericope.chapterVerseCount.Add(53003000, 18);

            // 1 Timothy
            Pericope.chapterVerseCount.Add(54001000, 20);
            Pericope.chapterVerseCount.Add(54002000, 15);
            Pericope.chapterVerseCount.Add(54003000, 16);
            Pericope.chapterVerseCount.Add(54004000, 16);
            Pericope.chapterVerseCount.Add(54005000, 25);
            Pericope.chapterVerseCount.Add(54006000, 21);

            // 2 Timothy
            Pericope.chapterVerseCount.Add(55001000, 18);
            Pericope.chapterVerseCount.Add(55002000, 26);
            Pericope.chapterVerseCount.Add(55003000, 17);
            Pericope.chapterVerseCount.Add(55004000, 22);

            // Titus
            Pericope.chapterVerseCount.Add(56001000, 16);
            Pericope.chapterVerseCount.Add(56002000, 15);
            Pericope.chapterVerseCount.Add(56003000, 15);

            // Philemon
            Pericope.chapterVerseCount.Add(57001000, 25);

            // Hebrews
            Pericope.chapterVerseCount.Add(58001000, 14);
            Pericope.chapterVerseCount.Add(58002000, 18);
            Pericope.chapterVerseCount.Add(58003000, 19);
            Pericope.chapterVerseCount.Add(58004000, 16);
            Pericope.chapterVerseCount.Add(58005000, 14);
            Pericope.chapterVerseCount.Add(58006000, 20);
            Pericope.chapterVerseCount.Add(58007000, 28);
            Pericope.chapterVerseCount.Add(58008000, 13);
            Pericope.chapterVerseCount.Add(58009000, 28);
            Pericope.chapterVerseCount.Add(58010000, 39);
            Pericope.chapterVerseCount.Add(58011000, 40);
            Pericope.chapterVerseCount.Add(58012000, 29);
            Pericope.chapterVerseCount.Add(58013000, 25);

            // James
            Pericope.chapterVerseCount.Add(59001000, 27);
            Pericope.chapterVerseCount.Add(59002000, 26);
            Pericope.chapterVerseCount.Add(59003000, 18);
            Pericope.chapterVerseCount.Add(59004000, 17);
            Pericope.chapterVerseCount.Add(59005000, 20);

            // 1 Peter
            Pericope.chapterVerseCount.Add(60001000, 25);
            Pericope.chapterVerseCount.Add(60002000, 25);
            Pericope.chapterVerseCount.Add(60003000, 22);
            Pericope.chapterVerseCount.Add(60004000, 19);
            Pericope.chapterVerseCount.Add(60005000, 14);

            // 2 Peter
            Pericope.chapterVerseCount.Add(61001000, 21);
            Pericope.chapterVerseCount.Add(61002000, 22);
            Pericope.chapterVerseCount.Add(61003000, 18);

            // 1 John
            Pericope.chapterVerseCount.Add(62001000, 10);
            Pericope.chapterVerseCount.Add(62002000, 29);
            Pericope.chapterVerseCount.Add(62003000, 24);
            Pericope.chapterVerseCount.Add(62004000, 21);
            Pericope.chapterVerseCount.Add(62005000, 21);

            // 2 John
            Pericope.chapterVerseCount.Add(63001000, 13);

            // 3 John
            Pericope.chapterVerseCount.Add(64001000, 15);

            // Jude
            Pericope.chapterVerseCount.Add(65001000, 25);

            // Revelation
            Pericope.chapterVerseCount.Add(66001000, 20);
            Pericope.chapterVerseCount.Add(66002000, 29);
            Pericope.chapterVerseCount.Add(66003000, 22);
            Pericope.chapterVerseCount.Add(66004000, 11);
            Pericope.chapterVerseCount.Add(66005000, 14);
            Pericope.chapterVerseCount.Add(66006000, 17);
            Pericope.chapterVerseCount.Add(66007000, 17);
            Pericope.chapterVerseCount.Add(66008000, 13);
            Pericope.chapterVerseCount.Add(66009000, 21);
            Pericope.chapterVerseCount.Add(66010000, 11);
            Pericope.chapterVerseCount.Add(66011000, 19);
            Pericope.chapterVerseCount.Add(66012000, 17);
            Pericope.chapterVerseCount.Add(66013000, 18);
            Pericope.chapterVerseCount.Add(66014000, 20);
            Pericope.chapterVerseCount.Add(66015000, 8);
            Pericope.chapterVerseCount.Add(66016000, 21);
            Pericope.chapterVerseCount.Add(66017000, 18);
            Pericope.chapterVerseCount.Add(66018000, 24);
            Pericope.chapterVerseCount.Add(66019000, 21);
            Pericope.chapterVerseCount.Add(66020000, 15);
            Pericope.chapterVerseCount.Add(66021000, 27);
            // Last entry. The keys must cover every chapter counted in bookChapterCount, because
            // GetVersesInChapter indexes the dictionary with no fallback. Dictionary.Add throws on
            // a repeated key.
            Pericope.chapterVerseCount.Add(66022000, 21);
        }

        /// <summary>
        /// Parse a Bible verse reference into an array of IDs. A valid IntRangeCollection is always returned if book is valid.
        /// </summary>
        /// <param name="reference">The Bible reference to parse.</param>
        /// <param name="parsedReference">The valid portion of the reference that eas was parsed.</param>
        /// <returns>The collection of parsed references.</returns>
        private static IntRangeCollection ParseReference(int book, int chaptersInBook, string reference, bool coerceReferenceRanges, out string parsedReference)
        {
            // Reads the text after the book name one character at a time. Digits are collected;
            // ':' or '.' sets the chapter; '-' and the two dash characters open a span; ';' closes
            // a group and resets the chapter; a comma, or whitespace after a digit, ends an entry.
            // Each finished number goes to AddRange. A character that is not one of these stops
            // the scan, unless it directly follows a digit. Returns the sorted ranges and, through
            // parsedReference, the part of the text that was accepted.
            var rangeList = new IntRangeCollection();

            // Determine whether there are multiple chapters in the book.
            var isMultiChapter = chaptersInBook > 1;

            // Digits collected since the last delimiter; empty means no pending number.
            var parse = "";
            var parsedInt = -1;
            // True after a dash, so the next number finishes the span that the last added range
            // began instead of starting a new one.
            var completeRange = false;
            // Set by a chapter separator and cleared by the next digit. If it is still set at the
            // end, the text ended right after something like "3:", and that chapter number becomes
            // a whole chapter.
            var pendingChapterSeparator = false;
            // 0 means no chapter has been read yet, so the next number is taken as a whole
            // chapter. A one-chapter book starts at chapter 1, and every number in it is then a
            // verse.
            var chapter = 0;

            if (!isMultiChapter)
            {
                chapter = 1;
            }

            // Loop through the reference string.
            char input;
            // isWhiteSpace is set true after a digit, not after whitespace. One step later,
            // isLastWhiteSpace therefore means the previous character was a digit, and that
            // decides whether whitespace or a stray character ends a number.
            bool isLastWhiteSpace = false;
            bool isWhiteSpace = false;
            // Set once a character is found that cannot belong to a reference; the scan then stops
            // at that position.
            bool isInvalidInput = false;

            var parsedIndex = 0;
            // Index of the delimiter that ended the last accepted number; the accepted text is
            // everything before it. After the loop it can equal reference.Length when the final
            // number is accepted.
            var lastParsedIndex = 0;

            try
            {
                // Trace for "3:16-18, 20" in John: ':' sets chapter 3, '-' adds 43003016, and ','
                // widens that range to 43003016–43003018. The space after the comma is skipped,
                // and the final 20 is added after the loop as 43003020. The whole string is
                // accepted.
                for (parsedIndex = 0; parsedIndex < reference.Length; parsedIndex++)
                {
                    input = reference[parsedIndex];

                    // Last char was white space?
                    isLastWhiteSpace = isWhiteSpace;
                    isWhiteSpace = false;

                    // If the character is a digit, store it and go on with the next one.
                    if (char.IsDigit(input))
                    {
                        // Marks that a digit was seen, which the next character reads as
                        // isLastWhiteSpace. It also clears any pending chapter separator, because
                        // a verse number followed it.
                        isWhiteSpace = true;
                        pendingChapterSeparator = false;
                        // Digits are collected as text; "16" becomes parsedInt 16 at the next
                        // delimiter. A digit run too long for an int fails int.TryParse and
                        // becomes -1, so AddRange ignores it.
                        parse += input;
                        continue;
                    }

                    // Text is invalid, give value back as invalid input.
                    if (!int.TryParse(parse, out parsedInt))
                    {
                        // An empty buffer, as after two delimiters in a row, gives -1, which
                        // AddRange ignores.
                        parsedInt = -1;
                    }

                    // Reset buffer.
                    parse = "";

                    // switch on the input character.
                    switch (input)
                    {
                        // Chapter/verse separator.
                        case '.':
                        // A period works the same way as a colon, so "3.16" reads as chapter 3,
                        // verse 16.
                        case ':':

                            // Chapters are in this book.
                            if (isMultiChapter)
                            {
                                // The number before the separator becomes the chapter, and nothing
                                // is added yet. In a single-chapter book the separator is ignored
                                // and the number before it is dropped, so "Jude 1:3" and "Jude 3"
                                // both give verse 3 (65001003).
                                chapter = parsedInt;
                                pendingChapterSeparator = true;
                            }

                            break;

                        // Verses separator ignore if at the end.
                        case ';':
                            // ';' adds the pending number, completing a span if a dash came before
                            // it, and then clears the chapter. "3:16; 5" therefore reads 5 as the
                            // whole of chapter 5, not verse 5.
                            if (AddRange(rangeList, book, parsedInt, chapter, completeRange, coerceReferenceRanges))
                            {
                                // Moves the accepted end to this ';', so the semicolon itself is
                                // not part of the accepted text.
                                lastParsedIndex = parsedIndex;
                            }

                            // A semicolon always ends any open span.
                            completeRange = false;

                            // Chapters are in this book.
                            if (isMultiChapter)
                            {
                                chapter = 0;
                            }

                            break;

                        // Verses separator ignore if at the end.
                        case '-':
                        case '–':
                        case '—':
                            // A dash adds the number before it as a single id or a whole chapter;
                            // completeRange then makes the next number widen that range.
                            // "3:16-4:2" adds 3:16 first; the end 4:2 then widens it, and AddRange
                            // splits it at the chapter break.
                            if (AddRange(rangeList, book, parsedInt, chapter, false, coerceReferenceRanges))
                            {
                                lastParsedIndex = parsedIndex;
                            }

                            // Spaces around the dash still form one span. In "3:16 - 18", the
                            // space after 16 has already added 16, the dash only sets this flag,
                            // and 18 then widens the range.
                            completeRange = true;
                            break;

                        // Whitespace ends a number only when it directly follows a digit.
                        // Whitespace after a comma or another space is skipped, so "18, 20" does
                        // not add 18 twice.
                        default:

                            // White space that does not follow a number is ignored.
                            if (!char.IsWhiteSpace(input) || isLastWhiteSpace)
                            {
                                // Unknown character.
                                if (AddRange(rangeList, book, parsedInt, chapter, completeRange, coerceReferenceRanges))
                                {
                                    // The accepted end moves to this character, so a comma or
                                    // space that ended a number is not part of the accepted text.
                                    lastParsedIndex = parsedIndex;
                                }

                                // White space - Assume this is a range delimiter.
                                completeRange = false;

                                // Commas and white space are accepted; anything else is invalid input.
                                if (!input.Equals(',') && !isLastWhiteSpace && !char.IsWhiteSpace(input))
                                {
                                    // Commas are accepted anywhere, and any character directly
                                    // after a digit is treated as the end of an entry, so "16a"
                                    // passes. A letter after a space or comma, as in "3:16 and
                                    // more", stops the parse with "3:16" accepted.
                                    isInvalidInput = true;
                                }
                            }

                            break;
                    }

                    // On invalid input, break from the loop.
                    if (isInvalidInput)
                    {
                        // Stops the scan at the character that failed. parsedIndex keeps that
                        // position for the final AddRange below.
                        break;
                    }
                }

                // Add the remaining text.
                if (!int.TryParse(parse, out parsedInt))
                {
                    // Digits still in the buffer when the text ends form the last number.
                    parsedInt = -1;
                }

                // Verse and chapter with no separator.
                if (parsedInt == -1)
                {
                    // Text that ends in a chapter separator, such as "3:", leaves 3 as the chapter
                    // with no verse. It is moved into parsedInt and the chapter is reset to 0, so
                    // AddRange adds the whole of chapter 3.
                    if (pendingChapterSeparator)
                    {
                        parsedInt = chapter;
                        chapter = 0;
                    }
                }

                // If the last number is accepted, lastParsedIndex becomes parsedIndex. That is
                // reference.Length after a full scan, or the index of the failing character after
                // a break.
                if (AddRange(rangeList, book, parsedInt, chapter, completeRange, coerceReferenceRanges))
                {
                    lastParsedIndex = parsedIndex;
                }
            }
            catch (Exception e)
            {
                // Write out any debug errors.
                AppLog.WriteLine("Pericope.ParseReference: '" + reference + "' is not a valid Bible passage: " + e.Message);

                // Any exception from the lookups abandons the whole reference, and the ranges
                // added so far are discarded. For example, a chapter of 0 as in "John 0" makes
                // GetVersesInChapter look up a key that was never added. parsedReference still
                // reports the text up to the last accepted number.
                parsedReference = reference.Substring(0, lastParsedIndex);

                // Return an empty range list.
                return new IntRangeCollection();
            }

            // The accepted text ends before the delimiter that closed the last accepted number;
            // "3:16 and more" gives "3:16".
            parsedReference = reference.Substring(0, lastParsedIndex);

            // Sort the collection.
            rangeList.Sort(true);

            // Return the collection.
            return rangeList;
        }

        /// <summary>
        /// Add a verse range to the rangeList collection.
        /// </summary>
        /// <param name="rangeList">The collection to add the range ids to.</param>
        /// <param name="book">The book the range values are found in.</param>
        /// <param name="parse">The parsed value that holds the valid book, chapter or verse.</param>
        /// <param name="chapter">The chapter the range values are found in.</param>
        /// <param name="completeRange">True if the range should be added as a range. False if the range should be added as an ID.</param>
        private static bool AddRange(IntRangeCollection rangeList, int book, int parse, int chapter, bool completeRange, bool coerceReferences)
        {
            // Ignore undefined parsed text.
            if (parse == -1)
            {
                // -1 means there is no number, from an empty buffer or a failed conversion.
                // Nothing is added, and the caller leaves lastParsedIndex where it was.
                return false;
            }

            // Store the current chapter information for later use.
            lastParsedChapter = chapter;
            
            // If the complete range collection is less than 1, there is no chapter/verse to form a complete range.
            if (rangeList.Count == 0)
            {
                // A span end with nothing before it, as in "-5", is added as a standalone value.
                completeRange = false;
            }

            IntRange range;
            int rangeIndex = 0;
            // Upper limit for the value: the chapter count when no chapter is known, the verse
            // count otherwise.
            int maxCount;

            // Get the IDs in that range.
            if (completeRange)
            {                
                // Completing a span takes the final range out of the list and widens its high end
                // while keeping its low end. The range, or its last per-chapter piece, is added
                // back below.
                rangeIndex = rangeList.Count - 1;
                range = rangeList[rangeIndex];
                rangeList.RemoveAt(rangeIndex);
            }
            else
            {
                // A fresh range for a standalone value; its low and high ends are filled below.
                range = new IntRange();
            }

            // Parse book only.
            if (chapter <= 0)
            {
                // Validate the address.
                if (parse > 1)
                {
                    // With no chapter known, the number is a chapter. A chapter above the book's
                    // count is clamped when it ends a span ("3-99" in John stops at 21) and
                    // rejected otherwise.
                    maxCount = bookChapterCount[book - 1];
                    if (parse > maxCount)
                    {
                        if (completeRange)
                        {
                            parse = maxCount;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                // Get the verse range for the chapter to get, or just the chapter.
                range.high = Pericope.GetVerseID(book, parse, 999, false, false, true);
                // GetVerseID clamps verse 999 to the chapter's last verse, so John 3 gives
                // 43003036. The chapter itself is not clamped in that call; a chapter over the
                // limit would return -1, and the value would be skipped.
                if (range.high < 0)
                {
                    return false;
                }

                if (!completeRange)
                {
                    // A new whole-chapter entry starts at verse 1. When completing a span, the
                    // earlier low end is kept instead, so "3-5" runs from 43003001 to 43005047.
                    range.low = Pericope.GetVerseID(book, parse, 1, false, false, true);
                    if (range.low < 0)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Validate the address.
                if (parse > 1)
                {
                    // With a chapter known, the number is a verse, checked against that chapter's
                    // count. A span end past the last verse is clamped ("3:30-40" ends at 36); a
                    // standalone verse past it is rejected.
                    maxCount = GetVersesInChapter(book, chapter);
                    if (parse > maxCount)
                    {
                        if (completeRange)
                        {
                            parse = maxCount;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                // Get the verse range for the chapter to get, or just the chapter.
                if (completeRange)
                {
                    // Span ends go through the coercing overload, which also clamps a chapter that
                    // is too large.
                    range.high = GetVerseID(book, chapter, parse);
                }
                else
                {
                    // A single verse uses the same id for low and high, with no coercion. -1 means
                    // it did not fit, and nothing is added.
                    range.low = range.high = GetVerseID(book, chapter, parse, false, false, false);

                    if (range.high < 0)
                    {
                        return false;
                    }
                }
            }

            // Chapter ranges cause a break in the range sequence.
            var lowChapter = GetChapter(range.low);
            // A range whose ends fall in different chapters is split into one entry per chapter;
            // WellFormatedPassage merges them again for display. John 3:16-5:2 becomes
            // 43003016–43003036, 43004001–43004054 and 43005001–43005002.
            var highChapter = GetChapter(range.high);
            int chapterIndex;
            if (lowChapter != highChapter)
            {
                // The first piece runs to the low chapter's last verse, which GetVerseID finds by
                // clamping 999.
                rangeList.Add(new IntRange(range.low, Pericope.GetVerseID(book, lowChapter, 999)));

                for (chapterIndex = lowChapter + 1; chapterIndex < highChapter; chapterIndex++)
                {
                    // Every chapter strictly between the two ends is added whole, from verse 1 to
                    // its clamped last verse.
                    rangeList.Add(new IntRange(Pericope.GetVerseID(book, chapterIndex, 1), Pericope.GetVerseID(book, chapterIndex, 999)));
                }

                // The last piece starts at verse 1 of the high chapter and keeps the requested
                // end.
                rangeList.Add(new IntRange(Pericope.GetVerseID(book, highChapter, 1), range.high));
            }
            else
            {
                // A range that stays within one chapter is added unchanged.
                rangeList.Add(range);
            }

            // true tells ParseReference to move lastParsedIndex to the current delimiter.
            return true;
        }
        #endregion
    }
}
