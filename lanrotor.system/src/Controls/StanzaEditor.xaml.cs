/*
 * Edits the fields of the one Stanza held in the base class's Value. DisplayValue copies the
 * stanza into the text boxes and check boxes and subscribes to its PropertyChanged, and
 * _ApplyEdits writes the controls back. The name box is kept in sync both ways: typing updates the
 * stanza at once and raises NameChanged, and a Name change made elsewhere is pushed into the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace LANROTOR.Controls
{
	/// <summary>
	/// Interaction logic for StanzaEditor.xaml
	/// </summary>
	public partial class StanzaEditor : EditorBase
	{
		/// <summary>
		/// Typed copy of Value, set only by DisplayValue; the handlers use it, so it is null before
		/// the first display.
		/// </summary>
		Data.Stanza stanza;
		event EventHandler ev;

		public StanzaEditor()
		{
			InitializeComponent();
		}

		public event EventHandler NameChanged
		{
			add { ev += value; }
			remove { ev -= value; }
		}

		public LANROTOR.Data.Stanza Stanza
		{
		    get { return this.Value as LANROTOR.Data.Stanza; }
			set { this.Value = value; }
		}

		public override bool HasChanges
		{
			get
			{
				// Always reports changes, so callers that check it will always apply edits.
				return true;
			}
		}

		private void textStanzaName_TextChanged(object sender, TextChangedEventArgs e)
		{
			// The name is written at once instead of waiting for _ApplyEdits.
			if (stanza != null)
				stanza.Name = textStanzaName.Text;
			if (ev != null)
				ev.Invoke(this, EventArgs.Empty);
		}

		private void stanza_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Setting Text raises textStanzaName_TextChanged, which writes the same name back and
			// raises NameChanged.
			if (e.PropertyName.Equals("Name"))
				textStanzaName.Text = stanza.Name;
		}

		protected override void _ApplyEdits(bool duringDisplayValue)
		{
			if (stanza != null)
			{
				stanza.Number = textStanzaNumber.Text;
				stanza.Language = textStanzaLanguage.Text;
				// PreLoadStrings here pairs with PreSaveStrings in DisplayValue, converting
				// between the edited text and the stored form.
				stanza.Scripture = Globals.PreLoadStrings(textStanzaScripture.Text);
				// IsChecked is a bool?, so .Value throws if a box is in the indeterminate null
				// state.
				stanza.IsDoxological = checkIsDoxological.IsChecked.Value;
				stanza.IsRefrain = checkIsRefrain.IsChecked.Value;
				stanza.IsSelectedDefault = checkIsSelectedDefault.IsChecked.Value;
			}
		}

		protected override void DisplayValue()
		{
			// Unsubscribes from the previous stanza first, so only the one displayed can push
			// names into the box.
			if (stanza != null)
				stanza.PropertyChanged -= new PropertyChangedEventHandler(stanza_PropertyChanged);
			stanza = this.Value as Data.Stanza;
			if (stanza != null)
			{
				stanza.PropertyChanged += new PropertyChangedEventHandler(stanza_PropertyChanged);
				textStanzaName.SetText(stanza.Name);
				textStanzaNumber.SetText(stanza.Number);
				textStanzaLanguage.SetText(stanza.Language);
				textStanzaScripture.SetText(Globals.PreSaveStrings(stanza.Scripture));
				checkIsDoxological.IsChecked = stanza.IsDoxological;
				checkIsRefrain.IsChecked = stanza.IsRefrain;
				checkIsSelectedDefault.IsChecked = stanza.IsSelectedDefault;
			}
			else
			{
				textStanzaName.SetText("");
				textStanzaNumber.SetText("");
				textStanzaLanguage.SetText("");
				textStanzaScripture.SetText("");
			}
		}

		protected override void OnValidateControl(CancelEventArgs e)
		{
		}
	}
}
