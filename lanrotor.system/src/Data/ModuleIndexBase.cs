/*
 * Keeps a searchable SQL index for a module's records, with one row per key, recordset, record and
 * package holding a serialized hit list and a title. Rows are written at once through hand-built
 * SQL statements, so the table never holds pending changes. A subclass supplies GetRecordIndex,
 * which builds an in-memory index from a record, and the key-aware PreLoadValue, which turns the
 * stored hits column back into iHit objects. UpdateRecordValues either deletes a deleted record's
 * rows or reconciles an attached record's rows against a fresh index. Search turns either an OR
 * query or an INTERSECT-based AND query into one ObjectSearchResult per grouped record.
 * ModuleWordIndex is the word-keyed form.
 */
namespace LANROTOR.Data {

   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.Data.SqlClient;
   using System.IO.Packaging;
   using System.Text;
   using RENVATRA.Data;
   using LANROTOR.Data.Indexing;
   using LANROTOR.Data.Search;
   using RENVATRA;

	public abstract class ModuleIndexBase<TKey> : TableBase, IModuleTable {

		private ModuleBase module;
      private string keyFieldName;
		
      protected ModuleIndexBase(RecordFieldSchema[] schema, ModuleBase module, String tableName, string keyFieldName) 
         : base(module, schema, new string[] { "id" }, tableName) {
         this.module = module;

         this.keyFieldName = keyFieldName;
         this.IsPrimaryKeyUnclustered = true;
         this.DefaultTimeout = 60;
			
         Indices.Add(
				new TableIndex(keyFieldName + "_index", true, false, new string[] { keyFieldName }),
				new TableIndex("recordID_index", false, false, new string[] { "recordID" }),
				new TableIndex("packageID_index", false, false, new string[] { "packageID" })
			);
      }

      /// <summary>
      /// Every write is executed immediately, so there is never anything pending; this is also why
      /// Save and Revert are empty.
      /// </summary>
      public override int Changes {
         get { return 0; }
      }

      public IModule Module {
         get { return module; }
      }

		public void AddValues(TKey key, IEnumerable<iValue> iValues) {
			foreach (iValue value in iValues) AddValue(key, value);
		}

		/// <summary>
		/// Builds a literal INSERT without the id column, so the database assigns it. The hit list
		/// is serialized through PreSaveValue before formatting, and each value is formatted by
		/// DataUtilities.FormatSQLValue.
		/// </summary>
		public virtual void AddValue(TKey key, iValue value) {
			StringBuilder sb = new StringBuilder();
			sb.Append("INSERT INTO [");
			sb.Append(TableName);
			sb.Append("] ([");
			sb.Append(keyFieldName);
			sb.Append("], [recordsetName], [recordID], [packageID], [hits], [title]) VALUES (");
			sb.Append(DataUtilities.FormatSQLValue(key));
			sb.Append(", ");
			sb.Append(DataUtilities.FormatSQLValue(value.RecordsetName));
			sb.Append(", ");
			sb.Append(DataUtilities.FormatSQLValue(value.RecordID));
			sb.Append(", ");
			sb.Append(DataUtilities.FormatSQLValue(value.PackageID));
			sb.Append(", ");
			sb.Append(DataUtilities.FormatSQLValue(PreSaveValue(value.Hits)));
			sb.Append(", ");
			sb.Append(DataUtilities.FormatSQLValue(value.Title));
			sb.Append(");");

			ExecuteNonQuery(sb.ToString());
		}

      /// <summary>
      /// Removes every row by dropping the table and creating it again.
      /// </summary>
      public void Erase() {
         Drop();
         Create(false);
      }

