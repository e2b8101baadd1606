using LANROTOR.Data;
using LANROTOR.Data.Formats;
using Xunit;

namespace LANROTOR.Tests {
    // lanrotor.system content formats: the format a package's stored format name stands for.
    public class ContentFormatsTests {
        [Fact]
        public void Formats_AreFoundByTheirStoredNameAndUnknownNamesAreInvalid() {
            Assert.Same(ContentFormats.SlicedText, (ContentFormatBase)ContentFormats.SlicedText.InternalName);
            Assert.Same(ContentFormats.Invalid, (ContentFormatBase)"no such format");
            Assert.DoesNotContain((IContentFormat)ContentFormats.Invalid, ContentFormats.GetFormats());
        }
    }
}
