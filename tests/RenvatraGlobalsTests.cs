/*
 * Checks the shared helpers in isolation: church-year dates for a given year, an ini file written
 * in a batch and read back from a temporary path, version strings packed into integers that can be
 * compared, multiset comparison of collections, and an undo history with a limit. Only the ini
 * test touches the disk, and its finally block deletes the file even when an assertion fails.
 */
using System;
using System.IO;
using RENVATRA;
using RENVATRA.IO;
using Xunit;

namespace LANROTOR.Tests {
    // renvatra.globals: the church year (Year) that the calendar task is built on, the ini
    // files that hold the preferences, the packed version numbers the updater compares, and
    // the collection and undo helpers.
    public class RenvatraGlobalsTests {
        [Fact]
        public void Year_FindsEasterLentAndAdvent() {
            var year = new Year(2024);
            Assert.Equal(new DateTime(2024, 3, 31), year.Easter);
            // Ash Wednesday is 46 days before Easter: 31 March 2024 minus 46 days, across the leap
            // day, is 14 February, and the first Sunday of Lent is four days later.
            Assert.Equal(new DateTime(2024, 2, 14), year.AshWednesday);
            Assert.Equal(new DateTime(2024, 2, 18), year.LentOne);
            Assert.Equal(new DateTime(2024, 12, 1), year.AdventOne);
            // Easter Day itself is expected to count as in Lent, and Easter Monday not.
            Assert.True(year.IsDateInLent(3, 31));
            Assert.False(year.IsDateInLent(4, 1));
            Assert.True(year.IsDateInAdvent(12, 24));
            Assert.False(year.IsDateInAdvent(11, 30));
        }

        [Fact]
        public void Year_CenturyLeapRule() {
            Assert.False(new Year(1900).IsLeapYear);
            Assert.True(new Year(2000).IsLeapYear);
            // Day numbers start at 1: 31 + 29 + 1 gives 61 for 1 March 2000, and 31 + 28 + 1 gives
            // 60 in 1900.
            Assert.Equal(61, Year.DayOfYear(3, 1, 2000));
            Assert.Equal(60, Year.DayOfYear(3, 1, 1900));
        }

        [Fact]
        public void Year_FindDateCrossesIntoTheNeighbouringYears() {
            var year = new Year(2023);
            // Day 0 and day 366 of the non-leap 2023 are not rejected but fall into the
            // neighbouring years, and FindDayOfYear and FindDate round-trip.
            Assert.Equal(new DateTime(2022, 12, 31), year.FindDate(0));
            Assert.Equal(new DateTime(2024, 1, 1), year.FindDate(366));
            Assert.Equal(new DateTime(2023, 3, 1), year.FindDate(year.FindDayOfYear(3, 1)));
        }

        [Fact]
        public void IniFile_CommittedChangesAreSavedAndReadBack() {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
            try {
                var ini = new IniFile(path);
                ini.BeginChanges();
                ini.SetString("General", "Server", @"HOST\SQLEXPRESS");
                ini.SetInt32("General", "Timeout", 30);
                ini.SetMultiString("Recent", "Files", new[] { "a.lsb", "b c.lsb" });
                ini.CommitChanges();

                // A second IniFile on the same path shows that the committed values reached the
                // file, including the backslash and the space inside a list item.
                var reread = new IniFile(path);
                Assert.Equal(@"HOST\SQLEXPRESS", reread.GetString("General", "Server"));
                Assert.Equal(30, reread.GetInt32("General", "Timeout"));
                Assert.Equal(new[] { "a.lsb", "b c.lsb" }, reread.GetMultiString("Recent", "Files"));
                Assert.Equal(7, reread.GetInt32("General", "Missing", 7));
                Assert.Empty(reread.GetMultiString("Recent", "Missing"));

                reread.BeginChanges();
                reread.SetString("General", "Server", "OTHER");
                // RevertChanges drops the uncommitted value, so the saved one is read again.
                reread.RevertChanges();
                Assert.Equal(@"HOST\SQLEXPRESS", reread.GetString("General", "Server"));
            } finally {
                File.Delete(path);
            }
        }

        [Fact]
        public void AppUtilities_PacksVersionsSoThatANewerOneIsGreater() {
            // An update counts as newer than the installed version when its packed version is greater.
            int version = -1, older = -1;
            Assert.True(AppUtilities.TryParsingVersion("2.10b13", ref version));
            Assert.True(AppUtilities.TryParsingVersion("2.9.15", ref older));
            // 2 * 1000000 + 10 * 10000 + 13 = 2100013, and 2.9.15 packs to 2090015, so minor 10
            // outranks 9, which a plain string comparison would not do.
            Assert.Equal(2100013, version);
            Assert.True(version > older);
            string text = null;
            AppUtilities.TryParsingVersion(version, ref text);
            Assert.Equal("2.10.13", text);
        }

        [Fact]
        public void CompareCollections_CountsDuplicates() {
            Assert.True(CollectionUtilities.CompareCollections(new[] { "a", "b", "a" }, new[] { "a", "a", "b" }));
            // Counts matter: two a's and one b do not match one a and two b's.
            Assert.False(CollectionUtilities.CompareCollections(new[] { "a", "a", "b" }, new[] { "a", "b", "b" }));
        }

        [Fact]
        public void UndoHistory_DoingAfterAnUndoDropsTheRedoBranch() {
            var history = new UndoHistory<string>();
            history.Do("A");
            history.Do("B");
            history.Do("C");
            Assert.Equal("B", history.Undo());
            // Doing D while at B discards C, the step that could have been redone.
            history.Do("D");
            Assert.False(history.CanRedo);
            Assert.Equal(new[] { "A", "B", "D" }, history);
            Assert.Equal("B", history.Undo());
            Assert.Equal("A", history.Undo());
            Assert.False(history.CanUndo);
            Assert.Throws<Exception>(() => history.Undo());

            // A limit set after undoing keeps the current step.
            history.Limit = 2;
            Assert.Equal("A", history.Current);
            // With A current among A, B and D, a limit of two keeps A and the step after it and
            // drops D.
            Assert.Equal(new[] { "A", "B" }, history);
        }
    }
}
