using System;
using System.Windows.Controls;
using LANROTOR.Data;

namespace LANROTOR.Controls
{
	/// <summary>
	/// Assigns stanzas to music slices: the user selects slices in the viewer, then picks the
	/// stanza they belong to in the list. Selecting slices shows the stanza they share.
	/// </summary>
	public partial class MusicSliceEditor : UserControl
	{
		private StanzaCollection stanzas;
		/// <summary>
		/// Set while the list's selection follows the viewer or SelectedStanzaID, so that this is
		/// not taken for the user assigning a stanza.
		/// </summary>
		private bool ignoreListSelection;

		public event EventHandler SelectionChanged;

		public MusicSliceEditor()
		{
			InitializeComponent();
		}

		public StanzaCollection Stanzas
		{
			get { return stanzas; }
			set
			{
				stanzas = value;
				ignoreListSelection = true;
				listStanzas.ItemsSource = value;
				ignoreListSelection = false;
				ShowStanza(viewer.SelectedStanzaID);
			}
		}

		public MusicSliceCollection MusicSlices
		{
			get { return viewer.MusicSlices; }
			set { viewer.MusicSlices = value; }
		}

		/// <summary>
		/// The stanza shared by the selected slices (Empty when none is or they differ). Setting
		/// only shows that stanza in the list; it assigns nothing.
		/// </summary>
		public Guid SelectedStanzaID
		{
			get { return viewer.SelectedStanzaID; }
			set { ShowStanza(value); }
		}

		public void MarkUnassignedSlices()
		{
			viewer.MarkUnassignedSlices();
		}

		private void ShowStanza(Guid id)
		{
			ignoreListSelection = true;
			listStanzas.SelectedItem = (stanzas == null || id.Equals(Guid.Empty)) ? null : stanzas.Find(id);
			ignoreListSelection = false;
		}

		private void OnSelectionChanged(EventArgs e)
		{
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}

		private void viewer_SelectionChanged(object sender, EventArgs e)
		{
			ShowStanza(viewer.SelectedStanzaID);
			OnSelectionChanged(EventArgs.Empty);
		}

		private void listStanzas_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (ignoreListSelection)
				return;
			var stanza = listStanzas.SelectedItem as Stanza;
			if (stanza == null)
				return;
			viewer.SelectedStanzaID = stanza.Id;
			OnSelectionChanged(EventArgs.Empty);
		}
	}
}
