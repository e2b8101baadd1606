/*
 * Edits the authors of a content package. LoadPackage builds two checkbox trees from the package,
 * one for stanzas and one for content names, and then hands the package's author collection to the
 * list control through Value and DisplayValue. Selecting an author copies its fields and tree
 * memberships into the detail panel. The text, checkbox and tree handlers then write each change
 * straight into that Author object, so _ApplyEdits has nothing left to apply. The duringInit flag
 * mutes the checkbox and tree handlers while the panel is being filled from data, so the fill
 * itself does not rewrite the author's collections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using LANROTOR.Data;
using LANROTOR.Data.Packages;

using RENVATRA;
using RENVATRA.Controls;
using static RENVATRA.AppUtilities;

namespace LANROTOR.Controls
{
	public partial class AuthorsEditor : EditorBase
	{
		Author				selectedAuthor;
		StanzaCollection	stanzas;
		/// <summary>
		/// True while the panel and trees are being filled from data; the checkbox and tree
		/// handlers return early while it is set.
		/// </summary>
		bool				duringInit;
		IContentPackage		package;

		/// <summary>
		/// When false, OnValidateControl rejects a list with no authors.
		/// </summary>
		bool isValidIfEmpty = true;
		/// <summary>
		/// Mirrors whether the package has any stanzas and is passed to Author.IsValid during
		/// validation.
		/// </summary>
		bool showStanzas = true;

		public AuthorsEditor()
		{
			InitializeComponent();

			authorsList.SelectionChanged += authorsList_SelectionChanged;
		}

		/// <summary>
		/// Reports changes unconditionally, because edits go directly into the Author objects and
		/// no change tracking is kept.
		/// </summary>
		public override bool HasChanges {
			get { return true; }
		}

		/// <summary>
		/// A null package clears Value and returns, leaving the trees as they were. Otherwise the
		/// stanza and content-name trees are built before Value is set, so that an author displayed
		/// afterwards is matched against nodes that already exist.
		/// </summary>
		public void LoadPackage( IContentPackage package )
		{
			this.package = package;

			if( package == null ) {
				this.Value = null;
				return;
			}

			// Keeps the node and checkbox events raised while the trees are rebuilt from
			// overwriting the collections of an author who is still selected.
			duringInit = true;
			
			this.Stanzas = package.Stanzas;
			this.ListContentNames( package.QueryContentNames() );
			this.Value = package.Authors;
			
			duringInit = false;
		}

		protected override void _ApplyEdits( bool duringDisplayValue )
		{
		}

		/// <summary>
		/// A null author list passes. Any invalid author cancels validation. An empty list cancels
		/// only when isValidIfEmpty is false.
		/// </summary>
		protected override void OnValidateControl( CancelEventArgs e )
		{
			AuthorCollection authors = authorsList.Authors;
			if( authors == null )
				return;

			foreach( Author author in authors )
				if( author.IsValid(showStanzas) == false ) {
					e.Cancel = true;
					return;
				}

			if( isValidIfEmpty == false &&
				authorsList.Authors.Count <= 0 ) {
				e.Cancel = true;
			}
		}

		protected override void DisplayValue()
		{
			authorsList.Authors = this.Value as AuthorCollection;
		}

		/// <summary>
		/// Acts only when the reference changes. For example, a package with zero stanzas collapses
		/// panelStanzas, turns showStanzas off and rebuilds an empty stanza tree.
		/// </summary>
		StanzaCollection Stanzas {
			get { return stanzas; }
			set {
				if( stanzas != value ) {
					stanzas = value;

					bool visible = value != null && value.Count > 0;
					showStanzas = visible;
					authorsList.ShowStanzas = visible;
					panelStanzas.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
					this.ListStanzas();
				}
			}
		}

		/// <summary>
		/// The Remove button is enabled only while some author is selected.
		/// </summary>
		void authorsList_SelectionChanged( object sender, ValueChangedEventArgs<Author> e )
		{
			btnRemove.IsEnabled = (e.NewValue != null);
			DisplaySelectedAuthor();
		}

		void DisplaySelectedAuthor()
		{
			selectedAuthor = authorsList.SelectedAuthor;

			ITreeNodeCollection nodes;

			if( selectedAuthor != null ) {
				if( selectedAuthor.Package == null ) // This can happen after upgrading the Author XML schema.
					selectedAuthor.Package = package;

				panelAuthor.IsEnabled = true;
				textLine.SetText( selectedAuthor.Name );
				textBirth.SetText( selectedAuthor.Birth );
				textDeath.SetText( selectedAuthor.Death );
				checkTranslator.IsChecked = selectedAuthor.IsTranslator;
				checkAltered.IsChecked = selectedAuthor.IsAltered;

				// Saves and restores the flag instead of clearing it, so a call made while
				// LoadPackage has it raised leaves it raised.
				bool wasInit = duringInit;
				duringInit = true;

				nodes = treeContentNames.Nodes;

				if( nodes != null )
					for( int i = 0; i < nodes.Count; i ++ ) {
						ITreeNode node = nodes[i];
						// Each node's Tag holds the ContentName that ListContentNames attached to
						// it.
						node.IsChecked = selectedAuthor.ContentNames.Contains( (ContentName)node.Tag );
					}

				nodes = treeStanzas.Nodes;

				if( nodes != null )
					for( int i = 0; i < nodes.Count; i ++ ) {
						ITreeNode node = nodes[i];
						// When ApplicableStanzas is null, the node keeps its current check state
						// and one log line is written for each node.
						SelectedStanzaCollection applicable = selectedAuthor.ApplicableStanzas;
						if( applicable != null )
							node.IsChecked = applicable.Contains( (Stanza)node.Tag );
						else
							AppLog.WriteLine( "AuthorsEditor.DisplaySelectedAuthor: ApplicableStanzas is null." );
					}

				duringInit = wasInit;
			}
			else {
				// duringInit is not raised in this branch; the handlers triggered by clearing the
				// controls return anyway, because selectedAuthor is now null.
				panelAuthor.IsEnabled = false;
				textLine.SetText( "" );
				textBirth.SetText( "" );
				textDeath.SetText( "" );
				checkTranslator.IsChecked = false;
				checkAltered.IsChecked = false;

				nodes = treeContentNames.Nodes;

				if( nodes != null )
					for( int i = 0; i < nodes.Count; i ++ )
						nodes[i].IsChecked = false;

				nodes = treeStanzas.Nodes;

				if( nodes != null )
					for( int i = 0; i < nodes.Count; i ++ )
						nodes[i].IsChecked = false;
			}
		}

		/// <summary>
		/// Creates a placeholder author that belongs to every content name and every stanza
		/// currently listed in the trees, adds it, selects it and revalidates.
		/// </summary>
		private void btnAdd_Click( object sender, RoutedEventArgs e )
		{
			Author author = new Author();
			author.Package = package;

			author.Name = "John Doe";
			author.Birth = "";
			author.Death = "";

			ITreeNodeCollection nodes = treeContentNames.Nodes;
			for( int j = 0; j < nodes.Count; j ++ )
				author.ContentNames.Add( (ContentName)nodes[j].Tag );

			nodes = treeStanzas.Nodes;
			for( int j = 0; j < nodes.Count; j ++ )
				author.ApplicableStanzas.Add( (Stanza)nodes[j].Tag );

			authorsList.Add( author );
			authorsList.SelectedAuthor = author;

			this.ValidateControl();
		}

		private void btnRemove_Click( object sender, RoutedEventArgs e )
		{
			DeleteAuthor();
		}

		private void authorsList_KeyUp( object sender, KeyEventArgs e )
		{
			if( e.Key == Key.Delete )
				DeleteAuthor();
		}

		/// <summary>
		/// The confirmation box defaults to Cancel. Only OK removes the selected author and
		/// revalidates the list.
		/// </summary>
		void DeleteAuthor()
		{
			if( MessageBox.Show("The author will be permanently deleted.",
				"LANROTOR Editor - Delete Author",
				MessageBoxButton.OKCancel,
				MessageBoxImage.Asterisk,
				MessageBoxResult.Cancel) == MessageBoxResult.OK ) {
				authorsList.Remove( authorsList.SelectedAuthor );
				this.ValidateControl();
			}
		}

		/// <summary>
		/// Rebuilds the stanza tree from the stanzas field; a null field yields an empty tree.
		/// </summary>
		void ListStanzas()
		{
			TreeNodeCollection nodes = new TreeNodeCollection();

			if( stanzas != null )
				for( int i = 0; i < stanzas.Count; i ++ ) {
					Stanza stanza = stanzas[i];
					TreeNode node = new TreeNode( stanza );
					node.ShowCheckBox = true;
					nodes.Add( node );
				}

			treeStanzas.Nodes = nodes;
		}

		void ListContentNames( IEnumerable<ContentName> names )
		{
			// Each node displays the content name and carries the ContentName object in Tag, which
			// the checked handler and DisplaySelectedAuthor cast back.
			TreeNodeCollection nodes = new TreeNodeCollection();
			TreeNode node;

			foreach( ContentName each in names ) {
				node = new TreeNode( each.Name );
				node.Tag = each;
				node.ShowCheckBox = true;
				nodes.Add( node );
			}

			treeContentNames.Nodes = nodes;
		}

		private void textLine_TextChanged( object sender, TextChangedEventArgs e )
		{
			if( selectedAuthor == null )
				return;

			// Writes on every text change, so the author's name follows the textbox keystroke by
			// keystroke.
			selectedAuthor.Name = textLine.Text;
		}

		private void textBirth_TextChanged( object sender, TextChangedEventArgs e )
		{
			if( selectedAuthor == null )
				return;

			selectedAuthor.Birth = textBirth.Text;
		}

		private void textDeath_TextChanged( object sender, TextChangedEventArgs e )
		{
			if( selectedAuthor == null )
				return;

			selectedAuthor.Death = textDeath.Text;
		}

		private void treeStanzas_NodeChecked( object sender, TreeView4EventArgs e )
		{
			if( duringInit )
				return;

			if( selectedAuthor == null )
				return;

			SelectedStanzaCollection applicable = selectedAuthor.ApplicableStanzas;
			if( applicable == null )
				return;

			// Rebuilds the collection from every node instead of toggling only the one that
			// changed, so it always equals the checked set in tree order. For example, nodes A, B
			// and C with A and C checked give [A, C].
			applicable.Clear();

			ITreeNode node;
			ITreeNodeCollection nodes = treeStanzas.Nodes;
			for( int i = 0; i < nodes.Count; i ++ ) {
				node = nodes[i];
				if( node.IsChecked )
					applicable.Add( (Stanza)node.Tag );
			}
		}

		private void treeContentNames_NodeChecked( object sender, TreeView4EventArgs e )
		{
			if( duringInit )
				return;

			if( selectedAuthor == null )
				return;

			ContentNameCollection applicable = selectedAuthor.ContentNames;
			// Rebuilt from all checked nodes, in the same way as the stanza handler.
			applicable.Clear();
			ITreeNode node;
			ITreeNodeCollection nodes = treeContentNames.Nodes;
			for( int i = 0; i < nodes.Count; i ++ ) {
				node = nodes[i];
				if( node.IsChecked )
					applicable.Add( (ContentName)node.Tag );
			}
		}

		private void checkTranslator_CheckedChanged( object sender, RoutedEventArgs e )
		{
			if( duringInit )
				return;

			if( selectedAuthor == null )
				return;

			// Copies the checkbox state straight into the selected author unless the panel is
			// being filled.
			selectedAuthor.IsTranslator = checkTranslator.IsChecked.Value;
		}

		private void checkAltered_CheckedChanged( object sender, RoutedEventArgs e )
		{
			if( duringInit )
				return;

			if( selectedAuthor == null )
				return;

			selectedAuthor.IsAltered = checkAltered.IsChecked.Value;
		}
	}
}
