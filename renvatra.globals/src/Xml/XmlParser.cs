using System;
using System.Collections.Generic;
using System.Text;

namespace RENVATRA.Xml
{
    public class XmlParser
    {
        //  Private data members.
        private static XmlTagFilterDelegate _NormalizeXmlTagFilter;

        /// <summary>
        /// Process-wide hook consulted by NormalizeXml when filterTags is true; a null value makes
        /// that call throw ArgumentNullException before any output is produced.
        /// </summary>
        public static XmlTagFilterDelegate NormalizeXmlTagFilter
        {
            get { return _NormalizeXmlTagFilter; }
            set { _NormalizeXmlTagFilter = value; }
        }

        private const string HtmlDescription =
            "Version:1.0\r\nStartHTML:aaaaaaaaaa\r\nEndHTML:bbbbbbbbbb" 
            + "\r\nStartFragment:cccccccccc\r\nEndFragment:dddddddddd" 
            + "\r\nStartSelection:cccccccccc\r\nEndSelection:dddddddddd" 
            + "\r\nSourceURL:about:blank\r\n";

        /// <summary>
        /// Shared by every NormalizeXml call together with the static processed builder, so
        /// concurrent or re-entrant normalization would corrupt each other's output.
        /// </summary>
        private static XmlTagCollection _openTagStack = new XmlTagCollection();

        private bool ignoreSingleQuotesInDoubleQuotes = true;

        //
        //  Constructor
        //
        private XmlParser() { } // private to enforce use of static or new()

        //
        //  Non-static method to parse xml into a List of XmlTags
        //
        private XmlTagCollection rootCollection;
        private Stack<XmlTag> openTagStack;
        /// <summary>
        /// Builds a fresh root collection and stack on each call, so one instance can be reused in
        /// sequence; null input yields an empty collection. With flattenTags every tag, opening or
        /// closing, lands in one flat list.
        /// </summary>
        public XmlTagCollection Parse(string xml, bool flattenTags)
        {
            rootCollection = new XmlTagCollection();
            openTagStack = new Stack<XmlTag>();

            // strip off cosmetic formatting that is not part of the actual text
            xml = RemoveCosmeticWhiteSpace(xml);

            // parse xml if data was provided
            if (xml != null)
            {
                char c;
                int tagLength;
                string tagString;
                XmlTag tag;
                int liTagEnd;

                StringBuilder text = new StringBuilder();

                // loop through each character in the xml, assembling a TextTag of
                // contiguous text and a tagTag of a single xml tag at a time
                for (int i = 0; i < xml.Length; i++)
                {
                    c = xml[i];

                    // if this is the start of an xml tag, get the contents of the tag
                    if (c.Equals(XmlTag.OpenChar))
                    {
                        // if any text has accumulated, clear and add it
                        if (text.Length > 0)
                        {
                            Add(new XmlTag(text.ToString(), TagGate.Text), flattenTags);
                            text = new StringBuilder();
                        }

                        // get the contents of the xml tag
                        liTagEnd = xml.IndexOf(XmlTag.CloseChar, i);
                        // An unterminated tag discards everything from here on, including any text
                        // accumulated after the last tag.
                        if (liTagEnd < 0)
                        {
                            i = xml.Length;
                            break;// xml corrupt
                        }
                        // Example: "<B>" starting at i=5 ends at 7, giving length 2, a substring
                        // of 3 chars, and i left on the '>' so the loop's i++ resumes after it.
                        tagLength = liTagEnd - i;
                        tagString = xml.Substring(i, tagLength + 1);
                        i += tagLength;

                        // create the corresponding xml tag
                        tag = XmlTag.Parse(tagString, ignoreSingleQuotesInDoubleQuotes);
                        Add(tag, flattenTags);

                    } // end if (tag)

                    else if (c.Equals('\r') || c.Equals('\n'))
                    // don't include CR or LF(but pass other char to string builder)
                    {
                    } // end if (cr or lf)

                    else
                    {
                        // if xml tag is not beginning, append the character
                        text.Append(c);
                    } // end else (not tag)

                } // end for each c in xml

                // add any text left at the end
                if (text.Length > 0)
                {
                    Add(new XmlTag(text.ToString(), TagGate.Text), flattenTags);
                }
            }

            return rootCollection;
        }

