using System;
using LANROTOR.Data;
using LANROTOR.Data.Formats;
using Xunit;

namespace LANROTOR.Tests {
    // lanrotor.system content formats: how package content is stored as bytes.
    public class ContentFormatsTests {
        [Fact]
        public void StanzaTexts_RoundTripThroughTheirBytes() {
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            var texts = new StanzaTextCollection {
                new StanzaText(first, "<Paragraph>Holy, holy, holy &amp; \"Lord\"</Paragraph>"),
                new StanzaText(second, "<Paragraph>Early in the morning</Paragraph>"),
            };
            var read = ContentFormats.SlicedText.Read(ContentFormats.SlicedText.Write(texts));
            Assert.Equal(2, read.Count);
            Assert.Equal(texts[0].Xaml, read.Find(first).Xaml);
            Assert.Equal(texts[1].Xaml, read.Find(second).Xaml);
            Assert.Null(read.Find(Guid.NewGuid()));
        }

        [Fact]
        public void Formats_AreFoundByTheirStoredNameAndUnknownNamesAreInvalid() {
            Assert.Same(ContentFormats.SlicedText, (ContentFormatBase)ContentFormats.SlicedText.InternalName);
            Assert.Same(ContentFormats.Invalid, (ContentFormatBase)"no such format");
            Assert.DoesNotContain((IContentFormat)ContentFormats.Invalid, ContentFormats.GetFormats());
        }
    }
}
