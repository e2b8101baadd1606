using System;
using System.Windows;
using System.Windows.Controls;

using LANROTOR.Data;
using RENVATRA.Controls;

namespace LANROTOR.Controls
{
	/// <summary>
	/// Represents a control that contains the formatted text
	/// of each <see cref="Stanza">stanza</see> in a
	/// <see cref="StanzaCollection" />
	/// </summary>
	public partial class StanzaTextCollectionEditor : UserControl, ICanHasChanges
	{
		#region Members
		private StanzaTextEditor selectedEditor;
		private Guid selectedStanzaID = Guid.Empty;
		private StanzaTextCollection stanzaTextCollection;
		private StanzaCollection stanzas;
		#endregion

		#region Initialized
		public StanzaTextCollectionEditor()
			: base()
		{
			InitializeComponent();
		}
		#endregion

		#region Protected Methods

		#region OnSelectionChanged
		public event EventHandler SelectionChanged;
		private void OnSelectionChanged(EventArgs e)
		{
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}
		#endregion
		#endregion

		#region Public Methods
		public StanzaTextCollection SaveStanzas()
		{
			StanzaTextCollection result = new StanzaTextCollection();
			// Produces one StanzaText per editor, in panel order. The typed foreach casts each
			// child, so the panel must hold only StanzaTextEditor controls, which
			// RelistStanzaEditors guarantees.
			foreach (StanzaTextEditor editor in this.PART_panel.Children)
				result.Add(new StanzaText(editor.Stanza.Id, editor.Xaml));
			return result;
		}

		public void LoadStanzas(StanzaCollection stanzas, StanzaTextCollection value)
		{
			// Both fields are set before relisting because RelistStanzaEditors reads both.
			this.stanzaTextCollection = value;
			this.stanzas = stanzas;
			this.RelistStanzaEditors();
		}

		private void RelistStanzaEditors()
		{
			// Remove all the existing paragraphs
			this.PART_panel.Children.Clear();
			if (this.stanzas == null)
				return;

			// If we don't have a collection of Stanza objects, then we
			// should not create any empty paragraphs in the control
			// That is because there is already on associated with this control
			// so we can just load the text into that one.
			if (this.stanzaTextCollection == null)
				return;

			// For each Stanza in the Hymn, add a new Paragraph to the control
			for (int i = 0; i < stanzas.Count; i++)
			{
				Stanza stanza = stanzas[i];

				StanzaTextEditor editor = new StanzaTextEditor();
				editor.Selected += editor_Selected;
				editor.SnapsToDevicePixels = true;
				editor.Stanza = stanza;
				// The selection survives relisting through the stored ID. selectedEditor is set
				// directly here, so no SelectionChanged event is raised.
				if (stanza.Id.Equals(this.selectedStanzaID))
				{
					this.selectedEditor = editor;
					this.selectedEditor.IsSelected = true;
				}

				// A stanza with no saved text gets an empty editor.
				StanzaText stanzaText = this.stanzaTextCollection.Find(stanza.Id);
				if (stanzaText != null)
					editor.Xaml = stanzaText.Xaml;

				this.PART_panel.Children.Add(editor);
			}
		}
		#endregion

		#region Public Properties
		#region SelectedStanzaId
		/// <summary>
		/// Gets or sets the <see cref="Guid">ID</see> of the selected <see cref="Stanza" />.
		/// </summary>
		/// <value>The stanzaID value can be <c>Guid.Empty</c>.</value>
		public Guid SelectedStanzaID
		{
			get { return this.selectedStanzaID; }
			set
			{
				// Setting the same ID is a no-op and raises no event.
				if (this.selectedStanzaID.Equals(value))
					return;
				this.selectedStanzaID = value;
				// An ID with no matching editor clears the editor selection. If an editor had been
				// selected, this also resets the ID to Guid.Empty.
				this.SelectedEditor = FindEditor(value);
			}
		}
		#endregion

		#region SelectedEditor
		private StanzaTextEditor SelectedEditor
		{
			get
			{
				return selectedEditor;
			}
			set
			{
				if (this.selectedEditor == value)
					return;

				// The old editor is deselected before the new one is selected. The ID is then
				// taken from the new editor so that ID and editor stay consistent, and the event
				// fires once per real change.
				if (this.selectedEditor != null)
					this.selectedEditor.IsSelected = false;
				this.selectedEditor = value;
				Stanza selectedStanza = null;
				if (this.selectedEditor != null)
				{
					this.selectedEditor.IsSelected = true;
					selectedStanza = this.selectedEditor.Stanza;
				}
				this.selectedStanzaID = selectedStanza == null ? Guid.Empty : selectedStanza.Id;
				this.OnSelectionChanged(EventArgs.Empty);
			}
		}
		#endregion

		#region Stanzas
		/// <summary>
		/// Gets or sets the <see cref="StanzaCollection">stanzas</see>
		/// that are being edited by this control.
		/// </summary>
		/// <value>This value is set when lyrics are being
		/// created or modified.</value>
		public StanzaCollection Stanzas
		{
			get
			{
				return stanzas;
			}
			set
			{
				// The current editor text must be saved before the stanzas are replaced and the
				// panel is cleared. That way text for stanzas whose IDs remain in the new
				// collection is carried over.
				this.stanzaTextCollection = this.SaveStanzas();
				this.stanzas = value;
				this.RelistStanzaEditors();
			}
		}
		#endregion

		#region HasChanges
		public bool HasChanges
		{
			get
			{
				foreach (StanzaTextEditor editor in this.PART_panel.Children)
					if (editor.HasChanges)
						return true;
				return false;
			}
		}
		#endregion
		#endregion

		#region Event Handlers
		#region editor_Selected
		void editor_Selected(object sender, EventArgs e)
		{
			// A sender that is not a StanzaTextEditor yields null, which clears the selection.
			this.SelectedEditor = sender as StanzaTextEditor;
		}
		#endregion
		#endregion

		/// <summary>
		/// Returns the first editor whose stanza ID matches. Editors without a stanza are skipped.
		/// </summary>
		private StanzaTextEditor FindEditor(Guid stanzaID)
		{
			UIElementCollection elements = this.PART_panel.Children;
			if (elements == null)
				return null;

			for (int i = 0; i < elements.Count; i++)
			{
				StanzaTextEditor editor = elements[i] as StanzaTextEditor;
				if (editor != null)
				{
					Stanza stanza = editor.Stanza;
					if (stanza != null)
						if (stanza.Id.Equals(stanzaID))
							return editor;
				}
			}
			return null;
		}
	}
}
