/*
 * Wraps one recordset in a collapsible tab. A toggle button shows the recordset's name and opens a
 * grid that holds a record tree and a search box. The tree's selection events are raised again
 * with this tab as sender, and typing in the search box selects the first matching record.
 */
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Controls.Utilities;
using RENVATRA.Data;
using LANROTOR.Data;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace LANROTOR.Controls.Editors
{
	public sealed partial class RecordsetTab
	: UserControl, IComponentConnector
	{
		public const double ButtonHeight = 24.0;

		public event EventHandler TabExpanded;
		public event RecordTreeEventHandler RecordSelected;
		public event RecordSelectingEventHandler RecordSelecting;

		private IModuleRecordset recordset;
		private bool isExpanded = false;

		static RecordsetTab()
		{
		}

		public RecordsetTab(IModuleRecordset recordset)
		: this(recordset, null)
		{
		}

		/// <summary>
		/// Fills the tree from the recordset only after InitializeComponent, because the named
		/// parts such as btnToggle and recordTree exist only once it has run.
		/// </summary>
		public RecordsetTab(IModuleRecordset recordset, ProgressedMethodArgs e)
		{
			InitializeComponent();

			this.recordset = recordset;
			btnToggle.Content = recordset.Name;

			recordTree.SetRecordset(recordset);
		}

		public bool IsExpanded
		{
			get { return isExpanded; }
			// Expanding checks the toggle and makes it ignore clicks, so an open tab can't be
			// collapsed by clicking its button; only code that sets false collapses it.
			// TabExpanded fires on both changes, and setting the current value does nothing.
			set
			{
				if (isExpanded != value)
				{
					isExpanded = value;

					if (isExpanded)
					{
						grid.Visibility = Visibility.Visible;
						btnToggle.IsChecked = true;
						btnToggle.IsHitTestVisible = false;
					}
					else
					{
						grid.Visibility = Visibility.Collapsed;
						btnToggle.IsChecked = false;
						btnToggle.IsHitTestVisible = true;
					}

					OnTabExpanded();
				}
			}
		}

		public IModuleRecordset Recordset
		{
			get { return recordset; }
		}

		public RecordTree RecordTree
		{
			get { return recordTree; }
		}

		private void OnTabCollapsed()
		{
		}

		private void OnTabExpanded()
		{
			if (TabExpanded != null)
			{
				TabExpanded(this, EventArgs.Empty);
			}
		}

		private void textSearch_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Normalizes the typed text before the lookup. When nothing matches, the current
			// selection stays as it is.
			string text = RENVATRA.StringUtilities.ProcessString(textSearch.Text, true, true, true);
			ITreeNode node = recordTree.FindRecordWithText(text);
			if (node != null)
			{
				recordTree.SelectedNode = node;
			}
		}

		private void recordTree_RecordSelected(object sender, RecordTreeEventArgs e)
		{
			if (RecordSelected != null)
			{
				RecordSelected(this, e);
			}
		}

		private void btnToggle_Checked(object sender, RoutedEventArgs e)
		{
			// IsChecked is a nullable bool, so comparing with true also rules out the
			// indeterminate null state.
			if (btnToggle.IsChecked == true)
			{
				IsExpanded = true;
			}
		}

		private void recordTree_RecordSelecting(object sender, RecordSelectingEventArgs e)
		{
			if (RecordSelecting != null)
			{
				RecordSelecting(this, e);
			}
		}

		private void textSearch_GotFocus(object sender, RoutedEventArgs e)
		{
			labelFind.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Shows the find hint again only when the box is left empty.
		/// </summary>
		private void textSearch_LostFocus(object sender, RoutedEventArgs e)
		{
			if (textSearch.Text.Length == 0)
			{
				labelFind.Visibility = Visibility.Visible;
			}
		}
	}
}
