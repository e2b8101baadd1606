using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace RENVATRA.Xml
{
	/// <summary>
	/// Keeps only the text appended to it and drops every tag, so EndWrite returns plain text.
	/// Escape codes in the text are turned back into their characters.
	/// </summary>
	public class TextWriter : IXmlWriter
	{
		private StringBuilder text = new StringBuilder();
		private static readonly ReadOnlyCollection<XmlTag> noTags = new ReadOnlyCollection<XmlTag>(new List<XmlTag>());

		public bool IsEmpty { get { return text.Length == 0; } }

		/// <summary>
		/// Always empty: tags are not kept.
		/// </summary>
		public ReadOnlyCollection<XmlTag> OpenTagStack { get { return noTags; } }

		public void BeginWrite()
		{
			text = new StringBuilder();
		}

		public string EndWrite()
		{
			string result = text.ToString();
			BeginWrite();
			return result;
		}

		public bool AppendText(string text)
		{
			if (text != null)
				this.text.Append(XamlParser.ConvertEscapeCodesToUnicode(text));
			return true;
		}

		public TranslateTagAction AppendTag(XmlTag tag)
		{
			if (tag.Gate == TagGate.Text)
				AppendText(tag.Name);
			return TranslateTagAction.Continue;
		}
	}
}
