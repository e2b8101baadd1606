using System;
using System.Globalization;
using System.Text;

namespace RENVATRA
{
	/// <summary>
	/// Text helpers for searching, indexing and display.
	/// </summary>
	public static class StringUtilities
	{
		/// <summary>
		/// Prepares text for matching, indexing or plain-text output. removeTags drops the XML or
		/// HTML tags, a tag between two words parting them by one space; toLower lower-cases the
		/// text; toAscii replaces each character with its ASCII form (ToAscii), so accented letters
		/// and typographic quotes match their plain forms. Null gives "".
		/// </summary>
		public static string ProcessString(this string text, bool removeTags, bool toLower, bool toAscii)
		{
			if (string.IsNullOrEmpty(text))
				return "";

			var sb = new StringBuilder(text.Length);
			bool pendingSpace = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				// A '<' opens a tag only when a name, '/', '!' or '?' follows and a '>' closes it.
				if (removeTags && c == '<' && i + 1 < text.Length && text.IndexOf('>', i) > i
					&& (char.IsLetter(text[i + 1]) || text[i + 1] == '/' || text[i + 1] == '!' || text[i + 1] == '?'))
				{
					text.SkipXmlTagAt(ref i);
					i--;
					pendingSpace = true;
					continue;
				}
				if (pendingSpace && sb.Length > 0 && !char.IsWhiteSpace(sb[sb.Length - 1]) && char.IsLetterOrDigit(c))
					sb.Append(' ');
				pendingSpace = false;
				if (toAscii)
					sb.Append(toLower ? c.ToAsciiLower() : c.ToAscii());
				else
					sb.Append(toLower ? char.ToLower(c) : c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// The largest unit in which the size is at least one whole unit; sizes under 1 KB are in
		/// bytes.
		/// </summary>
		public static SizeInBytesUnits GetSizeInBytesUnits(long size)
		{
			long absolute = Math.Abs(size);
			if (absolute >= Units.GigabyteSize)
				return SizeInBytesUnits.Gigabytes;
			if (absolute >= Units.MegabyteSize)
				return SizeInBytesUnits.Megabytes;
			if (absolute >= Units.KilobyteSize)
				return SizeInBytesUnits.Kilobytes;
			return SizeInBytesUnits.Bytes;
		}

		public static string SizeInBytesToString(long size)
		{
			return SizeInBytesToString(size, GetSizeInBytesUnits(size), DisplayUnits.Abbreviation);
		}

		/// <summary>
		/// Writes the size in the given unit with at most one decimal place, followed by the unit
		/// as a word or an abbreviation; 1536 bytes in kilobytes is "1.5 KB".
		/// </summary>
		public static string SizeInBytesToString(long size, SizeInBytesUnits units, DisplayUnits displayUnits)
		{
			double value;
			string word, abbreviation;
			switch (units)
			{
				case SizeInBytesUnits.Kilobytes:
					value = (double)size / Units.KilobyteSize; word = "kilobytes"; abbreviation = "KB"; break;
				case SizeInBytesUnits.Megabytes:
					value = (double)size / Units.MegabyteSize; word = "megabytes"; abbreviation = "MB"; break;
				case SizeInBytesUnits.Gigabytes:
					value = (double)size / Units.GigabyteSize; word = "gigabytes"; abbreviation = "GB"; break;
				default:
					value = size; word = "bytes"; abbreviation = "bytes"; break;
			}

			string text = Math.Round(value, 1).ToString("0.#", CultureInfo.CurrentCulture);
			switch (displayUnits)
			{
				case DisplayUnits.Word:
					return text + " " + word;
				case DisplayUnits.Abbreviation:
					return text + " " + abbreviation;
				default:
					return text;
			}
		}

		/// <summary>
		/// A customer number is 8 digits long and all numbers.
		/// </summary>
		public static bool IsCustomerNumberValid(string customerNumber)
		{
			if (customerNumber == null || customerNumber.Length != 8)
				return false;
			foreach (char c in customerNumber)
			{
				if (c < '0' || c > '9')
					return false;
			}
			return true;
		}
	}
}
