/*
 * Keeps rich text as its markup string, turning it into bytes with DataUtilities.PreSaveString and
 * back with PreLoadString. ToXdml and AppendToXdmlPackage both hand on that stored markup
 * unchanged, and WriteInternal and ReadInternal route the base class's object-level calls through
 * Write and Read.
 */
using RENVATRA.Data;
using RENVATRA.Documents;

namespace LANROTOR.Data.Formats
{
	/// <summary>
	/// Rich text stored as its Xdml (XAML) markup.
	/// </summary>
	public sealed class XdmlContentFormat : ContentFormatBase
	{
		internal XdmlContentFormat()
			: base("xaml")
		{
		}

		public override string DisplayName { get { return "Rich text"; } }

		public override bool HasImages { get { return false; } }

		public override bool HasVisualContent { get { return true; } }

		public override bool SupportsStanzas { get { return false; } }

		public string Read(byte[] bytes)
		{
			return DataUtilities.PreLoadString(bytes);
		}

		public byte[] Write(string xdml)
		{
			return DataUtilities.PreSaveString(xdml);
		}

		/// <summary>
		/// The stored markup itself; it needs no formatting properties.
		/// </summary>
		public override string ToXdml(byte[] content, FormattingProperties properties)
		{
			return Read(content);
		}

		public override void AppendToXdmlPackage(XdmlPackage package, byte[] content, FormattingProperties properties)
		{
			package.AppendXaml(ToXdml(content, properties));
		}

		protected override byte[] WriteInternal(object obj)
		{
			// An object that is not a string reaches Write as null.
			return Write(obj as string);
		}

		protected override object ReadInternal(byte[] bytes)
		{
			return Read(bytes);
		}
	}
}
