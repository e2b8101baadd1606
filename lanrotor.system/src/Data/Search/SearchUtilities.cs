/*
 * Provides static helpers that search every open module in Globals.Modules and gather each
 * module's results into one SearchResultCollection, plus helpers that render search hits as WPF
 * inlines. HighlightResults calls FindFirstWord repeatedly to find the earliest whole-word match.
 * For each match it emits the preceding text, a yellow highlighted span and finally the remainder,
 * optionally clipping long stretches with ellipses and wrapping the clip in quotation marks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Media;
using RENVATRA;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data.Search {
   public static class SearchUtilities {
      #region Methods
      /// <summary>
      /// Bible modules are searched through their own Index and yield verse results, and every
      /// other open module through its word index; closed modules are skipped.
      /// </summary>
      public static SearchResultCollection PerformGlobalWordSearch(List<string> words,
            SearchCommandOperator op, bool loadHits) {
         SearchResultCollection result = new SearchResultCollection();
         IModule module;
         List<VerseSearchResult> vResults;
         SearchResultCollection objResults;
         for(int i = 0; i < Globals.Modules.Count; i++) {
            module = Globals.Modules[i];
            if(module.IsOpen) {
               if(module is Bible) {
                  vResults = ((Bible)module).Index.Search(words, op, true);
                  result.Add(vResults);
               } else {
                  objResults = module.WordIndex.Search(words, op, true);
                  result.Add(objResults);
               }
            }
         }
         return result;
      }

      /// <summary>
      /// Returns the smallest start index among the words whose first case-insensitive occurrence
      /// from startIndex is followed by a non-alphanumeric character or the end of text, and stores
      /// that word in matchedWord; returns -1 if there is none. E.g. words ["grace","lord"] in "The
      /// Lord of grace" give 4 with matchedWord "lord". On a tie the earlier word in the list wins,
      /// because the comparison is strict.
      /// </summary>
      public static int FindFirstWord(string text, int startIndex, IList<string> words, ref string matchedWord) {
         int result = -1;
         int index;
         int next;
         string word;
         for(int i = 0; i < words.Count; i++) {
            word = words[i];
            index = text.IndexOf(word, startIndex, StringComparison.InvariantCultureIgnoreCase);
            if(index >= 0) {
               next = index + word.Length;
               // '\0' marks the end of text so the boundary test below also accepts a match that
               // ends the string.
               char nextChar = next == text.Length ? '\0' : text[next];
               if(nextChar.Equals('\0') || !char.IsLetterOrDigit(nextChar)) {
                  // We must be at a word break to consider this. We don't
                  // want the hit to be part of another word; that would be
                  // a phantom hit.
                  // This issue arose when searching for "Lord Is" with the
                  // Other Services 1.5 collection. "Alleluia is here" was
                  // indicated, because "is" matched the "is" in "Alleluia."
                  if((index < result) || (result < 0)) {
                     result = index;
                     matchedWord = word;
                  }
               }
            }
         }
         return result;
      }

      public static void HighlightResults(string line, IList<string> words, InlineCollection inlines,
          bool addLinesWithoutHits, bool addLineBreak, bool quoteClips, bool clipLines) {
         line = line.Trim();
         int truncateIndex = -1;
         bool hadMatch = false;
         bool needLineBreak = addLineBreak;
         bool needQuote = quoteClips;
         int index;
         string matchedWord = "";
         // Each pass consumes the text up to and including the match, so searching restarts at
         // index 0 of the shrinking remainder.
         while((index = FindFirstWord(line, 0, words, ref matchedWord)) >= 0) {
            hadMatch = true;
            // The line break and opening quote are emitted once, before the first match only.
            if(needLineBreak) {
               inlines.Add(new LineBreak());
               needLineBreak = false;
            }
            if(needQuote) {
               inlines.Add(new Run("“"));
               needQuote = false;
            }
            // Part of the line precedes the text to be highlighted.
            string text = line.Substring(0, index);
            // A long prefix is cut back to the text after the last space at or before Length-20,
            // e.g. a 40-character prefix keeps what follows the last space at or before position
            // 20, led by an ellipsis. With no such space it is left whole.
            if(text.Length > 28) {
               if(clipLines) {
                  truncateIndex = text.LastIndexOf(' ', text.Length - 20);
                  if(truncateIndex > 0) {
                     text = "…" + text.Substring(truncateIndex + 1);
                  }
               }
            }
            inlines.Add(new Run(text));
            // We store the open word to be case-preserving.
            // e.g. We want "BEHOLD" in a hymn title to appear in all caps.

            // The matched word itself should now be highlighted.
            Span span = new Span();
            span.Background = Brushes.Yellow;
            // The highlighted text is taken from the line rather than from matchedWord, so the
            // line's own casing is kept.
            span.Inlines.Add(new Run(line.Substring(index, matchedWord.Length)));
            inlines.Add(span);

            line = line.Substring(index + matchedWord.Length);
         }
         // A line without any match is dropped unless addLinesWithoutHits is set; if no line break
         // has been emitted yet, one goes first.
         if(hadMatch || addLinesWithoutHits) {
            if(needLineBreak) {
               inlines.Add(new LineBreak());
            }
            if(line.Length > 28) {
               if(clipLines) {
                  // The tail is cut at the first space at or after index 20 and closed with an
                  // ellipsis, keeping only the words just after the last hit.
                  truncateIndex = line.IndexOf(' ', 20);
                  if(truncateIndex > 0) {
                     line = line.Substring(0, truncateIndex) + "…";
                  }
               }
            }
            inlines.Add(new Run(line));
         }
         // The closing quote is added only if the opening one was, which means only when at least
         // one match occurred.
         if(quoteClips && !needQuote) {
            inlines.Add(new Run("”"));
         }
      }
      #endregion Methods

      #region Manual Search Methods
      public static SearchResultCollection PerformGlobalScriptureSearch(
          Pericope pericope) {
         // A single pericope is wrapped in a one-element collection and searched the same way.
         return PerformGlobalScriptureSearch(new PericopeCollection() { pericope });
      }

      public static SearchResultCollection PerformGlobalScriptureSearch(
          PericopeCollection pericopes) {
         SearchResultCollection result = new SearchResultCollection();
         IModule module;
         SearchResultCollection modResults;
         for(int i = 0; i < Globals.Modules.Count; i++) {
            module = Globals.Modules[i];
            if(module.IsOpen) {
               // Every open module, Bible or not, is searched through its scripture index for the
               // pericopes.
               modResults = module.ScriptureIndex.Search(pericopes);
               result.Add(modResults);
            }
         }
         return result;
      }
      #endregion Manual Search Methods
   }
}
