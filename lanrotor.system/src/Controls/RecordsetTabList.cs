using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LANROTOR.Controls.Editors;
using LANROTOR.Data;

namespace LANROTOR.Controls
{
	/// <summary>
	/// Stacks one RecordsetTab per recordset, of which at most one is expanded (the selected
	/// tab) and fills the remaining height. BeforeRecordsetChanged may cancel a change of tab;
	/// AfterRecordsetChanged follows every change that went through.
	/// </summary>
	public class RecordsetTabList : ContentControl, IEnumerable<RecordsetTab>
	{
		private readonly Grid grid = new Grid();
		private readonly List<RecordsetTab> tabs = new List<RecordsetTab>();
		private RecordsetTab selectedTab;
		/// <summary>
		/// Set while this list expands or collapses tabs itself, so their TabExpanded events are
		/// not taken for the user's clicks.
		/// </summary>
		private bool changing;

		public event RecordsetTabListCancelEventHandler BeforeRecordsetChanged;
		public event RecordsetTabListEventHandler AfterRecordsetChanged;

		public RecordsetTabList()
		{
			Content = grid;
		}

		public int Count
		{
			get { return tabs.Count; }
		}

		public RecordsetTab this[int index]
		{
			get { return tabs[index]; }
		}

		public RecordsetTab SelectedTab
		{
			get { return selectedTab; }
		}

		/// <summary>
		/// Setting a recordset that no tab shows (or null) leaves no tab selected.
		/// </summary>
		public IModuleRecordset SelectedRecordset
		{
			get { return selectedTab == null ? null : selectedTab.Recordset; }
			set { Select(tabs.Find(tab => tab.Recordset == value)); }
		}

		public void AddTab(IModuleRecordset recordset)
		{
			var tab = new RecordsetTab(recordset);
			tab.TabExpanded += tab_TabExpanded;
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			Grid.SetRow(tab, tabs.Count);
			grid.Children.Add(tab);
			tabs.Add(tab);
		}

		public void SelectTab(int index)
		{
			Select(tabs[index]);
		}

		public void ClearTabs()
		{
			foreach (RecordsetTab tab in tabs)
			{
				tab.TabExpanded -= tab_TabExpanded;
			}
			tabs.Clear();
			grid.Children.Clear();
			grid.RowDefinitions.Clear();
			selectedTab = null;
		}

		/// <summary>
		/// Returns false when the tab is already selected or a BeforeRecordsetChanged handler
		/// cancels; the tab asked for is then collapsed again unless it is the selected one.
		/// </summary>
		private bool Select(RecordsetTab tab)
		{
			if (tab == selectedTab)
				return false;

			var before = new RecordsetTabListCancelEventArgs(tab == null ? null : tab.Recordset);
			if (BeforeRecordsetChanged != null)
				BeforeRecordsetChanged(this, before);

			changing = true;
			try
			{
				if (before.Cancel)
				{
					if (tab != null)
						tab.IsExpanded = false;
					return false;
				}

				if (selectedTab != null)
				{
					selectedTab.IsExpanded = false;
					grid.RowDefinitions[tabs.IndexOf(selectedTab)].Height = GridLength.Auto;
				}
				selectedTab = tab;
				if (tab != null)
				{
					tab.IsExpanded = true;
					grid.RowDefinitions[tabs.IndexOf(tab)].Height = new GridLength(1, GridUnitType.Star);
				}
			}
			finally
			{
				changing = false;
			}

			if (AfterRecordsetChanged != null)
				AfterRecordsetChanged(this, new RecordsetTabListEventArgs(SelectedRecordset));
			return true;
		}

		private void tab_TabExpanded(object sender, EventArgs e)
		{
			var tab = (RecordsetTab)sender;
			if (!changing && tab.IsExpanded)
				Select(tab);
		}

		public IEnumerator<RecordsetTab> GetEnumerator()
		{
			return tabs.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
