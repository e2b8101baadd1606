/*
 * Shows one content item of a package at a time, using either a shared XDML viewer or a MIDI
 * viewer created on first need, both stacked in one grid. Setting Package rebuilds the
 * content-package view and loads the tabs. A tab change flows through
 * contentTabs_SelectedNameChanged into SelectedName, which checks the name, prepares a viewer and
 * shows it, and the change is then re-raised to subscribers. Setting SelectedStanzas reloads the
 * current content when its format supports stanzas.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANROTOR.Controls
{
	/// <summary>
	/// Interaction logic for PackageViewer.xaml
	/// </summary>
	public partial class PackageViewer : UserControl
	{
		 /// <summary>
		 /// Backing delegate for SelectedContentNameChanged, invoked by
		 /// OnSelectedContentNameChanged.
		 /// </summary>
		 event EventHandler ex;

		 public PackageViewer()
		{
			InitializeComponent();

			// Created once in code and reused for every visual format; it enters the grid only
			// when ShowViewer first shows it.
			this.xamlViewer = new RENVATRA.Controls.XdmlViewer();
			this.xamlViewer.DisableTextSelection = true;
		}

		public event EventHandler SelectedContentNameChanged
		{
			add { ex += value; }
			remove { ex -= value; }
		}

		#region properties

		LANROTOR.Data.Packages.IPackage package;
		public LANROTOR.Data.Packages.IPackage Package
		{
		   get { return this.package; }
		   set
		   {
				this.package = value;
				this.contentPackage = Data.Packages._PackageExtensions.ToContentPackage(value);
				this.contentTabs.LoadPackage(this.package);
				// Once a viewer has been shown, clearing the package also clears the selection and
				// hides that viewer.
				if (value == null && this.editor != null)
					{ selectedName = null; ShowViewer(null); }
		   }
		}

		private LANROTOR.Data.ContentName selectedName;
		public LANROTOR.Data.ContentName SelectedName
		{
		   get { return selectedName; }
		   set
		   {
				// A name not found in the current content package counts as no selection; with no
				// content package, any name is accepted.
				if (this.contentPackage != null && value != null && !Data.Packages._PackageExtensions.ContainsName(this.contentPackage, value))
					value = null;
				// Runs again when old and new are both null, so clearing an empty selection still
				// hides any visible viewer; an equal non-null name skips the reload.
				if (this.selectedName == null || this.selectedName != value)
				{
					this.selectedName = value;
					UIElement ed = this.PrepareViewer(value);
					ShowViewer(ed);
				}
		   }
		}

		private LANROTOR.Data.SelectedStanzaCollection selectedStanzas;
		public LANROTOR.Data.SelectedStanzaCollection SelectedStanzas
		{
			get
			{
				return selectedStanzas;
			}
			set
			{
				this.selectedStanzas = value;
				if (this.selectedName != null)
				{
					var format = this.selectedName.Format;
					if (format.SupportsStanzas)
					{
						this.RefreshViewer();
					}
				}
			}
		}

		public bool ShowRuler
		{
		   get { return this.xamlViewer.ShowRuler; }
		   set { this.xamlViewer.ShowRuler = value; }
		}
		#endregion

		#region events

		void contentTabs_SelectedNameChanged(object sender, EventArgs e)
		{
			// The selection is applied first, possibly reduced to null by the setter, and only
			// then are subscribers notified.
			this.SelectedName = this.contentTabs.SelectedName;
			this.OnSelectedContentNameChanged(e);
		}
		#endregion

		/// <summary>
		/// The viewer currently shown, or null when nothing is shown.
		/// </summary>
		UIElement editor;

		private Data.Packages.IContentPackage contentPackage;

		private RENVATRA.Controls.XdmlViewer xamlViewer;
		private MidiViewer midiViewer;

		/// <summary>
		/// Returns null for a null name or for a format that is neither MIDI nor visual.
		/// </summary>
		private UIElement PrepareViewer(Data.ContentName name)
		{
			if (name == null)
				return null;
			try
			{
				// The wait cursor covers the content fetch; the finally block resets it even if
				// fetching or loading throws.
				Mouse.OverrideCursor = Cursors.Wait;
				byte[] content = this.package.GetContent(name);
				var format = name.Format;
				if (format == Data.Formats.ContentFormats.Midi)
				{
					if (this.midiViewer == null)
						this.midiViewer = new MidiViewer();
					Mouse.OverrideCursor = null;
					this.midiViewer.Midi = content;
					return this.midiViewer;
				}
				else if (format.HasVisualContent)
				{
					Mouse.OverrideCursor = null;
					var fp = new Data.Formats.FormattingProperties();
					fp.SelectedStanzas = this.selectedStanzas;
					// Refills the single XdmlViewer, replacing whatever it showed before.
					Data.Formats._Extensions.LoadContent(this.xamlViewer, format, content, fp);
					return this.xamlViewer;
				}
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
			return null;
		}

		private void ShowViewer(UIElement editor)
		{
			// Viewers are hidden rather than removed, so they stay in the grid and are reused.
			if (this.editor != null)
				this.editor.Visibility = Visibility.Hidden;
			this.editor = editor;
			if (this.editor != null)
			{
				this.editor.Visibility = Visibility.Visible;
				var grid = this.gridViewers;
				var kids = grid.Children;
				if (!kids.Contains(this.editor))
					kids.Add(this.editor);
				// Both viewers share the grid, so the chosen one is brought on top.
				this.gridViewers.BringToFront(editor);
			}
		}

		private void RefreshViewer()
		{
			// The result is discarded: the content is reloaded into the viewer instance that is
			// already showing.
			this.PrepareViewer(this.selectedName);
		}

		protected virtual void OnSelectedContentNameChanged(EventArgs e)
		{
			if (this.ex != null)
				this.ex(this, e);
		}
	}
}
