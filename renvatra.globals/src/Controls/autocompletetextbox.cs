/*
 * Offers inline completion in a text box. After each user edit it looks up the first source item
 * whose text starts with what was typed, fills in that item, and selects the appended tail so that
 * further typing overwrites it. A flag set before the text is replaced keeps that replacement from
 * starting another lookup. The next selection change then records whether the current selection is
 * such a suggestion.
 */
namespace RENVATRA.Controls {
	using System;
	using System.Collections;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	public class AutoCompleteTextBox : TextBox {
		public static readonly DependencyProperty AutoCompleteSourceProperty = DependencyProperty.Register("AutoCompleteSource", typeof(object), typeof(AutoCompleteTextBox), new FrameworkPropertyMetadata(null));

		private bool internalChange = false;
		private bool removeExtraCharacterOnBackspace = false;
		/// <summary>
		/// True while the current selection came from a suggestion; the backspace handling below
		/// depends on it.
		/// </summary>
		private bool isSelectionAutoSuggestion = true;

		public object AutoCompleteSource {
			get { return this.GetValue(AutoCompleteSourceProperty); }
			set { this.SetValue(AutoCompleteSourceProperty, value); }
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e) {
			// Backspace over a selected suggestion only deletes the selected tail, so this marks
			// that one more typed character should be dropped before the lookup.
			removeExtraCharacterOnBackspace = this.isSelectionAutoSuggestion && e.Key == Key.Back && this.SelectionLength > 0;

			base.OnPreviewKeyDown(e);
		}

		protected override void OnTextChanged(TextChangedEventArgs e) {
			if (this.internalChange) {
				return;
			}
			string currText = this.Text;
			if (this.removeExtraCharacterOnBackspace && currText.Length > 0) {
				// Example: the source holds "Apple" and the user typed "Ap", so the text became
				// "Apple" with "ple" selected. Backspace leaves "Ap", this trims it to "A", and
				// the lookup then fills in "Apple" with "pple" selected.
				currText = currText.Remove(currText.Length - 1, 1);
			}

			string suggestion = null;
			IEnumerable list = this.AutoCompleteSource as IEnumerable;
			if (list != null && currText.Length > 0) {
				string item;
				foreach (object value in list) {
					item = value.ToString();
					// Items are compared by their ToString text, case is ignored, and the first
					// match in source order wins.
					if (item.StartsWith(currText, StringComparison.InvariantCultureIgnoreCase)) {
						suggestion = item;
						break;
					}
				}
			}

			if (suggestion != null) {
				int currLength = currText.Length;
				int selectionLength = suggestion.Length - currLength;
				// Stays true until OnSelectionChanged clears it, so the text change raised by the
				// next line returns early at the top of this method.
				this.internalChange = true;
				this.Text = suggestion;
				this.Select(currLength, selectionLength);
			}

			base.OnTextChanged(e);
		}

		protected override void OnSelectionChanged(RoutedEventArgs e) {
			// Only a selection made right after a suggestion is filled in counts as a suggestion;
			// any later selection change resets it.
			this.isSelectionAutoSuggestion = this.internalChange;
			this.internalChange = false;
			base.OnSelectionChanged(e);
		}
	}
}
