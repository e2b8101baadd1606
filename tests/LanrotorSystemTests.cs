using System;
using System.Collections.Generic;
using LANROTOR;
using LANROTOR.Data;
using RENVATRA;
using Xunit;

namespace LANROTOR.Tests {
    // lanrotor.system: the program's own data model (ranges, church year, script, preferences).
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
        public void IntRange_SizeCountsBothEndsInEitherDirection() {
            Assert.Equal(1, new IntRange(0, 0).Size);
            Assert.Equal(3, new IntRange(-1, 1).Size);
            Assert.Equal(-3, new IntRange(5, 3).Size);
        }
    
        [Fact]
        public void Script_WritesOneTagPerLineAndReadsThemBack() {
            var script = new Script();
            script.BeginTag("Hymn");
            script.AddAttribute("Number", 5);
            script.AddAttributeIf("Skipped", "x", false);
            script.EndTag();
            script.BeginTag("Reading");
            script.AddAttribute("Refs", new[] { "John 3:16", "Psalm 23" });
            script.EndTag();
            Assert.Equal("<Hymn Number=\"5\">\r\n<Reading Refs=\"John 3:16|Psalm 23\">", script.ToString());
            Assert.Equal(new[] { "<Hymn Number=\"5\">", "<Reading Refs=\"John 3:16|Psalm 23\">" }, Script.GetTags(script.ToString()));
        }

        [Fact]
        public void Script_SpecialCharactersSurviveARoundTripButLineBreaksDoNot() {
            string saved = Script.PreSaveSpecialCharacters("a<b & \"c\" &lt;\r\nd");
            Assert.DoesNotContain("<", saved);
            Assert.DoesNotContain("\n", saved);
            Assert.Equal("a<b & \"c\" &lt;d", Script.PreLoadSpecialCharacters(saved));
        }
    
        [Fact]
        public void Holiday_DateFormulasFollowTheChurchYear() {
            var year = new Year(DateTime.Today.Year);
            // Advent begins on the fourth Sunday before Christmas; Pentecost is seven weeks after Easter.
            Assert.Equal(year.AdventOne, Holiday.EvaluateFormulaForDate("Fourth Sunday before Christmas"));
            Assert.Equal(year.Easter.AddDays(49), Holiday.EvaluateFormulaForDate("Seventh Sunday after Easter"));
            Assert.Equal(new DateTime(year.year, 1, 6), Holiday.EvaluateFormulaForDate("January 6"));
            Assert.Null(Holiday.AssertDateFormulaIsValid("First Sunday after Epiphany"));
            Assert.NotNull(Holiday.AssertDateFormulaIsValid("First Blursday after Easter"));
            Assert.NotNull(Holiday.AssertDateFormulaIsValid("Second Sunday after Smarch 3"));
        }

        [Fact]
        public void Holiday_NameFormulasCountWeeksSinceEaster() {
            var easter = new Year(2024).Easter;
            string formula = "{\"The \" ordinal weeks_since_easter + 1 \" Sunday of Easter\"}";
            Assert.Equal("The Third Sunday of Easter", Holiday.EvaluateFormulaForName(formula, easter.AddDays(14)));
            Assert.Equal("Plain name", Holiday.EvaluateFormulaForName("Plain name", easter));
            // On Easter itself no week has passed, which the formula rejects.
            Assert.NotNull(Holiday.AssertNameFormulaIsValid("{ordinal weeks_since_easter \" Sunday\"}", easter));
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
    }
}
