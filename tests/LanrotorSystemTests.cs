using System;
using System.Collections.Generic;
using LANROTOR;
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
    }
}