        //  Helper sub-method to abstract flat vs. nested tag collection.
        private void Add(XmlTag tag, bool flattenTags)
        {
            if (flattenTags)
            {
                AddFlat(tag);
            }
            else
            {
                Add(tag);
            }
        }

        // Add a tag and its component child tags and text to the root collection.
        //
        private void AddFlat(XmlTag tag)
        {
            rootCollection.Add(tag);
        }

        //  Add a tag and its component child tags and text to the correct
        //  collection in a nested hierarchy of tags and children.
        private void Add(XmlTag tag)
        {
            // if this is a closing tag, verify the opening tag is OK
            if (tag.Gate == TagGate.Close)
            {
                if (openTagStack.Count == 0)
                {
                    ParseError("XmlParser.Add: " + tag.ToString() + " encountered; but openTagStack is empty.");
                    return;
                }
                else if (!openTagStack.Peek().Name.Equals(tag.Name))
                {
                    ParseError("XmlParser.Add: " + tag.ToString() + " encountered; but <"
                        + openTagStack.Peek().Name + "> is the last open tag.");
                    return;
                }
                else
                {
                    openTagStack.Pop();
                    return;
                }
            }

            // find the current collection to which the tag belongs
            XmlTagCollection currentCollection = openTagStack.Count == 0 ? rootCollection : openTagStack.Peek().Children;

            // add the tag to its parent's children collection
            currentCollection.Add(tag);

            // push any opening tags onto the stack
            if (tag.Gate == TagGate.Open)
            {
                openTagStack.Push(tag);
            }
        }

        // Goofy little "log" method so that parser doesn't break.
        //
        private static void ParseError(string error)
        {
            AppUtilities.AppLog.WriteLine(error);
        }

        public static XmlTagCollection GetAllTags(string xml)
        {
            XmlParser xmlParser = new XmlParser();
            return xmlParser.Parse(xml, true);
        }

        public static XmlTagCollection GetAllTagsHierarchical(string xml)
        {
            XmlParser xmlParser = new XmlParser();
            return xmlParser.Parse(xml,false);
        }

        public static string NormalizeXml(string xml)
        {
            return NormalizeXml(xml, false);
        }

