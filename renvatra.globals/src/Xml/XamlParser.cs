using System;
using System.Globalization;
using System.Text;

namespace RENVATRA.Xml
{
	/// <summary>
	/// Text helpers for XAML markup: escaping text for element content and back, and cutting
	/// the Section wrapper that a saved TextRange puts around its content.
	/// </summary>
	public static class XamlParser
	{
		/// <summary>
		/// Escapes '&amp;', '&lt;', '&gt;' and '"' by name and every character from 127 up as a
		/// decimal reference: "a&lt;é" gives "a&amp;lt;&amp;#233;".
		/// </summary>
		public static string ConvertUnicodeToEscapeCodes(string text)
		{
			if (text == null)
				return "";
			StringBuilder sb = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				switch (c)
				{
					case '&': sb.Append("&amp;"); break;
					case '<': sb.Append("&lt;"); break;
					case '>': sb.Append("&gt;"); break;
					case '"': sb.Append("&quot;"); break;
					default:
						if (c >= 127)
							sb.Append("&#").Append((int)c).Append(';');
						else
							sb.Append(c);
						break;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Turns named (amp, lt, gt, quot, apos, nbsp) and numeric (decimal or hex) references
		/// back into characters; anything else, such as an '&amp;' with no ';', stays as it is.
		/// </summary>
		public static string ConvertEscapeCodesToUnicode(string text)
		{
			if (text == null || text.IndexOf('&') < 0)
				return text;
			StringBuilder sb = new StringBuilder(text.Length);
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				int end;
				if (c == '&' && (end = text.IndexOf(';', i)) > i + 1)
				{
					string code = text.Substring(i + 1, end - i - 1);
					string decoded = DecodeReference(code);
					if (decoded != null)
					{
						sb.Append(decoded);
						i = end + 1;
						continue;
					}
				}
				sb.Append(c);
				i++;
			}
			return sb.ToString();
		}

		private static string DecodeReference(string code)
		{
			switch (code)
			{
				case "amp": return "&";
				case "lt": return "<";
				case "gt": return ">";
				case "quot": return "\"";
				case "apos": return "'";
				case "nbsp": return "\u00A0";
			}
			int value;
			if (code.StartsWith("#x", StringComparison.OrdinalIgnoreCase)
				&& int.TryParse(code.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
				return char.ConvertFromUtf32(value);
			if (code.StartsWith("#") && int.TryParse(code.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				return char.ConvertFromUtf32(value);
			return null;
		}

		/// <summary>
		/// Returns the content between the end of the first opening tag and the start of the last
		/// closing tag, e.g. the blocks of "&lt;Section xmlns=...&gt;...&lt;/Section&gt;".
		/// Markup without such a wrapper is returned unchanged.
		/// </summary>
		public static string RemoveHeaderAndFooter(string xaml)
		{
			if (xaml == null)
				return null;
			string trimmed = xaml.Trim();
			if (!trimmed.StartsWith("<") || trimmed.StartsWith("</"))
				return xaml;
			int headerEnd = trimmed.IndexOf('>');
			int footerStart = trimmed.LastIndexOf("</", StringComparison.Ordinal);
			if (headerEnd < 0 || trimmed[headerEnd - 1] == '/' || footerStart <= headerEnd)
				return xaml;
			return trimmed.Substring(headerEnd + 1, footerStart - headerEnd - 1);
		}
	}
}
