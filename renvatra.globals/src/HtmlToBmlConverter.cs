/*
 * Turns an HTML fragment into BML in one left-to-right pass, keeping all state in static fields
 * that each ToBml call resets, so conversions must not overlap. ConvertToNextTag sends text
 * characters to HtmlToBml_ProcessCharacter, which opens a Line and a styled Span on demand. It
 * sends tags to HtmlToBml_ProcessHtmlTag, which maps a few of them to BML. Output builds up as
 * nodes, each a tag followed by its text, and a stack of SPAN styles supplies the Span attributes.
 * Afterwards open elements are closed, the nodes are joined, and replacements rewrite pipe and
 * indent markers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RENVATRA.Xml;
using RENVATRA.Documents;

namespace RENVATRA
{
	public static class HtmlToBmlConverter
	{
		private static BmlDocumentNodeCollection converted = new BmlDocumentNodeCollection();
		private static Collection<StyleState> styleStack = new Collection<StyleState>();

		private static string html = null;
		private static int iHtml = 0;
		/// <summary>
		/// These track whether converted ends inside an unclosed Line or Span, so close tags are
		/// emitted only for what is open.
		/// </summary>
		private static bool isParagraphOpen = false;
		private static bool isSpanOpen = false;

		/// <summary>
		/// A null input returns null. With allowOpenParagraphs a trailing unclosed Line is left
		/// open in the result, but a trailing Span is always closed.
		/// </summary>
		public static string ToBml(string html, bool allowOpenParagraphs, bool normalizeHtml)
		{
			if( html == null )
				return null;

			converted.Clear();
			styleStack.Clear();

			isParagraphOpen = false;
			isSpanOpen = false;

			if( normalizeHtml )
				html = XmlParser.NormalizeXml(html);

			DoConversion(html);

			if( isSpanOpen )
			{
				HtmlToBml_AppendBmlTag( new XmlTag("Span", TagGate.Close) );
				isSpanOpen = false;
			}
			
			if( isParagraphOpen && !allowOpenParagraphs )
			{
				HtmlToBml_AppendBmlTag( new XmlTag("Line", TagGate.Close) );
				isParagraphOpen = false;
			}

			string bml = converted.ToString();
			
			// Make sure chant notation is transferred correctly:
			bml = bml.Replace( "-  | ", "<ChantLine Class=\"point\" BreaksWord=\"true\"/>" );
			// This must run after the hyphenated two-space form. On "a-  | b", running it first
			// would leave "a-" before a plain point and lose BreaksWord. The one-space forms below
			// follow the same order.
			bml = bml.Replace( "  |", "<ChantLine Class=\"point\"/>" );
			bml = bml.Replace( "- | ", "<ChantLine Class=\"point\" BreaksWord=\"true\"/>" );
			bml = bml.Replace( " |", "<ChantLine Class=\"point\"/>" );
			// unwrap indents
			bml = bml.Replace( "<Line>     ", "<Line Class=\"indent\">" );
			bml = bml.Replace( "<Line><Span>     ", "<Line Class=\"indent\"><Span>" );
			
			return bml;
		}

		private static void DoConversion(string html)
		{
			HtmlToBmlConverter.html = html;
			iHtml = 0;

			while( ConvertToNextTag().Length > 0 );
		}

		/// <summary>
		/// Returns the raw text of the tag it just handled, or "" once the input is used up, which
		/// ends the DoConversion loop. Plain characters and entities are handled without returning.
		/// </summary>
		private static string ConvertToNextTag()
		{
			for( ; iHtml < html.Length; iHtml++ )
			{
				char c = html[iHtml];
				switch( c )
				{
					// Null characters and raw line breaks are dropped, so only BR and P tags
					// create line structure.
					case '\0':
					case '\n':
					case '\r':
						continue;
					case '<':
						string tagText;
						int i = html.IndexOf('>', iHtml);
						// A '<' with no later '>' discards the rest of the input.
						if( i < 0 )
						{
							iHtml = html.Length;
							continue;
						}
						int length = i - iHtml;
						tagText = html.Substring(iHtml, length + 1);
						iHtml += length;

						// skip <STYLE></STYLE> blocks
						if( tagText.StartsWith("<STYLE", StringComparison.InvariantCultureIgnoreCase) )
						{
							iHtml++;
							i = html.IndexOf("</STYLE>", iHtml, StringComparison.InvariantCultureIgnoreCase);
							if( i < 0 )
							{
								iHtml = html.Length;
								continue;
							}
							// "</STYLE>" is eight characters long, so i + 7 is its closing '>'.
							// With iHtml 10 and i 20, length is 17 and iHtml ends at 27. The loop
							// increment then moves past the block, whose content is never
							// converted.
							length = (7 + i) - iHtml;
							tagText += html.Substring(iHtml, length + 1);
							iHtml += length;
							
							continue;
						}

						XmlTag tag = XmlTag.Parse(tagText);
						HtmlToBml_ProcessHtmlTag(tag);
						iHtml++;
						return tagText;
					case '&':
						i = HtmlParser.FindEntityEnd(html, iHtml);
						if( i < 0 )
						{
							HtmlToBml_ProcessCharacter(c);
							continue;
						}
						length = i - iHtml;
						tagText = html.Substring(iHtml, length + 1);
						iHtml += length;
						// An entity such as "&amp;" is decoded to one character and handled like
						// plain text. An unterminated "&" is kept as a plain character.
						c = HtmlParser.EscapeCodeToUnicode(tagText);
						HtmlToBml_ProcessCharacter(c);
						continue;
					default:
						HtmlToBml_ProcessCharacter(c);
						break;
				}
			}

			return "";
		}

		#region Convert RENVATRA HTML

		private static void HtmlToBml_ApplyStyle( string tagName, params string[] propertyPairs )
		{
			ApplyStyle( tagName, propertyPairs );
			if( isParagraphOpen )
				HtmlToBml_AppendCurrentSpanTag();
		}

		/// <summary>
		/// Pushing a style inside an open Line closes the current Span and reopens one with the
		/// merged style. Outside a Line, the Span waits for the first character.
		/// </summary>
		private static void HtmlToBml_ApplyStyle( StyleState style )
		{
			ApplyStyle( style );
			if( isParagraphOpen )
				HtmlToBml_AppendCurrentSpanTag();
		}

		/// <summary>
		/// After the pop, the Span is closed but not reopened; the next character reopens one with
		/// whatever style remains.
		/// </summary>
		private static void HtmlToBml_RemoveStyle( string tagName )
		{
			RemoveStyle( tagName );
			if( isSpanOpen )
			{
				HtmlToBml_AppendBmlTag( new XmlTag("Span", TagGate.Close) );
				isSpanOpen = false;
			}
		}

		private static void HtmlToBml_ProcessCharacter( char c )
		{
			if( !isParagraphOpen )
			{
				HtmlToBml_AppendBmlTag( new XmlTag("Line", TagGate.Open) );
				isParagraphOpen = true;
			}

			if( !isSpanOpen )
				HtmlToBml_AppendCurrentSpanTag();

			// An asterisk becomes a standalone ChantLine tag of class asterisk instead of text,
			// and later characters are appended after that tag.
			if( c.Equals('*') )
			{
				HtmlToBml_AppendBmlTag( new XmlTag("ChantLine", TagGate.StandAlone, new XmlAttributeCollection(new XmlAttribute[] { new XmlAttribute("class", "asterisk") })) );
				return;
			}

			HtmlToBml_AppendText( c );
		}

		private static void HtmlToBml_ProcessString(string s)
		{
			foreach( char c in s )
				HtmlToBml_ProcessCharacter( c );
		}

		/// <summary>
		/// Bold, Italic and BlockIndent keep the incoming gate and attributes, so open and close
		/// tags pass through one for one. The listed tags are dropped but their contents still
		/// convert, and unlisted names are ignored.
		/// </summary>
		private static void HtmlToBml_ProcessHtmlTag(XmlTag tag)
		{
			switch( tag.Name )
			{
				case "BODY":
				case "HEAD":
				case "HTML":
				case "IMG":
				case "META":
				case "NEWSLIDE":
				case "PT":
				case "SUB":
				case "SUP":
				case "TABLE":
				case "TBODY":
				case "TD":
				case "TR":
				case "TITLE":
				case "U":
					break;
				case "B":
				case "STRONG":
					tag.Name = "Bold";
					HtmlToBml_AppendBmlTag( tag );
					break;
				case "BLOCKQUOTE":
					tag.Name = "BlockIndent";
					HtmlToBml_AppendBmlTag( tag );
					break;
				case "BR":
					if( !isParagraphOpen )
						break;
					HtmlToBml_AppendBmlTag( new XmlTag("LineBreak") );
					break;
				case "I":
				case "EM":
					tag.Name = "Italic";
					HtmlToBml_AppendBmlTag( tag );
					break;
				case "P":
					// A second open P while a Line is open is ignored, and a close P with no Line
					// open does nothing.
					if( tag.Gate == TagGate.Open && !isParagraphOpen )
					{
						HtmlToBml_AppendBmlTag( new XmlTag("Line", TagGate.Open) );
						isParagraphOpen = true;
					}
					else if( tag.Gate == TagGate.Close && isParagraphOpen )
					{
						if( isSpanOpen )
						{
							HtmlToBml_AppendBmlTag( new XmlTag("Span", TagGate.Close) );
							isSpanOpen = false;
						}
						HtmlToBml_AppendBmlTag( new XmlTag("Line", TagGate.Close) );
						isParagraphOpen = false;
					}
					break;
				case "SPAN":
					if( tag.Gate == TagGate.Open )
						HtmlToBml_ApplyTagAttributes( tag.Name, tag.Attributes );
					else
						HtmlToBml_RemoveStyle( tag.Name );
					break;
			}
		}

		private static void HtmlToBml_ApplyTagAttributes(string tagName, XmlAttributeCollection attributes)
		{
			// A state is pushed for every open SPAN, even one with no recognised styles, so each
			// close SPAN pops its own entry.
			StyleState newStyle = new StyleState();
			newStyle.TagName = tagName;

			for( int i = 0; i < attributes.Count; i++ )
			{
				XmlAttribute attribute = attributes[i];
				switch( attribute.Name.ToUpper() )
				{
					case "STYLE":
						HtmlToBml_ApplyTagCSS( ref newStyle, CssParser.GetCssAttributes(attribute) );
						break;
					case "CONTENTEDITABLE":
					case "DISABLED":
					case "HIDEFOCUS":
					case "UNSELECTABLE":
					case "ID":
						break;
				}
			}
			HtmlToBml_ApplyStyle( newStyle );
		}

		/// <summary>
		/// Only font-variant: small-caps has an effect, setting Class to small-caps. Other
		/// properties leave the style unchanged.
		/// </summary>
		private static void HtmlToBml_ApplyTagCSS(ref StyleState style, CssAttributeCollection attributes)
		{
			for( int i = 0; i < attributes.Count; i++ )
				{
					CssAttribute attribute = attributes[i];
					switch( attribute.Name.ToLower() )
					{
						case "font-variant":
							switch( attribute.Value.ToLower() )
							{
								case "small-caps":
									style.Properties[ "Class" ] = "small-caps";
									continue;
							}
							break;
					}
					if( attribute.Name.StartsWith("mso-", StringComparison.InvariantCultureIgnoreCase) )
						continue;
				}
		}

		private static void HtmlToBml_AppendCurrentSpanTag()
		{
			if( isSpanOpen )
				HtmlToBml_AppendBmlTag( new XmlTag("Span", TagGate.Close) );

			Dictionary<string, string> style = GetCurrentStyle();
			if( style.Count > 0 )
			{
				XmlAttributeCollection attributes = new XmlAttributeCollection();

				foreach( string propertyName in style.Keys )
					attributes.AddAttribute( propertyName, style[propertyName] );

				HtmlToBml_AppendBmlTag( new XmlTag("Span", TagGate.Open, attributes) );
				isSpanOpen = true;
			}
		}

		private static void HtmlToBml_AppendBmlTag( XmlTag tag )
		{
			// if this is a closing tag, and it would immediately close a tag of the same name, remove the last tag from the collection and skip appending this one
			if( tag.Gate == TagGate.Close && converted.Count > 0 )
			{
				int lastIndex = converted.Count - 1;
				BmlDocumentNode lastNode = converted[lastIndex];
				XmlTag lastTag = lastNode.tag;

				// Example: an empty P element appends an open Line, then the close Line finds it
				// with no text, and both vanish.
				if( lastTag.Gate == TagGate.Open && lastTag.Name.Equals(tag.Name) && lastNode.text.Length == 0 )
				{
					converted.RemoveAt( lastIndex );
					return;
				}
			}

			converted.Add( new BmlDocumentNode(tag) );
		}

		/// <summary>
		/// Characters go into the text of the last node, so they are written right after that tag
		/// when the nodes are joined.
		/// </summary>
		private static void HtmlToBml_AppendText( char c )
		{
			int count = converted.Count;
			if( count > 0 )
				converted[count - 1].text.Append( c );
		}

		#endregion Convert RENVATRA HTML

		#region Style stack

		/// <summary>
		/// Entries are merged from bottom to top, so an inner SPAN overrides any property that an
		/// outer one also sets.
		/// </summary>
		private static Dictionary<string, string> GetCurrentStyle()
		{
			Dictionary<string, string> currentStyle = new Dictionary<string, string>();

			foreach( StyleState currentState in styleStack )
			{
				foreach( string propertyName in currentState.Properties.Keys )
					currentStyle[ propertyName ] = currentState.Properties[ propertyName ];
			}

			return currentStyle;
		}

		private static void ApplyStyle( StyleState style )
		{
			styleStack.Add( style );
		}

		private static void ApplyStyle( string tagName, params string[] propertyPairs )
		{
			StyleState style = new StyleState();

			style.TagName = tagName;

			if( propertyPairs.Length % 2 > 0 )
				throw new ArgumentException( "The argument 'propertyPairs' must have an even number of string values." );

			for( int i = 0; i < propertyPairs.Length; i += 2 )
				style.Properties.Add( propertyPairs[i], propertyPairs[i+1] );

			ApplyStyle( style );
		}

		/// <summary>
		/// Pops from the top down to and including the most recent entry with this name. Entries
		/// above it go too, and if none matches, the whole stack is emptied.
		/// </summary>
		private static void RemoveStyle( string tagName )
		{
			for( int i = styleStack.Count - 1; i >= 0; i-- )
			{
				StyleState state = styleStack[i];
			    
                styleStack.RemoveAt( i );

				if( state.TagName.Equals(tagName) )
					return;
			}
		}

		#endregion Style stack

	}
}
