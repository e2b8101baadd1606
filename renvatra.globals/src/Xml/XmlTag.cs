using System;
using System.Collections.Generic;
using System.Text;

namespace RENVATRA.Xml
{
	/// <summary>
	/// One token of XML or HTML markup: an opening, closing or self-closing tag with its
	/// attributes, or a run of text. A text token keeps its text, still escaped as it stood in
	/// the markup, in Name. Parsed hierarchically, an opening tag holds the tokens up to its
	/// closing tag in Children.
	/// </summary>
	public class XmlTag
	{
		public const char OpenChar = '<';
		public const char CloseChar = '>';

		public string Name;
		public TagGate Gate;
		/// <summary>
		/// The tag text as it was parsed, used to reopen the tag unchanged; null for built tags.
		/// </summary>
		public string Original;
		private XmlAttributeCollection attributes;
		private XmlTagCollection children;

		public XmlTag()
		{
			Gate = TagGate.StandAlone;
		}

		/// <summary>
		/// A self-closing tag; it is written with a closing tag once children are added.
		/// </summary>
		public XmlTag(string name)
			: this(name, TagGate.StandAlone)
		{
		}

		public XmlTag(string name, TagGate gate)
		{
			Name = name;
			Gate = gate;
		}

		public XmlTag(string name, TagGate gate, XmlAttributeCollection attributes)
			: this(name, gate)
		{
			this.attributes = attributes;
		}

		/// <summary>
		/// An element holding one text child; the value is plain text and is escaped here.
		/// </summary>
		public XmlTag(string name, string value)
			: this(name, TagGate.Open)
		{
			if (!string.IsNullOrEmpty(value))
				Children.Add(new XmlTag(EscapeText(value), TagGate.Text));
		}

		public XmlTag(string name, XmlTag[] children)
			: this(name, TagGate.Open)
		{
			Children.Add(children);
		}

		public XmlTag(string name, XmlTagCollection children)
			: this(name, TagGate.Open)
		{
			Children.AddRange(children);
		}

		public XmlAttributeCollection Attributes
		{
			get
			{
				if (attributes == null)
					attributes = new XmlAttributeCollection();
				return attributes;
			}
			set { attributes = value; }
		}

		public XmlTagCollection Children
		{
			get
			{
				if (children == null)
					children = new XmlTagCollection();
				return children;
			}
		}

		/// <summary>
		/// For a property element such as &lt;Section.Title&gt; returns "Title"; null for any
		/// other tag. A namespace prefix is not part of it: &lt;RENVATRA.Documents:Rubric&gt; is
		/// an element, not a property.
		/// </summary>
		public string GetPropertyName()
		{
			if (Gate == TagGate.Text || Name == null)
				return null;
			string localName = Name.Substring(Name.LastIndexOf(':') + 1);
			int dot = localName.LastIndexOf('.');
			if (dot < 0 || dot == localName.Length - 1)
				return null;
			return localName.Substring(dot + 1);
		}

		/// <summary>
		/// Copies the tag, its attributes and its children; the copy can be changed without
		/// touching the original.
		/// </summary>
		public XmlTag Clone()
		{
			XmlTag tag = new XmlTag(Name, Gate);
			tag.Original = Original;
			if (attributes != null)
				for (int i = 0; i < attributes.Count; i++)
					tag.Attributes.Add(attributes[i].Clone());
			if (children != null)
				for (int i = 0; i < children.Count; i++)
					tag.Children.Add(children[i].Clone());
			return tag;
		}

		/// <summary>
		/// The tag alone: "&lt;Name a="v"&gt;", "&lt;/Name&gt;", "&lt;Name a="v" /&gt;", or the
		/// text of a text token.
		/// </summary>
		public override string ToString()
		{
			// Declarations, comments and processing instructions are written as they were read.
			if (Original != null && Name != null && (Name.StartsWith("!") || Name.StartsWith("?")))
				return Original;
			switch (Gate)
			{
				case TagGate.Text:
					return Name;
				case TagGate.Close:
					return "</" + Name + ">";
				case TagGate.StandAlone:
				case TagGate.Empty:
					return OpeningText(true);
				default:
					return OpeningText(false);
			}
		}

		/// <summary>
		/// The tag with all its children and, for an element, its closing tag.
		/// </summary>
		public string ToStringHierarchical()
		{
			StringBuilder sb = new StringBuilder();
			AppendHierarchical(sb);
			return sb.ToString();
		}