		/// <summary>
		/// With no ids it returns an empty Index without querying. Ids 3 and 17, for example, give
		/// WHERE (([id]=3) OR ([id]=17)). Each row's key is cast to TKey, and its hits column is
		/// parsed by the key-aware PreLoadValue.
		/// </summary>
		public virtual Index<TKey, iHit> GetHits(IList<int> ids) {
			Index<TKey, iHit> hits = new Index<TKey, iHit>();
			if (ids.Count > 0) {
				System.Data.IDataReader dr = null;
				try {
					StringBuilder sb = new StringBuilder();
					sb.Append("SELECT [");
					sb.Append(keyFieldName);
					sb.Append("], [hits] FROM [");
					sb.Append(TableName);
					sb.Append("] WHERE");
					sb.Append(" (");
					for (int i = 0; i < ids.Count; i++) {
						if (i > 0) sb.Append(" OR ");

						sb.Append("([id]=");
						sb.Append(DataUtilities.FormatSQLValue(ids[i]));
						sb.Append(")");
					}
					sb.Append(")");

					dr = ExecuteReader(sb.ToString());
					while (dr.Read()) {
						TKey key = (TKey)dr.GetValue(0);
						List<iHit> value = PreLoadValue(key, dr.GetValue(1));
						hits.Add(key, value);
					}
				}
				finally {
					if (dr != null) dr.Close();
				}
			}
			return hits;
		}

      /// <summary>
      /// Returns one entry per stored row, so a key repeats when the record holds it under several
      /// packages or recordsets.
      /// </summary>
      public List<TKey> GetKeysForRecord(Guid recordID) {
         StringBuilder sb = new StringBuilder();
         sb.Append("SELECT [");
         sb.Append(keyFieldName);
         sb.Append("] FROM [");
         sb.Append(TableName);
         sb.Append("] WHERE (([recordID]=");
         sb.Append(DataUtilities.FormatSQLValue(recordID));
         sb.Append("))");

         List<TKey> keys = new List<TKey>();
         System.Data.IDataReader dr = ExecuteReader(sb.ToString());
         try {
            while (dr.Read()) {
               keys.Add((TKey)dr.GetValue(0));
            }
         }
         finally {
            if (dr != null) dr.Close();
         }

         return keys;
      }

      public void Remove(int id) {
         StringBuilder sb = new StringBuilder();
         sb.Append("DELETE FROM [");
         sb.Append(TableName);
         sb.Append("] WHERE (([id]=");
         sb.Append(DataUtilities.FormatSQLValue(id));
         sb.Append("))");

         ExecuteNonQuery(sb.ToString());
      }

      public void RemoveKeysForRecordset(string recordsetName) {
         StringBuilder sb = new StringBuilder();
         sb.Append("DELETE FROM [");
         sb.Append(TableName);
         sb.Append("] WHERE (([recordsetName]=");
         sb.Append(DataUtilities.FormatSQLValue(recordsetName));
         sb.Append("))");

         ExecuteNonQuery(sb.ToString());
      }

      public int RemoveKeysForRecord(Guid recordID) {
			StringBuilder sb = new StringBuilder();
			sb.Append("DELETE FROM [");
			sb.Append(TableName);
			sb.Append("] WHERE (([recordID]=");
			sb.Append(DataUtilities.FormatSQLValue(recordID));
			sb.Append("))");
			
			// Passes on the value ExecuteNonQuery returns for the delete.
			return ExecuteNonQuery(sb.ToString());
      }

      public void RemoveKeysForPackage(Guid packageID) {
         StringBuilder sb = new StringBuilder();
         sb.Append("DELETE FROM [");
         sb.Append(TableName);
         sb.Append("] WHERE (([packageID]=");
         sb.Append(DataUtilities.FormatSQLValue(packageID));
         sb.Append("))");

         ExecuteNonQuery(sb.ToString());
      }

		/// <summary>
		/// Convenience overload that fills a fresh collection.
		/// </summary>
		public SearchResultCollection Search(IList<TKey> keys, SearchCommandOperator op, bool allowWildcards) {
			SearchResultCollection results = new SearchResultCollection();

         Search(keys, op, allowWildcards, results);

			return results;
		}