        /// <summary>
        /// Rebuilds the markup so every close tag matches the nearest open tag, drops
        /// paragraph-less bold tags and moves their effect inside the next lone paragraph, and
        /// drops text outside any open tag. Null xml throws.
        /// </summary>
        public static string NormalizeXml(string xml, bool filterTags)
        {
            if (filterTags && _NormalizeXmlTagFilter == null)
            {
                throw new ArgumentNullException("NormalizeXmlTagFilter");
            }

            _openTagStack.Clear();

            processed = new StringBuilder();

            char c;
            int tagLength;
            string tagString;
            XmlTag xtag;
            int portionEnd;
            int _pCount = 0;

            bool _pWasBold = false;

            //  Process each character, extracting tags as they occur.
            for (int i = 0; i < xml.Length; i++)
            {
                c = xml[i];
                switch (c)
                {
                    case '\0':
                    case '\r':
                    case '\n':
                        continue; // Control chars are ignored.

                    case XmlTag.OpenChar: // Tag char.
                        // Extract the tag from the string.
                        portionEnd = xml.IndexOf(XmlTag.CloseChar, i);
                        if (portionEnd < 0)
                        {
                            i = xml.Length;
                            continue;// no closing brace; ignore
                        }
                        tagLength = portionEnd - i;
                        tagString = xml.Substring(i, tagLength + 1);
                        i += tagLength;

                        // create the corresponding xml tag
                        xtag = XmlTag.Parse(tagString);

                        //  Apply any filters to opening tags.
                        if (xtag.Gate != TagGate.Close && filterTags)
                        {
                            switch (_NormalizeXmlTagFilter.Invoke(xtag))
                            {
                                case XmlFilterCommand.Remove:
                                    //  Don't preserve the tag or its contents.
                                    continue;

                                case XmlFilterCommand.RemoveAll:
                                    //  Don't preserve the tag or its contents.
                                    i++;
                                    tagString = string.Format("</{0}>", xtag.Name);
                                    portionEnd = xml.IndexOf(tagString, i, StringComparison.InvariantCultureIgnoreCase);
                                    if (portionEnd < 0)
                                    {
                                        i = xml.Length;
                                    }
                                    else
                                    {
                                        // Example: "</X>" (4 chars) found at 20 with i=10 gives
                                        // 13, so i lands on the final '>' of the close tag.
                                        tagLength = tagString.Length - 1 + portionEnd - i;
                                        tagString += xml.Substring(i, tagLength + 1);
                                        i += tagLength;
                                        continue;
                                    }
                                    break;
                            }
                        }

                        // Ignore internal STYLE blocks, as the whole XML section is wrapped in a DIV.
                        if (tagString.StartsWith("<STYLE", StringComparison.InvariantCultureIgnoreCase))
                        {
                            i++;
                            portionEnd = xml.IndexOf("</STYLE>", i, StringComparison.InvariantCultureIgnoreCase);
                            if (portionEnd < 0)
                            {
                                i = xml.Length;
                                continue;
                            }
                            // 7 is the length of "</STYLE>" minus one, so i ends on its '>'. The
                            // STYLE block is copied verbatim, even with no open tags.
                            tagLength = 7 + portionEnd - i;
                            tagString += xml.Substring(i, tagLength + 1);
                            i += tagLength;

                            processed.Append(tagString);
                            continue;
                        }

                        // element is a BOLD...
                        if (xtag.Name.Equals("B") && _pCount == 0)
                            //  We look at non-paragraph Bolds. Bold paragraphs
                            //  are a place for him to stash track names.

                        {
                            if (xtag.Gate == TagGate.Open)
                                _pWasBold = true;
                            else
                                _pWasBold = false;
                            continue;

                        }


                        // element is a </P> close tag
                        if (xtag.Gate == TagGate.Close && xtag.Name.Equals("P"))
                        {
                            // Closes the synthetic B before the P close so the nesting stays
                            // balanced.
                            if (_pCount == 1)
                                if (_pWasBold)
                                    NormalizeProcessTag(new XmlTag()
                                    {
                                        Name = "B",
                                        Original = "</B>",
                                        Gate = TagGate.Close,
                                        Attributes = new XmlAttributeCollection()
                                    });
                            _pCount--;
                        }

                        //  Write out the tag, if what is permitted.

                        
                        NormalizeProcessTag(xtag);

                        // element is a <P> open tag
                        if (xtag.Gate == TagGate.Open && xtag.Name.Equals("P"))
                        {
                            _pCount++;
                            // if this is ONLY element in paragraph, wrap result in bold
                            if (_pCount == 1 && _pWasBold)
                            {
                                NormalizeProcessTag(new XmlTag()
                                {
                                    Name = "B",
                                    Original = "<B>",
                                    Gate = TagGate.Open,
                                    Attributes = new XmlAttributeCollection()
                                });
                            }
                        }
                        continue;
                }

                //  It's an inner char, so we pass it along for output if
                //  there are open tags that we are searching for tag names
                //  at the moment.
                if (_openTagStack.Count > 0)
                {
                    processed.Append(c);
                }
            }
            return processed.ToString();
        }

