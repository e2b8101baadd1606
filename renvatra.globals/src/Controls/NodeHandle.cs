/*
 * Check box whose default style key is its own type, so a style keyed to NodeHandle applies.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENVATRA.Controls {
	public class NodeHandle : CheckBox {
		static NodeHandle() {
			DefaultStyleKeyProperty.OverrideMetadata(typeof(NodeHandle), new FrameworkPropertyMetadata(typeof(NodeHandle)));
		}
	}
}
