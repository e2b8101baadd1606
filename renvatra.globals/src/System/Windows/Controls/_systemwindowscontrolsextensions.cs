/*
 * Adds helpers to WPF controls. One pair moves a panel child to the top or bottom of the z-order
 * and shifts the other children to close the gap. Another pair replaces a text box's text without
 * leaving an undo step.
 */
namespace System.Windows.Controls {
	using Windows;
	using Windows.Controls.Primitives;

	public static class _SystemWindowsControlsExtensions {
		public static void BringToFront(this Panel panel, UIElement element) {
			UpdateZOrder(panel, element, true);
		}

		public static void SendToBack(this Panel panel, UIElement element) {
			UpdateZOrder(panel, element, false);
		}

    public static void ClearUndoHistory(this TextBoxBase textBox) {
      // Setting the limit to 0 discards the stored undo steps; -1 then restores an unlimited
      // history.
      textBox.UndoLimit = 0;
      textBox.UndoLimit = -1;
    }

    public static void SetText(this TextBox textBox, string text) {
      textBox.Text = text;
      textBox.ClearUndoHistory();
    }

		private static void UpdateZOrder(Panel panel, UIElement element, bool bringToFront) {
			if (element == null) {
				throw new ArgumentNullException("element");
			}

			if (!panel.Children.Contains(element)) {
				throw new ArgumentException
					("Must be a child element of the Canvas.", "element");
			}

			// Bringing to front uses the count of non-collapsed children minus one as the top
			// index.
			int minMaxZIndex = -1;
			if (bringToFront) {
				foreach (UIElement child in panel.Children) {
					if (child.Visibility != Visibility.Collapsed) {
						minMaxZIndex++;
					}
				}
			} else {
				minMaxZIndex = 0; // bring to back!
			}

			// Example: three visible children sit at z 0, 1 and 2, and the one at 0 is brought to
			// front. It gets 2, and the other two move down one, to 0 and 1. Sending to back
			// instead shifts the lower children up by one.
			int adjust = minMaxZIndex == 0 ? 1 : -1;

			int currentIndex = Panel.GetZIndex(element);

			int testIndex;
			foreach (UIElement child in panel.Children) {
				if (child == element) {
					Panel.SetZIndex(element, minMaxZIndex);
				} else {
					testIndex = Panel.GetZIndex(child);
					if (bringToFront && currentIndex < testIndex ||
						!bringToFront && testIndex < currentIndex) {
						Panel.SetZIndex(child, testIndex + adjust);
					}
				}
			}
		}
	}
}