		/// <summary>
		/// Expects the five columns of the OR form of GetSelectClause, with column 4 a comma list
		/// of row ids (for example "3,17" gives WixEntries 3 and 17). The And form returns
		/// the same columns, grouped the same way.
		/// </summary>
		public virtual void Search(IList<TKey> keys, SearchCommandOperator op, bool allowWildcards, SearchResultCollection results) {
         // An empty key list leaves results unchanged and runs no query.
         if (keys.Count > 0) {
            String recordsetName;
            System.Data.IDataReader dr = null;
            try {
               dr = ExecuteReader(GetSelectClause(keys, op, allowWildcards));
               while (dr.Read()) {
                  recordsetName = dr.GetString(0);
                  // The title column is read with as, so a non-string value such as DBNull gives a
                  // null title.
                  ObjectSearchResult r = new ObjectSearchResult(Module, recordsetName, dr.GetGuid(1), dr.GetGuid(2), dr.GetValue(3) as String, recordsetName);
                  string wixEntries = dr.GetString(4);
                  // Each comma-separated part must be an integer, because int.Parse throws
                  // otherwise.
                  foreach (string entry in wixEntries.Split(',')) {
                     r.WixEntries.Add(int.Parse(entry));
                  }
                  results.Add(r);
               }
            }
            finally {
               if (dr != null) dr.Close();
            }
         }
		}

      public void UpdateRecordValues(IModuleRecord record) {
         // Deletion takes precedence. A record that is neither deleted nor attached leaves the
         // table unchanged.
         if (record.IsDeleted) {
            RemoveKeysForRecord(record.id);
         } else if (record.IsAttached) {
            ObjectIndexBase<TKey> newIndex = GetRecordIndex(record);
            AssertRecordValues(record, newIndex);
         }
      }

      public void AddRecordValues(IModuleRecord record) {
         // Inserts every entry of the record's index without looking at stored rows, whereas
         // UpdateRecordValues reconciles with what is already there.
         ObjectIndexBase<TKey> newIndex = GetRecordIndex(record);
         AddValues(newIndex);
      }

      public override void Revert() {
      }

      public override void Save(RENVATRA.Controls.IProgress e) {
      }

      /// <summary>
      /// The hits column holds the iHit list written by XmlObjectSerializer, and PreSaveValue
      /// produces that same form.
      /// </summary>
      protected List<iHit> PreLoadValue(Object value) {
         return XmlObjectSerializer.ParseObjects<iHit>(value as String);
      }

      protected Object PreSaveValue(IEnumerable<iHit> hitCollection) {
         return XmlObjectSerializer.WriteObjects<iHit>(hitCollection);
      }

      protected virtual string GetSelectClause(IList<TKey> keys, SearchCommandOperator op, bool allowWildcards) {
         StringBuilder sb = new StringBuilder();
         // The AND form first fills a table variable with the (recordID, packageID) pairs matching
         // every key. Keys "a" and "b", for example, give SELECT … WHERE [word]='a' INTERSECT
         // SELECT … WHERE [word]='b'. It then selects the table's rows for those pairs, filtered
         // again by the key condition so only rows of the searched keys are grouped and have their
         // ids joined.
         if (op == SearchCommandOperator.And) {
				sb.AppendLine("DECLARE @combined TABLE ( recordID uniqueidentifier, packageID uniqueidentifier );");
            sb.AppendLine("INSERT INTO @combined ( recordID, packageID )");
            for (int i = 0; i < keys.Count; i++) {
               if (i > 0) sb.Append(" INTERSECT");

               sb.Append(" SELECT recordID, packageID FROM [");
               sb.Append(TableName);
               sb.Append("]");

               sb.Append(" WHERE [");
               sb.Append(keyFieldName);
               // With wildcards each key is compared with LIKE, so any pattern characters in the
               // formatted key take effect.
               if (allowWildcards) sb.Append("] LIKE ");
               else sb.Append("]=");
               sb.AppendLine(DataUtilities.FormatSQLValue(keys[i]));
            }
            sb.AppendLine("SELECT [recordsetName], A.[recordID], A.[packageID], [title], master.dbo.ConcatCSV(A.[id])");
            sb.Append("FROM [");
            sb.Append(TableName);
            sb.AppendLine("] A");
            sb.AppendLine(" INNER JOIN @combined as B");
            sb.AppendLine(" ON ((A.recordID=B.recordID) and (A.packageID=B.packageID))");
            sb.AppendLine(GetWhereClause(keys, allowWildcards));
            sb.AppendLine(" GROUP BY [recordsetName], A.[recordID], A.[packageID], [title]");
         } else {
            // The OR form groups every row that matches any key, and ConcatCSV collects the row
            // ids of each group.
            sb.Append("SELECT [recordsetName], [recordID], [packageID], [title], master.dbo.ConcatCSV(id) FROM [");
            sb.Append(TableName);
            sb.Append("] ");
            sb.Append(GetWhereClause(keys, allowWildcards));
            sb.Append(" GROUP BY [recordsetName], [recordID], [packageID], [title]");
         }
         return sb.ToString();
      }

