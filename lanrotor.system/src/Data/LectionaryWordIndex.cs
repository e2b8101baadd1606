/*
 * Stores the word index of one lectionary in a database table, with one row per word, record,
 * package and series year, and answers word searches against it. AddValue inserts a row. Search
 * runs the query built by GetSelectClause and turns each grouped row into a result.
 * AssertRecordValues reconciles a record's stored rows with a freshly built index by updating,
 * deleting and inserting rows. Rows with an empty package ID stand for holiday records and are
 * expanded into one result per series year.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using LANROTOR.Data;
using LANROTOR.Data.Indexing;
using LANROTOR.Data.Search;

namespace LANROTOR.Data
{
	public sealed class LectionaryWordIndex : ModuleWordIndex
	{
		/// <summary>
		/// Column layout of the index table. The hits column holds the text form produced by
		/// PreSaveValue and read back by PreLoadValue.
		/// </summary>
		private static RENVATRA.Data.RecordFieldSchema[] schema = new RENVATRA.Data.RecordFieldSchema[]{
			new RENVATRA.Data.RecordFieldSchema("id", typeof(RENVATRA.Data.Autonumber)),
			new RENVATRA.Data.RecordFieldSchema("word", typeof(string), 50),
			new RENVATRA.Data.RecordFieldSchema("recordsetName", typeof(string), 50),
			new RENVATRA.Data.RecordFieldSchema("recordID", typeof(Guid)),
			new RENVATRA.Data.RecordFieldSchema("packageID", typeof(Guid)),
			new RENVATRA.Data.RecordFieldSchema("hits", typeof(string)),
			new RENVATRA.Data.RecordFieldSchema("title", typeof(string)),
			new RENVATRA.Data.RecordFieldSchema("year", typeof(int))
			};


		private Lectionary lectionary;
		
		public LectionaryWordIndex(Lectionary lectionary) : base(schema, lectionary)
		{
			this.lectionary = lectionary;
		}

		public Lectionary Lectionary
		{
			get{ return lectionary; }
		}
		
		public override void AddValue(string word, iValue value)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("INSERT INTO [");
			sb.Append(this.TableName);
			sb.Append("] ([word], [recordsetName], [recordID], [packageID], [hits], [title], [year]) VALUES (");
			sb.Append(RENVATRA.Data.DataUtilities.FormatSQLValue(word));
			sb.Append(", ");
			sb.Append(RENVATRA.Data.DataUtilities.FormatSQLValue(value.RecordsetName));
			sb.Append(", ");
			sb.Append(RENVATRA.Data.DataUtilities.FormatSQLValue(value.RecordID));
			sb.Append(", ");
			sb.Append(RENVATRA.Data.DataUtilities.FormatSQLValue(value.PackageID));
			sb.Append(", ");
			sb.Append(RENVATRA.Data.DataUtilities.FormatSQLValue(this.PreSaveValue(value.Hits)));
			sb.Append(", ");
			sb.Append(RENVATRA.Data.DataUtilities.FormatSQLValue(value.Title));
			sb.Append(", ");
			sb.Append(RENVATRA.Data.DataUtilities.FormatSQLValue(value.Year));
			sb.Append(");");
			this.ExecuteNonQuery(sb.ToString());
		}
		
		public override void Search(IList<string> words, SearchCommandOperator op, bool allowWildcards, SearchResultCollection results)
		{
			// In a one-year series, and for holiday rows, the group label is just the lectionary
			// name; otherwise the series year is appended as a letter.
			bool singleYearSeries = this.Lectionary.SeriesLength == 1;
			string recordsetName;
			string title = this.Lectionary.Name;
			Guid packageID;
			string year;
			
			if (words.Count > 0)
			{
				IDataReader reader = null;
				try
				{
					reader = ExecuteReader(GetSelectClause(words, op, allowWildcards));
					while (reader.Read())
					{
						recordsetName = reader.GetString(0);
						packageID = reader.GetGuid(2);
						if (singleYearSeries || packageID.Equals(Guid.Empty))
							year = title;
						else
						{
							// The stored year is 1-based, so 1 gives "year A", 2 gives "year B"
							// and 3 gives "year C".
							var yearPart = reader.GetInt32(4);
							year = title + ", year " + (char)('A' + yearPart - 1);
						}
						// A row with an empty package ID is a holiday record and gives one result
						// per series year, starting at this calendar year; e.g. a three-year series
						// makes three results from one row.
						if (packageID.Equals(Guid.Empty))
						{
							var reference = new ObjectReference(recordsetName, reader.GetGuid(1), packageID);
							var record = (Holiday)reference.Record;
							HolidayInstanceSearchResult result;
							for (int i = 0; i < this.Lectionary.SeriesLength; i++)
							{
								// Instances are taken from calendar years counting up from the
								// current one. With a three-year series and current year Y, they
								// are for Y, Y+1 and Y+2, and each carries the same hits.
								result = new HolidayInstanceSearchResult(record.GetInstance(new RENVATRA.Year(DateTime.Today.Year + i)));
								// Column 5 is the comma-separated list of index row ids gathered
								// by ConcatCSV, and every id becomes a hit entry.
								foreach (string wixEntry in reader.GetString(5).Split(','))
									result.WixEntries.Add(int.Parse(wixEntry));
								results.Add(result);
							}
						}
						else
						{
							// Column 3 is the title stored with the row, and it is passed along
							// with the year label.
							var result = new ObjectSearchResult(this.Module, recordsetName, reader.GetGuid(1), packageID, reader.GetValue(3) as string, year);
							foreach (string wixEntry in reader.GetString(5).Split(','))
								result.WixEntries.Add(int.Parse(wixEntry));
							results.Add(result);
						}
					}
				}
				finally
				{
					if (reader != null) reader.Close();
				}
			}
		}

		protected override string GetSelectClause(IList<string> words, SearchCommandOperator op, bool allowWildcards)
		{
			StringBuilder sb = new StringBuilder();
			// For And, the inner query intersects, word by word, the record and package ID pairs
			// that contain each word, so only pairs containing every word remain. Joining back to
			// the table and applying the where clause then selects their rows. These rows are
			// grouped per record and package, with their ids gathered into one column.
			if (op == SearchCommandOperator.And)
			{
				sb.Append("SELECT [recordsetName], A.[recordID], A.[packageID], [title], [year], master.dbo.ConcatCSV(A.[id]) FROM [");
				sb.Append(this.TableName);
				sb.Append("] A INNER JOIN ( ");
				for (int i = 0; i < words.Count; i++)
				{
					if (i > 0)
						sb.Append(" INTERSECT ");
					sb.Append("SELECT recordID, packageID FROM [");
					sb.Append(this.TableName);
					// With wildcards the word is compared using LIKE, so any pattern characters it
					// contains take effect; otherwise the comparison is exact.
					if (allowWildcards)
						sb.Append("] WHERE [word] LIKE "); 
					else
						sb.Append("] WHERE [word]=");
					sb.Append(RENVATRA.Data.DataUtilities.FormatSQLValue(words[i]));
				}
				sb.Append(") B ON ((A.recordID=B.recordID) and (A.packageID=B.packageID)) ");
				sb.Append(GetWhereClause(words, allowWildcards));
				sb.Append(" GROUP BY [recordsetName], A.[recordID], A.[packageID], [title], [year]");
			}
			else	// Or
			{
				// For Or, any row matched by the where clause counts, and the grouping merges a
				// record's rows into one result row.
				sb.Append("SELECT [recordsetName], [recordID], [packageID], [title], [year], master.dbo.ConcatCSV(id) FROM [");
				sb.Append(this.TableName);
				sb.Append("] "); 
				sb.Append(GetWhereClause(words, allowWildcards));
				sb.Append(" GROUP BY [recordsetName], [recordID], [packageID], [title], [year]");
			}
			return sb.ToString();
		}

		protected override void AssertRecordValues(IModuleRecord record, ObjectIndexBase<string> newIndex)
		{
			IDataReader reader = null;
			int id;
			string word;
			Guid recordID, packageID;
			List<iHit> hits;
			string title;
			int year;
			iValue item;
			// Changes are collected while the reader is open and written only after it is closed.
			// By then newIndex holds just the entries that had no stored row, and these are
			// inserted. Rows with no entry are deleted, and changed rows are updated.
			List<int> removeIDs = new List<int>();
			List<UpdateEntry> updateEntries = new List<UpdateEntry>();
			try
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("SELECT id, word, recordID, packageID, hits, title, year FROM [");
				sb.Append(this.TableName);
				// Only the record ID is filtered on, so rows for every package and year of this
				// record are read.
				sb.Append("] WHERE (([recordID]=");
				sb.Append(RENVATRA.Data.DataUtilities.FormatSQLValue(record.id));
				sb.Append("))");
				reader = ExecuteReader(sb.ToString());
				while (reader.Read())
				{
					// Get the existing data.
					id = reader.GetInt32(0);
					word = (string)reader.GetValue(1);
					recordID = reader.GetGuid(2);
					packageID = reader.GetGuid(3);
					year = reader.GetInt32(6);

					// Try to find it in the new index.
					bool found = false;
					// Each stored row uses up at most one matching entry from the new index,
					// matched on word, record ID, package ID and year. This means the entries left
					// at the end are exactly the ones with no stored row.
					foreach (KeyValuePair<string, List<iValue>> pair in newIndex)
					{
						if (pair.Key.Equals(word))
						{
							// Check the record and package IDs.
							var values = pair.Value as List<iValue>;
							for (int i = 0; i < values.Count; i++)
							{
								item = values[i];
								if (item.recordID.Equals(recordID) && item.packageID.Equals(packageID) && item.Year.Equals(year))
								{
									found = true;

									// Remove it from the new index.
									values.RemoveAt(i);

									// Check the hits
									hits = this.PreLoadValue(reader.GetValue(4));
									title = reader.GetString(5);
									// A matched row is rewritten only when its hits or its title
									// differ.
									if (!hits.Equals2(item.Hits) || (!title.Equals(item.Title)))
										updateEntries.Add(new UpdateEntry{ id=id, hits=item.Hits, title=item.Title });
									break;
								}
							}
							if (found)
								break;
						}
					}

					// If not found, delete it
					if (!found)
						removeIDs.Add(id);
				}
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}

			// Add the new items
			this.AddValues(newIndex);

			// Remove the obsolete hits.
			foreach (int removeID in removeIDs)
				Remove(removeID);

			// Update the obsolete hits
			foreach (UpdateEntry entry in updateEntries)
				UpdateValue(entry);
		}
	}
}
