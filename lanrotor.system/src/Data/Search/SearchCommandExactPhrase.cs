/*
 * A search term built from the words of a quoted phrase, optionally tied to one field.
 * WriteCommand writes the words back between double quotes. Execute ANDs a word search over each
 * indexable word, keeps only results whose hits are consecutive, then narrows them to
 * FieldDelineator's field.
 */
namespace LANROTOR.Data.Search
{
    using System;
    using System.Data.Common;
    using System.Text;
    using System.Collections.Generic;

    public sealed class SearchCommandExactPhrase
        : List<string>
        , ISearchCommandTerm
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used; Execute still passes it to
        /// FilterByField.
        /// </summary>
        private string fieldDelineator;

        public SearchCommandExactPhrase()
        {

        }

        public SearchCommandExactPhrase(string fieldDelineator)
        {
            this.fieldDelineator = fieldDelineator;
        }

        public string FieldDelineator
        {
            get { return this.fieldDelineator; }
        }

        public void WriteCommand(System.Text.StringBuilder command)
        {
            command.Append("\"");
            for (int i = 0; i < this.Count; i++)
            {
                if (i > 0)
                {
                    command.Append(" ");
                }
                command.Append(this[i]);
            }
            command.Append("\"");
        }

        public SearchResultCollection Execute()
        {
            // An empty phrase returns an empty collection without running any search.
            if (this.Count == 0)
            {
                return new SearchResultCollection();
            }

            string word;
            // search for all words
            SearchCommandGroup group = new SearchCommandGroup(SearchCommandOperator.And);
            for (int i = 0; i < this.Count; i++)
            {
                word = this[i];
                // if the word can be searched
                if (word.IsIndexableWord())
                {
                    // search
                    group.Add(new SearchCommandWord(word));
                }
            }
            // Words that are not indexable are left out of the search, but the full word list
            // still goes to FilterByPhrase.
            SearchResultCollection results = group.Execute();
            // with all results, select only those whose hits are consecutive
            results = results.FilterByPhrase(this);
            // with all results, select words within a certain field
            return results.FilterByField(this.FieldDelineator);
        }
    }
}
