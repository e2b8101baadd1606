using LANROTOR.Controls.PlanServiceTask;
using LANROTOR.Data.Search;
using Xunit;

namespace LANROTOR.Tests {
    // lanrotor (005) plan service task: the search filter an element editor looks content up
    // with. (ServiceElement, Service and the task controls derive from WPF types, so they cannot
    // load under Mono and are not tested here.)
    public class LanrotorTasksTests {
        [Fact]
        public void ToSearchRecordsetFilter_ContentEditorsSearchTheirOwnRecordset() {
            Assert.Equal(SearchRecordsetFilter.Hymns, ServiceElementEditorType.Hymn.ToSearchRecordsetFilter());
            Assert.Equal(SearchRecordsetFilter.Collects, ServiceElementEditorType.Collect.ToSearchRecordsetFilter());
            Assert.Equal(SearchRecordsetFilter.Elements, ServiceElementEditorType.Default.ToSearchRecordsetFilter());
            Assert.Equal(SearchRecordsetFilter.Propers, ServiceElementEditorType.Proper.ToSearchRecordsetFilter());
            Assert.Equal(SearchRecordsetFilter.Scripture, ServiceElementEditorType.Reading.ToSearchRecordsetFilter());
        }

        [Fact]
        public void ToSearchRecordsetFilter_EditorsWithoutContentSearchEverything() {
            Assert.Equal(SearchRecordsetFilter.Everything, ServiceElementEditorType.HeadingRubric.ToSearchRecordsetFilter());
            Assert.Equal(SearchRecordsetFilter.Everything, ServiceElementEditorType.None.ToSearchRecordsetFilter());
        }
    }
}
