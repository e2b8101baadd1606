/*
 * Extension helpers: Try wrappers that turn exceptions into a false result, array search,
 * date-only comparison, exception-chain walking, English cardinal and ordinal wording for 1 to
 * 999, byte-size formatting, a service lookup shortcut, and word scanning for indexing. The word
 * scanners FindWordInXaml, ParseNextIndexableWord and SplitWords share one loop shape. Letters,
 * digits and in-word apostrophes build a word, '<' jumps past an XML tag through SkipXmlTagAt, and
 * '#' jumps past a #name# through SkipVariableNameAt. ToOrdinal builds on ToNumeral, and
 * ParseNextIndexableWord relies on ToAsciiLower and ToAscii to fold case and accents.
 * GetSQLTypeName maps a CLR type name to a SQL Server column type.
 */
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using RENVATRA;

namespace System
{
	public static class _SystemExtensions
	{
        /// <summary>
        /// Runs the action and reports whether it succeeded; any exception is caught and discarded,
        /// so callers learn only that it failed and not why.
        /// </summary>
        public static bool Try(this Action action)
        {
            try
            {
                action.Invoke();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool Try<T>(this Action<T> action, T arg)
        {
            try
            {
                action.Invoke(arg);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool Try<T1,T2>(this Action<T1,T2> action, T1 arg1, T2 arg2)
        {
            try
            {
                action.Invoke(arg1,arg2);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the index of the first element equal to item under the given comparison, or -1.
        /// A null element throws, because Equals is called on the element, while a null item simply
        /// never matches.
        /// </summary>
        public static int IndexOf(this string[] array, string item, StringComparison comparison)
        {
            for (int i=0; i<array.Length; i++)
            {
                if (array[i].Equals(item, comparison))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Compares each boxed element with object.Equals, so value types match by value; for
        /// example, an int array {3, 5} searched for 5 gives 1. A null element throws.
        /// </summary>
        public static int IndexOf(this Array array, object item)
        {
            for (int i=0; i<array.Length; i++)
            {
                if (array.GetValue(i).Equals(item))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// True when the year, month and day all match, ignoring time of day and DateTimeKind, so
        /// 9:00 and 23:59 on the same day compare equal.
        /// </summary>
        public static bool DateEquals(this DateTime one, DateTime another)
        {
            if (one.Year.Equals(another.Year))
            if (one.Month.Equals(another.Month))
            if (one.Day.Equals(another.Day))
                return true;

            return false;
        }

        /// <summary>
        /// Recurses to the innermost exception first, so its frames form the base collection and
        /// each outer exception's frames are added after it on the way back out. An exception with
        /// no inner exception yields only its own frames.
        /// </summary>
        public static TracedMethodCollection GetCallStack(this Exception ex)
        {
            Exception inner = ex.InnerException;
            TracedMethodCollection theseFrames = new TracedMethodCollection(ex);

            if (inner == null)
            {
                return theseFrames;
            }
            else
            {
                TracedMethodCollection allFrames = GetCallStack(inner);
                allFrames.Add(theseFrames);
                return allFrames;
            }
        }

        /// <summary>
        /// Follows the InnerException chain to its end. A null input gives null, and an exception
        /// without an inner exception returns itself.
        /// </summary>
        public static Exception GetInnermostException(this Exception ex)
        {
            if (ex == null) return null;
            Exception inner = ex.InnerException;
            if (inner == null) return ex;
            return inner.GetInnermostException();
        }

        /// <summary>
        /// The function's return value is thrown away and only whether it threw is reported, so
        /// these overloads suit calls whose result is not needed.
        /// </summary>
        public static bool Try<TResult>(this Func<TResult> action)
        {
            try
            {
                action.Invoke();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool Try<T,TResult>(this Func<T,TResult> action, T arg)
        {
            try
            {
                action.Invoke(arg);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool Try<T1,T2,TResult>(this Func<T1,T2,TResult> action, T1 arg1, T2 arg2)
        {
            try
            {
                action.Invoke(arg1,arg2);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Formats a byte count by letting StringUtilities pick the unit that fits the value, and
        /// shows that unit in abbreviated form.
        /// </summary>
        public static string SizeInBytesToString(this int size)
        {
            return StringUtilities.SizeInBytesToString(size, StringUtilities.GetSizeInBytesUnits(size), DisplayUnits.Abbreviation);
        }

        /// <summary>
        /// Converts a numeral, into textual representation like one gets when printing a check.
        /// </summary>
        public static string ToNumeral(this int value)
        {
            // Only 1 to 999 are spelled out; zero, negatives and values of 1000 or more fall back
            // to plain digits, so 1000 gives "1000".
            if (value <= 0 || value > 999) return value.ToString();

            StringBuilder text = new StringBuilder();
            string spacer = "";

            // Splits the value into hundreds, tens and ones digits, so 342 gives 3, 4 and 2. The
            // hundreds digit is spelled by a recursive call, which takes the one-digit path.
            int hdigit = ((value % 1000)/100);
            int tdigit = ((value % 100) / 10);
            int odigit = ((value % 10));

            if (hdigit > 0)
            {
                text.Append(hdigit.ToNumeral());
                text.Append(" hundred");
                // The spacer starts empty, so a number without hundreds has no leading space.
                // After the hundreds it is a space, and after a tens word it becomes a hyphen, so
                // 342 gives "three hundred forty-two".
                spacer = " ";
            }

            if (tdigit > 0)
            {
                text.Append(spacer);
                switch (tdigit)
                {
                    case 9: text.Append("ninety"); break;
                    case 8: text.Append("eighty"); break;
                    case 7: text.Append("seventy"); break;
                    case 6: text.Append("sixty"); break;
                    case 5: text.Append("fifty"); break;
                    case 4: text.Append("forty"); break;
                    case 3: text.Append("thirty"); break;
                    case 2: text.Append("twenty"); break;
                    // Ten to nineteen have words of their own, so the ones digit is used up here
                    // and the method returns early; 215 gives "two hundred fifteen".
                    case 1:
                        switch(odigit)
                        {
                            case 9: text.Append("nineteen"); break;
                            case 8: text.Append("eighteen"); break;
                            case 7: text.Append("seventeen"); break;
                            case 6: text.Append("sixteen"); break;
                            case 5: text.Append("fifteen"); break;
                            case 4: text.Append("fourteen"); break;
                            case 3: text.Append("thirteen"); break;
                            case 2: text.Append("twelve"); break;
                            case 1: text.Append("eleven"); break;
                            case 0: text.Append("ten"); break;
                        }

                        // For numbers 10 to 19, we can return here!
                        return text.ToString();
                }
                spacer = "-";
            }

            // A zero ones digit adds nothing, so 300 stays "three hundred" and 40 stays "forty".
            if (odigit > 0)
            {
                text.Append(spacer);
                switch (odigit)
                {
                    case 9: text.Append("nine"); break;
                    case 8: text.Append("eight"); break;
                    case 7: text.Append("seven"); break;
                    case 6: text.Append("six"); break;
                    case 5: text.Append("five"); break;
                    case 4: text.Append("four"); break;
                    case 3: text.Append("three"); break;
                    case 2: text.Append("two"); break;
                    case 1: text.Append("one"); break;
                }
            }

            return text.ToString();
        }

        /// <summary>
        /// Converts a numeral, into ordinal representation, eg. 1 to "first", 2 to "second", etc.
        /// </summary>
        public static string ToOrdinal(this int value)
        {
            // The range is the same as in ToNumeral; outside it the digits come back with no
            // ordinal suffix.
            if (value <= 0 || value > 999) return value.ToString();
            // 111 is answered directly and does not go through the suffix rules below.
            if (value == 111) return "one hundred eleventh";

            string ordinalized;
            string rawOrdinalized = ToNumeral(value);
            char[] text = rawOrdinalized.ToCharArray();

            // The suffix depends on the last letter of the cardinal wording. A final y becomes
            // ieth (twenty gives twentieth), a final t takes h (eight gives eighth), and anything
            // else takes th (seven gives seventh, one hundred gives one hundredth).
            if (text[text.Length-1].Equals('y'))
            {
                text[text.Length-1] = 'i';
                ordinalized = new string(text) + "eth";
            }
            else if (text[text.Length - 1].Equals('t'))
            {
                ordinalized = new string(text) + "h";
            }
            else
            {
                ordinalized = new string(text) + "th";
            }

            // The plain th rule produces irregular forms that these replacements correct; 42
            // becomes forty-twoth and then forty-second, and 12 becomes twelveth and then twelfth.
            ordinalized = ordinalized.Replace("oneth", "first");
            ordinalized = ordinalized.Replace("twoth", "second");
            ordinalized = ordinalized.Replace("threeth", "third");
            ordinalized = ordinalized.Replace("fiveth", "fifth");
            ordinalized = ordinalized.Replace("nineth", "ninth");
            ordinalized = ordinalized.Replace("twelveth", "twelfth");

            return ordinalized;
        }

        public static string SizeInBytesToString(this long size)
        {
            return StringUtilities.SizeInBytesToString(size, StringUtilities.GetSizeInBytesUnits(size), DisplayUnits.Abbreviation);
        }

		/// <summary>
		/// Because of the as cast, a missing service and a service of another type both give null.
		/// </summary>
		public static T GetService<T>(this IServiceProvider isp) 
			where T : class
		{
			return (isp.GetService(typeof(T)) as T);
		}

        /// <summary>
        /// True only for a straight or curly single quote with a letter right after it, as in
        /// don't. An index at the last character or outside the string gives false.
        /// </summary>
        public static bool IsApostrophe(this string text, int i)
        {
            if (i<0 || i >= text.Length-1) return false;

            char ch = text[i];
            return (ch.Equals('\'') || ch.Equals('’')) && char.IsLetter(text[i+1]);
        }

        /// <summary>
        /// Rejects null, empty, the single letter t, a fixed set of lowercase stop words, and any
        /// word that starts and ends with #, which includes a lone #. The comparison is
        /// case-sensitive, so "The" passes.
        /// </summary>
        public static bool IsIndexableWord(this string word)
        {
            if (word == null) return false;
            if (word.Length == 0) return false;

            if
            (
                word.Equals("the") ||
                word.Equals("a") ||
                word.Equals("an") ||
                word.Equals("and") ||
                word.Equals("or") ||
                word.Equals("not") ||
                word.Equals("of") ||
                word.Equals("to") ||
                (word.StartsWith("#") && word.EndsWith("#")) ||
                word.Equals("t")
            ) return false;

            return true;
        }

        /// <summary>
        /// char.IsNumber accepts any Unicode numeric character, not just 0 to 9. Signs, decimal
        /// points and spaces make the result false, and null and empty are false too.
        /// </summary>
        public static bool IsNumber(this string value)
        {
            if (value == null) return false;
            if (value.Length == 0) return false;
            for (int i=0; i<value.Length; i++)
            {
                if (!char.IsNumber(value, i)) return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the xml tag at the specified index.
        /// </summary>
        /// <returns>Returns the xml tag at the specified index, including the lt and gt symbols</returns>
        public static string GetXmlTagAt(this string xml, int i)
        {
            // This reads the tag at the specified index
            int endtag = xml.IndexOf('>', i) + 1;
            // IndexOf returns -1 when no '>' follows i, which makes endtag 0.
            if (endtag <= 0) throw new ArgumentException("XML is badly formed", "xml");
            // The length includes the '>'; in "a<b>c" with i = 1, the '>' is at 3, endtag is 4 and
            // the result is "<b>". The character at i is not checked to be '<'.
            int length = endtag-i;
            return xml.Substring(i, length);
        }

        public static void SkipXmlTagAt(this string xml, ref int i)
        {
            // This reads the tag at the specified index and skips past it
            int endtag = xml.IndexOf('>', i) + 1;
            if (endtag <= 0) throw new ArgumentException("XML is badly formed", "xml");
            // i ends just after the '>', which is where the caller's scan resumes.
            i = endtag;
        }

        public static void SkipVariableNameAt(this string text, ref int i)
        {
            // Looks for the closing '#' after the opening one at i, and end is the index just past
            // it; "#name# x" scanned from 0 finds the closing '#' at 5 and moves i to 6.
            int end = text.IndexOf('#', i+1) + 1;
            if (end <= 0) // The variable name is not terminated, thus we read to end-of-string
            {
                // With no closing '#', only the '#' itself is skipped and the text after it is
                // scanned as ordinary words.
                end = i+1;
            }
            else if (text.Substring(i,end-i).IndexOf(' ') >= 0) // The variable name contains a space, thus the variable name is not terminated
            {
                // A space between the two '#' signs means they do not enclose one name, so again
                // only the opening '#' is skipped; "# a #" moves i by one.
                end = i+1;
            }
            i = end;
        }

        public static bool FindWordInXaml(this string text, int wordIndex, out string word, out int lineNumber)
        {
            // Scans from the start of the text.
            int temp = 0;
            return FindWordInXaml(text, ref temp, wordIndex, out word, out lineNumber);
        }

        public static bool FindWordInXaml(this string text, ref int characterIndex, int wordIndex, out string word, out int lineNumber)
        {
            if (text == null) throw new ArgumentNullException("text");

            word = null;
            lineNumber = 0;
            StringBuilder sb = new StringBuilder();
            char ch; // current character
            // wordIndex is zero-based: the counter starts at -1 and rises as each word is
            // completed, so a wordIndex of 0 returns the first word.
            int wordsFoundSoFar = -1;
            if (wordIndex < 0) return false;
            int length = text.Length;

            // The loop runs one step past the end and reads a null character there, so a word that
            // ends the text is still closed off and counted.
            while (characterIndex <= length)
            {
                ch = (characterIndex == text.Length) ? '\0' : text[characterIndex];

                if (char.IsLetterOrDigit(ch) || text.IsApostrophe(characterIndex))
                {
                    // We always ignore "-'s"
                    sb.Append(ch);
                    characterIndex++;
                }
                else
                {
                    // We found a non-letter = a delimiter between two words

                    // If we found XML, read until the end of the tag
                    if (ch.Equals('<'))
                    {
                        // Text inside a tag is not scanned for words or line breaks, and a '<'
                        // with no later '>' throws ArgumentException.
                        text.SkipXmlTagAt(ref characterIndex);
                    }
                    else if (ch.Equals('#'))
                    {
                        text.SkipVariableNameAt(ref characterIndex);
                    }
                    else
                    {
                        characterIndex++;
                    }

                    // A delimiter completes a word only when letters were collected, so runs of
                    // delimiters or tags do not count as words.
                    if (sb.Length > 0)
                    {
                        wordsFoundSoFar++;
                        if (wordsFoundSoFar.Equals(wordIndex)) // Found a word, process and return it
                        {
                            // characterIndex is left just past the delimiter that ended the word,
                            // so the ref overload can resume from there. A new call counts words
                            // and lines again from zero at that point.
                            word = StringUtilities.ProcessString(sb.ToString(), true, false, true);
                            return true;
                        }
                    }

                    // Only newlines read as delimiters advance lineNumber. The newline right after
                    // the found word is not counted, and newlines inside skipped tags never are.
                    if (ch.Equals('\n'))
                    {
                        // Elements are separated by smoe kind of wrapping or line break
                        lineNumber++;
                    }

                    // Completely reset the string: creating a new string is faster than calling Length=0
                    sb = new StringBuilder();
                }
            }

            // Reached when the text has fewer than wordIndex + 1 words, and word stays null.
            return false;
        }

        /// <summary>
        /// Collects every word that ParseNextIndexableWord yields, in order; the IsIndexableWord
        /// stop-word filter is not applied here.
        /// </summary>
        public static IList<string> SplitWords(this string text)
        {
            if (text == null) throw new ArgumentNullException("text");

            IList<string> words = new List<string>();

            string word;
            int i = 0;

            while (text.ParseNextIndexableWord(ref i, out word))
            {
                words.Add(word);
            }

            return words;
        }

        public static bool ParseNextIndexableWord(this string text, ref int i, out string word)
        {
            // This method is slightly different from FindWordInXaml because it removes
            // apostrophes and accented characters.

            if (text == null) throw new ArgumentNullException("text");
            // i is the resume position and is advanced past each word's delimiter, so repeated
            // calls with the same variable walk the text one word at a time.
            if (i < 0) throw new ArgumentOutOfRangeException("i");

            StringBuilder sb = new StringBuilder();
            word = null;
            char ch; // current character
            int length = text.Length;

            while (i <= length)
            {
                ch = (i == text.Length) ? '\0' : text[i];

                if (char.IsLetterOrDigit(ch) || text.IsApostrophe(i))
                {
                    // We always ignore "-'s"
                    sb.Append(ch.ToAsciiLower());
                    // Each character is lowercased and folded to ASCII, which can add more than
                    // one letter; "Straße" becomes "strasze", and a curly apostrophe becomes a
                    // straight one.
                    i++;
                }
                else
                {
                    // We found a non-letter = a delimiter between two words

                    // If we found XML, read until the end of the tag
                    if (ch.Equals('<'))
                    {
                        text.SkipXmlTagAt(ref i);
                    }
                    else if (ch.Equals('#'))
                    {
                        text.SkipVariableNameAt(ref i);
                    }
                    else
                    {
                        i++;
                    }

                    // An empty buffer means two delimiters in a row, so the loop keeps going and
                    // does not return an empty word.
                    word = sb.ToString();

                    if (!string.IsNullOrEmpty(word))
                    {
                        return true;
                    }
                }
            }

            // Reached once i passes the end. word is then empty, or null if i started past the
            // end.
            return false;
        }

        /// <summary>
        /// <para>Converts a letter from Unicode to ASCII as much as possible.</para>
        /// <para>For example, as Vietnamese characters are impossible in ASCII,
        /// but the letter 'ê' can be replaced with 'e'. Another example would be
        /// comma-quotation ‘ to replace with ' and accented characters to remove
        /// their accents.</para>
        /// </summary>
        public static string ToAscii(this char c)
        {
            // Reference: http://msdn.microsoft.com/en-us/library/windows/desktop/dd317756(v=vs.85).aspx

            switch (c)
            {
                case 'À':
                case 'Á':
                case 'Â':
                case 'Ã':
                case 'Ä':
                case 'Å':
                    return "A";
                // Ligatures expand to two letters, which is why the result is a string and not a
                // char.
                case 'Æ':
                    return "AE";
                case 'Ç':
                    return "C";
                case 'È':
                case 'É':
                case 'Ê':
                case 'Ë':
                    return "E";
                case 'Ì':
                case 'Í':
                case 'Î':
                case 'Ï':
                    return "I";
                // Inverted punctuation maps to the upright mark.
                case '¡':
                    return "!";
                case '¿':
                    return "?";
                case 'Ñ':
                    return "N";
                case 'Ò':
                case 'Ó':
                case 'Ô':
                case 'Õ':
                case 'Ö':
                case 'Ø':
                    return "O";
                case 'Ù':
                case 'Ú':
                case 'Û':
                case 'Ü':
                    return "U";
                case 'Ý':
                    return "Y";

                // lowercase

                case 'ß':
                    // 'ß' also expands to two letters.
                    return "sz";
                case 'à':
                case 'á':
                case 'â':
                case 'ã':
                case 'ä':
                case 'å':
                    return "a";
                case 'æ':
                    return "ae";
                case 'ç':
                    return "c";
                case 'è':
                case 'é':
                case 'ê':
                case 'ë':
                    return "e";
                case 'ì':
                case 'í':
                case 'î':
                case 'ï':
                    return "i";
                case 'ñ':
                    return "n";
                case 'ò':
                case 'ó':
                case 'ô':
                case 'õ':
                case 'ö':
                case 'ø':
                    return "o";
                case 'ù':
                case 'ú':
                case 'û':
                case 'ü':
                    return "u";
                case 'ý':
                case 'ÿ':
                    return "y";

                // quotations

                case '“':
                // Curly double and single quotes become straight ones, so a ’ inside a word
                // reaches the index as '.
                case '”':
                    return "\"";
                case '‘':
                case '’':
                    return "'";

                // dashes

                case '–':
                case '—':
                    return "-";
            }

            // Any character not listed above is returned unchanged as a one-character string.
            return new string(new char[]{c});
        }

        public static string ToAsciiLower(this char c)
        {
            // Lowercasing uses the current culture and happens first, so upper-case accented
            // letters also reach the lower-case branches; 'Ü' becomes 'ü' and then "u".
            return char.ToLower(c).ToAscii();
        }

        public static string GetSQLTypeName(this Type type, int length)
        {
            // This overload includes the identity clause for Autonumber.
            return GetSQLTypeName(type, length, true);
        }

        public static string GetSQLTypeName(this Type type, int length, bool includeIdentity)
        {
            // Matching is by the type's simple name, so any type named Autonumber, in whatever
            // namespace, maps here. An unlisted type gives an empty string.
            switch (type.Name)
            {
                case "Array":
                case "Byte[]":
                    // Lengths 1 to 7999 give a sized column, so 500 gives VARBINARY(500); zero,
                    // negative lengths and lengths of 8000 or more give VARBINARY(MAX).
                    if (length > 0 && length < 8000) return "VARBINARY(" + length + ")";
                    else return "VARBINARY(MAX)";

                case "Autonumber":
                    return (includeIdentity) ? "INT IDENTITY(1,1)" : "INT";

                case "Byte":
                    return "TINYINT";

                case "Boolean":
                    return "BIT";

                case "Char": // SQL doesn't have a 16-bit unsigned integer.
                    return "SMALLINT";
 
                case "DateTime":
                    return "DATETIME";

                case "Decimal":
                    return "DOUBLE PRECISION"; // SQL Server stores decimal values too inaccurately. Prefer to store as double
                    
                case "Double":
                    return "DOUBLE PRECISION";

                case "Guid":
                    return "UNIQUEIDENTIFIER";

                case "Int16":
                    return "SMALLINT";

                case "Int32":
                    return "INT";

                case "Int64":
                    return "BIGINT";

                case "SByte":
                    return "SMALLINT"; // SQL Server does not have an 8-bit signed integer, and TINYINT is unsigned.

                case "Single":
                    return "FLOAT";

                case "String":
                    // Lengths 1 to 3999 give NVARCHAR(n); zero, negative lengths and lengths of
                    // 4000 or more give NVARCHAR(MAX).
                    if (length > 0 && length < 4000) return "NVARCHAR(" + length.ToString() + ")";
                    else return "NVARCHAR(MAX)";

                case "UInt16":
                    return "SMALLINT"; // SQL doesn't have a 16-bit unsigned integer.
                    
                case "UInt32":
                    return "INT";

                case "UInt64":
                    return "BIGINT"; // SQL doesn't have a 64-bit unsigned integer.
            }

            return "";
        }
	}
}
