/*
 * Formats a color as six uppercase hex digits, red then green then blue, ignoring alpha; R=10,
 * G=200, B=3 gives "0AC803".
 */
using System.Text;

namespace System.Windows.Media {
	public static class _SystemWindowsMediaExtensions {
		/// <summary>
		/// E.g. "AA00FF".
		/// </summary>
		public static string ToRRGGBB(this Color color) {
			StringBuilder sb = new StringBuilder();
			sb.Append(color.R.ToString("X2"));
			sb.Append(color.G.ToString("X2"));
			sb.Append(color.B.ToString("X2"));
			return sb.ToString();
		}
	}
}
