/*
 * Converts an HTML string into a flat stream of XAML tags and text, and can wrap the result in an
 * in-memory package together with the images it refers to. ToXaml resets the shared state, and
 * DoConversion then calls ConvertToNextTag repeatedly. That method hands plain characters and
 * decoded entities to HtmlToXaml_ProcessCharacter and parsed tags to HtmlToXaml_ProcessHtmlTag.
 * Formatting tags push and pop StyleState entries on a stack; the merged properties of that stack
 * become the attributes of each new Span. Every emitted tag passes through
 * HtmlToXaml_AppendXamlTag into a node list, text attaches to the newest node, and the list's
 * ToString concatenation is the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Packaging;
using System.Data;
using System.Globalization;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RENVATRA.Xml;
using RENVATRA.Documents;
using RENVATRA.Imaging;


namespace RENVATRA
{
	#region HtmlConverter stuff
	
	/// <summary>
	/// The converter keeps all of its working state in static fields, so one conversion must
	/// complete before another begins. ToXaml resets the output, the style stack, the counters and
	/// the open-element flags on each call.
	/// </summary>
	public static class HtmlConverter
	{
		/// <summary>
		/// Placeholder text that, while inside an editable template span, is replaced in the output
		/// by the literal "#content#".
		/// </summary>
		const string templateHtml = "[Dynamic Content]";
		static string html;
		/// <summary>
		/// Read position in html, shared by ConvertToNextTag and the TD lookahead. It is left on
		/// the last consumed character, and the loop increment steps past it.
		/// </summary>
		static int iHtml;
		/// <summary>
		/// Output nodes in emission order; each holds one XAML tag plus any text written directly
		/// after it.
		/// </summary>
		static XamlDocumentNodeCollection converted = new XamlDocumentNodeCollection();
		/// <summary>
		/// Stack of formatting entries pushed by opening tags and cut back by closing ones. Merged
		/// from bottom to top, it gives the attributes of each new Span.
		/// </summary>
		static Collection<StyleState> styleStack = new Collection<StyleState>();
		/// <summary>
		/// Non-null only while ToXamlPackage runs; when it is null, IMG tags are skipped.
		/// </summary>
		static Package package = null;
		static PackagePart ppDocument = null;
		/// <summary>
		/// Numbers image parts Image1.png, Image2.png and so on within one conversion.
		/// </summary>
		static int nextImageNumber;
		/// <summary>
		/// Set when a SPAN or FONT carries an editing attribute such as CONTENTEDITABLE. While it
		/// is set, such tags push no style, and the next closing SPAN clears the flag instead of
		/// popping the stack.
		/// </summary>
		static bool isInTemplateHtml = false;
		/// <summary>
		/// Track which XAML containers are open. They nest as Paragraph, then Span, then Run, and
		/// are always closed innermost first to keep the output well formed.
		/// </summary>
		static bool isParagraphOpen, isRunOpen, isSpanOpen, isResponsorialOpen;
		/// <summary>
		/// Remembers that the last opened Run was renamed SmallCaps, so that its closing tag is
		/// renamed to match.
		/// </summary>
		static bool isSmallCapsTagOpen = false;
		/// <summary>
		/// Depth of open BLOCKQUOTE tags; each level indents newly opened paragraphs by 48 units.
		/// </summary>
		static int nestedBlockquotes;

	    /// <summary>
	    /// Converts html to a XAML fragment string, or returns null for null input. When
	    /// allowOpenParagraphs is true, the final Paragraph is left unclosed. When normalizeHtml is
	    /// true, the text first goes through XmlParser.NormalizeXml.
	    /// </summary>
	    public static string ToXaml(string html, bool allowOpenParagraphs, bool normalizeHtml)
		{
            if (html == null) {
                return null;
            }
            converted.Clear();
			styleStack.Clear();

            nextImageNumber = 1; isParagraphOpen = false; isSpanOpen = false; isRunOpen = false; isResponsorialOpen = false;
            nestedBlockquotes = 0;

		    if (normalizeHtml) html = XmlParser.NormalizeXml(html);

			DoConversion(html);

            // Closes whatever is still open after the last character, innermost first: Run, then
            // Span, then Paragraph. An open Run and Span are always closed here, whatever
            // allowOpenParagraphs says.
            if (isRunOpen)
            {
                HtmlToXaml_AppendXamlTag(new XmlTag("Run", TagGate.Close));
                isRunOpen = false;
            }
            if (isSpanOpen)
            {
                HtmlToXaml_AppendXamlTag(new XmlTag("Span", TagGate.Close));
                isSpanOpen = false;
            }
            if (isParagraphOpen && !allowOpenParagraphs)
            {
                HtmlToXaml_AppendXamlTag(new XmlTag("Paragraph", TagGate.Close));
                isParagraphOpen = false;
            }

            return converted.ToString();
		}

		#region HTML-to-XAML conversion routines

        /// <summary>
        /// Builds an in-memory package with the XAML as its entry part and any images as PNG parts,
        /// and returns the backing stream.
        /// </summary>
        public static MemoryStream ToXamlPackage(string html)
        {
            MemoryStream stream = new MemoryStream();
            package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite);
            Uri partUri = PackUriHelper.CreatePartUri(new Uri("Xaml\\Document.xaml", UriKind.Relative));
            ppDocument = package.CreatePart(partUri, "application/vnd.ms-wpf.xaml+xml");

            string xaml = ToXaml(html, false, true);

            Stream partStream = ppDocument.GetStream();
            byte[] bytes = Encoding.UTF8.GetBytes(xaml);
            partStream.Write(bytes, 0, bytes.Length);
            partStream.Flush();
            package.CreateRelationship(ppDocument.Uri, TargetMode.Internal, "http://schemas.microsoft.com/wpf/2005/10/xaml/entry");

            package.Flush();
            package.Close();
            package = null;
            ppDocument = null;

            return stream;
        }

        /// <summary>
        /// ConvertToNextTag returns the non-empty text of each ordinary tag it processes, and
        /// returns an empty string only once the input is used up. This loop therefore runs until
        /// the whole string has been consumed.
        /// </summary>
        static void DoConversion(string html)
        {
            HtmlConverter.html = html;
            iHtml = 0;

            do
            {
            }
            while (ConvertToNextTag().Length > 0);
        }

        /// <summary>
        /// Walks from iHtml and stops right after the first non-STYLE tag, returning that tag's
        /// text. Carriage returns, line feeds and NULs are dropped, so line breaks in the output
        /// come only from tags such as BR and P.
        /// </summary>
        static string ConvertToNextTag()
        {
            for (; iHtml < html.Length; iHtml++)
            {
                char c;
                string tag;

                c = html[iHtml];
                switch (c)
                {
                    case '\0':
                        break;
                    case '\n':
                        break;
                    case '\r':
                        break;
                    case '<':
                        // Tag slicing example: for "<B>x" with iHtml at 0, '>' is at 2, so l is 2,
                        // tag is "<B>" and iHtml moves to 2. The iHtml++ below then leaves it on
                        // 'x'. A '<' with no later '>' ends the scan, and the rest of the input is
                        // not converted.
                        int i = html.IndexOf('>', iHtml);
                        if (i < 0)
                        {
                            iHtml = html.Length;
                            break;
                        }
                        int l = i - iHtml;
                        tag = html.Substring(iHtml, l + 1);
                        iHtml += l;

                        // A STYLE element is swallowed whole, from its opening tag through
                        // "</STYLE>", and passed to DoStyleConversion instead of the tag
                        // processor. If no closing tag exists, the rest of the input is dropped.
                        if (tag.StartsWith("<STYLE", StringComparison.InvariantCultureIgnoreCase))
                        {
                            iHtml++;
                            i = html.IndexOf("</STYLE>", iHtml, StringComparison.InvariantCultureIgnoreCase);
                            if (i < 0)
                            {
                                iHtml = html.Length;
                                break;
                            }
                            // The 7 makes l + 1 span through the eight characters of "</STYLE>".
                            // With iHtml at 10 and the closing tag found at 30, l is 27, so the
                            // substring covers positions 10 to 37 and iHtml ends on the final '>'.
                            l = 7 + i - iHtml;
                            tag += html.Substring(iHtml, l + 1);
                            iHtml += l;

                            DoStyleConversion(tag);
                        }
                        else
                        {
                            // iHtml still points at the tag's '>' while the tag is processed,
                            // which the TD lookahead relies on; only afterward is it stepped past.
                            XmlTag t = XmlTag.Parse(tag);
                            HtmlToXaml_ProcessHtmlTag(t);
                            iHtml++;
                            return tag;
                        }

                        break;
                    case '&':
                        i = HtmlParser.FindEntityEnd(html, iHtml);
                        if (i < 0)
                        {
                            HtmlToXaml_ProcessCharacter(c);
                            break;
                        }
                        // As with tags, iHtml is left on the entity's last character, and the loop
                        // increment moves past it.
                        l = i - iHtml;
                        tag = html.Substring(iHtml, l + 1);
                        iHtml += l;
                        // An entity such as "&amp;" is decoded to one character. A "&" that does
                        // not start an entity is kept as a plain character.
                        c = HtmlParser.EscapeCodeToUnicode(tag);
                        HtmlToXaml_ProcessCharacter(c);
                        break;
                    default:
                        // The placeholder is only recognized in template mode, and only when at
                        // least one character follows it, because the length test is strictly
                        // greater. If exactly its 17 characters remain, they are treated as plain
                        // text.
                        if (c.Equals('[') && isInTemplateHtml && html.Length - iHtml > templateHtml.Length && html.Substring(iHtml, templateHtml.Length).Equals(templateHtml))
                        {
                            // Advancing by one less than the placeholder length leaves iHtml on
                            // its closing ']', which the loop increment then skips.
                            iHtml += templateHtml.Length - 1;
                            HtmlToXaml_ProcessString("#content#");
                        }
                        else
                        {
                            HtmlToXaml_ProcessCharacter(c);
                        }
                        break;
                }
            }
            // Reached at the end of the input, which ends DoConversion's loop.
            return "";
        }

        static void DoStyleConversion(string tag)
        {
        }

		#endregion // HTML-to-XAML conversion routines
		
		#region Style stack handling
		
        /// <summary>
        /// Pushes a style and, inside a paragraph, at once starts a fresh Span carrying the merged
        /// properties so that following text picks them up. Outside a paragraph, the Span is
        /// created later by HtmlToXaml_ProcessCharacter.
        /// </summary>
        static void HtmlToXaml_ApplyStyle(string tagName, params string[] propertyPairs)
        {
            ApplyStyle(tagName, propertyPairs);
            if (isParagraphOpen) HtmlToXaml_AppendCurrentSpanTag();
        }

        static void HtmlToXaml_ApplyStyle(StyleState style)
        {
            ApplyStyle(style);
            if (isParagraphOpen) HtmlToXaml_AppendCurrentSpanTag();
        }

        /// <summary>
        /// Pops the style, then closes the current Run and Span without reopening them. The next
        /// character opens a new Span built from the reduced stack, so text after a closing B is no
        /// longer bold.
        /// </summary>
        static void HtmlToXaml_RemoveStyle(string tagName)
        {
            RemoveStyle(tagName);
            if (isRunOpen)
            {
                HtmlToXaml_AppendXamlTag(new XmlTag("Run", TagGate.Close));
                isRunOpen = false;
            }
            if (isSpanOpen)
            {
                HtmlToXaml_AppendXamlTag(new XmlTag("Span", TagGate.Close));
                isSpanOpen = false;
            }
        }
		
		#endregion // Style stack handling
		
		#region XAML Tag conversion section
		
        /// <summary>
        /// Opens Paragraph, Span and Run lazily in that order, so tags with nothing between them
        /// produce no runs. The character is then attached to the Run's node.
        /// </summary>
        static void HtmlToXaml_ProcessCharacter(char c)
		{
			// Add pending converted character data before we open another tag
            if (!isParagraphOpen) {
                HtmlToXaml_AppendXamlTag(new XmlTag("Paragraph", TagGate.Open));
				isParagraphOpen = true;
			}
            if (!isSpanOpen) {
				HtmlToXaml_AppendCurrentSpanTag();
				isSpanOpen = true;
            }
            if (!isRunOpen) {
				HtmlToXaml_AppendCurrentRunTag();
				isRunOpen = true;
			}
			HtmlToXaml_AppendText(c);
		}

        static void HtmlToXaml_ProcessString(string s)
        {
            foreach (char c in s)
            {
                HtmlToXaml_ProcessCharacter(c);
            }
        }

        /// <summary>
        /// Names are compared case-sensitively against the upper-case spellings listed. Any other
        /// name, like the structural tags grouped below, produces no output.
        /// </summary>
        static void HtmlToXaml_ProcessHtmlTag(XmlTag tag)
        {
            switch (tag.Name)
            {

                case "B":
                case "STRONG":
                    if (tag.Gate == TagGate.Open) HtmlToXaml_ApplyStyle(tag.Name, "FontWeight", "Bold");
                    else HtmlToXaml_RemoveStyle(tag.Name);
                    break;
                // The counter only affects paragraphs opened afterward, through
                // HtmlToXaml_AppendXamlTag; a self-closing BLOCKQUOTE leaves it unchanged.
                case "BLOCKQUOTE":
                    if (tag.Gate == TagGate.Open) nestedBlockquotes++;
                    else if (tag.Gate == TagGate.Close) nestedBlockquotes--;
                    break;
                case "BODY":
                case "HEAD":
                case "HTML":
                case "META":
                case "NEWSLIDE":
                case "PT":
                case "TBODY":
                case "TR":
                case "TITLE":
                    break;

                // A line break ends the current Run but keeps the Span. The LineBreak therefore
                // lands inside the Span, and the next character opens a new Run with the same
                // formatting.
                case "BR":
                    if (!isParagraphOpen)
                    {
                        HtmlToXaml_AppendXamlTag(new XmlTag("Paragraph", TagGate.Open));
                        isParagraphOpen = true;
                    }
                    if (isRunOpen)
                    {
                        HtmlToXaml_AppendXamlTag(new XmlTag("Run", TagGate.Close));
                        isRunOpen = false;
                    }
                    HtmlToXaml_AppendXamlTag(new XmlTag("LineBreak"));
                    break;
                // Sections are block containers, so all inline elements and the paragraph are
                // closed before a Section opens or closes. A DIV whose gate is neither Open nor
                // Close only closes them.
                case "DIV":
                    if (isRunOpen)
                    {
                        HtmlToXaml_AppendXamlTag(new XmlTag("Run", TagGate.Close));
                        isRunOpen = false;
                    }
                    if (isSpanOpen)
                    {
                        HtmlToXaml_AppendXamlTag(new XmlTag("Span", TagGate.Close));
                        isSpanOpen = false;
                    }
                    if (isParagraphOpen)
                    {
                        HtmlToXaml_AppendXamlTag(new XmlTag("Paragraph", TagGate.Close));
                        isParagraphOpen = false;
                    }
                    if (tag.Gate == TagGate.Open) HtmlToXaml_AppendXamlTag(new XmlTag("Section", TagGate.Open));
                    else if (tag.Gate == TagGate.Close) HtmlToXaml_AppendXamlTag(new XmlTag("Section", TagGate.Close));
                    break;
                // FONT attributes become a style entry; for example, face="Arial" becomes
                // FontFamily="Arial" on the Spans that follow.
                case "FONT":
                    if (tag.Gate == TagGate.Open) HtmlToXaml_ApplyTagAttributes(tag.Name, tag.Attributes);
                    else HtmlToXaml_RemoveStyle(tag.Name);
                    break;
                case "I":
                case "EM":
                    if (tag.Gate == TagGate.Open) HtmlToXaml_ApplyStyle(tag.Name, "FontStyle", "Italic");
                    else HtmlToXaml_RemoveStyle(tag.Name);
                    break;
                // Images need a package to hold their data, so plain ToXaml calls drop them.
                case "IMG":
                    if (package == null) break;
                    HtmlToXaml_ProcessImage(tag);
                    break;
                // An opening P while a paragraph is open does not nest a second one, and a closing
                // P with none open is ignored.
                case "P":
                    if (tag.Gate == TagGate.Open)
                    {
                        if (!isParagraphOpen)
                        {
                            HtmlToXaml_AppendXamlTag(new XmlTag("Paragraph", TagGate.Open));
                            isParagraphOpen = true;
                        }
                    }
                    else if (tag.Gate == TagGate.Close && isParagraphOpen)
                    {
                        if (isRunOpen)
                        {
                            HtmlToXaml_AppendXamlTag(new XmlTag("Run", TagGate.Close));
                            isRunOpen = false;
                        }
                        if (isSpanOpen)
                        {
                            HtmlToXaml_AppendXamlTag(new XmlTag("Span", TagGate.Close));
                            isSpanOpen = false;
                        }
                        HtmlToXaml_AppendXamlTag(new XmlTag("Paragraph", TagGate.Close));
                        isParagraphOpen = false;
                    }
                    break;
                case "SPAN":
                    if (tag.Gate == TagGate.Open)
                    {
                        HtmlToXaml_ApplyTagAttributes(tag.Name, tag.Attributes);
                    }
                    else
                    { // if is closed, end editing templatehtml, otherwise remove style
                        // A SPAN that started template mode pushed no style, so its closing tag
                        // only leaves template mode instead of popping the stack.
                        if (isInTemplateHtml)
                        {
                            isInTemplateHtml = false;
                        }
                        else HtmlToXaml_RemoveStyle(tag.Name);
                    }
                    break;
                case "SUB":
                    if (tag.Gate == TagGate.Open)
                    {
                        HtmlToXaml_ApplyStyle(tag.Name, "Typography.Variants", "Subscript");
                    }
                    else
                    {
                        HtmlToXaml_RemoveStyle(tag.Name);
                    }
                    break;
                case "SUP":
                    if (tag.Gate == TagGate.Open)
                    {
                        HtmlToXaml_ApplyStyle(tag.Name, "Typography.Variants", "Superscript");
                    }
                    else
                    {
                        HtmlToXaml_RemoveStyle(tag.Name);
                    }
                    break;
                // Tables produce no table markup. Both ends close the current paragraph, and the
                // closing end also closes any Responsorial opened by a TD.
                case "TABLE":
                    if (tag.Gate == TagGate.Open)
                    {
                        if (isRunOpen)
                        {
                            HtmlToXaml_AppendXamlTag(new XmlTag("Run", TagGate.Close));
                            isRunOpen = false;
                        }
                        if (isSpanOpen)
                        {
                            HtmlToXaml_AppendXamlTag(new XmlTag("Span", TagGate.Close));
                            isSpanOpen = false;
                        }
                        if (isParagraphOpen)
                        {
                            HtmlToXaml_AppendXamlTag(new XmlTag("Paragraph", TagGate.Close));
                            isParagraphOpen = false;
                        }
                    }
                    else if (tag.Gate == TagGate.Close)
                    {
                        if (isRunOpen)
                        {
                            HtmlToXaml_AppendXamlTag(new XmlTag("Run", TagGate.Close));
                            isRunOpen = false;
                        }
                        if (isSpanOpen)
                        {
                            HtmlToXaml_AppendXamlTag(new XmlTag("Span", TagGate.Close));
                            isSpanOpen = false;
                        }
                        if (isParagraphOpen)
                        {
                            HtmlToXaml_AppendXamlTag(new XmlTag("Paragraph", TagGate.Close));
                            isParagraphOpen = false;
                        }
                        if (isResponsorialOpen)
                        {
                            HtmlToXaml_AppendXamlTag(new XmlTag("Responsorial", TagGate.Close));
                            isResponsorialOpen = false;
                        }
                    }
                    break;
                case "TD":
                    if (tag.Gate == TagGate.Open && !isResponsorialOpen)
                    {
                        // A TD whose class is "tag" opens a Responsorial element. Its Icon, and
                        // for some letters its Text, are chosen from the first visible character
                        // of the cell.
                        if (tag.Attributes["class"].Equals("tag", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // opening <responsorial> tag
                            XmlTag resp = new XmlTag();
                            resp.Name = "Responsorial";
                            resp.Gate = TagGate.Open;
                            resp.Attributes["Which"] = "Icon";

                            char c;
                            bool gotIcon = false;
                            // Looks ahead from the TD tag's '>', skipping NULs, line breaks, '>'
                            // and whole tags until a character is found. For example, "<td
                            // class=tag><b>R</b>" skips "<b>" and reads 'R', giving Icon "R" and
                            // Text "Respondent". A '!' gives Icon "I", '@' gives "II", and any
                            // other character gives "P" with no Text.
                            int start = iHtml;
                            while (iHtml < html.Length)
                            {
                                c = html[iHtml];
                                switch (c)
                                {
                                    case '\0':
                                        break;
                                    case '\n':
                                        break;
                                    case '\r':
                                        break;
                                    case '>':
                                        break;
                                    case '<':
                                        int i = html.IndexOf('>', iHtml);
                                        if (i < 0)
                                        {
                                            iHtml = html.Length;
                                            break;
                                        }
                                        iHtml = i;
                                        break;
                                    case 'C':
                                        resp.Attributes["Icon"] = c.ToString();
                                        resp.Attributes["Text"] = "People";
                                        gotIcon = true;
                                        break;
                                    case 'A':
                                        resp.Attributes["Icon"] = c.ToString();
                                        resp.Attributes["Text"] = "Assistant";
                                        gotIcon = true;
                                        break;
                                    case 'R':
                                        resp.Attributes["Icon"] = c.ToString();
                                        resp.Attributes["Text"] = "Respondent";
                                        gotIcon = true;
                                        break;
                                    case 'P':
                                        resp.Attributes["Icon"] = c.ToString();
                                        resp.Attributes["Text"] = "Pastor";
                                        gotIcon = true;
                                        break;
                                    case 'L':
                                        resp.Attributes["Icon"] = c.ToString();
                                        resp.Attributes["Text"] = "Leader";
                                        gotIcon = true;
                                        break;
                                    case '!':
                                        resp.Attributes["Icon"] = "I";
                                        gotIcon = true;
                                        break;
                                    case '@':
                                        resp.Attributes["Icon"] = "II";
                                        gotIcon = true;
                                        break;
                                    default:
                                        resp.Attributes["Icon"] = "P";
                                        gotIcon = true;
                                        break;
                                }
                                if (gotIcon) break;
                                iHtml++;
                            }

                            // The position is restored so that the cell's own text is still
                            // converted normally after the Responsorial opens.
                            iHtml = start;
                            HtmlToXaml_AppendXamlTag(resp);
                            isResponsorialOpen = true;
                        }
                    }
                    else HtmlToXaml_RemoveStyle(tag.Name);
                    break;
                case "U":
                    if (tag.Gate == TagGate.Open) HtmlToXaml_ApplyStyle(tag.Name, "TextDecorations", "Underline");
                    else HtmlToXaml_RemoveStyle(tag.Name);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Turns a tag's attributes into one style entry named after the tag, matching attribute
        /// names case-insensitively through ToUpper. An editing attribute switches on template
        /// mode, and then no entry is pushed at all.
        /// </summary>
        static void HtmlToXaml_ApplyTagAttributes(string tagName, XmlAttributeCollection attributes)
        {
            StyleState style = new StyleState();
            style.TagName = tagName;
            for (int i = 0; i < attributes.Count; i++)
            {
                XmlAttribute att = attributes[i];
                switch (att.Name.ToUpper())
                {
                    case "FACE":
                        style.Properties["FontFamily"] = att.Value;
                        break;

                    case "STYLE":
                        HtmlToXaml_ApplyTagCSS(ref style, CssParser.GetCssAttributes(att));
                        break;

                    case "CONTENTEDITABLE":
                    case "DISABLED":
                    case "HIDEFOCUS":
                    case "UNSELECTABLE":
                        isInTemplateHtml = true;
                        break;

                    default:
                        break;
                }
            }
            if (!isInTemplateHtml) HtmlToXaml_ApplyStyle(style);
        }

        /// <summary>
        /// Copies the recognized CSS properties into the style; properties starting with "mso-",
        /// and all others, fall through without effect.
        /// </summary>
        static void HtmlToXaml_ApplyTagCSS(ref StyleState style, CssAttributeCollection attributes)
        {
            for (int i = 0; i < attributes.Count; i++)
            {
                CssAttribute att = attributes[i];
                switch (att.Name.ToLower())
                {
                    case "font-size":
                        // Sizes are stored as pixel numbers formatted with the invariant culture,
                        // so the decimal separator is a dot in every locale.
                        style.Properties["FontSize"] = CssParser.ConvertCSSUnitsToPixels(att.Value).ToString(CultureInfo.InvariantCulture);
                        break;
                    case "font-family":
                        style.Properties["FontFamily"] = att.Value;
                        break;
                    case "font-variant":
                        switch (att.Value.ToLower())
                        {
                            case "small-caps":
                                // Small caps is stored under the key "!ignore!" so it never
                                // becomes a Span attribute. IsCurrentlySmallCaps finds it by its
                                // value, and HtmlToXaml_AppendXamlTag then turns each Run into a
                                // SmallCaps element.
                                style.Properties["!ignore!"] = "SmallCaps";
                                break;
                        }
                        break;
                    default:
                        if (att.Name.StartsWith("mso-", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // skip
                        }
                        break;
                }
            }
        }

        #region appends xaml tags and text

        static void HtmlToXaml_AppendCurrentSpanTag()
        {
            // Add a new span with currently open style properties
            if (isRunOpen)
            {
                HtmlToXaml_AppendXamlTag(new XmlTag("Run", TagGate.Close));
                isRunOpen = false;
            }
            // isSpanOpen is not cleared here because a new Span is opened just below.
            if (isSpanOpen) HtmlToXaml_AppendXamlTag(new XmlTag("Span", TagGate.Close));

            Dictionary<string, string> props = GetCurrentStyle();
            XmlAttributeCollection atts = new XmlAttributeCollection();
            foreach (string prop in props.Keys)
            {
                if (prop.Equals("!ignore!")) continue;
                atts.AddAttribute(prop, props[prop]);
            }
            HtmlToXaml_AppendXamlTag(new XmlTag("Span", TagGate.Open, atts));
            isSpanOpen = true;
        }

        /// <summary>
        /// Runs carry no attributes of their own; their formatting comes from the enclosing Span.
        /// Closing any open Run first keeps runs from nesting.
        /// </summary>
        static void HtmlToXaml_AppendCurrentRunTag()
        {
            // Add a new run with currently open style properties
            if (isRunOpen) HtmlToXaml_AppendXamlTag(new XmlTag("Run", TagGate.Close));

            HtmlToXaml_AppendXamlTag(new XmlTag("Run", TagGate.Open));
            isRunOpen = true;
        }

        /// <summary>
        /// True when any property in the merged style has the value "SmallCaps", whichever key
        /// holds it.
        /// </summary>
        static bool IsCurrentlySmallCaps { get {
            Dictionary<string, string> props = GetCurrentStyle();
            return props.ContainsValue("SmallCaps");
        
        } }

        /// <summary>
        /// Adds the image at SRC to the package as a PNG part and emits a block-level Image tag; an
        /// empty SRC, or a path that does not exist on disk, is skipped. It returns an empty string
        /// when skipped and null otherwise, and the caller does not use the result.
        /// </summary>
        static string HtmlToXaml_ProcessImage(XmlTag tag)
        {
            string src = tag.Attributes["SRC"];
            if (src.Length == 0 || !File.Exists(src)) return "";

            BitmapSource bitmap = ImageSerializationUtilities.LoadBitmap(src);
            bitmap = ImageTransformationUtilities.MakeTransparentBitmap(bitmap);

            // determine image dimensions
            string textWidth, textHeight;
            double width = double.NaN;
            double height = double.NaN;
            textWidth = tag.Attributes["WIDTH"];
            // Size example: WIDTH="120" with no HEIGHT gives a width of 120 and the bitmap's own
            // Height. A missing or unparsable value falls back to the bitmap's size.
            if (!double.TryParse(textWidth, NumberStyles.Float, CultureInfo.InvariantCulture, out width))
            {
                width = double.NaN;
            }
            textHeight = tag.Attributes["HEIGHT"];
            if (!double.TryParse(textHeight, NumberStyles.Float, CultureInfo.InvariantCulture, out height))
            {
                height = double.NaN;
            }
            if (double.IsNaN(width))
            {
                width = bitmap.Width;
            }
            if (double.IsNaN(height))
            {
                height = bitmap.Height;
            }

            // serialize image
            string source = "Image" + nextImageNumber.ToString() + ".png";
            nextImageNumber++;

            Uri partUri = PackUriHelper.CreatePartUri(new Uri("Xaml\\" + source, UriKind.Relative));
            PackagePart ppImage = package.CreatePart(partUri, "image/png");

            ImageSerializationUtilities.SavePng(bitmap, ppImage.GetStream());
            // A component relationship from the document part to the image part ties the PNG to
            // the XAML that refers to its URI.
            ppDocument.CreateRelationship(ppImage.Uri, TargetMode.Internal, "http://schemas.microsoft.com/wpf/2005/10/xaml/component");

            // create image
            if (isRunOpen)
            {
                HtmlToXaml_AppendXamlTag(new XmlTag("Run", TagGate.Close));
                isRunOpen = false;
            }
            if (isSpanOpen)
            {
                HtmlToXaml_AppendXamlTag(new XmlTag("Span", TagGate.Close));
                isSpanOpen = false;
            }
            if (isParagraphOpen)
            {
                HtmlToXaml_AppendXamlTag(new XmlTag("Paragraph", TagGate.Close));
                isParagraphOpen = false;
            }

            XmlAttributeCollection atts = new XmlAttributeCollection();
            atts.Add(new XmlAttribute("Width", width.ToString(CultureInfo.InvariantCulture)));
            atts.Add(new XmlAttribute("Height", height.ToString(CultureInfo.InvariantCulture)));
            atts.Add(new XmlAttribute("Uri", ppImage.Uri.OriginalString));
            XmlTag imageTag = new XmlTag("Image", TagGate.Empty, atts);
            HtmlToXaml_AppendXamlTag(imageTag);

            return null;
        }

        /// <summary>
        /// Every tag passes through here, which applies three rewrites before appending. Run pairs
        /// become SmallCaps pairs while small caps is active, opening paragraphs get the blockquote
        /// margin, and a closing tag that directly follows its own empty opening tag removes that
        /// opening tag instead of being added.
        /// </summary>
        static void HtmlToXaml_AppendXamlTag(XmlTag tag)
        {
            if (tag.Name.Equals("Run"))
            {
                if (tag.Gate == TagGate.Open)
                {
                    if (IsCurrentlySmallCaps)
                    {
                        tag.Name = "SmallCaps";
                        isSmallCapsTagOpen = true;
                    }
                }
                else
                {
                    if (isSmallCapsTagOpen)
                    {
                        tag.Name = "SmallCaps";
                        isSmallCapsTagOpen = false;
                    }
                }
            }

            if (tag.Name.Equals("Paragraph") && tag.Gate == TagGate.Open)
            {
                if (nestedBlockquotes > 0)
                {
                    // Example: inside two nested BLOCKQUOTE tags the margin is "96,0,0,0", a left
                    // indent only.
                    int width = nestedBlockquotes * 48;
                    tag.Attributes["Margin"] = width.ToString() + ",0,0,0";
                }
            }
            // Only the last node is checked, so empty pairs collapse one level at a time. A
            // Paragraph open, a Span open and then a Span close removes the Span, and a following
            // Paragraph close then removes the now-empty Paragraph too. The rename above happens
            // first, so the comparison uses the final name.
            if (tag.Gate == TagGate.Close)
            {
                if (converted.Count > 0)
                {
                    int lastNode = converted.Count - 1;
                    XamlDocumentNode node = converted[lastNode];
                    if (node.tag.Gate == TagGate.Open)
                    {
                        if (node.tag.Name.Equals(tag.Name))
                        {
                            if (node.text.Length == 0)
                            {
                                // Avoid adding empty tags
                                converted.RemoveAt(lastNode);
                                return;
                            }
                        }
                    }
                }
            }

            converted.Add(new XamlDocumentNode(tag));
        }

        /// <summary>
        /// Text is stored on the most recent node, normally the Run just opened, so it is
        /// serialized right after that tag. With no nodes, the character is discarded.
        /// </summary>
        static void HtmlToXaml_AppendText(char c)
        {
            XamlDocumentNode node;
            int count = converted.Count;
            if (count > 0)
            {
                node = converted[count - 1];
                node.text.Append(c);
            }
        }
        #endregion // appends xaml tags and text

        #endregion // XAML Tag convesion section

        /// <summary>
        /// Merges the stack from bottom to top, so later entries win. A FONT setting FontSize 16
        /// followed by a SPAN setting FontSize 12 yields 12.
        /// </summary>
        static Dictionary<string, string> GetCurrentStyle()
        {
            Dictionary<string, string> currentStyle = new Dictionary<string, string>();
            foreach (StyleState style in styleStack)
            {
                foreach (string key in style.Properties.Keys)
                {
                    currentStyle[key] = style.Properties[key];
                }
            }
            return currentStyle;
        }

        static void ApplyStyle(StyleState style)
        {
            styleStack.Add(style);
        }

        /// <summary>
        /// Builds an entry from name and value pairs, as in ("B", "FontWeight", "Bold"). An odd
        /// count throws ArgumentException, and Dictionary.Add throws if a name repeats.
        /// </summary>
        static void ApplyStyle(string tagName, params string[] propertyPairs)
        {
            StyleState style = new StyleState();
            style.TagName = tagName;

            if (propertyPairs.Length % 2 > 0)
            {
                throw new ArgumentException("The argument 'propertyPairs' must have an even number of string values.");
            }
            for (int i = 0; i < propertyPairs.Length; i += 2)
            {
                style.Properties.Add(propertyPairs[i], propertyPairs[i + 1]);
            }
            ApplyStyle(style);
        }

        static void RemoveStyle(string tagName)
        {
            // Arbitrarily trim stack to the first open part for this tag name
            for (int i = styleStack.Count - 1; i >= 0; i--)
            {
                StyleState style = styleStack[i];
                styleStack.RemoveAt(i);
                if (style.TagName.Equals(tagName))
                {
                    break;
                }
            }
        }

        public static void AnalyzePackage(Package package)
        {
            foreach (PackagePart part in package.GetParts())
            {

            }
            foreach (PackageRelationship rel in package.GetRelationships())
            {

            }

        }
    }

    /// <summary>
    /// One output unit: a tag followed by the text written after it, such as an opening Run plus
    /// its characters.
    /// </summary>
    class XamlDocumentNode
    {
        public XmlTag tag;
        public StringBuilder text;
        public XamlDocumentNode(XmlTag tag)
        {
            this.tag = tag;
            this.text = new StringBuilder();
        }
        public override string ToString()
        {
            // A node without a tag serializes as its text alone.
            if (this.tag == null) return text.ToString();
            return tag.ToString() + text.ToString();
        }
    }
    
    /// <summary>
    /// One style stack entry. TagName is what RemoveStyle matches to decide where to cut the stack,
    /// and Properties holds XAML attribute names and values.
    /// </summary>
    public class StyleState
    {
        public string TagName;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();
    }

    /// <summary>
    /// Serializes the whole conversion by concatenating the node strings in order, with no
    /// separators or indentation added.
    /// </summary>
    class XamlDocumentNodeCollection : Collection<XamlDocumentNode>
    {
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < this.Count; i++) sb.Append(this[i].ToString());
            return sb.ToString();
        }
    }

    #endregion // HtmlConverter stuff
}
