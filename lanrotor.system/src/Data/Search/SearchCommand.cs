/*
 * Parses a user's search text into a tree of search terms and runs it. The constructor lowercases
 * the text and scans it character by character, collecting words. At each delimiter it decides
 * whether the word is a field prefix, an operator, a scripture reference or a plain word.
 * Parentheses push and pop groups on a stack, quotes open an exact phrase, and a hyphen lets two
 * numbers form a range. AddSearchTerm places each term according to the pending operator, sending
 * NOT terms to a separate group, and Execute subtracts that group's results from the main group's.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LANROTOR.Data.Search
{
	/// <summary>
	/// Represents a search command that a user may enter.
	/// </summary>
	public sealed class SearchCommand
	{
		#region Members
		/// <summary>
		/// The wildcard to match a many characters.
		/// </summary>
		public const char MATCH_MANY_WILDCARD = '*';

		/// <summary>
		/// The wildcard to match one character.
		/// </summary>
		public const char MATCH_ONE_WILDCARD = '?';

		/// <summary>
		/// This is the root group, joined with And. NOT terms go to the second group, built with
		/// Or, and Execute removes that group's results from this one's.
		/// </summary>
		private SearchCommandGroup searchCommandAndGroup = new SearchCommandGroup(SearchCommandOperator.And);
		private SearchCommandGroup searchCommandNotGroup = new SearchCommandGroup(SearchCommandOperator.Or);
		#endregion

		#region Constructor
		public SearchCommand(string text)
		{
			bool openedQuote = false;
			SearchCommandExactPhrase phrase = null;

			SearchCommandOperator searchOperator = SearchCommandOperator.And;
			StringBuilder sb = new StringBuilder();
			string word;
			string fieldDelineator = null; // the field like title or hymnal

			char c;
			SearchCommandGroup group;
			ISearchCommandTerm specialTerm;

			// Lower case, as the word index stores its words and as the operators and field names
			// below are written.
			text = RENVATRA.Data.DataUtilities.GetIndexableText(text).ToLowerInvariant();

			// We use a stack to keep track of the current and active parenthesees.
			Stack<SearchCommandGroup> stack = new Stack<SearchCommandGroup>();
			// The root stays at the bottom of the stack, since ')' pops only while more than one
			// group remains.
			stack.Push(this.searchCommandAndGroup);
			
			// Go through all the characters, including one extra character at the end
			// to build the last word if there is one.
			for (int i = 0; i <= text.Length; i++)
			{
				// The extra pass past the end uses '\0', which is not a word character, so the
				// last word is flushed like any other.
				c = i == text.Length ? '\0' : text[i];
				// If the current character is part of a word
				// then append it to the current StringBuilder
				// but also make it a wildcard.
				if (Char.IsLetterOrDigit(c) || c == SearchCommand.MATCH_MANY_WILDCARD ||
					c == SearchCommand.MATCH_ONE_WILDCARD || text.IsApostrophe(i))
				{
					// Wildcards are kept in the word as '%' for many characters and '_' for one.
					if (c == SearchCommand.MATCH_MANY_WILDCARD)
						c = '%';
					else if (c == SearchCommand.MATCH_ONE_WILDCARD)
						c = '_';
					sb.Append(c);
				}
				else
				{
					int skipLength;

					// Create the new word and clear 
					// the StringBuilder for the next word.
					word = sb.ToString();
					sb = new StringBuilder();

					// Inside quotes every non-empty word joins the phrase, so operators and field
					// names are not recognized there. An unclosed quote sends the rest of the text
					// into the phrase.
					if (openedQuote)
					{
						if (!string.IsNullOrEmpty(word))
							phrase.Add(word);
						if (c == '"')
						{
							openedQuote = false;
							phrase = null;
						}
					}
					else if (c != ':' || !this.RecognizeFieldDelineator(word, ref fieldDelineator))
					{
						// Reached unless the word ends in ':' and names a known field. For
						// "author:smith", the colon sets fieldDelineator to "authors" and adds
						// nothing, and then "smith" is handled with that field. An unknown prefix
						// such as "foo:" falls through here, and "foo" is handled like any other
						// word.
						if (this.RecognizeSearchOperator(word, ref searchOperator)) { }
						else if (this.RecognizeSpecialSearchTerms(word, fieldDelineator, text, i, out specialTerm, out skipLength))
						{
							this.AddSearchTerm(stack, specialTerm, ref searchOperator, fieldDelineator);
							// Moves i to one before the end of the parsed passage, so the loop's
							// increment lands just past it. For "john 3:16 love", the word "john"
							// ends at i 4. A parsed passage of length 9 gives i = 4 + 9 - 5 = 8,
							// and the increment then reaches 9, the space after "16".
							i += skipLength - (word.Length+1);
							continue;
						}
						else if (word.IsIndexableWord())
							this.AddSearchTerm(stack, new SearchCommandWord(word, fieldDelineator), ref searchOperator, fieldDelineator);

						switch (c)
						{
							case '"':
								openedQuote = true;
								phrase = new SearchCommandExactPhrase(fieldDelineator);
								this.AddSearchTerm(stack, phrase, ref searchOperator, fieldDelineator);
								break;

							case '(':
								group = new SearchCommandGroup(SearchCommandOperator.And, fieldDelineator);
								this.AddSearchTerm(stack, group, ref searchOperator, fieldDelineator);
								stack.Push(group);
								break;
							case ')':
								if (stack.Count > 1)
									stack.Pop();
								break;

							// A hyphen only marks the next word for a range; "-word" with a word
							// that is not a number simply adds that word with And.
							case '-':
								searchOperator = SearchCommandOperator.Hyphen;
								break;
						}

						// A field prefix applies only to the term or group that directly follows
						// it.
						fieldDelineator = null;
					}
				}
			}
		}
		#endregion

		#region Public Methods
		public SearchResultCollection Execute()
		{
			SearchResultCollection andResults = this.searchCommandAndGroup.Execute();
			SearchResultCollection notResults = this.searchCommandNotGroup.Execute();
			RENVATRA.CollectionUtilities.CombineCollections<ISearchResult>(andResults, notResults, RENVATRA.CollectionCombineMode.Not);
			return andResults;
		}
        #region AddSearchTerm
        private void AddSearchTerm(Stack<SearchCommandGroup> stack, ISearchCommandTerm term, ref SearchCommandOperator searchOperator, string fieldDelineator)
        {
            SearchCommandGroup topGroup;
            switch (searchOperator)
            {
                case SearchCommandOperator.And:
                    // And pops out of any open Or groups back to the nearest And group; the root
                    // is And, so the loop stops there. For "a or b c", the root ends up as [Or(a,
                    // b), c].
                    while (stack.Peek().SearchOperator == SearchCommandOperator.Or)
                        stack.Pop();
                    stack.Peek().Add(term);
                    break;

                case SearchCommandOperator.Hyphen:
                    SearchCommandWord word = term as SearchCommandWord;
                    if (word != null)
                    {
                        string lastText = word.Word;
                        if (lastText.IsNumber())
                        {
                            topGroup = stack.Peek();
                            if (topGroup.Count > 0)
                            {
                                int index = topGroup.Count - 1;
                                SearchCommandWord lastWord = topGroup[index] as SearchCommandWord;
                                if (lastWord != null)
                                {
                                    string firstText = lastWord.Word;
                                    if (firstText.IsNumber())
                                    {
                                        // For "10-12", the earlier "10" is replaced by a range of
                                        // "10", "11" and "12"; a reversed range such as "12-10"
                                        // gives an empty list.
                                        int firstNumber = int.Parse(firstText);
                                        int lastNumber = int.Parse(lastText);
                                        List<string> stringList = new List<string>();
                                        for (int i = firstNumber; i <= lastNumber; i++)
                                            stringList.Add(i.ToString());
                                        topGroup.RemoveAt(index);
                                        topGroup.Add(new SearchCommandWordRange(stringList, fieldDelineator));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // If we didn't break above, we want to add this word like normal, so just
                    // set the searchOperator back to And and add this term again.
                    searchOperator = SearchCommandOperator.And;
                    this.AddSearchTerm(stack, term, ref searchOperator, fieldDelineator);
                    break;

                case SearchCommandOperator.Not:
                    // NOT terms bypass the stack, so they are excluded from the whole result even
                    // when written inside parentheses.
                    this.searchCommandNotGroup.Add(term);
                    break;

                case SearchCommandOperator.Or:
                    if (stack.Peek().SearchOperator == SearchCommandOperator.And)
                    {
                        // When the top group is And, its last term is moved into a new Or group
                        // that is then pushed, so "a or b or c" builds a single Or(a, b, c). With
                        // an empty top group, the Or group starts with just the new term.
                        SearchCommandGroup group = new SearchCommandGroup(SearchCommandOperator.Or, fieldDelineator);
                        topGroup = stack.Peek();
                        if (topGroup.Count > 0)
                        {
                            int i = topGroup.Count - 1;
                            ISearchCommandTerm lastTerm = topGroup[i];
                            topGroup.RemoveAt(i);
                            group.Add(lastTerm);
                        }
                        topGroup.Add(group);
                        stack.Push(group);
                    }
                    stack.Peek().Add(term);
                    break;
            }
            // Resetting to And makes each operator apply only to the next term.
            searchOperator = SearchCommandOperator.And;
        }
        #endregion
        #endregion

        #region Private Methods
        #region CleanWord
        private string CleanWord(string word)
		{
			char c;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < word.Length; i++)
			{
				c = word[i];
				// An apostrophe is kept only when a letter follows it, so "o'er!" becomes "o'er"
				// and a trailing apostrophe is dropped.
				if (Char.IsLetterOrDigit(c) || (c == '\'' && i + 1 < word.Length && Char.IsLetter(word[i + 1])))
					sb.Append(c);
			}
			return sb.ToString();
		}
		#endregion

        #region RecognizeSpecialSearchTerms
        private bool RecognizeSpecialSearchTerms(string word, string fieldDelineator, string text, int i, out ISearchCommandTerm specialTerm, out int specialTermLength)
        {
            // Both outputs are reset, so a failed match yields null and 0.
            specialTerm = null;
            specialTermLength = 0;
            if (RecognizePericope(word, fieldDelineator, text, i, ref specialTerm, ref specialTermLength))
                return true;
            return false;
        }
        #endregion

        #region RecognizePericope
        private bool RecognizePericope(string word, string fieldDelineator, string text, int i, ref ISearchCommandTerm specialTerm, ref int specialTermLength)
        {
            if (Pericope.IsBookName(word) || Pericope.IsBookNameFragment(word))
            {
                // The reference starts with the word and runs on through the rest of the text from
                // the delimiter, so "rom" followed by " 8:28" is parsed as one passage.
                string reference = word + text.Substring(i);
                Pericope pericope = Pericope.Parse(reference, false, false);
                if (pericope.IsValid)
                {
                    specialTerm = new SearchCommandPericope(pericope, fieldDelineator);
                    specialTermLength = pericope.ParsedPassage.Length;
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region RecognizeFieldDelineator
        private bool RecognizeFieldDelineator(string word, ref string fieldDelineator)
		{
			switch (word)
			{
				case "author":  fieldDelineator = "authors"; return true;
				case "copyright":  fieldDelineator = "copyrights"; return true;
				// The holiday, meter and title prefixes are accepted but leave fieldDelineator as
				// it was.
				case "holiday": return true;
				case "meter": return true;
				case "page":  fieldDelineator = "pagenumber"; return true;
				case "text":  fieldDelineator = ""; return true; // this should search ALL
				case "title": return true;
				case "topic": fieldDelineator = "topics"; return true;
				default:
					fieldDelineator = null; return false;
			}
		}
		#endregion

		#region RecognizeSearchOperator
		private bool RecognizeSearchOperator(string word, ref SearchCommandOperator searchOperator)
		{
			// Plain equality is enough because the constructor lowercased the text.
			if (word.Equals("or"))
			{
				searchOperator = SearchCommandOperator.Or;
				return true;
			}
			else if (word.Equals("and"))
			{
				searchOperator = SearchCommandOperator.And;
				return true;
			}
			else if (word.Equals("not"))
			{
				searchOperator = SearchCommandOperator.Not;
				return true;
			}
			return false;
		}
		#endregion
		#endregion
	}
}
