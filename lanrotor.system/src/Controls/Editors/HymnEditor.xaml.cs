/*
 * Binds a Hymn record to the editor's text boxes, combo boxes and content tabs. DisplayValue fills
 * the controls from the record and hands its package to the stanza editor and the tabs.
 * _ApplyEdits copies every control back into the record, and the name and number boxes also write
 * through as the user types. Tab changes are guarded so that the stanza editor's edits are applied
 * before the stanza count is checked.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RENVATRA.Data;
using LANROTOR.Data;
using LANROTOR.Data.Packages;

namespace LANROTOR.Controls.Editors
{
	public partial class HymnEditor : RecordEditorBase
	{
		private Hymn hymn;
		private HymnPackage contentPackage;
		
		public HymnEditor()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Skipped while DisplayValue is filling the controls, so half-loaded control values are
		/// not written back into the record. The stanza editor is flushed first, then the scripture
		/// and topics text is converted back into string lists.
		/// </summary>
		protected override void _ApplyEdits(bool duringDisplayValue)
		{
			if ((hymn != null) && (!duringDisplayValue))
			{
				editor.ApplyEdits();
				hymn.Name = textHymnName.Text;
				hymn.number = textHymnNumber.Text;
				hymn.SharedRole = comboSharedRole.SelectedItem as SharedRole;
				hymn.key = (KeySignature)comboKey.SelectedItem;
				hymn.Tune = comboTune.SelectedItem as Tune;
				hymn.scripture = RENVATRA.Data.DataUtilities.PreLoadStringsForAttribute(textHymnScripture.Text);
				hymn.topics = RENVATRA.Data.DataUtilities.PreLoadStringsForAttribute(textHymnTopics.Text);
			}
		}

		protected override void OnValidateControl(System.ComponentModel.CancelEventArgs e)
		{
			base.OnValidateControl(e);
		}

		protected override void FlashName()
		{
			base.FlashControl(textHymnName);
		}

		protected override void OnRecordFieldChanged(RecordFieldChangedEventArgs e)
		{
			if (hymn == null)
				return;
			else if (e.Field.Equals("name"))
				textHymnName.Text = hymn.Name;
		}

		protected override void DisplayValue()
		{
			// Any value that is not a Hymn is treated as no record: the package is detached, and
			// the name, number and combo selections are cleared.
			hymn = this.Value as Hymn;

			if (hymn != null)
			{
				this.LoadPackage(hymn.Package);
				textHymnName.SetText(hymn.Name);
				textHymnNumber.SetText(hymn.number);
				comboSharedRole.ItemsSource = Globals.SystemModule.SharedRoles.ToArray();
				comboSharedRole.SelectedItem = hymn.SharedRole;
				comboKey.ItemsSource = Enum.GetValues(typeof(KeySignature));
				comboKey.SelectedItem = hymn.key;
				comboTune.ItemsSource = Globals.SystemModule.Tunes.ToArray();
				comboTune.SelectedItem = hymn.Tune;
				textHymnScripture.SetText(Globals.PreSaveStrings(hymn.scripture));
				textHymnTopics.SetText(Globals.PreSaveStrings(hymn.topics));
			}
			else
			{
				this.LoadPackage(null);
				textHymnName.SetText("");
				textHymnNumber.SetText("");
				comboSharedRole.SelectedIndex = -1;
				comboKey.SelectedIndex = -1;
				comboTune.SelectedIndex = -1;
			}
		}

		private void textHymnName_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (hymn == null)
				return;

			hymn.Name = textHymnName.Text;
		}


		private void textHymnNumber_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (hymn == null)
				return;

			hymn.number = textHymnNumber.Text;
		}

		/// <summary>
		/// Cancels any typed chunk of text that does not parse as a 16-bit integer, so a digit such
		/// as "7" passes while a letter or a lone "-" is rejected.
		/// </summary>
		private void PreviewTextInput_CoerceNumerical(object sender, TextCompositionEventArgs e)
		{
			short test;
			if (!Int16.TryParse(e.Text, out test))
				e.Handled = true;
		}

		private void KeyDown_ProhibitSpaces(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Space)
				e.Handled = true;
		}

		private void LoadPackage(HymnPackage hymnPackage)
		{
			contentPackage = hymnPackage;
			this.editor.Package = hymnPackage;
			this.contentTabs.LoadPackage(hymnPackage);
		}

		private void contentTabs_SelectedNameChanging(object sender, SelectedNameChangingEventArgs e)
		{
			// Only moves to a tab whose name has stanzas are checked. Leaving the stanzas tab
			// applies the stanza editor's edits first, so the count below includes what was just
			// typed. With zero stanzas the move is cancelled and the user is sent back to the
			// stanzas tab.
			if ((e.NewName != null) && (e.NewName.HasStanzas) && (contentPackage != null))
			{
				if ((e.OldName == ContentName.Stanzas) && (editor != null))
					editor.ApplyEdits();

				if (contentPackage.Stanzas.Count == 0)
				{
					e.Cancel = true;
					contentTabs.SelectedName = ContentName.Stanzas;
					editor.Flash = "A hymn must have at least one stanza.";
				}
			}
		}

		private void contentTabs_SelectedNameChanged(object sender, EventArgs e)
		{
			editor.SelectedName = contentTabs.SelectedName;
			editor.ClearFlash();
		}
	}
}
