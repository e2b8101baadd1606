/*
 * Keeps a lectionary's scripture index as a table with one row per verse number and indexed
 * object, holding the object's IDs, its serialized hits, its title and its year. AddValue inserts
 * rows. Search runs the SQL built by GetSelectClause and turns each grouped row into an
 * ObjectSearchResult labelled with the lectionary name and, for multi-year series, a year letter.
 * AssertRecordValues reconciles the rows stored for one record against a freshly built index:
 * matched rows are removed from the index and updated only if hits or title changed, unmatched
 * rows are deleted, and whatever remains in the index is inserted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using LANROTOR.Data.Indexing;
using LANROTOR.Data.Packages;
using RENVATRA.Data;
using LANROTOR.Data.Search;

namespace LANROTOR.Data
{
    public sealed class LectionaryScriptureIndex : ModuleScriptureIndex
    {
        /// <summary>
        /// Title and year are stored per row so that Search can read them straight from the table
        /// without resolving the record or package.
        /// </summary>
        private static RecordFieldSchema[] schema = new RecordFieldSchema[]
        {
            new RecordFieldSchema("id", typeof(Autonumber)),
            new RecordFieldSchema("verseNumber", typeof(int)),
            new RecordFieldSchema("recordsetName", typeof(string), 50),
            new RecordFieldSchema("recordID", typeof(Guid)),
            new RecordFieldSchema("packageID", typeof(Guid)),
            new RecordFieldSchema("hits", typeof(string)),
            new RecordFieldSchema("title", typeof(string)),
            new RecordFieldSchema("year", typeof(int))
        };

        private Lectionary lectionary;

        public LectionaryScriptureIndex(Lectionary lectionary)
            : base(schema, lectionary)
        {
            this.lectionary = lectionary;
        }

        public new Lectionary Lectionary
        {
            get { return lectionary; }
        }

        /// <summary>
        /// Each value becomes one row; its hits are serialized with PreSaveValue, and Title and
        /// Year are computed at insert time from the referenced record and package.
        /// </summary>
        public override void AddValue(int verseNumber, iValue value)
        {
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append("INSERT INTO [");
            strSQL.Append(TableName);
            strSQL.Append("] ([verseNumber], [recordsetName], [recordID], [packageID], [hits], [title], [year]) VALUES (");
            strSQL.Append(DataUtilities.FormatSQLValue(verseNumber) + ", ");
            strSQL.Append(DataUtilities.FormatSQLValue(value.RecordsetName) + ", ");
            strSQL.Append(DataUtilities.FormatSQLValue(value.RecordID) + ", ");
            strSQL.Append(DataUtilities.FormatSQLValue(value.PackageID) + ", ");
            strSQL.Append(DataUtilities.FormatSQLValue(PreSaveValue(value.Hits)) + ", ");
            strSQL.Append(DataUtilities.FormatSQLValue(value.Title) + ", ");
            strSQL.Append(DataUtilities.FormatSQLValue(value.Year));
            strSQL.Append(");");
            ExecuteNonQuery(strSQL.ToString());
        }

        public override void Search(IList<int> verseNumbers, SearchCommandOperator op, bool allowWildcards, SearchResultCollection results)
        {
            // In a one-year series the year letter is left off every result path.
            bool isOnlyYear = Lectionary.SeriesLength == 1;
            string recordsetName;
            string modulePath = Lectionary.Name;
            if (verseNumbers.Count > 0)
            {
                Guid pkgID;
                string path;
                int year;
                // Columns arrive in GetSelectClause order: recordsetName, recordID, packageID,
                // title, year, and the comma-joined row ids.
                using (IDataReader reader = ExecuteReader(GetSelectClause(verseNumbers, op, allowWildcards)))
                {
                    while (reader.Read())
                    {
                        recordsetName = reader.GetString(0);
                        pkgID = reader.GetGuid(2);

                        // Record references, which have an empty package ID, keep the bare
                        // lectionary name.
                        if (isOnlyYear || pkgID.Equals(Guid.Empty))
                            path = modulePath;
                        else
                        {
                            year = reader.GetInt32(4);
                            // Year 1 maps to 'A', 2 to 'B' and 3 to 'C'; for example, year 2 of a
                            // lectionary named L gives "L, year B".
                            path = modulePath + ", year " + (char)('A' + year - 1);
                        }

                        // The title is read with GetValue and "as string", so a NULL title becomes
                        // null instead of throwing.
                        ObjectSearchResult result = new ObjectSearchResult(Module, recordsetName, reader.GetGuid(1), pkgID, reader.GetValue(3) as string, path);
                        // Column 5 holds the ids of the grouped rows joined by commas; each one is
                        // parsed to an int and added to WixEntries.
                        string hits = reader.GetString(5);
                        foreach (string h in hits.Split(','))
                            result.WixEntries.Add(int.Parse(h));
                        results.Add(result);
                    }
                }
            }
        }

        protected override string GetSelectClause(IList<int> verseNumbers, SearchCommandOperator op, bool allowWildcards)
        {
            StringBuilder strSQL = new StringBuilder();
            // And: a derived table intersects the (recordID, packageID) pairs that match each
            // verse, so only objects present for every requested verse survive the join.
            if (op == SearchCommandOperator.And)
            {
                strSQL.Append("SELECT [recordsetName], A.[recordID], A.[packageID], [title], [year], master.dbo.ConcatCSV(A.[id]) FROM [");
                strSQL.Append(TableName);
                strSQL.Append("] A INNER JOIN ( ");

                // For verses 5 and 7 this yields "SELECT recordID, packageID ... WHERE
                // [verseNumber]=5 INTERSECT SELECT recordID, packageID ... WHERE [verseNumber]=7".
                for (int i = 0; i < verseNumbers.Count; i++)
                {
                    if (i > 0)
                        strSQL.Append(" INTERSECT ");
                    strSQL.Append("SELECT recordID, packageID FROM [");
                    strSQL.Append(TableName);
                    // With wildcards the verse number is compared with LIKE instead of equality.
                    if (allowWildcards)
                        strSQL.Append("] WHERE [verseNumber] LIKE ");
                    else
                        strSQL.Append("] WHERE [verseNumber]=");
                    strSQL.Append(DataUtilities.FormatSQLValue(verseNumbers[i]));
                }

                strSQL.Append(") B ON ((A.recordID=B.recordID) and (A.packageID=B.packageID)) ");
                strSQL.Append(GetWhereClause(verseNumbers, allowWildcards));
                // Grouping collapses all rows of one object into a single result row whose id list
                // is built by ConcatCSV.
                strSQL.Append(" GROUP BY [recordsetName], A.[recordID], A.[packageID], [title], [year]");
            }
            else
            {
                // Or: every row that passes the where clause counts, grouped per object without
                // the intersection.
                strSQL.Append("SELECT [recordsetName], [recordID], [packageID], [title], [year], master.dbo.ConcatCSV(id) FROM [");
                strSQL.Append(TableName);
                strSQL.Append("] ");
                strSQL.Append(GetWhereClause(verseNumbers, allowWildcards));
                strSQL.Append(" GROUP BY [recordsetName], [recordID], [packageID], [title], [year]");
            }
            return strSQL.ToString();
        }

        /// <summary>
        /// Only rows whose recordID equals the record's id are examined. Entries are removed from
        /// newIndex as they are matched, so afterwards it holds only entries that have no stored
        /// row.
        /// </summary>
        protected override void AssertRecordValues(IModuleRecord record, ObjectIndexBase<int> newIndex)
        {
            IDataReader reader = null;
            int id, verseNumber;
            Guid recordID, packageID;
            List<iHit> hits;
            string title;
            int year;
            iValue current;
            List<int> valuesToRemove = new List<int>();
            List<UpdateEntry> valuesToUpdate = new List<UpdateEntry>();

            try
            {
                StringBuilder strSQL = new StringBuilder();
                strSQL.Append("SELECT id, verseNumber, recordID, packageID, hits, title, year FROM [");
                strSQL.Append(TableName);
                strSQL.Append("] WHERE (([recordID]=");
                strSQL.Append(DataUtilities.FormatSQLValue(record.id));
                strSQL.Append("))");
                reader = ExecuteReader(strSQL.ToString());

                while (reader.Read())
                {
                    id = reader.GetInt32(0);
                    verseNumber = (int)reader.GetValue(1);
                    recordID = reader.GetGuid(2);
                    packageID = reader.GetGuid(3);
                    year = reader.GetInt32(6);

                    bool found = false;

                    // A match needs the same verse number, record ID, package ID and year; hits
                    // and title are compared only to decide whether an update is needed.
                    foreach (KeyValuePair<int, List<iValue>> kvp in newIndex)
                    {
                        if (kvp.Key.Equals(verseNumber))
                        {
                            List<iValue> objectList = kvp.Value;
                            for (int i = 0; i < objectList.Count; i++)
                            {
                                current = objectList[i];
                                if (!current.recordID.Equals(recordID) ||
                                    !current.packageID.Equals(packageID) ||
                                    !current.Year.Equals(year))
                                {
                                    continue;
                                }

                                found = true;

                                // Removing the matched entry keeps AddValues from inserting it
                                // again and keeps a second stored row from matching the same
                                // entry.
                                objectList.RemoveAt(i);

                                hits = PreLoadValue(reader.GetValue(4));
                                title = reader.GetString(5);
                                // When the stored hits or title differ from the new ones, the row
                                // id is queued for an update carrying the new hits and title.
                                if (!hits.Equals2(current.Hits) || !title.Equals(current.Title))
                                {
                                    valuesToUpdate.Add(new UpdateEntry()
                                    {
                                        id = id,
                                        hits = current.Hits,
                                        title = current.Title
                                    });
                                }
                                break;
                            }

                            if (found)
                                break;
                        }
                    }

                    // A stored row with no matching entry in the new index is deleted after the
                    // read finishes.
                    if (!found)
                        valuesToRemove.Add(id);
                }
            }
            finally
            {
                // The reader is closed in finally even if reading throws; all inserts, deletes and
                // updates run only after it is closed.
                if (reader != null)
                    reader.Close();
            }

            // Whatever is still in newIndex has no stored row for this record and is inserted.
            AddValues(newIndex);

            foreach (int removeID in valuesToRemove)
                Remove(removeID);

            foreach (UpdateEntry update in valuesToUpdate)
                UpdateValue(update);
        }
    }
}
