/*
 * Holds one text style's formatting settings and turns marker strings into output for a chosen
 * clipboard text format. ApplyPrefixSuffix wraps text with the style's prefix and suffix, or with
 * trailing line breaks for Normal. Each piece goes through ProcessEscapeCodes, which expands
 * backslash codes for that format. Setting Font recomputes tagWidth from the new font, and
 * StyleCollection stamps index and name when it hands a style out.
 */
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace LANROTOR.Legacy
{
	public sealed class Style
	{
		#region Fields

		private Font font = new Font("Times New Roman", 11);
		public Color color = Color.Black;
		private float _lineSpacing = 1;
		/// <summary>
		/// This stays 0.5 until Font is assigned, because the initializer of the font field does
		/// not go through the Font setter.
		/// </summary>
		public float tagWidth = 0.5f;
		public string prefix = "";
		public string suffix = "";
		public int lineBreaksAfter = 2;
		public Align align = Style.Align.Left;
		public float tableIndent = 0.66f;
		public float paragraphIndent = 0;
		public float firstLineIndent = 0;
		public float spaceBefore = 0;
		public float spaceAfter = 0;
		public float stanzaColumnsGutter = 0.5f;
		public bool rightAlignTab = false;

		public int index;
		/// <summary>
		/// StyleCollection's indexers set this; it decides how ApplyPrefixSuffix and keepWithNext
		/// behave.
		/// </summary>
		public Name name;
		public bool toUpper;
		public bool toLower;
		public bool additionalStanzasInColumns;

		#endregion Fields

		public enum Name : int
		{
			Normal = 0,
			Heading = 1,
			Caption = 2,
			Rubric = 3,
			Subcaption = 4,
			Copyright = 5,
			Author = 6,
			Acknowledgments = 7,
			AcknowledgmentsCaption = 8
		}
		
		public enum Align : int
		{
			Left = 0,
			Center = 1,
			Right = 2
		}
		
		#region Properties (3)

		public float lineSpacing
		{
			get { return this._lineSpacing; }
			set { this._lineSpacing = value; }
		}

		public Font Font
		{
			get { return this.font; }
			set
			{
				this.font = value;
				// This overwrites any tagWidth set by hand with the width, in inches, of three
				// zero digits in the new font.
				tagWidth = Utilities.MeasureText("000", value, GraphicsUnit.Inch).Width;
			}
		}

		public string ApplyPrefixSuffix(string text, TextDataFormat format)
		{
			if (name == Name.Copyright)
			{
				return text;
			}
			else if (name == Name.Normal)
			{
				// These are real carriage-return characters, not the backslash-r code, so
				// ProcessEscapeCodes copies them through unchanged. The loop runs lineBreaksAfter
				// + 1 times, giving three with the default of 2. Prefix and suffix are ignored for
				// Normal.
				string add = "";
				for (int i = 0; i <= lineBreaksAfter; i++)
				{
					add += "\r";
				}
				return text + ProcessEscapeCodes(add, format);
			}
			return ProcessEscapeCodes(prefix, format) + text + ProcessEscapeCodes(suffix, format);
		}

		/// <summary>
		/// Expands backslash codes: r becomes a line break, t a tab or spaces, m an em dash, n an
		/// en dash, a doubled backslash one backslash, and s nothing. For example, backslash-m
		/// becomes &amp;mdash; in Html, the emdash control word in Rtf and a hyphen in Text. A code
		/// letter not listed, or a format not handled for that code, emits nothing.
		/// </summary>
		private string ProcessEscapeCodes(string value, TextDataFormat format)
		{
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < value.Length; i++)
			{
				if (value[i] == '\\')
				{
					// A lone trailing backslash is dropped.
					if (i + 1 >= value.Length)
					{
						break;
					}
					switch (value[i + 1])
					{
						case 'r':
							switch (format)
							{
								case TextDataFormat.Html:
									result.Append("<BR>");
									break;
								case TextDataFormat.Rtf:
									result.Append("\\line ");
									break;
								case TextDataFormat.Text:
									// Text and UnicodeText line breaks add a space after the CR LF
									// pair.
									result.Append("\r\n ");
									break;
								case TextDataFormat.UnicodeText:
									result.Append("\r\n ");
									break;
							}
							break;

						case 't':
							switch (format)
							{
								case TextDataFormat.Html:
									result.Append("     ");
									break;
								case TextDataFormat.Rtf:
									result.Append("     ");
									break;
								case TextDataFormat.Text:
									result.Append("\t");
									break;
								case TextDataFormat.UnicodeText:
									result.Append("\t");
									break;
							}
							break;
						case 'm':
							switch (format)
							{
								case TextDataFormat.Html:
									result.Append("&mdash;");
									break;

								case TextDataFormat.Rtf:
									result.Append("\\emdash ");
									break;

								case TextDataFormat.Text:
									result.Append("-");
									break;

								case TextDataFormat.UnicodeText:
									result.Append("—");
									break;
							}
							break;

						case 'n':
							switch (format)
							{
								case TextDataFormat.Html:
									result.Append("&ndash;");
									break;

								case TextDataFormat.Rtf:
									result.Append("\\endash ");
									break;

								case TextDataFormat.Text:
									result.Append("-");
									break;

								case TextDataFormat.UnicodeText:
									result.Append("–");
									break;
							}
							break;

						case '\\':
							result.Append('\\');
							break;

						case 's':
							break;
					}
					// This skips the code character, so both characters of each pair are consumed.
					i++;
				}
				else
				{
					result.Append(value[i]);
				}
			}
			return result.ToString();
		}

		public bool keepWithNext
		{
			get { return name != Name.Normal && name != Name.Copyright; }
		}

		#endregion Properties

		#region Methods (1)

		// Public Methods (1) 

		public Style Clone()
		{
			// This is a shallow copy, so the Font object is shared with the copy; assigning Font
			// on one replaces only that one's reference.
			return (Style)MemberwiseClone();
		}

		#endregion Methods
	}
}
