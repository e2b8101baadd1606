/*
 * Lets the user edit a BibleText one verse at a time. The verse is chosen by typing a reference or
 * by the Next and Previous buttons, and SetPericope records it in currentVerse. ShowPericope then
 * loads the verse's markup, with its pre-context and post-context, into three text boxes. Any edit
 * to the verse box re-renders the preview through the shared translator. Save and _ApplyEdits
 * write the three boxes back for currentVerse, but only once DisplayValue has set bibleText and
 * the verse is within FIRST_VERSE..LAST_VERSE.
 */
using RENVATRA;
using RENVATRA.Documents;
using RENVATRA.Xml;
using LANROTOR.Data;
using LANROTOR.Data.BibleML;
using System;
using System.Windows.Controls;

namespace LANROTOR.Controls.Editors
{
	/// <summary>
	/// Interaction logic for BibleTextEditor.xaml
	/// </summary>
	public partial class BibleTextEditor : EditorBase
	{
		/// <summary>
		/// Gets or sets the bible text to edit.
		/// </summary>
		public BibleText BibleText { get { return (BibleText)Value; } set { Value = value; } }

		/// <summary>
		/// Shared by the preview; the two checkboxes change its settings in place.
		/// </summary>
		BmlToXamlTranslator translator;

		/// <summary>
		/// The first verse that can be edited.
		/// </summary>
		public const int FIRST_VERSE = 1001001;

		/// <summary>
		/// The last verse that can be edited.
		/// </summary>
		public const int LAST_VERSE = 66022021;

		/// <summary>
		/// Initializes a new instance of the <see cref="BibleTextEditor"/> class.
		/// </summary>
		public BibleTextEditor()
		{
			InitializeComponent();
			translator = new BmlToXamlTranslator();
			// Starts the checkboxes from the translator's defaults so they match the first
			// preview.
			checkContextualizations.IsChecked = translator.ContextualizationMode == ContextualizationMode.On;
			checkPointing.IsChecked = translator.IncludeChantPointing;
			textPericope.Text = "Genesis 1:1";
			textPericope.SelectAll();
			textPericope.Focus();
		}

		/// <summary>
		/// Stays null until DisplayValue runs, so ShowPericope and SavePericope do nothing before
		/// then.
		/// </summary>
		BibleText bibleText;

		/// <summary>
		/// Gets whether the bible text data has changes.
		/// </summary>
		public override bool HasChanges { get { return bibleText.HasChanges; } }

		/// <summary>
		/// Called when [apply].
		/// </summary>
		protected override void _ApplyEdits(bool duringDisplayValue)
		{
			// Writes back only the verse currently shown.
			SavePericope(currentVerse);
		}

		/// <summary>
		/// Called when [validate control].
		/// </summary>
		/// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
		protected override void OnValidateControl(System.ComponentModel.CancelEventArgs e)
		{
		}

		/// <summary>
		/// Called when [display value].
		/// </summary>
		protected override void DisplayValue()
		{
			bibleText = Value as BibleText;
			SetPericope(currentVerse);
		}

		/// <summary>
		/// Holds 0 when the typed reference is invalid; ShowPericope then clears the boxes and
		/// disables the controls.
		/// </summary>
		int currentVerse;

		private void textPericope_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			Pericope pericope = Pericope.Parse(textPericope.Text);
			if (pericope.IsValid)
			{
				// Sorting puts the earliest range first, so a reference with several ranges opens
				// at its lowest verse.
				pericope.RangeList.Sort();
				int low = pericope.RangeList[0].low;
				SetPericope(low);
			}
			else
				SetPericope(0);
		}

		private void btnNext_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			SetPericope(Pericope.IncrementVerse(currentVerse));
			// Copies the formatted passage back so the reference box matches the new verse. It
			// becomes empty if the verse went out of range.
			textPericope.Text = textVerse.Text;
			textPericope.SelectAll();
		}

		private void btnPrevious_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			SetPericope(Pericope.DecrementVerse(currentVerse));
			textPericope.Text = textVerse.Text;
			textPericope.SelectAll();
		}

		void SavePericope(int verse)
		{
			if (bibleText == null)
				return;

			if (verse < FIRST_VERSE || verse > LAST_VERSE)
				return;

			// Writes the boxes whether or not they were edited.
			bibleText.SetValue(verse, textBml.Text, textBmlBefore.Text, textBmlAfter.Text);
		}

		void SetPericope(int verse)
		{
			// ShowPericope runs even when the verse is unchanged, reloading from bibleText.
			// Navigation never saves, so unsaved box edits are replaced.
			if (currentVerse != verse)
				currentVerse = verse;
			ShowPericope(currentVerse);
		}

		void ShowPericope(int verse)
		{
			if (bibleText == null)
				return;

			Pericope pericope = new Pericope(verse);
			if (verse < FIRST_VERSE || verse > LAST_VERSE || !pericope.IsValid)
			{
				btnNext.IsEnabled = false;
				btnPrevious.IsEnabled = false;
				textVerse.Text = "";
				tabControl.IsEnabled = false;
				textBml.SetText("");
				textBmlBefore.SetText("");
				textBmlAfter.SetText("");
				return;
			}
			EnablePrevNext();
			textVerse.Text = pericope.WellFormatedPassage;
			tabControl.IsEnabled = true;

			string value = bibleText[currentVerse];

			textBmlBefore.SetText(bibleText.GetPreContext(currentVerse));
			textBmlAfter.SetText(bibleText.GetPostContext(currentVerse));

			// Whitespace is added to the verse joined with its context, so it is laid out as it
			// sits in context. Afterwards the context is cut off by length. For example, a
			// 3-character pre-context and a 4-character post-context lead to removing the first 3
			// and the last 4 characters after the outer trim.
			value = textBmlBefore.Text + value + textBmlAfter.Text;

			value = XmlParser.AddCosmeticWhiteSpace(value);

			value = value.Trim();
			value = value.Remove(0, textBmlBefore.Text.Length);
			int x = textBmlAfter.Text.Length;
			value = value.Remove(value.Length - x, x);
			value = value.Trim(new char[] { '\n', '\r' });
			textBml.SetText(value);
		}

		private void EnablePrevNext()
		{
			if (btnNext == null || btnPrevious == null)
				return;
			btnNext.IsEnabled = currentVerse < LAST_VERSE;
			btnPrevious.IsEnabled = currentVerse > FIRST_VERSE;
		}

		private void textBml_TextChanged(object sender, TextChangedEventArgs e)
		{
			RefreshXaml();
		}

		void RefreshXaml()
		{
			// Renders the verse inside its context and strips the cosmetic whitespace that
			// ShowPericope added before translating.
			string value = textBmlBefore.Text + textBml.Text + textBmlAfter.Text;
			value = XmlParser.RemoveCosmeticWhiteSpace(value);
			viewer.Xaml = translator.Translate(value);
		}

		private void btnRevert_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Reloads the stored verse, discarding edits made in the three boxes.
			ShowPericope(currentVerse);
		}

		private void btnSave_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			SavePericope(currentVerse);
		}

		private void checkContextualizations_CheckedChanged(object sender, System.Windows.RoutedEventArgs e)
		{
			// A toggle takes effect at once by re-rendering the preview.
			translator.ContextualizationMode = checkContextualizations.IsChecked.Value ? ContextualizationMode.On : ContextualizationMode.Off;
			RefreshXaml();
		}

		private void checkPointing_CheckedChanged(object sender, System.Windows.RoutedEventArgs e)
		{
			translator.IncludeChantPointing = checkPointing.IsChecked.Value;
			RefreshXaml();
		}
	}
}
