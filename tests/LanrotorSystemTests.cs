using System;
using System.Collections.Generic;
using LANROTOR;
using LANROTOR.Data;
using RENVATRA;
using Xunit;

namespace LANROTOR.Tests {
    // lanrotor.system: the program's own data model (verse ranges, the holidays of the calendar's
    // church year, licence numbers and keys).
    public class LanrotorSystemTests {
        [Fact]
        public void IntRangeCollection_ParsesSortsAndJoinsVerseRanges() {
            var ranges = IntRangeCollection.Parse("7; 1-3, 4\u20135");
            Assert.Equal(3, ranges.Count);
            ranges.Sort(true);
            // 1..3 and 4..5 are adjacent, so they join; 7 stays apart.
            Assert.Equal(2, ranges.Count);
            Assert.Equal(new List<int> { 1, 2, 3, 4, 5, 7 }, ranges.ToList());
            Assert.True(ranges.Contains(5));
            Assert.False(ranges.Contains(6));
            Assert.True(ranges.Intersects(new IntRange(6, 9)));
        }

        [Fact]
        public void StaticPackage_DynamicPropertiesComeBackWhenTheServiceIsOpenedAgain() {
            var package = new LANROTOR.Data.Packages.StaticPackage { PageNumber = 12, RelatedTopics = new[] { "Advent" } };

            string xml = RENVATRA.Data.XmlObjectSerializer.WriteObject(package);
            var read = RENVATRA.Data.XmlObjectSerializer.ParseObject<LANROTOR.Data.Packages.StaticPackage>(xml);

            Assert.Equal(12, read.PageNumber);
            Assert.Equal(new[] { "Advent" }, read.RelatedTopics);

            // A stanza left out of the default selection stays out when it is read back.
            var stanza = LANROTOR.Data.Stanza.CreateNew();
            stanza.IsSelectedDefault = false;
            Assert.False(RENVATRA.Data.XmlObjectSerializer.ParseObject<LANROTOR.Data.Stanza>(RENVATRA.Data.XmlObjectSerializer.WriteObject(stanza)).IsSelectedDefault);
        }

        [Fact]
        public void StaticPackage_ContentSetBeforeTheRecordIsAttachedReadsBack() {
            var package = new LANROTOR.Data.Packages.StaticPackage();
            var text = new ContentName(ContentType.Empty, null, "Text");
            var melody = new ContentName(ContentType.Empty, null, "Melody");
            package.SetContent(text, new byte[] { 1, 2, 3 });
            package.SetContent(melody, new byte[] { 4 });

            Assert.Equal(new byte[] { 1, 2, 3 }, package.GetContent(text));
            Assert.Equal(new byte[] { 4 }, package.GetContent(melody));
            Assert.Equal(3, package.GetContentSize(text));
        }

        [Fact]
        public void HolidayInstance_DatesAndNamesTheHolidayInTheCalendarsYear() {
            // The calendar task's church year makes one HolidayInstance per holiday of the lectionary.
            Holiday holiday = Holiday.CreateDefault();
            holiday.formula = "Second Sunday after Easter";
            holiday.fullName = "{\"The \" ordinal weeks_since_easter + 1 \" Sunday of Easter\"}";
            var year = new Year(2024);

            var instance = new HolidayInstance(holiday, year);

            Assert.Equal(year.Easter.AddDays(14), instance.Date);
            Assert.Equal("The Third Sunday of Easter", instance.Name);
        }

        [Fact]
        public void Holiday_DateFormulasFollowTheChurchYear() {
            var year = new Year(DateTime.Today.Year);
            // Advent begins on the fourth Sunday before Christmas.
            Assert.Equal(year.AdventOne, Holiday.EvaluateFormulaForDate("Fourth Sunday before Christmas"));
            Assert.Equal(new DateTime(year.year, 1, 6), Holiday.EvaluateFormulaForDate("January 6"));
            Assert.Null(Holiday.AssertDateFormulaIsValid("First Sunday after Epiphany"));
            Assert.NotNull(Holiday.AssertDateFormulaIsValid("First Blursday after Easter"));
            Assert.NotNull(Holiday.AssertDateFormulaIsValid("Second Sunday after Smarch 3"));
        }

        [Fact]
        public void Holiday_NameFormulasKeepPlainTextAndRefuseAnOrdinalOfNoWeeks() {
            var easter = new Year(2024).Easter;
            Assert.Equal("Plain name", Holiday.EvaluateFormulaForName("Plain name", easter));
            // On Easter itself no week has passed, which the formula rejects.
            Assert.NotNull(Holiday.AssertNameFormulaIsValid("{ordinal weeks_since_easter }", easter));
            // Past the twenty-eighth week the ordinal table has no word, which the formula rejects too.
            Assert.IsType<Exception>(Holiday.AssertNameFormulaIsValid("{ordinal weeks_since_easter }", easter.AddDays(7 * 30)));
        }

        [Fact]
        public void Globals_LicenceNumbersAndKeysAreRefusedUnlessWellFormed() {
            Assert.True(Globals.IsLicenseNumberValid("123456789"));
            Assert.False(Globals.IsLicenseNumberValid("12345678"));
            Assert.False(Globals.IsLicenseNumberValid("12345678a"));
            Assert.False(Globals.IsLicenseNumberValid(null));
            Assert.False(Globals.IsKeyValid("9ax25bjp"));
            Assert.False(Globals.IsKeyValid("9AX25BJ"));
        }

        [Fact]
        public void OleDbDataUtilities_DateTimeMapsToATypeThatKeepsTheTimeOfDay() {
            // DbType.Date is a date alone; the time of day would be lost.
            Assert.Equal(System.Data.DbType.DateTime, LANROTOR.Legacy.OleDbDataUtilities.GetDbType(typeof(DateTime)));
        }
    }
}
