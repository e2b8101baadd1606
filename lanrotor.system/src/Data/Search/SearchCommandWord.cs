namespace LANROTOR.Data.Search
{
    #region Using Directives
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    #endregion

    /// <summary>
    /// Represents a terminal search command term for single words.
    /// </summary>
    public class SearchCommandWord : ISearchCommandTerm
    {
        #region Private Fields
        private string word;
        /// <summary>
        /// Null means the search is not limited to a field; the one-argument constructor leaves it
        /// null.
        /// </summary>
        private string fieldDelineator;
        #endregion

        #region Constructors
        public SearchCommandWord(string word)
        {
            this.word = word;
        }
        public SearchCommandWord(string word, string fieldDelineator)
        {
            this.word = word;
            this.fieldDelineator = fieldDelineator;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Returns the single-word search phrase.
        /// </summary>
        public string Word
        {
            get { return word; }
        }
        /// <summary>
        /// Returns the name of the field to search in, if any.
        /// </summary>
        public string FieldDelineator
        {
            get { return fieldDelineator; }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Executes the command and returns the results.
        /// </summary>
        public SearchResultCollection Execute()
        {
            // A single word is passed as a one-element list. With only one term, the Or operator
            // does not change the result.
            var list = new List<string>() { word };
            var results = SearchUtilities.PerformGlobalWordSearch(list, SearchCommandOperator.Or, true);
            // Results are narrowed to the named field after the global search. The null case, when
            // no field was given, is handled by FilterByField.
            return results.FilterByField(fieldDelineator);
        }
        #endregion
        #region ISearchCommandTerm Members

        public void WriteCommand(StringBuilder command)
        {
            // Writes only the word. The field name is not included, so text rebuilt from the
            // command loses the field filter.
            command.Append(word);
        }

        #endregion
    }
}
