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
    }
}
