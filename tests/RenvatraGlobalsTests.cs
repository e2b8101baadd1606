using System;
using System.IO;
using RENVATRA;
using RENVATRA.IO;
using Xunit;

namespace LANROTOR.Tests {
    // renvatra.globals: the church year (Year) that the calendar task is built on, the ini
    // files that hold the preferences, and the text helpers of search and display.
    public class RenvatraGlobalsTests {
        // Anonymous Gregorian computus, used only to check Year's own computation.
        static DateTime GregorianEaster(int y) {
            int a = y % 19, b = y / 100, c = y % 100, d = b / 4, e = b % 4;
            int f = (b + 8) / 25, g = (b - f + 1) / 3, h = (19 * a + b - d - g + 15) % 30;
            int i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7;
            int m = (a + 11 * h + 22 * l) / 451;
            int month = (h + l - 7 * m + 114) / 31, day = (h + l - 7 * m + 114) % 31 + 1;
            return new DateTime(y, month, day);
        }

        [Fact]
        public void Year_FindsEasterLentAndAdvent() {
            var year = new Year(2024);
            Assert.Equal(new DateTime(2024, 3, 31), year.Easter);
            Assert.Equal(new DateTime(2024, 2, 14), year.AshWednesday);
            Assert.Equal(new DateTime(2024, 2, 18), year.LentOne);
            Assert.Equal(new DateTime(2024, 12, 1), year.AdventOne);
            Assert.True(year.IsDateInLent(3, 31));
            Assert.False(year.IsDateInLent(4, 1));
            Assert.True(year.IsDateInAdvent(12, 24));
            Assert.False(year.IsDateInAdvent(11, 30));
        }

        [Fact]
        public void Year_EasterMatchesTheGregorianComputusOverFourCenturies() {
            for (int y = 1800; y <= 2200; y++)
                Assert.Equal(GregorianEaster(y), new Year(y).Easter);
        }

        [Fact]
        public void Year_AdventOneWhenChristmasIsASunday() {
            // 25 December 2022 was a Sunday: Advent begins four Sundays before, on 27 November.
            Assert.Equal(new DateTime(2022, 11, 27), new Year(2022).AdventOne);
        }

        [Fact]
        public void Year_CenturyLeapRule() {
            Assert.False(new Year(1900).IsLeapYear);
            Assert.True(new Year(2000).IsLeapYear);
            Assert.Equal(61, Year.DayOfYear(3, 1, 2000));
            Assert.Equal(60, Year.DayOfYear(3, 1, 1900));
        }

        [Fact]
        public void Year_FindDateCrossesIntoTheNeighbouringYears() {
            var year = new Year(2023);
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

                var reread = new IniFile(path);
                Assert.Equal(@"HOST\SQLEXPRESS", reread.GetString("General", "Server"));
                Assert.Equal(30, reread.GetInt32("General", "Timeout"));
                Assert.Equal(new[] { "a.lsb", "b c.lsb" }, reread.GetMultiString("Recent", "Files"));
                Assert.Equal(7, reread.GetInt32("General", "Missing", 7));

                reread.BeginChanges();
                reread.SetString("General", "Server", "OTHER");
                reread.RevertChanges();
                Assert.Equal(@"HOST\SQLEXPRESS", reread.GetString("General", "Server"));
            } finally {
                File.Delete(path);
            }
        }

        [Fact]
        public void StringUtilities_PreparesTextForMatchingAndShowsSizes() {
            Assert.Equal("don't fear, holy one", "<Paragraph>Don\u2019t <Bold>fear</Bold>,</Paragraph><Paragraph>Holy One</Paragraph>".ProcessString(true, true, true));
            Assert.Equal("a < b, \u00e9", "a < b, \u00e9".ProcessString(true, false, false));
            Assert.Equal("1.5 KB", StringUtilities.SizeInBytesToString(1536));
            Assert.Equal("2 gigabytes", StringUtilities.SizeInBytesToString(2L * Units.GigabyteSize, SizeInBytesUnits.Gigabytes, DisplayUnits.Word));
            Assert.True(StringUtilities.IsCustomerNumberValid("01234567"));
            Assert.False(StringUtilities.IsCustomerNumberValid("0123456a"));
        }

        [Fact]
        public void AppUtilities_PacksVersionsInOrderOrRefuses() {
            int version = -1;
            Assert.True(AppUtilities.TryParsingVersion("2.5b13", ref version));
            Assert.Equal(2050013, version);
            string text = null;
            AppUtilities.TryParsingVersion(version, ref text);
            Assert.Equal("2.5.13", text);

            // 2.5.12345 would pack above 2.6.0 and sort as the newer version.
            version = -1;
            Assert.False(AppUtilities.TryParsingVersion("2.5.12345", ref version));
            Assert.Equal(-1, version);
        }

        [Fact]
        public void CompareCollections_CountsDuplicates() {
            Assert.True(CollectionUtilities.CompareCollections(new[] { "a", "b", "a" }, new[] { "a", "a", "b" }));
            Assert.False(CollectionUtilities.CompareCollections(new[] { "a", "a", "b" }, new[] { "a", "b", "b" }));
        }

        [Fact]
        public void UndoHistory_DoingAfterAnUndoDropsTheRedoBranch() {
            var history = new UndoHistory<string>();
            history.Do("A");
            history.Do("B");
            history.Do("C");
            Assert.Equal("B", history.Undo());
            history.Do("D");
            Assert.False(history.CanRedo);
            Assert.Equal(new[] { "A", "B", "D" }, history);
            Assert.Equal("B", history.Undo());
            Assert.Equal("A", history.Undo());
            Assert.False(history.CanUndo);
            Assert.Throws<Exception>(() => history.Undo());
        }
    }
}
