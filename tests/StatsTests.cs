using LANROTOR.Data;
using Xunit;

namespace LANROTOR.Tests {
    // Stats task. GetHymnStats counts a service's hymns through its metadata's
    // GetUniqueHymns; a Service itself cannot be made under Mono (its stylesheet needs PresentationCore).
    public class StatsTests {
        [Fact]
        public void ServiceMetadata_GetUniqueHymns_ListsEachHymnOfAServiceOnce() {
            Hymn first = Hymn.Create(), second = Hymn.Create();
            var metadata = new ServiceMetadata();
            metadata.SelectedPackages["Hymn1"] = new LiturgyElementPackage(first.Package);
            metadata.SelectedPackages["Hymn2"] = new LiturgyElementPackage(second.Package);
            metadata.SelectedPackages["Hymn3"] = new LiturgyElementPackage(first.Package);

            Assert.Equal(new[] { first, second }, metadata.GetUniqueHymns());
        }
    }
}
