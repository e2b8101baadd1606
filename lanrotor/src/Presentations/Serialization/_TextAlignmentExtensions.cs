/*
 * Turns a WPF TextAlignment into a ready-made XML algn attribute string for serialized
 * presentation text.
 */
using System.Windows;
namespace LANROTOR.Presentations.Serialization {
	static class _TextAlignmentExtensions {
		public static string ToAttribute(this TextAlignment alignment) {
			switch(alignment) {
			case TextAlignment.Center:return "algn=\"ctr\"";
			case TextAlignment.Right:return "algn=\"r\"";
			case TextAlignment.Justify:return "algn=\"just\"";
			// Left, and any value not matched above, falls back to "l".
			case TextAlignment.Left:
			default:return "algn=\"l\"";
			}
		}
	}
}
