/*
 * Exercises the data layer without a database: SQL text and escaping, value comparison, record and
 * recordset change tracking, migration diff packages, schema repair commands and package export.
 * Note and Notes form a minimal record and recordset pair that the record, recordset and export
 * tests share, while UncachedNotes and Verse serve single tests. Several tests check the order of
 * steps in the generated output, not only its content.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using RENVATRA.Data;
using RENVATRA.Data.Migration;
using Xunit;

namespace LANROTOR.Tests {
    // renvatra.globals data layer: the rules that need no SQL Server.
    public class RenvatraDataTests {
        /// <summary>
        /// A record with four fields: id (Guid), modified3 (long), name (string with size 50) and
        /// count (int). The tests read and write them by name through the indexer.
        /// </summary>
        public sealed class Note : RecordBase<Note, Notes> {
            static readonly RecordFieldSchema[] fields = {
                new RecordFieldSchema("id", typeof(Guid), true, false),
                new RecordFieldSchema("modified3", typeof(long)),
                new RecordFieldSchema("name", typeof(string), 50),
                new RecordFieldSchema("count", typeof(int)),
            };
            protected override RecordFieldSchema[] schema { get { return fields; } }
        }
        public abstract class Notes : RecordsetBase<Note, Notes> {
            protected Notes() : base((IDataConnection)null, new string[0]) { }
        }
        // Not open and not loaded on open, over a table of three rows, with one default; a save of
        // a record always fails, as when the user declines to resolve a conflict.
        public sealed class UncachedNotes : Notes {
            public UncachedNotes() { LoadRecordsOnOpen = false; CacheRecordsInMemory = false; }
            /// <summary>
            /// Claims three rows while holding none, so any result sized by Count rather than by
            /// the records held would show up in the test.
            /// </summary>
            public override int Count { get { return 3; } }
            protected override Note[] GetDefaults() { return new[] { Note.Create() }; }
            protected override bool? Save(Note record, long timestamp) { return null; }
        }
        /// <summary>
        /// IsEqualTo holds for any Verse with the same Text, whatever the instance.
        /// </summary>
        public sealed class Verse : RENVATRA.IComparable2 {
            public string Text;
            public bool IsEqualTo(object obj) { Verse that = obj as Verse; return that != null && that.Text == Text; }
        }

        [Fact]
        public void ConnectionString_WindowsLoginLeavesCredentialsOut() {
            // Username and Password are set, yet the connection string should still use integrated
            // security with no password and a 15-second timeout.
            var properties = new DataConnectionProperties { ServerName = "HOST", Username = "u", Password = "p" };
            var parsed = new SqlConnectionStringBuilder(properties.GetConnectionString());
            Assert.True(parsed.IntegratedSecurity);
            Assert.Equal("", parsed.Password);
            Assert.Equal(15, parsed.ConnectTimeout);
        }

        [Fact]
        public void SqlHelper_EscapesNamesAndLiterals() {
            // Worked case: a]b is bracketed as [a]]b] with its closing bracket doubled, the
            // constraint is named PK_ plus the table name, and the column x]y is escaped the same
            // way.
            Assert.Equal("ALTER TABLE [a]]b] ADD CONSTRAINT [PK_a]]b] PRIMARY KEY NONCLUSTERED ([id], [x]]y]);",
                SqlHelper.GetAddPrimaryKeyCommand("a]b", new[] { "id", "x]y" }, true));
            Assert.Equal("", SqlHelper.GetAddPrimaryKeyCommand("t", new string[0], false));
            // The same name is escaped two ways: as a string literal its quote is doubled
            // (O''Neil), while inside brackets it stays O'Neil.
            Assert.Contains("(TABLE_NAME='O''Neil')", SqlHelper.GetSafeTableCount("O'Neil"));
            Assert.Contains("select count(*) from [O'Neil];", SqlHelper.GetSafeTableCount("O'Neil"));
            // Only the closing bracket is doubled, so Choir [2024] becomes [Choir [2024]]].
            Assert.StartsWith("CREATE DATABASE [Choir [2024]]] ON ( NAME='",
                DataUtilities.GetCreateDatabaseCommand("Choir [2024]", "Choir.mdf", "Choir_log.LDF"));
        }

        [Fact]
        public void ValuesEqual_ComparesIComparable2ArraysByValue() {
            var kyrie = new RENVATRA.IComparable2[] { new Verse { Text = "Kyrie" }, null };
            // Elements are compared position by position through IsEqualTo, so a different text
            // makes the arrays unequal, and so does the same pair in swapped order with the null.
            Assert.True(DataUtilities.AreValuesEqual(kyrie, new RENVATRA.IComparable2[] { new Verse { Text = "Kyrie" }, null }, EqualityFlags.UseIComparable2));
            Assert.False(DataUtilities.AreValuesEqual(kyrie, new RENVATRA.IComparable2[] { new Verse { Text = "Gloria" }, null }, EqualityFlags.UseIComparable2));
            Assert.False(DataUtilities.AreValuesEqual(kyrie, new RENVATRA.IComparable2[] { null, new Verse { Text = "Kyrie" } }, EqualityFlags.UseIComparable2));
        }

        [Fact]
        public void Recordset_UncachedKeepsWhatItHoldsAndWhatFailedToSave() {
            var notes = new UncachedNotes();
            Note added = Note.Create();
            notes.Add(added);
            // ToArray holds the default and the one record held, however many rows the table has.
            Note[] all = notes.ToArray();
            Assert.Equal(2, all.Length);
            Assert.Same(added, all[1]);

            Note stored = Note.Create();
            // AcceptChanges makes this record count as stored, so removing it is kept as a change
            // to save.
            stored.AcceptChanges();
            notes.Remove(stored);
            // Save returns null for each record, so the added record and the removal both stay
            // pending, giving 2 changes.
            notes.Save(null);
            Assert.True(notes.HasChanges);
            Assert.Equal(2, notes.Changes);
        }

        [Fact]
        public void Record_TracksFieldChangesAgainstTheOriginal() {
            Note note = Note.Create();
            Assert.False(note.HasChanges);

            note["name"] = "Gloria";
            Assert.True(note.HasChanges);
            // GetChanges names only the field that differs from the original.
            Assert.Equal(new[] { "name" }, note.GetChanges());

            note.AcceptChanges();
            Assert.False(note.HasChanges);
            Assert.Equal("Gloria", note["name"]);

            note["name"] = "Sanctus";
            note["name"] = "Gloria";
            // Setting name back to its accepted value clears HasChanges, because changes are
            // measured against the original value, not by whether the field was written.
            Assert.False(note.HasChanges);

            // A recordset's Add and Reset reach its list views as collection changes.
            var added = new RecordsetChangedEventArgs(RecordsetChangedAction.Add, note).ToNotifyCollectionChangedEventArgs();
            Assert.Same(note, added.NewItems[0]);
            Assert.Equal(NotifyCollectionChangedAction.Reset,
                new RecordsetChangedEventArgs(RecordsetChangedAction.Reset).ToNotifyCollectionChangedEventArgs().Action);
        }

        [Fact]
        public void Migration_DiffsRoundTripThroughAPackage() {
            var table = new dTable { TableName = "Hymn" };
            // The semicolon inside the quoted 'a;b' must not split the text. The two commands
            // split at the line break, and the first keeps its trailing semicolon.
            table.ReadCommands("UPDATE [Hymn] SET [name]='a;b';\nDELETE FROM [Hymn] WHERE [id]=1");
            Assert.Equal(2, table.Commands.Count);
            Assert.Equal("UPDATE [Hymn] SET [name]='a;b';", table.Commands[0]);
            var module = new dModule { DatabaseName = "Hymns" };
            module.TableDiffs.Add(table);

            var stream = new MemoryStream();
            // The diffs are written as a package into the memory stream. Rewinding to 0 lets
            // ReadDiffs read it from the start, and its return value reports success.
            MigrationUtilities.SaveDiffs(new[] { module }, stream, null);
            stream.Position = 0;
            List<dModule> read;
            Assert.True(MigrationUtilities.ReadDiffs(stream, out read, null));

            Assert.Equal("Hymns", read[0].DatabaseName);
            Assert.Equal("Hymn", read[0].TableDiffs[0].TableName);
            Assert.Equal(2, read[0].TableDiffs[0].Commands.Count);
            Assert.EndsWith("WHERE [id]=1", read[0].TableDiffs[0].Commands[1].Trim());
        }

        [Fact]
        public void SqlLiteral_TruncatesBeforeDoublingQuotes() {
            // Worked case: ab'cd is first cut to 3 characters, giving ab'. Then its quote is
            // doubled and the result is wrapped as N'ab'''. Doubling first would let the cut land
            // inside the escaped pair.
            Assert.Equal("N'ab'''", DataUtilities.FormatSQLValue("ab'cd", typeof(string), 3));
            Assert.Equal("Null", DataUtilities.FormatSQLValue(DBNull.Value, typeof(string), 3));
            Assert.Equal("1.5", DataUtilities.FormatSQLValue(1.5));
        }

        [Fact]
        public void SizeText_RoundTripsUnderACommaDecimalCulture() {
            // Sizes are saved as "width,height", so a culture writing "8,5" would split wrong.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try {
                // de-DE writes 8.5 as 8,5, which collides with the comma that separates width from
                // height.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Assert.Equal(new System.Windows.Size(8.5, 11), DataUtilities.PreLoadSize(DataUtilities.PreSaveSize(new System.Windows.Size(8.5, 11))));
            } finally {
                // Restores the culture so later tests on this thread format numbers as before.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DatabaseState_ReadsBackAndRejectsOverflow() {
            var when = new DateTime(2024, 3, 31, 10, 30, 0, DateTimeKind.Utc);
            string state = DataUtilities.PreSaveState(when.Ticks / TimeSpan.TicksPerSecond);
            Assert.Equal(when, DataUtilities.ReadState(state));

            // 1844674407371 seconds overflow a long of ticks and would wrap to a small valid value.
            DateTime date;
            Assert.False(DataUtilities.TryReadingState(1844674407371L, out date));
            // A refused state leaves the out value at DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, date);
        }

        [Fact]
        public void TableSchema_RepairAltersAndAddsColumnsWithoutDroppingARenamedCase() {
            // ID and id differ only by case, and the test expects neither a drop nor an add for
            // them. Meanwhile obsolete must be dropped, tune added, and title altered from 50 to
            // 100.
            var actual = new TableSchema { Name = "Hymn" };
            actual.Fields.Add(new RecordFieldSchema("ID", typeof(Guid), true, false));
            actual.Fields.Add(new RecordFieldSchema("title", typeof(string), 50));
            actual.Fields.Add(new RecordFieldSchema("obsolete", typeof(int)));
            var intended = new TableSchema { Name = "Hymn" };
            intended.Fields.Add(new RecordFieldSchema("id", typeof(Guid), true, false));
            intended.Fields.Add(new RecordFieldSchema("title", typeof(string), 100));
            intended.Fields.Add(new RecordFieldSchema("tune", typeof(Guid)));
            // An unchanged index on an altered column must still be dropped first and re-added.
            actual.Indices.Add(new TableIndex("IX_title", "title"));
            intended.Indices.Add(new TableIndex("IX_title", "title"));

            string sql = string.Join("\n", actual.GetAlterSchemaCommands(intended));

            Assert.Contains("DROP COLUMN [obsolete]", sql);
            Assert.DoesNotContain("DROP COLUMN [ID]", sql);
            Assert.DoesNotContain("ADD [id]", sql);
            Assert.Contains("ALTER COLUMN [title]", sql);
            Assert.Contains("ADD [tune]", sql);
            int dropIndex = sql.IndexOf("DROP INDEX [Hymn].[IX_title]");
            // InRange from 0 shows that the drop exists and comes before the alter. The re-created
            // index is then searched for only after the drop.
            Assert.InRange(dropIndex, 0, sql.IndexOf("ALTER COLUMN [title]"));
            Assert.True(sql.IndexOf("INDEX [IX_title] ON", dropIndex) > sql.IndexOf("ALTER COLUMN [title]"));
        }

        [Fact]
        public void Record_ExportsToAPackagePartAndImportsBack() {
            // File > Export (App.Export) writes each record as a part of the .lsbx package; File >
            // Import reads each part back through its recordset's Import (RecordBase.Import).
            Note note = Note.Create();
            note["name"] = "Te Deum";
            var stream = new MemoryStream();
            // Disposing the package at the end of the using writes it into the stream, which is
            // then reopened for reading.
            using (Package package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite))
                note.ExportAllTo(package);

            stream.Position = 0;
            using (Package package = Package.Open(stream, FileMode.Open, FileAccess.Read)) {
                PackagePart part = package.GetParts().Single();
                // Each record gets its own part, named by its id under /Notes/.
                Assert.Equal("/Notes/" + note.id + ".xml", part.Uri.OriginalString);
                Note copy = Note.Import(part);
                Assert.Equal(note.id, copy.id);
                Assert.Equal("Te Deum", copy["name"]);
            }
        }
    }
}
