/*
 * Acts as a search term made of a word list. Executing it runs a global search over the words
 * joined with Or, then narrows the results to the field named by the delineator given at
 * construction.
 */
using System.Collections.Generic;
using System.Text;
using LANROTOR.Data;
using RENVATRA.Documents;
using RENVATRA.Controls;

namespace LANROTOR.Data.Search
{
    public class SearchCommandWordRange: List<string>, ISearchCommandTerm
    {
        #region Constructor

        public SearchCommandWordRange(List<string> words)
        {
            this.Add(words);
        }

        public SearchCommandWordRange(List<string> words, string fieldDelineator)
        {
            this.Add(words);
            this.fieldDelineator = fieldDelineator;
        }

        private string fieldDelineator;
        public string FieldDelineator {
            get { return this.fieldDelineator; }
        }

        #endregion //Constructor

        #region ISearchTerm Members

        public SearchResultCollection Execute()
        {
            // The field filter runs only after the whole global search, so every match is found
            // first and then pruned by field.
            return SearchUtilities.PerformGlobalWordSearch(this, SearchCommandOperator.Or, true).FilterByField(this.fieldDelineator);
        }

        public void WriteCommand(StringBuilder command)
        {
        }

        #endregion
    }
}
