/*
 * Hosts a package editor and a strip of content tabs that are kept in step: setting Package hands
 * it to both and caches its content package, which is used to check stanzas. When the tabs try to
 * move to content that needs stanzas, the change is checked against the stanza count and may be
 * cancelled. When the tabs do move, the new name is pushed into SelectedName, which forwards it to
 * the editor and raises SelectedContentNameChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls;
using LANROTOR.Data;
using LANROTOR.Data.Packages;
using LANROTOR.Data.Formats;

namespace LANROTOR.Controls
{
	/// <summary>
	/// Interaction logic for PackageEditor.xaml
	/// </summary>
	public partial class PackageEditor : UserControl, IEditor
	{
		public PackageEditor()
		{
			InitializeComponent();
		}

		#region events
		public event EventHandler SelectedContentNameChanged;
		#endregion

		#region properties
		public IPackage Package
		{
			get { return package; }
			set
			{
				if (package != value)
				{
					package = value;
					// Providers are unwrapped to the package they supply; a package that is
					// neither a provider nor a content package leaves contentPackage null, which
					// turns off the stanza check below.
					contentPackage = value.ToContentPackage();
					editor.Package = value;
					contentTabs.LoadPackage(value);
				}
			}
		}

		public bool HasChanges
		{
			get { return editor.HasChanges; }
		}

		public bool IsReadOnly
		{
			get { return isReadOnly; }
			set
			{
				if (isReadOnly != value)
				{
					isReadOnly = value;
					contentTabs.IsReadOnly = value;
				}
			}
		}

		public ContentName SelectedName
		{
			get { return selectedName; }
			set
			{
				if (selectedName != value)
				{
					selectedName = value;
					editor.SelectedName = value;
					OnSelectedContentNameChanged(EventArgs.Empty);
				}
			}
		}

		public Guid SelectedStanzaID
		{
			get { return editor.SelectedStanzaID; }
			set { editor.SelectedStanzaID = value; }
		}

		public object Value
		{
			get { return package; }
			// A value that is not an IPackage becomes null here.
			set { Package = value as IPackage; }
		}
		#endregion

		#region methods
		public void ApplyEdits()
		{
			editor.ApplyEdits();
		}

		public bool ValidateControl()
		{
			return true;
		}

		public void Show()
		{
		}

		public void Hide()
		{
		}
		#endregion

		#region this
		/// <summary>
		/// Runs only when the target tab has stanzas and a content package is loaded. Edits are
		/// applied first when leaving the Stanzas tab, so the count reflects stanzas just added or
		/// removed there. With zero stanzas the switch is cancelled, the Stanzas tab is reselected
		/// and the editor shows a flash message.
		/// </summary>
		private void contentTabs_SelectedNameChanging(object sender, SelectedNameChangingEventArgs e)
		{
			if (e.NewName != null && e.NewName.HasStanzas && contentPackage != null)
			{
				if (e.OldName == ContentName.Stanzas && editor != null)
					editor.ApplyEdits();

				if (contentPackage.Stanzas.Count > 0)
					return;

				e.Cancel = true;
				contentTabs.SelectedName = ContentName.Stanzas;
				editor.Flash = "You must specify at least one stanza.";
			}
		}

		private void contentTabs_SelectedNameChanged(object sender, EventArgs e)
		{
			// Goes through the property setter so the editor is updated and the event is raised,
			// but only if the name actually differs.
			SelectedName = contentTabs.SelectedName;
			editor.ClearFlash();
		}

		protected virtual void OnSelectedContentNameChanged(EventArgs e)
		{
			if (SelectedContentNameChanged != null)
				SelectedContentNameChanged(this, e);
		}
		#endregion

		#region data
		private IPackage package;
		private IContentPackage contentPackage;
		private bool isReadOnly;
		private ContentName selectedName;
		private Guid selectedStanzaID = Guid.Empty;
		#endregion
	}
}
