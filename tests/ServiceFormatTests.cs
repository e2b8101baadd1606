/*
 * Checks that ServiceFormat.ApplyFormatting draws a format from the values of an editable
 * formatting context and returns it as a new record, while ServiceFormat.Default keeps its own
 * values. Formatting is a plain property bag implementing IEditableFormattingContext, and
 * properties not set in its initializer keep their type defaults.
 */
using LANROTOR.Data;
using Xunit;

namespace LANROTOR.Tests {
    // Bulletin and Presentation: a service is drawn with its format record carrying the
    // values its format dialogs set (Service.SetServiceFormatRepresentation). Service and
    // ServiceSettings need PresentationCore, so the values come from a context of the test's own.
    public class ServiceFormatTests {
        private class Formatting : IEditableFormattingContext {
            public ContentType DefaultContentTypeForHymns { get; set; }
            public ContentType DefaultContentTypeForReadings { get; set; }
            public ContentType DefaultContentTypeForPropers { get; set; }
            public ContentType DefaultContentTypeForLiturgies { get; set; }
            public CaptionNameSource DefaultCaptionNameForHymns { get; set; }
            public CaptionNameSource DefaultCaptionNameForReadings { get; set; }
            public CaptionNameSource DefaultCaptionNameForPropers { get; set; }
            public CaptionNameSource DefaultCaptionNameForLiturgies { get; set; }
            public bool IncludeChantPointing { get; set; }
            public bool IncludeHeadings { get; set; }
            public bool IncludeStanzaNumbers { get; set; }
            public bool IncludeVerseNumbers { get; set; }
            public bool IncludeWordsOfChristInRed { get; set; }
        }

        [Fact]
        public void ApplyFormatting_DrawsWithTheServicesValuesAndLeavesTheRecord() {
            // Only the four content types, the reading caption source and headings are set; the
            // assertions below check a sample of them.
            var formatting = new Formatting {
                DefaultContentTypeForHymns = ContentType.Title, DefaultContentTypeForReadings = ContentType.Text,
                DefaultContentTypeForPropers = ContentType.Text, DefaultContentTypeForLiturgies = ContentType.Melody,
                DefaultCaptionNameForReadings = CaptionNameSource.PackageName, IncludeHeadings = true
            };

            var format = ServiceFormat.Default.ApplyFormatting(formatting);

            // Assert.Same compares references, so each content type must be the very shared
            // instance that was set.
            Assert.Same(ContentType.Title, format.HymnFormat.ContentType);
            Assert.Same(ContentType.Melody, format.LiturgyFormat.ContentType);
            Assert.Equal(CaptionNameSource.PackageName, format.ReadingFormat.CaptionName);
            // The returned hymn subcaption is #sts#, which differs from Default's #pg##sts#.
            Assert.Equal("#sts#", format.HymnFormat.Subcaption);
            Assert.True(format.IncludeHeadings);
            // These checks on Default after the call show that ApplyFormatting left the shared
            // default record unchanged.
            Assert.Same(ContentType.Text, ServiceFormat.Default.HymnFormat.ContentType);
            Assert.Equal(CaptionNameSource.ElementName, ServiceFormat.Default.ReadingFormat.CaptionName);
            Assert.Equal("#pg##sts#", ServiceFormat.Default.HymnFormat.Subcaption);
            Assert.False(ServiceFormat.Default.IncludeHeadings);
        }
    }
}
