/*
 * Content format for music images split into stanzas: it turns stored bytes into a
 * MusicSliceCollection and back, and renders the collection as XAML. Read and Write hand off to
 * the collection's PreLoad and PreSave, and the untyped ReadInternal and WriteInternal overrides
 * send the base class through them, so every conversion path uses the same byte layout. ToXdml and
 * both AppendToXdmlPackage overloads read the bytes first, then build a XAML package from the
 * slices with the given formatting properties.
 */
using RENVATRA.Documents;

namespace LANROTOR.Data.Formats
{
    public sealed class MusicSlicesContentFormat : ContentFormatBase
    {
        internal MusicSlicesContentFormat() : base("image_slices")
        {
        }

        public override string DisplayName {
            get { return "Music Image with Stanzas"; }
        }

        public override bool HasImages {
            get { return true; }
        }

        public override bool HasVisualContent {
            get { return true; }
        }

        public override bool SupportsStanzas {
            get { return true; }
        }

        public MusicSliceCollection Read(byte[] bytes)
        {
            return MusicSliceCollection.PreLoad(bytes);
        }

        public byte[] Write(MusicSliceCollection slices)
        {
            return MusicSliceCollection.PreSave(slices);
        }

        public override string ToXdml(byte[] content, FormattingProperties properties)
        {
            return Read(content).ToXamlPackage(properties).GetXaml();
        }

        public override void AppendToXdmlPackage(XdmlPackage package, byte[] content, FormattingProperties properties)
        {
            MusicSliceCollection slices = Read(content);
            AppendToXdmlPackage(package, slices, properties);
        }

        /// <summary>
        /// Works out the extra-system stanzas from the selected stanzas before appending the
        /// slices' XAML, and returns them; the byte-based overload throws this result away.
        /// </summary>
        public SelectedStanzaCollection AppendToXdmlPackage(XdmlPackage package, MusicSliceCollection slices, FormattingProperties properties)
        {
            SelectedStanzaCollection results = slices.GetExtraSystemStanzas(properties.SelectedStanzas);
            package.AppendXamlPackage(slices.ToXamlPackage(properties));
            return results;
        }

        protected override byte[] WriteInternal(object obj)
        {
            return Write(obj as MusicSliceCollection);
        }

        protected override object ReadInternal(byte[] bytes)
        {
            return Read(bytes);
        }
    }
}