		private void AppendHierarchical(StringBuilder sb)
		{
			if (Gate == TagGate.Text || Gate == TagGate.Close)
			{
				sb.Append(ToString());
				return;
			}
			bool hasChildren = children != null && children.Count > 0;
			if (Gate == TagGate.StandAlone && !hasChildren)
			{
				sb.Append(OpeningText(true));
				return;
			}
			sb.Append(OpeningText(false));
			if (hasChildren)
				for (int i = 0; i < children.Count; i++)
					children[i].AppendHierarchical(sb);
			sb.Append("</").Append(Name).Append('>');
		}

		private string OpeningText(bool selfClosing)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(OpenChar).Append(Name);
			if (attributes != null)
				for (int i = 0; i < attributes.Count; i++)
				{
					XmlAttribute attribute = attributes[i];
					sb.Append(' ').Append(attribute.Name).Append("=\"");
					sb.Append(EscapeAttribute(attribute.Value));
					sb.Append('"');
				}
			if (selfClosing)
				sb.Append(" /");
			sb.Append(CloseChar);
			return sb.ToString();
		}

		public static XmlTag Parse(string tagString)
		{
			return Parse(tagString, true);
		}

		/// <summary>
		/// Parses one tag such as "&lt;P class='a' id=b checked&gt;", "&lt;/P&gt;" or
		/// "&lt;BR/&gt;". Attribute values may be double-quoted, single-quoted or bare and are
		/// unescaped; an attribute without a value gets its own name as value. Declarations,
		/// comments and processing instructions ("&lt;!...&gt;", "&lt;?...&gt;") are self-closing
		/// tags named by their first word. With ignoreSingleQuotesInDoubleQuotes false, either
		/// quote character ends a quoted value.
		/// </summary>
		public static XmlTag Parse(string tagString, bool ignoreSingleQuotesInDoubleQuotes)
		{
			XmlTag tag = new XmlTag();
			tag.Original = tagString;

			int start = 0;
			int end = tagString.Length;
			if (start < end && tagString[start] == OpenChar) start++;
			if (end > start && tagString[end - 1] == CloseChar) end--;

			tag.Gate = TagGate.Open;
			if (start < end && tagString[start] == '/')
			{
				tag.Gate = TagGate.Close;
				start++;
			}
			else if (start < end && (tagString[start] == '!' || tagString[start] == '?'))
			{
				tag.Gate = TagGate.StandAlone;
				int nameEnd = start + 1;
				while (nameEnd < end && !char.IsWhiteSpace(tagString[nameEnd]) && tagString[nameEnd] != '?')
					nameEnd++;
				tag.Name = tagString.Substring(start, nameEnd - start);
				return tag;
			}
			if (end > start && tagString[end - 1] == '/')
			{
				tag.Gate = TagGate.StandAlone;
				end--;
			}

			int i = start;
			while (i < end && char.IsWhiteSpace(tagString[i])) i++;
			int nameStart = i;
			while (i < end && !char.IsWhiteSpace(tagString[i]) && tagString[i] != '/') i++;
			tag.Name = tagString.Substring(nameStart, i - nameStart);

			if (tag.Gate == TagGate.Close)
				return tag;

			while (i < end)
			{
				while (i < end && (char.IsWhiteSpace(tagString[i]) || tagString[i] == '/')) i++;
				if (i >= end) break;

				int attrStart = i;
				while (i < end && tagString[i] != '=' && !char.IsWhiteSpace(tagString[i])) i++;
				string attrName = tagString.Substring(attrStart, i - attrStart);

				while (i < end && char.IsWhiteSpace(tagString[i])) i++;
				if (i >= end || tagString[i] != '=')
				{
					tag.Attributes.Add(new XmlAttribute(attrName, attrName));
					continue;
				}
				i++; // '='
				while (i < end && char.IsWhiteSpace(tagString[i])) i++;

				string value;
				if (i < end && (tagString[i] == '"' || tagString[i] == '\''))
				{
					char quote = tagString[i];
					i++;
					int valueStart = i;
					while (i < end && tagString[i] != quote
						&& (ignoreSingleQuotesInDoubleQuotes || (tagString[i] != '"' && tagString[i] != '\'')))
						i++;
					value = tagString.Substring(valueStart, i - valueStart);
					if (i < end) i++; // closing quote
				}
				else
				{
					int valueStart = i;
					while (i < end && !char.IsWhiteSpace(tagString[i])) i++;
					value = tagString.Substring(valueStart, i - valueStart);
				}
				tag.Attributes.Add(new XmlAttribute(attrName, UnescapeAttribute(value)));
			}
			return tag;
		}

		private static string EscapeText(string value)
		{
			return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
		}

		private static string EscapeAttribute(string value)
		{
			if (value == null)
				return "";
			return EscapeText(value).Replace("\"", "&quot;");
		}

		private static string UnescapeAttribute(string value)
		{
			return value.Replace("&quot;", "\"").Replace("&apos;", "'")
				.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
		}
	}
}
