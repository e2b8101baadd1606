/*
 * Builds a line-oriented tag script in a StringBuilder and splits such scripts back into lines.
 * Each tag is written by BeginTag, then any number of AddStatement or AddAttribute calls, then
 * EndTag. The two binding fields supply the space between tokens and the CRLF before every tag
 * after the first. Values are written raw, so callers escape them with PreSaveSpecialCharacters,
 * which also strips line breaks so that each tag stays on one line for GetTags. BmlDocumentNode
 * and its collection serve as the output buffer of HtmlToBmlConverter.
 */
using System;
using System.Text;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Documents;
using RENVATRA.Xml;

namespace LANROTOR
{
	public sealed class Script
	{
		#region Constructors ******************************************************

		public Script()
		{
			this.script = new StringBuilder();
			// Empty so that the first tag is not preceded by a line break.
			this.tagBinding = "";
		}

		#endregion

		#region Public methods ****************************************************

		#region Static methods ----------------------------------------------------

        private static readonly char[] br = new char[] {'\r'}; 
        private static readonly char[] lf = new char[]{'\n'};

		public static string[] GetTags(byte[] bytes)
		{
			if (bytes == null)
				return new string[0];
			else
				return GetTags(Encoding.UTF8.GetString(bytes));
		}

		/// <summary>
		/// Carriage returns are removed and the text is split on line feeds, with blank lines
		/// dropped: "A\r\n\r\nB" gives ["A", "B"].
		/// </summary>
		public static string[] GetTags(string script)
		{
			script = script.Replace(new string(br), "");
			return script.Split(lf, StringSplitOptions.RemoveEmptyEntries);
		}

		#endregion Static methods

		#region Active methods ----------------------------------------------------

		public void BeginTag()
		{
			// Reset so that the first token after the opening bracket gets no leading space; every
			// later token is preceded by one. BeginTag("X"), AddAttribute("k", 1), EndTag() yields
			// X k="1" inside angle brackets.
			this.attributeBinding = "";
			this.script.Append(this.tagBinding);
			this.script.Append("<");
		}

		public void BeginTag(string name)
		{
			this.BeginTag();
			this.AddStatement(name);
		}

		public void AddStatement(string name)
		{
			this.script.Append(this.attributeBinding);
			this.script.Append(name);

			this.attributeBinding = " ";
		}

		public void AddStatementIf(string name, bool condition)
		{
			if (condition)
				this.AddStatement(name);
		}

		public void AddAttribute(string name, object value)
		{
			// value must not be null, since ToString is called on it.
			this.AddAttribute(name, value.ToString());
		}

		public void AddAttribute(string name, string[] values)
		{
			// Values are joined with "|": ["a", "b"] becomes a|b, and an empty array gives an
			// empty value.
			string value = "";
			string bind = "";
			foreach (String str in values)
			{
				value += bind + str;
				bind = "|";
			}
			this.AddAttribute(name, value);
		}

		public void AddAttribute(string name, string value)
		{
			this.script.Append(this.attributeBinding);
			this.script.Append(name);
			this.script.Append("=\"");
			this.script.Append(value);
			this.script.Append("\"");

			this.attributeBinding = " ";
		}

		public void AddAttributeIf(string name, object value, bool condition)
		{
			if (condition)
				this.AddAttribute(name, value);
		}

		public void AddAttributeIf(string name, string[] value, bool condition)
		{
			if (condition)
				this.AddAttribute(name, value);
		}

		public void AddAttributeIf(string name, string value, bool condition)
		{
			if (condition)
				this.AddAttribute(name, value);
		}

		public void EndTag()
		{
			this.script.Append(">");
			// From now on each BeginTag starts a new line.
			this.tagBinding = new string(new char[2] { '\r', '\n' });
		}

		public void OpenGroup()
		{
			// The leading CRLF is written even at the start of the script; GetTags drops the blank
			// line this creates.
			this.script.Append(new string(new char[2] { '\r', '\n' }));
			this.script.Append("<GROUP>");
			this.tagBinding = new string(new char[2] { '\r', '\n' });
		}

		public void CloseGroup()
		{
			this.script.Append(new string(new char[2] { '\r', '\n' }));
			this.script.Append("</GROUP>");
			this.tagBinding = new string(new char[2] { '\r', '\n' });
		}

		public static string PreSaveSpecialCharacters(string value)
		{
			// Ampersands must be escaped first; doing it later would turn the "&" of "&lt;" into
			// "&amp;lt;".
			value = value.Replace("&", "&amp;");
			value = value.Replace("\"", "&quot;");
			value = value.Replace("<", "&lt;");
			value = value.Replace(">", "&gt;");
			// Line breaks are removed, not escaped, so PreLoadSpecialCharacters cannot restore
			// them.
			value = value.Replace("\r", "");
			value = value.Replace("\n", "");
			return value;
		}

		public static string PreLoadSpecialCharacters(string value)
		{
			value = value.Replace("&quot;", "\"");
			value = value.Replace("&lt;", "<");
			value = value.Replace("&gt;", ">");
			// Ampersands are restored last, so "&amp;lt;" comes back as the literal text "&lt;"
			// rather than "<".
			value = value.Replace("&amp;", "&");
			return value;
		}

		public override string ToString()
		{
			return this.script.ToString();
		}

		public byte[] ToBytes()
		{
			return DataUtilities.PreSaveString(this.ToString());
		}

		#endregion Active methods

		#endregion Public methods

		#region Private fields ****************************************************

		private StringBuilder script;
		private string tagBinding;
		private string attributeBinding;

		#endregion Private fields
	}
}


namespace RENVATRA
{
	// used temporarily in RENVATRA.HtmlToBmlConverter.ToBml()
	internal class BmlDocumentNode
	{
		/// <summary>
		/// Holds one emitted tag and, in text, the characters that follow it up to the next node.
		/// </summary>
		public BmlDocumentNode( XmlTag tag )
		{
			this.tag = tag;
			this.text  = new System.Text.StringBuilder();
		}

		public override string ToString()
		{
			// Without a tag only the text is written; HtmlToBmlConverter always supplies one.
			if( this.tag == null )
				return this.text.ToString();
			else
				return this.tag.ToString() + this.text.ToString();
		}

		public XmlTag tag;
		public System.Text.StringBuilder text;
	}

	// used temporarily in RENVATRA.HtmlToBmlConverter.ToBml()
	internal class BmlDocumentNodeCollection: System.Collections.ObjectModel.Collection<BmlDocumentNode>
	{
		/// <summary>
		/// Joins the nodes in list order into the final string.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder html = new System.Text.StringBuilder();
			for( int i = 0; i < this.Count; i++ )
				html.Append( this[i].ToString() );

			return html.ToString();
		}
	}
}
