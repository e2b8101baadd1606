namespace LANROTOR.Data.Formats
{
	/// <summary>
	/// The content formats, one instance each; ContentName.Format refers to these.
	/// </summary>
	public static class ContentFormats
	{
		public static readonly XdmlContentFormat Text = new XdmlContentFormat();
		public static readonly XdmlPackageContentFormat TextWithImages = new XdmlPackageContentFormat();
		public static readonly XdmlStanzasContentFormat SlicedText = new XdmlStanzasContentFormat();
		public static readonly MusicSlicesContentFormat SlicedMusic = new MusicSlicesContentFormat();
		public static readonly MidiContentFormat Midi = new MidiContentFormat();
		public static readonly BmlContentFormat Bml = new BmlContentFormat();

		/// <summary>
		/// Stands for a stored format name that matches none of the formats.
		/// </summary>
		public static readonly InvalidContentFormat Invalid = new InvalidContentFormat();

		/// <summary>
		/// The formats content can be stored in; Invalid is not one of them.
		/// </summary>
		public static IContentFormat[] GetFormats()
		{
			return new IContentFormat[] { Text, TextWithImages, SlicedText, SlicedMusic, Midi, Bml };
		}
	}
}
