using System;
using System.Text;

namespace RENVATRA.Xml
{
    /// <summary>
    /// Provides helper methods for the IXmlWriter instance.
    /// </summary>
    public static class _IXmlWriterExtensions
    {
        /// <summary>
        /// Appends an XML fragment to the XML writer. If a tag does not close,
        /// you must process that separately which stinks.
        /// </summary>
        public static bool AppendXml(this IXmlWriter writer, string xml)
        {
            XmlTag tag;

            // Scan the XML character-by-character.
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < xml.Length; i++)
            {
                char ch = xml[i];
                switch (ch)
                {
                    // Null, newline and carriage return are dropped from text, so line breaks
                    // never reach the writer.
                    case '\0':
                    case '\n':
                    case '\r':
                        break;

                    case '<':
                        // Save text chunk.
                        if (text.Length > 0 && !writer.AppendText(text.ToString()))
                            return false;

                        // Insert tag.
                        int end = xml.IndexOf('>', i);
                        // A '<' with no later '>' stops the whole append; text already passed to
                        // the writer stays written.
                        if (end < 0)
                        {
                            AppUtilities.AppLog.WriteLine("IXmlWriter.AppendXml: '>' not found.");
                            return false;
                        }
                        int length = end - i;
                        string tagString = xml.Substring(i, length + 1);
                        // Move i onto the '>' so the loop's increment lands on the first character
                        // after the tag; for a tag at 5 ending at 9, length is 4 and i becomes 9.
                        i += length; // +1 added by for-loop

                        // Parse element tag string and append it with its attributes.
                        tag = XmlTag.Parse(tagString);
                        // The writer gets a clone, so changes it makes do not affect the tag later
                        // used to find the close tag.
                        TranslateTagAction action = writer.AppendTag(tag.Clone());
                        if (action == TranslateTagAction.Fail)
                            return false;
                        if (action == TranslateTagAction.SkipTagAndContent)
                            SkipTagAndContent(tag, xml, ref i);

                        // Next text chunk.
                        text = new StringBuilder();
                        break;

                    default:
                        text.Append(ch);
                        break;
                }
            }

            // Append last text chunk.
            if (text.Length > 0 && !writer.AppendText(text.ToString()))
                return false;

            return true;
        }

        /// <summary>
        /// This attempts to locate the close tag (starting at the current index) for the
        /// given tag, and then moves to the end of that tag.
        /// </summary>
        private static bool SkipTagAndContent(XmlTag tag, string xml, ref int i)
        {
            if (tag.Gate != TagGate.Open)
                return true;

            // The open tag is turned into its close form in place, with attributes dropped so the
            // text matches a plain close tag.
            tag.Gate = TagGate.Close;
            tag.Attributes.Clear();
            
            string tagString = tag.ToString();

            // Only the first matching close tag is found, so a nested element of the same name
            // ends the skip early.
            int index = xml.IndexOf(tagString, i);
            // A match at index 0 counts as not found; this cannot occur in practice because the
            // open tag precedes i.
            if (index > 0)
            {
                i = index + tagString.Length - 1; // -1 because the for-loop adds one each time too
                return true;
            }
            else
            {
                AppUtilities.AppLog.WriteLine("XmlTranslatorBase.SkipTagAndContent: '" + tagString + "' not found.");
                return false;
            }
        }
    }
}