        //  Support for processing each tag as the String is
        //  parsed into a normalized String.
        private static StringBuilder processed;
        public static void NormalizeProcessTag(XmlTag xtag)
        {
            // If this is an Open TagGate, it HAS to be processed. HTML's BR and IMG have no close
            // tag, so they are written but not kept open to be closed and reopened.
            if (xtag.Gate == TagGate.Open && xtag.Name != "BR" && xtag.Name != "IMG")
            {
                _openTagStack.Add(xtag);
            }
            // else this is a close tag.
            if (xtag.Gate == TagGate.Close)
            {
                bool isOpenTag = false;
                // are we currently processing this tagtype? Peek in the stack.
                for (int k = 0; k < _openTagStack.Count; k++)
                {
                    if (_openTagStack[k].Name.Equals(xtag.Name))
                    {
                        isOpenTag = true;
                        break;
                    }
                }

                if (!isOpenTag)
                    return; // Ignore close tags that are not paired with an open tag.

                // Close off each open tag from last to first
                // until reaching original tag.
                int i;
                // The matching entry always exists here, so the loop stops on it and leaves i
                // where the inner tags now sit for the reopen step after it.
                for (i = _openTagStack.Count - 1; i >= 0; i--)
                {
                    processed.Append(string.Format("</{0}>", _openTagStack[i].Name));
                    if (_openTagStack[i].Name.Equals(xtag.Name))
                    {
                        _openTagStack.RemoveAt(i);
                        break;
                    }
                }

                // Open each tag to bring parser back into valid state.
                if (!xtag.Name.Equals("HTML"))
                {
                    for (int j = i; j < _openTagStack.Count; j++)
                    {
                        processed.Append(_openTagStack[j].Original);
                    }
                }
                else
                {
                    while (_openTagStack.Count > i)
                    {
                        _openTagStack.RemoveAt(i);
                    }
                }
            }
            else
            {
                processed.Append(xtag.ToString());
            }
        }

        //  Support for adding and removing whitespace formatting.
        public static string AddCosmeticWhiteSpace(string xml)
        {
            // provide for missing content
            if (xml == null)
            {
                return null;
            }

            return ProcessCosmeticWhiteSpace(xml, true);
        }

        // Removes whitespace usually added for cosmetic reasons prior to saving.
        public static string RemoveCosmeticWhiteSpace(string xml)
        {
            // provide for missing content
            if (xml == null)
            {
                return null;
            }

            return ProcessCosmeticWhiteSpace(xml, false);
        }

        //  Helper method to process spacing.
        private static string ProcessCosmeticWhiteSpace(string xml, bool add)
        {
            //  create an empty string builder
            StringBuilder xmlBuilder = new StringBuilder();

            bool gotFirstChar = true;
            char c;
            int indentLevel = 0;
            int tagLength;
            string tagString;
            XmlTag tag;
            bool textNeedsNewLine = false;

            // loop through each character in the xml, NOT copying
            // any whitespace or cr/lf; just xml tags
            for (int i = 0; i < xml.Length; i++)
            {
                c = xml[i];

                switch (c)
                {
                    case '\0':
                    case '\n':
                    case '\r':
                        gotFirstChar = true;
                        continue;

                    case '<':
                        gotFirstChar = false;

                        // if this is the start of a "real" xml tag, get the contents of the tag
                        // get the contents of the xml tag
                        int tagEnd = xml.IndexOf('>', i);
                        if (tagEnd < 0)
                        {
                            i = xml.Length;
                            continue; // ignore unclosed xml tags
                        }
                        tagLength = tagEnd - i;
                        tagString = xml.Substring(i, tagLength + 1);
                        i += tagLength;

                        // create the corresponding xml tag
                        tag = XmlTag.Parse(tagString);
                        // Indentation is lowered before writing so a close tag lines up with its
                        // opener; the guard keeps unbalanced closes from going negative.
                        if (tag.Gate == TagGate.Close && indentLevel > 0)
                        {
                            indentLevel -= 3;
                        }

                        // add cr-lf and any necessary indentation before tag
                        if (add)
                        {
                            if (xmlBuilder.Length > 0)
                            {
                                xmlBuilder.Append("\r\n");
                            }
                            xmlBuilder.Append(' ', indentLevel);
                            textNeedsNewLine = true;
                        }

                        // add the xml tag
                        xmlBuilder.Append(tagString);

                        if (tag.Gate == TagGate.Open)
                        {
                            indentLevel += 3;
                        }
                        continue;

                    default:

                        // don't copy whitespace except within text
                        if (char.IsWhiteSpace(c))
                        {
                            if (gotFirstChar)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            gotFirstChar = false;
                            // Text following a tag in add mode starts on a new indented line.
                            if (textNeedsNewLine)
                            {
                                xmlBuilder.Append("\r\n");
                                xmlBuilder.Append(' ', indentLevel);
                                textNeedsNewLine = false;
                            }
                            break;
                        }
                        break;


                } // end swith
                // add the char for text if the char wasn't part of an xml tag
                xmlBuilder.Append(c);

            } // end for each c in xml

            // create or return the buffer
            return xmlBuilder.ToString();
        }