      protected string GetWhereClause(IList<TKey> keys, bool allowWildcards) {
         // Both clauses come from extension methods on the key list; the Wild variant is used when
         // patterns are allowed.
         if (allowWildcards) return keys.GetWhereClauseWild(keyFieldName);
         else return keys.GetWhereClause(keyFieldName);
      }

		/// <summary>
		/// Inserts one row per value under its key through AddValue.
		/// </summary>
		protected void AddValues(ObjectIndexBase<TKey> index) {
			foreach (var key in index.Keys) {
				foreach (var value in index[key]) {
					AddValue(key, value);
				}
			}
		}

      /// <summary>
      /// Package import and export are not supported for this table: Delete does nothing, Find and
      /// Import throw, and Store reports false.
      /// </summary>
      protected override void Delete(IExportable existentEntry) {
      }

      protected override IExportable Find(PackagePart part) {
         throw new NotSupportedException();
      }

      protected override IExportable Import(PackagePart part) {
         throw new NotSupportedException();
      }

      protected override bool Store(IExportable import) {
         return false;
      }

		#region Assert Values

		/// <summary>
		/// Reconciles the stored rows of one record with a freshly built index. A stored row whose
		/// key, recordID and packageID match a value in newIndex consumes that value, and gets an
		/// update queued if its hits or title differ. A row with no match has its id queued for
		/// removal. What is left in newIndex is new and gets inserted. For example, stored rows 5
		/// "cat" and 6 "dog" against a new index of "cat" and "bird" lead to 5 being updated if
		/// changed, 6 removed and "bird" inserted. newIndex is changed in place.
		/// </summary>
		protected virtual void AssertRecordValues(IModuleRecord record, ObjectIndexBase<TKey> newIndex) {
			System.Data.IDataReader dr = null;
			int id;
			TKey key;
			Guid recordID, packageID;
			List<iHit> hits;
			String title;

			List<int> removes = new List<int>();
         List<UpdateEntry> updates = new List<UpdateEntry>();
			try {
				StringBuilder sb = new StringBuilder();
				sb.Append("SELECT id, [" + keyFieldName + "], recordID, packageID, hits, title FROM [");
				sb.Append(this.TableName);
				sb.Append("] WHERE (([recordID]=");
				sb.Append(DataUtilities.FormatSQLValue(record.id));
				sb.Append("))");
				dr = ExecuteReader(sb.ToString());
				while (dr.Read()) {
					id = dr.GetInt32(0);
					key = (TKey)dr.GetValue(1);
					recordID = dr.GetGuid(2);
					packageID = dr.GetGuid(3);

					bool removed = false;
					foreach (var pair in newIndex) {
						// Only the first matching value is consumed. If two stored rows match one
						// value, the second finds it gone and is removed.
						if (!pair.Key.Equals(key)) continue;

						List<iValue> values = pair.Value;
						for (int i = 0; i < values.Count; i++) {
							iValue value = values[i];
							if (value.recordID.Equals(recordID) && value.packageID.Equals(packageID)) {
								removed = true;
								values.RemoveAt(i);

								hits = PreLoadValue(dr.GetValue(4));
								title = dr.GetString(5);

								// Equal hits and title need no write; the removal from values
								// already keeps this entry from being inserted again.
								if (hits.Equals2(value.Hits) && title.Equals(value.Title)) {
									break;
								}

								updates.Add(new UpdateEntry() { id = id, hits = value.Hits, title = value.Title });
								break;
							}
						}

						if (removed) break;
					}
					if (!removed) {
						removes.Add(id);
					}
            }
			}
			finally {
				if (dr != null) dr.Close();
			}

			// All writes run after the reader is closed, so no command is issued while it is still
			// open.
			AddValues(newIndex);

			foreach (int removedID in removes) {
				Remove(removedID);
			}

			foreach (UpdateEntry entry in updates) {
				UpdateValue(entry);
			}
		}

