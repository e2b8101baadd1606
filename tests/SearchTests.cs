/*
 * Checks search from both ends: a SearchCommand parses the user's text into groups of terms, which
 * the tests read from private fields through reflection, and a SearchResultCollection filters
 * results whose word hits come from WordIndex. Parsing lowercases words, drops stop words outside
 * quotes, and sorts terms into an and group, or groups, a not group, ranges, field terms and
 * scripture references. TextResult indexes its own text so that phrase filtering runs on plain
 * strings, and the WordIndex test checks how the hits of one object are merged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LANROTOR.Data;
using LANROTOR.Data.Indexing;
using LANROTOR.Data.Packages;
using LANROTOR.Data.Search;
using RENVATRA.Data;
using Xunit;

namespace LANROTOR.Tests {
    // lanrotor.system search: the user's text parsed into search commands, and results matched
    // through a word index.
    public class SearchTests {
        /// <summary>
        /// Reads a private SearchCommandGroup field by name; if the field is renamed, GetField
        /// returns null and the test fails with a NullReferenceException rather than an assertion.
        /// </summary>
        static SearchCommandGroup Terms(SearchCommand command, string group = "searchCommandAndGroup") {
            return (SearchCommandGroup)typeof(SearchCommand)
                .GetField(group, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(command);
        }

        [Fact]
        public void Parse_WordsAreAndedAndStopWordsDropped() {
            // "The" and "and" are dropped as stop words, and the remaining words are lowercased.
            var terms = Terms(new SearchCommand("The Lord and Shepherd"));
            Assert.Equal(SearchCommandOperator.And, terms.SearchOperator);
            Assert.Equal(new[] { "lord", "shepherd" }, terms.ConvertAll(t => ((SearchCommandWord)t).Word));
        }

        [Fact]
        public void Parse_QuotedTextIsOneExactPhrase() {
            var terms = Terms(new SearchCommand("\"the Lord is my shepherd\" psalm"));
            Assert.Equal(2, terms.Count);
            // Inside quotes the stop words the, is and my stay, so the phrase keeps every word in
            // order.
            Assert.Equal(new[] { "the", "lord", "is", "my", "shepherd" }, (SearchCommandExactPhrase)terms[0]);
            Assert.Equal("psalm", ((SearchCommandWord)terms[1]).Word);
        }

        [Fact]
        public void Parse_ScriptureReferenceIsOnePericopeTerm() {
            var terms = Terms(new SearchCommand("John 3:16 love"));
            Assert.Equal(2, terms.Count);
            var command = new System.Text.StringBuilder();
            terms[0].WriteCommand(command);
            // The reference is written back as the pericope's formatted passage in braces, so the
            // text was taken as one reference and not as three words.
            Assert.Equal("{" + Pericope.Parse("John 3:16").WellFormatedPassage + "}", command.ToString());
            Assert.Equal("love", ((SearchCommandWord)terms[1]).Word);

            // A book's abbreviation inside a word ("is" in "Paris") is no reference.
            int book;
            string abbreviation;
            // 6 is the position of John in the text: the letters of Paris fill positions 0 to 4
            // and the space is 5, so the search skipped the is inside Paris.
            Assert.Equal(6, Pericope.FindBookName("Paris John 3:16", 0, out book, out abbreviation));
        }

        [Fact]
        public void Parse_EmptyTextHasNoTermsAndFindsNothing() {
            var command = new SearchCommand("");
            Assert.Empty(Terms(command));
            Assert.Empty(command.Execute());
        }

        [Fact]
        public void Parse_OrGroupsNotExcludesRangesAndFields() {
            // A closing parenthesis with no opening one is ignored.
            Assert.Equal(new[] { "grace", "mercy" }, Terms(new SearchCommand("grace) mercy")).ConvertAll(t => ((SearchCommandWord)t).Word));

            // The and group holds three terms: an or group for grace or mercy, the range 100-103
            // expanded to four numbers, and author:watts, whose field becomes authors; not wrath
            // goes to the separate not group.
            var command = new SearchCommand("grace or mercy not wrath 100-103 author:watts");
            var terms = Terms(command);
            Assert.Equal(3, terms.Count);
            var or = (SearchCommandGroup)terms[0];
            Assert.Equal(SearchCommandOperator.Or, or.SearchOperator);
            Assert.Equal(new[] { "grace", "mercy" }, or.ConvertAll(t => ((SearchCommandWord)t).Word));
            Assert.Equal(new[] { "100", "101", "102", "103" }, (SearchCommandWordRange)terms[1]);
            var author = (SearchCommandWord)terms[2];
            Assert.Equal("watts", author.Word);
            Assert.Equal("authors", author.FieldDelineator);
            Assert.Equal("wrath", ((SearchCommandWord)Terms(command, "searchCommandNotGroup")[0]).Word);
        }

        // A result whose word hits come from a word index built over its text.
        class TextResult : ISearchResult {
            readonly string text, recordsetName;
            readonly Index<string, iHit> hits = new Index<string, iHit>();
            public TextResult(string text, string recordsetName = "Hymns") {
                this.text = text;
                this.recordsetName = recordsetName;
                // Each word found in the text has its hit labelled with the word and filed under
                // it, so WixHits maps every indexed word to its hits.
                WordIndex.AddText(text, (word, hit) => { hit.Word = word; hits.Add(word, hit); });
            }
            public List<iHit> AllHits { get { var all = new List<iHit>(); foreach (var h in hits.Values) all.AddRange(h); return all; } }
            public string Group { get { return "Test"; } }
            public IModule Module { get { return null; } }
            public IPackage Package { get { return null; } }
            public string RecordsetName { get { return recordsetName; } }
            public IModuleRecord Record { get { return null; } }
            public string Title { get { return text; } }
            public Index<string, iHit> WixHits { get { return hits; } }
            public object CreateTooltip() { return null; }
            public string GetXamlIndicated(iHitContext context) { return text; }
            public void MergeHits(ISearchResult result) { }
            public int GetScore() { return hits.ValueCount; }
        }

        [Fact]
        public void Match_ExactPhraseKeepsOnlyConsecutiveHits() {
            var results = new SearchResultCollection {
                new TextResult("The Lord is my shepherd, I shall not want"),
                new TextResult("My shepherd is the Lord"),
            };
            // The second text holds all four words but not in this order, so only the first
            // survives, and its hits are narrowed to the phrase's words.
            var matched = results.FilterByPhrase(new List<string> { "lord", "is", "my", "shepherd" });
            var hit = Assert.Single(matched);
            Assert.Equal(new[] { "lord", "is", "my", "shepherd" }, new List<string>(hit.WixHits.Keys));
        }

        [Fact]
        public void Match_PhraseWithAStopWordIsCheckedAgainstTheText() {
            var results = new SearchResultCollection {
                new TextResult("Hail to the Lord's anointed"),
                new TextResult("Hail of the Lord's anointed"),
            };
            // To and the leave no hits in the word index, so both texts have the same indexed
            // words hail and lord's; only comparing the phrase with the text itself tells to from
            // of.
            var matched = results.FilterByPhrase(new List<string> { "hail", "to", "the", "lord's" });
            Assert.Equal("Hail to the Lord's anointed", Assert.Single(matched).Title);
        }
    
        [Fact]
        public void Index_KeepsOneEntryPerObjectWithAllItsHits() {
            var index = new WordIndex();
            var hymn = new ObjectReference("Hymns", System.Guid.NewGuid(), System.Guid.NewGuid());
            var collect = new ObjectReference("Collects", System.Guid.NewGuid(), System.Guid.NewGuid());
            index.AddText("Lord, have mercy; Lord, hear", hymn, hit => hit.Field = "");
            index.AddText("The Lord is my shepherd", collect, hit => hit.Field = "Title");
            index.AddText("Mercy", hymn, hit => hit.Field = "Title");
            // Lord is found in the hymn and the collect, giving two entries; the hymn's, added
            // first, holds hits at positions 0 and 3 of Lord, have, mercy, Lord, hear, because
            // punctuation does not count as a word.
            Assert.Equal(2, index["lord"].Count);
            Assert.Equal(new[] { 0, 3 }, index["lord"][0].Hits.Select(h => h.WordIndex));
            // The second AddText for the same hymn adds to its existing entry rather than making a
            // new one, so mercy has one entry with hits from both fields.
            var mercy = Assert.Single(index["mercy"]);
            Assert.True(mercy.Equals(hymn));
            Assert.Equal(new[] { "", "Title" }, mercy.Hits.Select(h => h.Field));
            // The is a stop word and is not indexed.
            Assert.False(index.Contains("the"));
        }

        [Fact]
        public void Filter_KeepsTheRecordsetsOfTheChosenKinds() {
            var results = new SearchResultCollection {
                new TextResult("a", "Hymns"), new TextResult("b", "Rites"), new TextResult("c", "Collects"),
                new TextResult("d", "Holidays"), new TextResult("e", "BibleText"),
            };
            // Rites counts under Elements here, and Collects, Holidays and BibleText fall under
            // neither flag; Everything keeps all five results and None keeps none.
            Assert.Equal(new[] { "a", "b" }, results.Filter(SearchRecordsetFilter.Hymns | SearchRecordsetFilter.Elements).Select(r => r.Title));
            Assert.Equal(5, results.Filter(SearchRecordsetFilter.Everything).Count);
            Assert.Empty(results.Filter(SearchRecordsetFilter.None));
        }
    }
}
