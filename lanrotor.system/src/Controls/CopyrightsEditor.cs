namespace LANROTOR.Controls
{


using RENVATRA.Controls;


using System;
using System.Windows;
using System.Windows.Controls;
using RENVATRA;
using System.Collections.Generic;
using System.Windows.Input;
using System.ComponentModel;

public partial class CopyrightsEditor : EditorBase
{
	private LANROTOR.Data.Copyright selectedCopyright;
	#region private variables

	private LANROTOR.Data.StanzaCollection stanzas;
	private bool isValidIfEmpty = true;
	private bool showStanzas = true;
	/// <summary>
	/// Set while the code fills controls, so that the resulting change events do not write values
	/// back into selectedCopyright.
	/// </summary>
	private bool duringInit = false;
	private LANROTOR.Data.Packages.IContentPackage package;
	#endregion

	#region constructor


	public CopyrightsEditor()
	{
		InitializeComponent();
		// Every selection change re-enables the remove button as needed and redraws the detail
		// panel.
		copyrightsList.SelectionChanged += new ValueChangedEventHandler<LANROTOR.Data.Copyright>(copyrightsList_SelectionChanged);
	}

	public override bool HasChanges
	{
		get
		{
			// Reports changes regardless of what was edited.
			return true;
		}
	}
	#endregion

	#region instance methods


	/// <summary>
	/// A null package clears the value and leaves the trees as they were. Otherwise both trees are
	/// built before Value is assigned, all with duringInit set.
	/// </summary>
	public void LoadPackage(LANROTOR.Data.Packages.IContentPackage package)
	{
		this.package = package;
		if (package == null)
		{
			Value = null;
			return;
		}
		duringInit = true;
		Stanzas = package.Stanzas;
		ListContentNames(package.QueryContentNames());
		Value = package.Copyrights;
		duringInit = false;
	}


	#endregion

	#region implementation of abstract methods

	protected override void _ApplyEdits(bool duringDisplayValue)
	{

	}

	protected override void OnValidateControl(CancelEventArgs e)
	{
		// validate selected values
		LANROTOR.Data.CopyrightCollection list = copyrightsList.Copyrights;
		if (list == null)
			return;
		foreach (LANROTOR.Data.Copyright c in list)
		{
			if (!c.IsValid(showStanzas))
			{
				e.Cancel = true;
				return;
			}
		}
		if (!isValidIfEmpty && (copyrightsList.Copyrights.Count <= 0))
			e.Cancel = true;
		return;
	}

	protected override void DisplayValue()
	{
		copyrightsList.Copyrights = Value as LANROTOR.Data.CopyrightCollection;
		comboCopyrightHolder.Items.Clear();
		// The holder choices are rebuilt from the global holder tree on every display.
		Globals.CopyNodesToMenuItemsRecursive(Globals.GetCopyrightHolders(), comboCopyrightHolder.Items);
	}
	#endregion

	#region properties

	private LANROTOR.Data.StanzaCollection Stanzas
	{
		get
		{
			return stanzas;
		}
		set
		{
			if (stanzas != value)
			{
				stanzas = value;
				bool show = (value != null) && (value.Count > 0);
				showStanzas = show;
				copyrightsList.ShowStanzas = show;
				panelStanzas.Visibility = show
					? Visibility.Visible
					: Visibility.Collapsed;
				ListStanzas();
			}
		}
	}
	#endregion

	#region event handlers

	private void copyrightsList_SelectionChanged(object sender, ValueChangedEventArgs<LANROTOR.Data.Copyright> e)
	{
		btnRemove.IsEnabled = (e.NewValue != null);
		DisplaySelectedCopyright();
	}

	private void DisplaySelectedCopyright()
	{
		// Skipped until the control is initialized, because the child controls may not be ready.
		if (!IsInitialized)
			return;
		selectedCopyright = copyrightsList.SelectedCopyright;
		duringInit = true;
		if (selectedCopyright != null)
		{
			if (selectedCopyright.Package == null)
				selectedCopyright.Package = package;
			panelCopyright.IsEnabled = true;
			comboCopyrightHolder.SelectedValue = selectedCopyright.CopyrightHolder;
			checkPublicDomain.IsChecked = selectedCopyright.IsPublic;
			ShowValues(selectedCopyright.IsPublic);
			ITreeNodeCollection nodes;
			nodes = treeContentNames.Nodes;
			if (nodes != null)
			{
				for (int i = 0; i < nodes.Count; i++)
				{
					ITreeNode node = nodes[i];
					node.IsChecked = selectedCopyright.ContentNames.Contains((LANROTOR.Data.ContentName)(node.Tag));
				}
			}
			nodes = treeStanzas.Nodes;
			if (nodes != null)
			{
				for (int i = 0; i < nodes.Count; i++)
				{
					ITreeNode node = nodes[i];
					// If ApplicableStanzas is null, the method logs once per node and leaves that
					// node's check state unchanged.
					LANROTOR.Data.SelectedStanzaCollection coll = selectedCopyright.ApplicableStanzas;
					if (coll != null)
					{
						node.IsChecked = coll.Contains((LANROTOR.Data.Stanza)(node.Tag));
					}
					else
					{
						AppUtilities.AppLog.WriteLine("CopyrightsEditor.DisplaySelectedCopyright: ApplicableStanzas is null.");
					}
				}
			}
			textAdditionalText.SetText(selectedCopyright.AdditionalText);
		}
		else
		{
			// With nothing selected, the panel is disabled and every field and tree check is
			// cleared.
			panelCopyright.IsEnabled = false;
			checkPublicDomain.IsChecked = false;
			comboCopyrightHolder.SelectedValue = null;
			checkDeniesReprint.IsChecked = false;
			checkAdministrator.IsChecked = false;
			textYear.SetText("");
			textAdditionalText.SetText("");
			ITreeNodeCollection nodes;
			nodes = treeContentNames.Nodes;
			if (nodes != null)
			{
				for (int i = 0; i < nodes.Count; i++)
				{
					ITreeNode node = nodes[i];
					node.IsChecked = false;
				}
			}
			nodes = treeStanzas.Nodes;
			if (nodes != null)
			{
				for (int i = 0; i < nodes.Count; i++)
				{
					ITreeNode node = nodes[i];
					node.IsChecked = false;
				}
			}
		}
		duringInit = false;
		return;
	}

	private void btnAdd_Click(object sender, RoutedEventArgs e)
	{
		LANROTOR.Data.Copyright c = new LANROTOR.Data.Copyright();
		c.Package = package;
		// default values copy from content names
		ITreeNodeCollection nodes;
		nodes = treeContentNames.Nodes;
		for (int i = 0; i < nodes.Count; i++)
		{
			c.ContentNames.Add((LANROTOR.Data.ContentName)(nodes[i].Tag));
		}
		// default values copy from stanzas
		nodes = treeStanzas.Nodes;
		for (int i = 0; i < nodes.Count; i++)
		{
			c.ApplicableStanzas.Add((LANROTOR.Data.Stanza)(nodes[i].Tag));
		}
		copyrightsList.Add(c);
		copyrightsList.SelectedCopyright = c;
		ValidateControl();
		return;
	}

	private void btnRemove_Click(object sender, RoutedEventArgs e)
	{
		DeleteCopyright();
		return;
	}

	private void copyrightsList_KeyUp(object sender, KeyEventArgs e)
	{
		if (e.Key == System.Windows.Input.Key.Delete)
		{
			DeleteCopyright();
		}
		return;
	}

	private void DeleteCopyright()
	{
		if (MessageBox.Show(
			"The copyright will be permanently deleted.",
			"LANROTOR Editor - Delete Copyright",
			MessageBoxButton.OKCancel,
			MessageBoxImage.Asterisk,
			MessageBoxResult.Cancel) == MessageBoxResult.OK)
		{
			copyrightsList.Remove(copyrightsList.SelectedCopyright);
			ValidateControl();
		}
	}

	/// <summary>
	/// Builds one checkable node per stanza, in collection order. A null collection gives an empty
	/// tree.
	/// </summary>
	private void ListStanzas()
	{
		// enumerate the possible stanzas
		ITreeNodeCollection nodes = new TreeNodeCollection();
		for (int i = 0; stanzas != null && i < stanzas.Count; i++)
		{
			LANROTOR.Data.Stanza s = stanzas[i];
			TreeNode node = new TreeNode(s);
			node.ShowCheckBox = true;
			nodes.Add(node);
		}
		treeStanzas.Nodes = nodes;
		return;
	}

	/// <summary>
	/// The node text is the name, and Tag keeps the ContentName object that the check handlers cast
	/// back.
	/// </summary>
	private void ListContentNames(IEnumerable<LANROTOR.Data.ContentName> names)
	{
		TreeNode node;
		TreeNodeCollection nodes = new TreeNodeCollection();
		foreach (LANROTOR.Data.ContentName n in names)
		{
			node = new TreeNode(n.Name);
			node.Tag = n;
			node.ShowCheckBox = true;
			nodes.Add(node);
		}
		treeContentNames.Nodes = nodes;
		return;
	}

	#region panel copyright

	private void btnEditCopyrightHolders_Click(object sender, RoutedEventArgs e)
	{
	}

	private void textYear_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
	{
		if (duringInit)
			return;
		if (selectedCopyright == null)
			return;
		selectedCopyright.Origin = textYear.Text;
		return;
	}

	private void checkPublicDomain_CheckedChanged(object sender, RoutedEventArgs e)
	{
		// A null check state counts as unchecked, which means not public domain.
		bool isNotPublicDomain = !checkPublicDomain.IsChecked.GetValueOrDefault(false);
		comboCopyrightHolder.IsEnabled = isNotPublicDomain;
		textYear.IsEnabled = isNotPublicDomain;
		checkDeniesReprint.IsEnabled = isNotPublicDomain;
		checkAdministrator.IsEnabled = isNotPublicDomain;
		panelYear.IsEnabled = isNotPublicDomain && !checkAdministrator.IsChecked.GetValueOrDefault(false);
		if (duringInit)
			return;
		if (selectedCopyright != null)
		{
			// Unchecking restores the holder currently chosen in the combo, while checking
			// replaces it with PublicDomain.
			if (isNotPublicDomain)
				selectedCopyright.CopyrightHolder =
                    comboCopyrightHolder.SelectedValue as LANROTOR.Data.CopyrightHolder;
			else
				selectedCopyright.CopyrightHolder = LANROTOR.Data.CopyrightHolder.PublicDomain;
		}
		ShowValues(!isNotPublicDomain);
	}

	private void checkDeniesReprint_CheckedChanged(object sender, RoutedEventArgs e)
	{
		if (duringInit)
			return;
		if (selectedCopyright == null)
			return;
		// Unlike the other handlers, this one reads IsChecked.Value directly.
		selectedCopyright.DeniesPermissionToReprint = checkDeniesReprint.IsChecked.Value;
	}

	private void checkAdministrator_CheckedChanged(object sender, RoutedEventArgs e)
	{
		// An administrator entry has no year, so the year panel is disabled while the box is
		// checked.
		panelYear.IsEnabled = !checkAdministrator.IsChecked.GetValueOrDefault(false);
		if (duringInit)
			return;
		if (selectedCopyright == null)
			return;
		selectedCopyright.IsAdministrator = checkAdministrator.IsChecked.Value;
	}

	private void comboCopyrightHolder_ItemSelected(object sender, RoutedEventArgs e)
	{
		if (duringInit)
			return;
		if (selectedCopyright == null)
			return;
		selectedCopyright.CopyrightHolder =
            comboCopyrightHolder.SelectedValue as LANROTOR.Data.CopyrightHolder;
	}

	private void textAdditionalText_TextChanged(object sender, TextChangedEventArgs e)
	{
		if (duringInit)
			return;
		if (selectedCopyright == null)
			return;
		selectedCopyright.AdditionalText = textAdditionalText.Text;
	}

	/// <summary>
	/// Saves and restores duringInit rather than clearing it, so a call from
	/// DisplaySelectedCopyright stays suppressed. Public domain clears the reprint, administrator
	/// and year fields; otherwise they are reloaded from selectedCopyright.
	/// </summary>
	private void ShowValues(bool isPublicDomain)
	{
		bool initState = duringInit;
		duringInit = true;
		if (isPublicDomain)
		{
			checkDeniesReprint.IsChecked = false;
			checkAdministrator.IsChecked = false;
			textYear.SetText("");
		}
		else
		{
			if (selectedCopyright != null)
			{
				checkDeniesReprint.IsChecked = selectedCopyright.DeniesPermissionToReprint;
				checkAdministrator.IsChecked = selectedCopyright.IsAdministrator;
				textYear.SetText(selectedCopyright.Origin);
			}
		}
		duringInit = initState;
	}
	#endregion

	private void treeStanzas_NodeChecked(object sender, TreeView4EventArgs e)
	{
		if (duringInit)
			return;
		if (selectedCopyright == null)
			return;
		LANROTOR.Data.SelectedStanzaCollection stanzas = selectedCopyright.ApplicableStanzas;
		if (stanzas == null)
			return;
		ITreeNode node = e.Node;
		LANROTOR.Data.Stanza stanza = (LANROTOR.Data.Stanza)node.Tag;
		if (node.IsChecked)
		{
			if (!stanzas.Contains(stanza))
			{
				// An index outside the collection's current range is logged before inserting.
				int i = treeStanzas.Nodes.IndexOf(node);
				if ((i < 0) || (i >= stanzas.Count))
					AppUtilities.AppLog.WriteLine("CopyrightsEditor.treeStanzas_NodeChecked: " +
						"checked node is at index " + i);
				// The insertion point is the node's tree position clamped to the collection size.
				// For example, a node at tree index 3 with two stanzas selected is inserted at
				// position 2, the end, so selected stanzas roughly keep their tree order.
				stanzas.Insert(Math.Min(treeStanzas.Nodes.IndexOf(node), stanzas.Count), stanza);
			}
		}
		else
		{
			if (stanzas.Contains(stanza))
				stanzas.Remove(stanza);
		}
		return;
	}

	/// <summary>
	/// Mirrors the stanza handler: checking inserts the name at its tree index clamped to the
	/// collection size, unless it is already present, and unchecking removes it.
	/// </summary>
	private void treeContentNames_NodeChecked(object sender, TreeView4EventArgs e)
	{
		if (duringInit)
			return;
		if (selectedCopyright == null)
			return;
		LANROTOR.Data.ContentNameCollection names = selectedCopyright.ContentNames;
		ITreeNode node = e.Node;
		LANROTOR.Data.ContentName name = (LANROTOR.Data.ContentName)node.Tag;
		if (node.IsChecked)
		{
			if (!names.Contains(name))
			{
				names.Insert(Math.Min(treeContentNames.Nodes.IndexOf(node), names.Count), name);
			}
		}
		else
		{
			if (names.Contains(name))
				names.Remove(name);
		}
		return;
	}
	#endregion
}
}
