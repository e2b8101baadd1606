/*
 * Keeps a SQL table of the words in a Bible's verses for full-text search. AddVerseBml splits a
 * verse's markup into words with WordIndex.AddText and inserts one row per distinct word, holding
 * the verse number and that word's hits serialized as XML. Search builds a SELECT grouped by verse
 * number and turns each row into a VerseSearchResult carrying the ids of the matching rows, and
 * GetHits later loads the words and hits for such ids. The table takes no part in package import,
 * saving or reverting: those overrides do nothing, report no changes or throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO.Packaging;
using System.Text;
using RENVATRA.Controls;
using RENVATRA.Data;
using LANROTOR.Data.Indexing;
using LANROTOR.Data.Search;

namespace LANROTOR.Data
{
	public sealed class BibleIndex : TableBase, IModuleTable
	{
		private Bible bible;
		/// <summary>
		/// Columns: an autonumbered id, the word of up to 50 characters, the verse number, and the
		/// hit list as serialized text.
		/// </summary>
		private static RecordFieldSchema[] schema = new RecordFieldSchema[] 
		{
			new RecordFieldSchema("id", typeof(Autonumber)),
			new RecordFieldSchema("word", typeof(string), 50),
			new RecordFieldSchema("verseNumber", typeof(int)),
			new RecordFieldSchema("hits", typeof(string)),
		};

		#region Constructors

		public BibleIndex(Bible bible)
			: base(bible, schema, new string[] { "id" }, "BibleIndex")
		{
			this.bible = bible;
			base.IsPrimaryKeyUnclustered = true;
			this.DefaultTimeout = 60; // need a higher timeout for these operations.
			this.Indices.Add(new TableIndex("word_index", true, false, "word"));
			this.Indices.Add(new TableIndex("id_index", false, true, "id"));
			this.Indices.Add(new TableIndex("verseNumber_index", false, false, "verseNumber"));
		}

		#endregion
		#region Properties
		
		IModule IModuleTable.Module
		{
			get { return this.bible; }
		}

		#endregion
		#region TableBase overrides

		public Bible Bible
		{
			get { return this.bible; }
		}
		public override int Changes
		{
			get { return 0; }
		}

		protected override void Delete(IExportable existentEntry)
		{
		}
		protected override IExportable Find(PackagePart part)
		{
			throw new NotSupportedException();
		}
		protected override IExportable Import(PackagePart part)
		{
			throw new NotSupportedException();
		}
		protected override bool Store(IExportable import)
		{
			return false;
		}

		#endregion

		public void AddVerseBml(int verseNumber, string bml)
		{
			// Hits are grouped by word, so a word that occurs several times in the verse gives one
			// row that holds all of its hits.
			Index<string, iHit> hits = new Index<string, iHit>();
			WordIndex.AddText(bml, delegate(string word, iHit hit){ hits.Add(word, hit); } );
			foreach (string key in hits.Keys)
				this.AddEntry(key, verseNumber, hits[key]);
		}

		/// <summary>
		/// Drops the table and creates it again, which discards every entry.
		/// </summary>
		public void Erase()
		{
			this.Drop();
			this.Create(false);
		}

		public Index<string, iHit> GetHits(IList<int> ids)
		{
			Index<string, iHit> hitsByWord = new Index<string, iHit>();
			// An empty id list returns an empty index without running a query.
			if (ids.Count > 0)
			{
				string word;
				List<iHit> hits;
                IDataReader dr = null;
				try
				{
					StringBuilder sb = new StringBuilder();
					sb.Append("SELECT [word], [hits] FROM [");
					sb.Append(this.TableName);
                    sb.Append("] ");
					sb.Append(ids.GetWhereClause("id"));
                    dr = this.ExecuteReader(sb.ToString());

					while (dr.Read())
					{
						word = (string)dr.GetValue(0);
						hits = this.PreLoadValue(dr.GetValue(1));
						hitsByWord.Add(word, hits);
					}
				}
				finally
				{
					if (dr != null)
						dr.Close();
				}
			}
			return hitsByWord;
		}

		/// <summary>
		/// AddVerseBml adds rows without removing any already stored for the verse; this method
		/// deletes all rows for one verse number.
		/// </summary>
		public void RemoveKeysForVerse(int verseNumber)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("DELETE FROM [");
			sb.Append(this.TableName);
			sb.Append("] WHERE (([verseNumber]=");
			sb.Append(DataUtilities.FormatSQLValue(verseNumber));
			sb.Append("))");
			this.ExecuteNonQuery(sb.ToString());
		}

        public List<VerseSearchResult> Search(IList<string> words, SearchCommandOperator op, bool allowWildcards)
        {
            List<VerseSearchResult> results = new List<VerseSearchResult>();
            this.Search(words, op, allowWildcards, results);
            return results;
        }

        public void Search(IList<string> words, SearchCommandOperator op, bool allowWildcards, List<VerseSearchResult> results)
		{
			// With no words nothing is queried and results is left unchanged. Otherwise matches
			// are appended, so one list can gather the results of several searches.
			if (words.Count > 0)
			{
                IDataReader dr = null;
				try
				{
					VerseSearchResult result;
					string hits;
					StringBuilder sb = new StringBuilder();
					sb.Append(this.GetSelectClause(words, op, allowWildcards));
					sb.Append(this.GetWhereClause(words, allowWildcards));
					// Grouping by verse gives one result per verse. The second column is ConcatCSV
					// over the grouped ids, a comma-separated list that is split and parsed below
					// into WixEntries.
					sb.Append("GROUP BY [verseNumber]");
					dr = this.ExecuteReader(sb.ToString());
					while (dr.Read())
					{
						result = new VerseSearchResult(this.bible, dr.GetInt32(0));
						hits = dr.GetString(1);
						foreach (string hit in hits.Split(new char[] { ',' }))
							result.WixEntries.Add(int.Parse(hit));
						results.Add(result);
					}
				}
				finally
				{
					if (dr != null)
						dr.Close();
				}
			}
		}

		public override void Revert()
		{
		}

		public override void Save(IProgress e)
		{
		}

		private void AddEntry(string word, int verseNumber, List<iHit> hits)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("INSERT INTO [");
			sb.Append(base.TableName);
			sb.Append("] ([word], [verseNumber], [hits]) VALUES (");
			sb.Append(DataUtilities.FormatSQLValue(word));
			sb.Append(", ");
			sb.Append(DataUtilities.FormatSQLValue(verseNumber));
			sb.Append(", ");
			sb.Append(DataUtilities.FormatSQLValue(this.PreSaveValue(hits)));
			sb.Append(");");
			this.ExecuteNonQuery(sb.ToString());
		}
		/// <summary>
		/// Hit lists are stored as XML text written by XmlObjectSerializer.WriteObjects and read
		/// back with ParseObjects.
		/// </summary>
		private List<iHit> PreLoadValue(object value)
		{
			return XmlObjectSerializer.ParseObjects<iHit>(value as string);
		}
		private object PreSaveValue(System.Collections.Generic.IEnumerable<iHit> hitCollection)
		{
			return XmlObjectSerializer.WriteObjects<iHit>(hitCollection);
		}
		private string GetSelectClause(IList<string> words, SearchCommandOperator op, bool allowWildcards)
		{
			StringBuilder sb = new StringBuilder();
			// For And, the inner join keeps only verses listed by every word's sub-select, because
			// INTERSECT leaves the verse numbers common to all of them. For two words this gives
			// two "SELECT verseNumber ... WHERE [word]=" sub-selects joined by INTERSECT. For any
			// other operator the plain select relies on the WHERE clause alone, so a verse that
			// matches any of the words is returned.
			if (op == SearchCommandOperator.And)
			{
				sb.Append("SELECT A.[verseNumber], master.dbo.ConcatCSV(A.[id]) FROM [");
				sb.Append(this.TableName);
				sb.Append("] A INNER JOIN ( ");
				for (int i = 0; i < words.Count; i++)
				{
					if (i > 0)
						sb.Append(" INTERSECT ");
					sb.Append("SELECT verseNumber FROM [");
					sb.Append(this.TableName);
					// With wildcards the words are compared with LIKE, so SQL patterns in them
					// take effect.
					if (allowWildcards)
						sb.Append("] WHERE [word] LIKE ");
					else
						sb.Append("] WHERE [word]=");
					sb.Append(DataUtilities.FormatSQLValue(words[i]));
				}
				sb.Append(") B ([matchedVerseNumber]) ON (A.verseNumber=B.matchedVerseNumber) ");
			}
			else
			{
				sb.Append("SELECT [verseNumber], master.dbo.ConcatCSV([id]) FROM [");
				sb.Append(this.TableName);
				sb.Append("] ");
			}
			return sb.ToString();
		}
		private string GetWhereClause(IList<string> words, bool allowWildcards)
		{
			if (allowWildcards)
				return words.GetWhereClauseWild("word");
			else
				return words.GetWhereClause("word");
		}
    }
}
