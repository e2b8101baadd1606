using System;
using System.Text;
using static RENVATRA.AppUtilities;

namespace RENVATRA.Xml
{
	public static class HtmlParser
	{
		public static string ConvertUnicodeToEscapeCodes( string text )
		{
			// Only a text of exactly one space becomes &nbsp;. Spaces in longer text stay literal.
			if( text.Length == 1 && text[0].Equals( ' ' ) )
				return "&nbsp;";

			StringBuilder sb = new StringBuilder();
			for( int i = 0 ; i < text.Length ; ++i )
			{
				char sample = text[ i ];
				switch( sample )
				{
					case '<':
						sb.Append( "&lt;" );
						break;
					case '>':
						sb.Append( "&gt;" );
						break;
					case '©':
						sb.Append( "&copy;" );
						break;
					case '“':
						sb.Append( "&ldquo;" );
						break;
					case '”':
						sb.Append( "&rdquo;" );
						break;
					case '‘':
						sb.Append( "&lsquo;" );
						break;
					case '’':
						sb.Append( "&rsquo;" );
						break;
					case '—':
						sb.Append( "&mdash;" );
						break;
					case '–':
						sb.Append( "&ndash;" );
						break;
					case '=':
					case '―':
					case '‖':
					case '‗':
					case '‚':
					case '‛':
					default:
					{
						// Characters below 127, '&' included, pass through unchanged. Others
						// become decimal references: 'é' → &#233;.
						short code = (short)sample;
						if( code < 127 )
							sb.Append( sample );
						else if( code <= 255 )
						{
							string curEscapeCode = string.Format( "&#{0};", code );
							sb.Append( curEscapeCode );
						}
						else
						{
							string curEscapeCode = string.Format( "&#{0};", code );
							sb.Append( curEscapeCode );
						}
						break;
					}
				}
			}
			return sb.ToString();
		}

		#region HtmlParser Methods
		/// <summary>
		/// Converts Unicode points to their HTML escape codes.
		/// </summary>
		public static string UnicodeToEscapeCode( char c )
		{
			switch( c )
			{
				case '©':
					return "&copy;";
				case '“':
					return "&ldquo;";
				case '”':
					return "&rdquo;";
				case '‘':
					return "&lsquo;";
				case '’':
					return "&rsquo;";
				case '—':
					return "&mdash;";
				case '–':
					return "&ndash;";
				default:
					// Escapes from 128 up, so 127 passes unchanged here.
					int dec = c;
					if( dec >= 128 )
						return string.Format( "&#{0};", dec.ToString() );
					return c.ToString();
			}
		}

		/// <summary>
		/// Converts Unicode points to their HTML escape codes.
		/// </summary>
		public static string UnicodeToEscapeCode( string text )
		{
			string result = "";
			foreach( char c in text )
				result += UnicodeToEscapeCode( c );
			return result;			
		}

		/// <summary>
		/// Converts a plain text character to its HTML escape code equivalent or text representation.
		/// </summary>
		public static string PlainTextToHtml( char c )
		{
			// Double quotes pass through unchanged.
			switch( c )
			{
				case '&':
					return "&amp;";
				case '<':
					return "&lt;";
				case '>':
					return "&gt;";
				default:
					return UnicodeToEscapeCode( c );
			}
		}

		/// <summary>
		/// Converts plain text to its HTML escape-coded equivalent
		/// </summary>
		public static string PlainTextToHtml( string text )
		{
			string result = "";
			foreach( char c in text )
				result += PlainTextToHtml( c );
			return result;
		}

		/// <summary>
		/// Finds the ';' that closes the entity starting with the ampersand at the given index: letters,
		/// digits or '#', at least one. Returns -1 when that ampersand starts no entity.
		/// </summary>
		public static int FindEntityEnd( string text, int ampersandIndex )
		{
			int end = ampersandIndex + 1;
			while( end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '#') )
				end++;
			if( end >= text.Length || text[end] != ';' || end == ampersandIndex + 1 )
				return -1;
			return end;
		}

		/// <summary>
		/// Converts an HTML escape code to its unicoded character equivalent.
		/// </summary>
		public static char EscapeCodeToUnicode( string code )
		{
			// Expects the whole entity including '&' and ';'. "&#233;" → "233" → 'é'. Hex forms
			// such as "&#x41;" fail TryParse and reach the default branch.
			if( code.Length > 3 && code[ 1 ] == '#' )
			{
				string numericCode = code.Substring( 2, code.Length - 3 );
				int cCode;
				if( int.TryParse( numericCode, out cCode ) )
					return (char)cCode;
			}

			// Names are matched exactly in lower case, which HtmlToUnicode ensures. &nbsp; and any
			// unknown entity both give an ordinary space.
			switch( code )
			{
				case "&amp;":
					return '&';
				case "&lt;":
					return '<';
				case "&gt;":
					return '>';
				case "&copy;":
					return '©';
				case "&ldquo;":
					return '“';
				case "&rdquo;":
					return '”';
				case "&lsquo;":
					return '‘';
				case "&rsquo;":
					return '’';
				case "&mdash;":
					return '—';
				case "&ndash;":
					return '–';
				case "&nbsp;":
					return ' ';
				default:
					AppLog.WriteLine( "XmlParser.EscapeCodeToUnicode: " + code + " not found." );
					return ' ';
			}
		}

		/// <summary>
		/// Parses an XML/HTML string into a formatted Unicode-based string
		/// </summary>
		public static string HtmlToUnicode( string xml )
		{
			// NUL, CR and LF are dropped. Line breaks come only from <BR> and </P>, which emit
			// CRLF, and </TD> emits a space. Only those exact forms match, in any case, and all
			// other tags are dropped.
			StringBuilder result = new StringBuilder();

			char ch;
			int end;
			string xml_code;
			for( int pos = 0 ; pos < xml.Length ; ++pos )
			{
				ch = xml[pos];

				switch(ch)
				{
					case '\0':
						continue;
					case '\n':
						continue;
					case '\r':
						continue;
					case '<':
						end = xml.IndexOf( '>', pos ) - pos;
						// A '<' with no later '>' is dropped alone, and the text after it is kept.
						if( end < 0 )
							continue;
						xml_code = xml.Substring( pos, end + 1 );
						xml_code = xml_code.ToUpper();
						pos += end;
						switch(xml_code)
						{
							case "<BR>":
							case "</P>":
								result.Append("\r\n");
								continue;
							case "</TD>":
								result.Append(" ");
								continue;
						}

						if(!xml_code.StartsWith("<STYLE"))
							continue;
						
						int styleEnd = xml.IndexOf("</STYLE>", pos, StringComparison.OrdinalIgnoreCase);
						if(styleEnd < 0)
							pos = xml.Length;
						else
							pos = styleEnd + 7;

						continue;

					case '&':
						// An entity is letters, digits or '#' closed by ';'. Any other '&' is kept as a
						// plain character.
						end = FindEntityEnd( xml, pos );
						if( end < 0 )
						{
							result.Append( ch );
							continue;
						}
						end -= pos;
						xml_code = xml.Substring( pos, end + 1 );
						xml_code = xml_code.ToLower();
						pos += end;
						result.Append( EscapeCodeToUnicode( xml_code ) );
						continue;
					default:
						result.Append( ch );
						break;
				}
			}

			return result.ToString();
		}

		public static string HtmlToText( string xml )
		{
			return StringUtilities.ProcessString( HtmlToUnicode( xml ), true, false, false );
		}
		#endregion
	}
}
