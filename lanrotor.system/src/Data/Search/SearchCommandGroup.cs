/*
 * Builds a tree of search terms joined by one operator, runs it, and writes it back as a
 * parenthesised command string. Execute runs each child, filters every result set by the group's
 * field delineator, and folds them into the first set with CombineValues. Under a non-And
 * operator, plain words with no field delineator are gathered and sent to one global word search
 * instead of running one by one.
 */
using System;
using System.Collections.Generic;

namespace LANROTOR.Data.Search
{
	public class SearchCommandGroup : List<ISearchCommandTerm>, ISearchCommandTerm
	{
		SearchCommandOperator searchOperator;
		string fieldDelineator;

		public SearchCommandGroup( SearchCommandOperator searchOperator )
		{
			this.searchOperator = searchOperator;
		}
		public SearchCommandGroup( SearchCommandOperator searchOperator, string fieldDelineator )
		{
			this.searchOperator = searchOperator;
			this.fieldDelineator = fieldDelineator;
		}
		public SearchCommandOperator SearchOperator
		{
			get { return searchOperator; }
		}
		public string FieldDelineator
		{
			get { return fieldDelineator; }
		}

		public virtual SearchResultCollection Execute()
		{
			// An empty group yields an empty collection, which also keeps results[0] below from
			// being read on an empty list.
			if ( Count == 0 )
				return new SearchResultCollection();

			List<SearchResultCollection> results = new List<SearchResultCollection>();
			int i;
			if ( searchOperator == SearchCommandOperator.And )
			{
				for ( i = 0; i < Count; i++ )
				{
					results.Add( this[ i ].Execute() );
				}
				// Smallest set first: And combining only removes items from the first collection,
				// so starting from the smallest keeps the kept set and the later scans short.
				results.Sort( delegate( SearchResultCollection a, SearchResultCollection b )
				{
					return a.Count - b.Count;
				} );
			}
			else
			{
				List<string> words = new List<string>();
				ISearchCommandTerm item;
				SearchCommandWord word;
				for ( i = 0; i < Count; i++ )
				{
					item = this[ i ];
					word = item as SearchCommandWord;
					if ( word != null && word.FieldDelineator == null )
					{
						words.Add( word.Word );
					}
					else
					{
						results.Add( item.Execute() );
					}
				}
				if ( words.Count > 0 )
				{
					results.Add( SearchUtilities.PerformGlobalWordSearch(
						words, searchOperator, false ) );
				}
				// Largest set first here, so the fewest results need to be matched and appended to
				// it.
				results.Sort( delegate( SearchResultCollection a, SearchResultCollection b )
				{
					return b.Count - a.Count;
				} );
			}
			for ( i = 0; i < results.Count; i++ )
			{
				results[ i ] = results[ i ].FilterByField( fieldDelineator );
			}
			// This first collection is changed in place and returned.
			SearchResultCollection combinedResults = results[ 0 ];
			for ( int i2 = 1; i2 < results.Count; i2++ )
			{
				CombineValues( combinedResults, results[ i2 ] );
			}
			return combinedResults;
		}
		/// <summary>
		/// Children are joined by the operator name in upper case, so an And group of two words
		/// writes "(x AND y)" if each word writes its own text; an empty group writes nothing.
		/// </summary>
		public virtual void WriteCommand( System.Text.StringBuilder command )
		{
			if ( Count > 0 )
			{
				command.Append( "(" );
				this[ 0 ].WriteCommand( command );
				for ( int i = 1; i < Count; i++ )
				{
					command.Append( " " );
					command.Append( searchOperator.ToString().ToUpper() );
					command.Append( " " );
					this[ i ].WriteCommand( command );
				}
				command.Append( ")" );
			}
		}

		protected void CombineValues( SearchResultCollection combinedResults, SearchResultCollection results )
		{
			CombineValues( combinedResults, results, searchOperator );
		}
		public static void CombineValues( SearchResultCollection combinedResults, SearchResultCollection results, SearchCommandOperator combineMode )
		{
			ISearchResult result;
			if ( combineMode == SearchCommandOperator.Or )
			{
				{
					bool matched;
					ISearchResult newResult;
					// Each new result is merged into every equal result already present, and only
					// one with no equal is appended.
					for ( int i = 0; i < results.Count; i++ )
					{
						newResult = results[ i ];
						matched = false;
						for ( int c = 0; c < combinedResults.Count; c++ )
						{
							result = combinedResults[ c ];
							// test detection/comparison
							if ( newResult.Equals( result ) )
							{
								// merge/coalesce
								result.MergeHits( newResult );
								matched = true;
							}
						}
						// no match, so just add
						if ( !matched )
							combinedResults.Add( newResult );
					}
				}
			}
			else if ( combineMode == SearchCommandOperator.And )
			{
				{
					int newIndex;
					// The index moves on only when an item is kept, because RemoveAt shifts the
					// next item into slot i. Operators other than Or and And leave combinedResults
					// unchanged.
					for ( int i = 0; i < combinedResults.Count; )
					{
						result = combinedResults[ i ];
						newIndex = results.IndexOf( result );
						// if its not in the new results, remove it
						if ( newIndex < 0 )
						{
							combinedResults.RemoveAt( i );
						}
						else
						{
							// hit bundling
							result.MergeHits( results[ newIndex ] );
							i++;
						}
					}
				}
			}
		}
	}
}
