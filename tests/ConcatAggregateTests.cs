using System.Data.SqlTypes;
using System.IO;
using Xunit;

namespace LANROTOR.Tests {
    // The SQL CLR aggregates' own calls (Init, Accumulate, Merge, Terminate, and the
    // Write/Read of a partial group). Installing them into SQL Server (ModuleBase) and the index
    // queries that use them need a server and are not run here.
    public class ConcatAggregateTests {
        static T RoundTrip<T>(T value) where T : struct, Microsoft.SqlServer.Server.IBinarySerialize {
            var stream = new MemoryStream();
            value.Write(new BinaryWriter(stream));
            stream.Position = 0;
            var copy = new T();
            copy.Read(new BinaryReader(stream));
            return copy;
        }

        [Fact]
        public void ConcatA_JoinsGroupsSkippingNulls() {
            var left = new ConcatA();
            left.Init();
            left.Accumulate(new SqlString("a"));
            left.Accumulate(SqlString.Null);
            left.Accumulate(new SqlString("b"));
            var right = new ConcatA();
            right.Init();
            right.Accumulate(new SqlString("c"));

            left.Merge(RoundTrip(right));

            Assert.Equal("abc", RoundTrip(left).Terminate().Value);
        }

        [Fact]
        public void ConcatCSV_SeparatesWithCommasAndMergesEmptyGroupsCleanly() {
            var left = new ConcatCSV();
            left.Init();
            left.Accumulate(new SqlString("1"));
            left.Accumulate(SqlString.Null);
            left.Accumulate(new SqlString("2"));
            var empty = new ConcatCSV();
            empty.Init();
            var right = new ConcatCSV();
            right.Init();
            right.Accumulate(new SqlString("3"));

            left.Merge(empty);
            left.Merge(RoundTrip(right));
            empty.Merge(left);

            Assert.Equal("1,2,3", RoundTrip(left).Terminate().Value);
            Assert.Equal("1,2,3", empty.Terminate().Value);
        }
    }
}
