namespace RENVATRA.Documents
{
	/// <summary>
	/// A pattern that XamlPackage replaces by a text: the fixed text given here, or what a derived
	/// class computes in String when the pattern is met.
	/// </summary>
	public class StringReplacePattern : IReplacePattern
	{
		private readonly string textPattern;
		private readonly string value;

		/// <summary>
		/// For derived classes that compute the replacement; it is "" unless String is overridden.
		/// </summary>
		public StringReplacePattern(string textPattern)
			: this(textPattern, "")
		{
		}

		public StringReplacePattern(string textPattern, string value)
		{
			this.textPattern = textPattern;
			this.value = value ?? "";
		}

		/// <summary>
		/// Base text to look for before it is replaced.
		/// </summary>
		public string TextPattern
		{
			get { return textPattern; }
		}

		/// <summary>
		/// The text that replaces the pattern.
		/// </summary>
		public virtual string String
		{
			get { return value; }
		}
	}
}