        /// <summary>
        /// True only when no visible text, no non-space escape code and no IMG or IMAGE tag is
        /// found; other tags alone do not count as content. Null xml throws.
        /// </summary>
        public static bool IsEmpty(string xml)
        {
            char c;
            string tagString;
            XmlTag tag;
            int portionEnd;
            int tagLength;
            int paragraphCount = 0;

            // loop through each character in the xml, looking for
            // anything that is not whitespace
            for (int i = 0; i < xml.Length; i++)
            {
                c = xml[i];

                switch (c)
                {
                    case '\0':
                    case '\n':
                    case '\r':
                        break;

                    case XmlTag.OpenChar:
                        //  Extract the tag from the string.
                        portionEnd = xml.IndexOf(XmlTag.CloseChar, i);
                        if (portionEnd < 0)
                        {
                            i = xml.Length;
                            break;// xml corrupt
                        }
                        tagLength = portionEnd - i;
                        tagString = xml.Substring(i, tagLength + 1);
                        i += tagLength;

                        // create the corresponding xml tag
                        tag = XmlTag.Parse(tagString);

                        //Special case if tag is an image;
                        if (tag.Name == "IMG" || tag.Name == "IMAGE")
                        {
                            return false;
                        }

                        // decrement the relative depth when there's a closing tag
                        if (tag.Gate == TagGate.Close && paragraphCount > 0)
                        {
                            paragraphCount--;
                        }

                        // increment the relative depth when there's an open tag
                        if (tag.Gate == TagGate.Open)
                        {
                            paragraphCount++;
                        }
                        break;

                    // treat HTML escape codes
                    case '&':
                        // An ampersand with no later semicolon ends the scan, so the remaining
                        // text is treated as empty.
                        int code = xml.IndexOf(';', i);
                        if (code < 0)
                        {
                            i = xml.Length;
                            break;// no terminator
                        }
                        tagLength = code - i;
                        tagString = xml.Substring(i, tagLength + 1);
                        i += tagLength;

                        c = HtmlParser.EscapeCodeToUnicode(tagString);
                        if (!Char.IsWhiteSpace(c))
                        {
                            return false;
                        }
                        break;

                    default:
                        // any text that is not whitespace means it's not empty
                        if (!Char.IsWhiteSpace(c))
                        {
                            return false;
                        }
                        break;
                }
            } // end for each c in xml

            // no non-whitespace was found
            return true;
        }

        public static string EscapeNonXmlText(string value)
        {
            // Ampersands must be escaped first, or the ampersands of &lt; and &gt; would be
            // escaped again.
            value = value.Replace("&", "&amp;");
            value = value.Replace("<", "&lt;");
            value = value.Replace(">", "&gt;");
            return value;
        }

        public static string UnescapeNonXmlText(string value)
        {
            value = value.Replace("&lt;", "<");
            value = value.Replace("&gt;", ">");
            // Ampersands are restored last so text like "&amp;lt;" comes back as "&lt;" rather
            // than "<".
            value = value.Replace("&amp;", "&");
            return value;
        }

        public static string PreSaveAttributeValue(string value)
        {
            //  escape the specved chars.
            value = value.Trim('"', ' ', '\r', '\n');
            value = EscapeNonXmlText(value);
            value = value.Replace("\"", "&quot;");
            value = value.Replace("\r", "");
            value = value.Replace("\n", "");
            return value;
        }

        public static string PreLoadAttributeValue(string value)
        {
            value = UnescapeNonXmlText(value);
            // Literal quotes are removed before &quot; is restored, so only escaped quotes survive
            // loading.
            value = value.Replace("\"", "");
            value = value.Replace("&quot;", "\"");
            return value;
        }
    }
}
