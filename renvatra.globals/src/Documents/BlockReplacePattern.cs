namespace RENVATRA.Documents
{
	/// <summary>
	/// A pattern that a document package replaces by a whole block of content: the paragraph
	/// holding the pattern text gives way to the package the provider makes.
	/// </summary>
	public class BlockReplacePattern : IReplacePattern
	{
		private readonly string textPattern;
		private readonly IXamlProvider provider;

		public BlockReplacePattern(string textPattern, IXamlProvider provider)
		{
			this.textPattern = textPattern;
			this.provider = provider;
		}

		public string TextPattern
		{
			get { return textPattern; }
		}

		public IXamlProvider Provider
		{
			get { return provider; }
		}
	}
}
