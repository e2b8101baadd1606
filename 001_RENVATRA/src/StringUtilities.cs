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
		/// Prepares text for matching or for plain-text output. toAscii replaces each character
		/// with its ASCII form (ToAscii), removePunctuation drops every character that is no
		/// letter, digit, white space or apostrophe, and toLower lower-cases it. Null gives "".
		/// Search text (DataUtilities.GetIndexableText) keeps its punctuation, because quotes,
		/// parentheses, hyphens, colons and wildcards are search syntax.
		/// </summary>
		public static string ProcessString(this string text, bool toAscii, bool removePunctuation, bool toLower)
		{
			if (string.IsNullOrEmpty(text))
				return "";

			var sb = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				string s = toAscii ? (toLower ? c.ToAsciiLower() : c.ToAscii()) : (toLower ? char.ToLowerInvariant(c).ToString() : c.ToString());
				if (removePunctuation)
				{
					foreach (char d in s)
					{
						if (char.IsLetterOrDigit(d) || char.IsWhiteSpace(d) || d == '\'')
							sb.Append(d);
					}
				}
				else
				{
					sb.Append(s);
				}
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
