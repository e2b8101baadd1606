/*
 * Represents a search term that matches one scripture passage. Execute runs a global scripture
 * search for that pericope, adds a result for the pericope itself in the default Bible, and
 * filters by the field delineator. WriteCommand writes the passage, wrapped in braces, into a
 * command string.
 */
#region Namespace and Usings

using System;
using System.Text;

#endregion

namespace LANROTOR.Data.Search {
    public sealed class SearchCommandPericope: ISearchCommandTerm {

        #region Private Fields

        private Pericope pericope;
        /// <summary>
        /// Stays null when the one-argument constructor is used, and is passed as it is to
        /// FilterByField.
        /// </summary>
        private String fieldDelineator;

        #endregion

        #region Construction

        public SearchCommandPericope(Pericope pericope) {
            this.pericope = pericope;
        }

        public SearchCommandPericope(Pericope pericope, String fieldDelineator) {
            this.pericope = pericope;
            this.fieldDelineator = fieldDelineator;
        }

        #endregion

        #region Public Properties

        public String FieldDelineator {
            get { return fieldDelineator; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The filter is applied to the search results and again after the direct pericope result
        /// is added, so that result is kept only if it passes the same filter.
        /// </summary>
        public SearchResultCollection Execute() {
            var pericopes = new PericopeCollection();
            pericopes.Add(pericope);
            SearchResultCollection results = SearchUtilities.PerformGlobalScriptureSearch(pericopes).FilterByField(fieldDelineator);
            results.Add(new PericopeSearchResult(Globals.DefaultBible, pericope));
            return results.FilterByField(fieldDelineator);
        }

        /// <summary>
        /// Appends the pericope's WellFormatedPassage enclosed in braces.
        /// </summary>
        public void WriteCommand(StringBuilder command) {
            command.Append("{");
            command.Append(pericope.WellFormatedPassage);
            command.Append("}");
        }

        #endregion

    }

}
