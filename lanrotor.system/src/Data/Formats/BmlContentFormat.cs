using RENVATRA.Documents;
using LANROTOR.Data.BibleML;

namespace LANROTOR.Data.Formats
{
	/// <summary>
	/// Bml Format
	/// </summary>
	public sealed class BmlContentFormat : ContentFormatBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BmlContentFormat"/> class.
		/// </summary>
		internal BmlContentFormat()
			: base("bml")
		{
		}

		/// <summary>
		/// Gets the name shown to the user.
		/// </summary>
		public override string DisplayName { get { return "Bml"; } }

		/// <summary>
		/// Gets whether the format contains images.
		/// </summary>
		public override bool HasImages { get { return false; } }

		/// <summary>
		/// Gets whether the format has visual content.
		/// </summary>
		public override bool HasVisualContent { get { return true; } }

		/// <summary>
		/// Gets whether the format supports stanzas.
		/// </summary>
		public override bool SupportsStanzas { get { return false; } }

		/// <summary>
		/// Reads the Bml from bytes.
		/// </summary>
		/// <param name="bytes">The bytes.</param>
		/// <returns>The Bml.</returns>
		public string Read(byte[] bytes)
		{
			// Bml is stored as UTF-8 text; Write is the exact reverse, so the text round-trips.
			return System.Text.Encoding.UTF8.GetString(bytes);
		}

		/// <summary>
		/// Writes the Bml to bytes.
		/// </summary>
		/// <param name="bml">The Bml.</param>
		/// <returns>The bytes.</returns>
		public byte[] Write(string bml)
		{
			return System.Text.Encoding.UTF8.GetBytes(bml);
		}

		/// <summary>
		/// Converts the content to Xdml.
		/// </summary>
		/// <param name="content">The content.</param>
		/// <param name="properties">The formatting properties.</param>
		/// <returns>The Xdml.</returns>
		public override string ToXdml(byte[] content, FormattingProperties properties)
		{
			// A new translator per call takes every option from the service format, so no settings
			// leak between calls.
			IServiceFormat format = properties.Format;
			// Contextualization is not set here, so the translator's default applies, unlike the
			// editor preview where a check box controls it.
			BmlToXamlTranslator translator = new BmlToXamlTranslator()
			{
				IncludeChantPointing = format.IncludeChantPointing,
				IncludeHeadings = format.IncludeHeadings,
				IncludeSelahs = format.IncludeSelahs,
				IncludeVerseNumbers = format.IncludeVerseNumbers,
				IncludeWordsOfChristInRed = format.IncludeWordsOfChristInRed
			};
			string bml = Read(content);
			return translator.Translate(bml);
		}

		/// <summary>
		/// Appends the content to the package.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <param name="content">The content.</param>
		/// <param name="properties">The formatting properties.</param>
		public override void AppendToXdmlPackage(XdmlPackage package, byte[] content, FormattingProperties properties)
		{
			package.AppendXaml(ToXdml(content, properties));
		}

		/// <summary>
		/// Writes the content object to bytes.
		/// </summary>
		/// <param name="obj">The content object.</param>
		/// <returns>The bytes.</returns>
		protected override byte[] WriteInternal(object obj)
		{
			// A non-string object becomes null here.
			return Write(obj as string);
		}

		/// <summary>
		/// Reads the content object from bytes.
		/// </summary>
		/// <param name="bytes">The bytes.</param>
		/// <returns>The content object.</returns>
		protected override object ReadInternal(byte[] bytes)
		{
			return Read(bytes);
		}
	}
}
