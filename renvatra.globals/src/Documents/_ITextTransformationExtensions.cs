/*
 * Wraps a string in a transformation's prefix and suffix, with < and > in those two turned into
 * HTML entities. The value itself is upper- or lower-cased as configured and not escaped; a null
 * transformation or value yields "".
 */
using System.Text;
using RENVATRA;

namespace RENVATRA.Documents {
	public static class _ITextTransformationExtensions {
		public static string ApplyTextTransformations(this ITextTransformation transformation, string value) {
			if (transformation == null || value == null)
				return "";
			StringBuilder sb = new StringBuilder();

			sb.Append(EscapeCodes(transformation.Prefix));
			if (transformation.LetterCase == LetterCase.Upper)
				sb.Append(value.ToUpper());
			else if (transformation.LetterCase == LetterCase.Lower)
				sb.Append(value.ToLower());
			else
				sb.Append(value);
			sb.Append(EscapeCodes(transformation.Suffix));

			return sb.ToString();
		}
		private static string EscapeCodes(string x) {
			return x.Replace("<", "&lt;").Replace(">", "&gt;");
		}
	}
}