		/// <summary>
		/// Rewrites only the hits and title of one row by id; the key, record and package columns
		/// keep their values.
		/// </summary>
		protected void UpdateValue(UpdateEntry entry) {
			StringBuilder sb = new StringBuilder();
			sb.Append("UPDATE [");
			sb.Append(this.TableName);
			sb.Append("] SET [hits]=");
			sb.Append(DataUtilities.FormatSQLValue(PreSaveValue(entry.hits)));
			sb.Append(", [title]=");
			sb.Append(DataUtilities.FormatSQLValue(entry.title));
			sb.Append(" WHERE ([id]=");
			sb.Append(DataUtilities.FormatSQLValue(entry.id));
			sb.Append(");");

			ExecuteNonQuery(sb.ToString());
		}

		/// <summary>
		/// Holds one queued change gathered while the reader is open, to be written afterwards.
		/// </summary>
		protected struct UpdateEntry {
			public int id { get; set; }
			public IEnumerable<iHit> hits { get; set; }
			public String title { get; set; }
		}

		#endregion

		#region Abstract Methods

		/// <summary>
		/// Parses a row's stored hits, given the key of that row.
		/// </summary>
		protected abstract List<iHit> PreLoadValue(TKey key, object value);

		/// <summary>
		/// Builds the complete in-memory index of one record, which AssertRecordValues changes
		/// while reconciling.
		/// </summary>
		protected abstract ObjectIndexBase<TKey> GetRecordIndex(IModuleRecord record);

		#endregion
	}

	/// <summary>
	/// Index keyed by word, stored in the ModuleWordIndex table with "word" as its key column.
	/// </summary>
	public class ModuleWordIndex : ModuleIndexBase<string> {

      /// <summary>
      /// Words and recordset names are limited to 50 characters. The id column is the autonumber
      /// that AddValue leaves out.
      /// </summary>
      private static RecordFieldSchema[] schema = new RecordFieldSchema[] {
			new RecordFieldSchema("id", typeof(Autonumber)),
			new RecordFieldSchema("word", typeof(string), 50),
			new RecordFieldSchema("recordsetName", typeof(string), 50),
			new RecordFieldSchema("recordID", typeof(Guid)),
			new RecordFieldSchema("packageID", typeof(Guid)),
			new RecordFieldSchema("hits", typeof(string)),
			new RecordFieldSchema("title", typeof(string))
      };

      public ModuleWordIndex(ModuleBase module)
         : this(schema, module) {
      }

      /// <summary>
      /// Lets derived classes pass a wider schema while keeping the table name and key column.
      /// </summary>
      protected ModuleWordIndex(RecordFieldSchema[] schema, ModuleBase module)
         : base(schema, module, "ModuleWordIndex", "word") {
		}
		
		#region Methods

		public void AddValues(WordIndex index) {
			foreach (string key in index.Keys) {
            foreach (iValue value in index[key]) {
               AddValue(key, value);
            }
			}
		}

		#endregion

		#region Abstract Overrides

		/// <summary>
		/// The row's word is written onto every parsed hit.
		/// </summary>
		protected override List<iHit> PreLoadValue(string word, object value) {
			List<iHit> hits = base.PreLoadValue(value);
			for (int i = 0; i < hits.Count; i++) {
				hits[i].Word = word;
			}
			return hits;
		}

		protected override ObjectIndexBase<string> GetRecordIndex(IModuleRecord record) {
			// The record fills the WordIndex with its own words and values.
			WordIndex index = new WordIndex();
			record.PopulateWordIndex(index);
			return index;
		}

		#endregion

	}

}
