/*
 * Shows a vertical stack of music slice visuals and lets the user hover and select them according
 * to Mode. In ReadOnly mode, dragging the panel scrolls it. SelectStanzas selects every slice of
 * one stanza. AssignStanzas selects single unfixed slices and writes a stanza ID into the
 * selection, and holding Alt, caught by a keyboard hook, widens a hover to every slice at the same
 * position after a fixed slice. Mouse events on the control find the slice under the pointer by
 * summing row heights. The hovered and selected lists are shared by these handlers and are pushed
 * to the visuals' IsHovered and IsSelected flags.
 */
using RENVATRA;
using RENVATRA.Controls.Utilities;
using RENVATRA.Data;
using LANROTOR.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace LANROTOR.Controls
{
	public sealed partial class MusicSliceViewer
	: UserControl, IComponentConnector
	{
		public event EventHandler SelectionChanged;

		public static readonly DependencyProperty ModeProperty =
		DependencyProperty.Register("Mode",
		typeof(MusicSliceViewerMode),
		typeof(MusicSliceViewer),
		new FrameworkPropertyMetadata(
		MusicSliceViewerMode.ReadOnly,
		FrameworkPropertyMetadataOptions.None,
		ModePropertyChanged));

		private MusicSliceCollection musicSlices;
		/// <summary>
		/// Only meaningful in SelectStanzas mode. It is kept across calls to ShowMusicSlices, so
		/// the selection can be rebuilt when the slices change.
		/// </summary>
		private Guid selectedStanzaID = Guid.Empty;
		private MusicSliceVisual hoveredVisual;
		private List<MusicSlice> hoveredSlices = new List<MusicSlice>();
		private List<MusicSlice> selectedSlices = new List<MusicSlice>();
		private KeyboardHook hook;

		public MusicSliceViewer()
		{
			InitializeComponent();

			hook = new KeyboardHook();
			hook.KeyDown += new KeyboardHookEventHandler(hook_KeyDown);
			hook.KeyUp += new KeyboardHookEventHandler(hook_KeyUp);
		}

		public MusicSliceViewerMode Mode
		{
			get { return (MusicSliceViewerMode)GetValue(ModeProperty); }
			set { SetValue(ModeProperty, value); }
		}

		public MusicSliceCollection MusicSlices
		{
			get { return musicSlices; }
			set
			{
				// Assigning rebuilds every visual and recomputes the selection from
				// selectedStanzaID. Assigning null clears the panel.
				musicSlices = value;
				ShowMusicSlices();
			}
		}

		public ReadOnlyCollection<MusicSlice> SelectedMusicSlices
		{
			// Wraps the live list, so later selection changes show through a wrapper that a caller
			// is still holding.
			get { return new ReadOnlyCollection<MusicSlice>(selectedSlices); }
		}

		public Guid SelectedStanzaID
		{
			get
			{
				// In assign mode, returns the stanza shared by all selected slices. An empty
				// selection, or slices with different stanzas, gives Guid.Empty. For example,
				// selected stanzas A, A and B give Empty.
				if (Mode == MusicSliceViewerMode.AssignStanzas)
				{
					if (selectedSlices.Count == 0)
					{
						return Guid.Empty;
					}

					Guid ID = selectedSlices[0].StanzaID;
					for (int index = 1; index < selectedSlices.Count; index++)
					{
						if (!selectedSlices[index].StanzaID.Equals(ID))
						{
							return Guid.Empty;
						}
					}

					return ID;
				}
				else
				{
					return selectedStanzaID;
				}
			}

			set
			{
				// In select mode, a new ID reselects all of that stanza's slices. In assign mode,
				// the value is written into every selected slice, and marks are then cleared from
				// slices that are now assigned. In ReadOnly mode the value is ignored.
				if (Mode == MusicSliceViewerMode.SelectStanzas)
				{
					if (!selectedStanzaID.Equals(value))
					{
						selectedStanzaID = value;
						SelectStanza();
						OnSelectionChanged(EventArgs.Empty);
					}
				}
				else if (Mode == MusicSliceViewerMode.AssignStanzas)
				{
					foreach (MusicSlice musicSlice in selectedSlices)
					{
						musicSlice.StanzaID = value;
					}
					UnmarkAssignedSlices();
				}
			}
		}

		public void MarkUnassignedSlices()
		{
			foreach (MusicSliceVisual visual in panel.Children)
			{
				// Marks exactly the unfixed slices that have no stanza, and clears the mark on all
				// others.
				visual.IsMarked = ((!visual.MusicSlice.IsFixed) && (visual.MusicSlice.StanzaID.Equals(Guid.Empty)));
			}
		}

		public void UnmarkAssignedSlices()
		{
			foreach (MusicSliceVisual visual in panel.Children)
			{
				// Clears marks only, so a slice that is still unassigned keeps its mark.
				if ((visual.MusicSlice.IsFixed) || (!visual.MusicSlice.StanzaID.Equals(Guid.Empty)))
				{
					visual.IsMarked = false;
				}
			}
		}

		private void ShowMusicSlices()
		{
			panel.Children.Clear();
			if (musicSlices == null)
			{
				return;
			}

			for (int index = 0; index < musicSlices.Count; index++)
			{
				MusicSlice musicSlice = musicSlices[index];
				MusicSliceVisual visual = new MusicSliceVisual(musicSlice);
				// Visuals don't take hit tests. The pointer is resolved by position in
				// GetVisualAtPosition instead.
				visual.IsHitTestVisible = false;

				switch (Mode)
				{
					case MusicSliceViewerMode.SelectStanzas:
						if (!musicSlice.StanzaID.Equals(Guid.Empty))
						{
							visual.Cursor = Cursors.Hand;
						}
						break;

					case MusicSliceViewerMode.AssignStanzas:
						if (!musicSlice.IsFixed)
						{
							visual.Cursor = Cursors.Hand;
						}
						break;
				}

				panel.Children.Add(visual);
			}

			SelectStanza();
		}

		private static void ModePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			MusicSliceViewer viewer = (MusicSliceViewer)sender;
			viewer.OnModeChanged(e);
		}

		private void OnModeChanged(DependencyPropertyChangedEventArgs e)
		{
			MusicSliceViewerMode mode = (MusicSliceViewerMode)e.NewValue;
			IEnumerable<MusicSliceVisual> visuals = panel.Children.OfType<MusicSliceVisual>();

			if (mode == MusicSliceViewerMode.ReadOnly)
			{
				// Adds the grip-scrolling handlers only for ReadOnly. Removing a new delegate
				// instance works because C# delegates compare equal by target and method.
				panel.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(panel_PreviewMouseLeftButtonUp);
				panel.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(panel_PreviewMouseLeftButtonDown);
				panel.PreviewMouseMove += new MouseEventHandler(panel_PreviewMouseMove);

				foreach (MusicSliceVisual visual in visuals)
				{
					visual.ClearValue(MusicSliceVisual.CursorProperty);
				}
			}
			else
			{
				panel.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(panel_PreviewMouseLeftButtonUp);
				panel.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(panel_PreviewMouseLeftButtonDown);
				panel.PreviewMouseMove -= new MouseEventHandler(panel_PreviewMouseMove);

                if (mode == MusicSliceViewerMode.SelectStanzas)
				{
					foreach (MusicSliceVisual visual in visuals)
					{
						visual.Cursor = ((visual.MusicSlice.StanzaID.Equals(Guid.Empty)) ? null : Cursors.Hand);
					}
				}
				else
				{
					foreach (MusicSliceVisual visual in visuals)
					{
						visual.Cursor = ((visual.MusicSlice.IsFixed) ? null : Cursors.Hand);
					}
				}
			}

			// The keyboard hook is live only in assign mode, the one mode in which Alt changes
			// what a hover covers.
			if (mode == MusicSliceViewerMode.AssignStanzas)
            {
				hook.Install();
			}
			else
            {
				hook.Uninstall();
			}
        }

		protected override void OnMouseMove(MouseEventArgs e)
		{
			Point mousePosition = Mouse.GetPosition(panel);
			MusicSliceVisual visual = GetVisualAtPosition(mousePosition);
			// Recomputes the hover set only when the pointer moves onto a different visual or off
			// all of them, so moving within one row does nothing.
			if (hoveredVisual != visual)
			{
				hoveredVisual = visual;
				if (visual == null)
				{
					hoveredSlices = new List<MusicSlice>();
				}
				else
				{
					hoveredSlices = GetRelatedSlices(hoveredVisual.MusicSlice, Keyboard.Modifiers);
				}
				RefreshHoveredSlices();
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			hoveredVisual = null;
			hoveredSlices = new List<MusicSlice>();
			RefreshHoveredSlices();
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			if (((Keyboard.Modifiers & ModifierKeys.Control) == 0) || (hoveredSlices == null) || (selectedSlices == null))
			{
				// Without Ctrl, the selection becomes a copy of the hover set. The copy keeps the
				// two lists separate, so a later Ctrl click can toggle entries in selectedSlices
				// while looping over hoveredSlices.
				selectedSlices = ((hoveredSlices == null) ? null : new List<MusicSlice>(hoveredSlices));
			}
			else
			{
				// With Ctrl, each hovered slice toggles: it is added if absent and removed if
				// present.
				foreach (MusicSlice slice in hoveredSlices)
				{
					int index = selectedSlices.IndexOf(slice);
					if (index < 0)
					{
						selectedSlices.Add(slice);
					}
					else
					{
						selectedSlices.RemoveAt(index);
					}
				}
			}

			if (Mode == MusicSliceViewerMode.SelectStanzas)
			{
				// Takes the stanza of the first selected slice. In select mode all slices in a
				// hover set share one stanza.
				selectedStanzaID = ((selectedSlices.Count == 0) ? Guid.Empty : selectedSlices[0].StanzaID);
			}

			RefreshSelectedSlices();
			OnSelectionChanged(EventArgs.Empty);

			base.OnMouseLeftButtonUp(e);
		}

		private MusicSliceVisual GetVisualAtPosition(Point p)
		{
			// No check for a negative Y. Such a point falls in the first row, because the first
			// running sum is already above it.
			if (p.X < 0)
			{
				return null;
			}

			if (p.X > panel.ActualWidth)
			{
				return null;
			}

			if (p.Y > panel.ActualHeight)
			{
				return null;
			}

			double y = 0;
			for (int index = 0; index < panel.Children.Count; index++)
			{
				MusicSliceVisual visual = (MusicSliceVisual)panel.Children[index];
				// Adds up row heights in child order. With heights 20 and 30, Y = 25 passes the
				// first sum of 20 and lands in the second row at 50.
				y += visual.ActualHeight;

				if (p.Y < y)
				{
					return visual;
				}
			}

			return null;
		}

		private void hook_KeyUp(KeyboardHookEventArgs e)
		{
			if (hoveredVisual != null)
			{
				// Releasing Alt while hovering in assign mode narrows the hover set back to the
				// single slice.
				if ((e.Key == Key.LeftAlt) || (e.Key == Key.RightAlt))
				{
					if (Mode == MusicSliceViewerMode.AssignStanzas)
					{
						hoveredSlices = GetRelatedSlices(hoveredVisual.MusicSlice, ModifierKeys.None);
						RefreshHoveredSlices();
					}
				}
			}
		}

		private void hook_KeyDown(KeyboardHookEventArgs e)
		{
			if (hoveredVisual != null)
			{
				if ((e.Key == Key.LeftAlt) || (e.Key == Key.RightAlt))
				{
					if (Mode == MusicSliceViewerMode.AssignStanzas)
					{
						// Pressing Alt while hovering in assign mode widens the hover set to every
						// slice at the same position.
						hoveredSlices = GetRelatedSlices(hoveredVisual.MusicSlice, ModifierKeys.Alt);
						RefreshHoveredSlices();
					}
				}
			}
		}

		private List<MusicSlice> GetRelatedSlices(MusicSlice slice, ModifierKeys modifiers)
		{
			switch (Mode)
			{
				case MusicSliceViewerMode.AssignStanzas:
					if (modifiers == ModifierKeys.Alt)
					{
						int position = GetPositionOfMusicSlice(slice);
						return GetSlicesAtPosition(position);
					}
					else
					{
						// A fixed slice can't be assigned, so hovering over it highlights nothing.
						if (slice.IsFixed)
						{
							return new List<MusicSlice>();
						}
						else
						{
							return new List<MusicSlice>(new MusicSlice[] { slice });
						}
					}

				case MusicSliceViewerMode.SelectStanzas:
					// Hovering in select mode highlights the whole stanza. A slice with no stanza
					// gives an empty set.
					return GetRelatedSlices(slice.StanzaID);

				default:
					return new List<MusicSlice>();
			}
		}

		private List<MusicSlice> GetSlicesAtPosition(int position)
		{
			List<MusicSlice> slices = new List<MusicSlice>();

			// Positions of 0 or less, which belong to fixed slices or to slices before the first
			// fixed one, return nothing.
			if (position > 0)
			{
				int locator = -1;
				if (musicSlices != null)
				{
					for (int index = 0; index < musicSlices.Count; index++)
					{
						MusicSlice slice = musicSlices[index];
						if (slice.IsFixed)
						{
							// The same counting as in GetPositionOfMusicSlice: a fixed slice
							// resets the counter to 1, so the first unfixed slice after each fixed
							// one gets position 1, the next gets 2, and so on.
							locator = 1;
						}
						else
						{
							if (locator == position)
							{
								slices.Add(slice);
							}

							locator++;
						}
					}
				}
			}

			return slices;
		}

		private int GetPositionOfMusicSlice(MusicSlice slice)
		{
			if (slice.IsFixed)
			{
				return 0;
			}

			// Tracing the order A, F, B, C, F, D with F fixed gives A position -1, B 1, C 2 and D
			// 1. Alt-hovering over B therefore gathers B and D.
			int locator = -1;
			if (musicSlices != null)
			{
				for (int index = 0; index < musicSlices.Count; index++)
				{
					MusicSlice musicSlice = musicSlices[index];
					if (musicSlice.IsFixed)
					{
						locator = 1;
					}
					else
					{
						if (musicSlice == slice)
						{
							return locator;
						}

						locator++;
					}
				}
			}

			// A slice that is not found in musicSlices gets -1.
			return -1;
		}

		private List<MusicSlice> GetRelatedSlices(Guid stanzaID)
		{
			List<MusicSlice> slices = new List<MusicSlice>();

			// Guid.Empty means no stanza, so it matches nothing, not the set of unassigned slices.
			if ((!stanzaID.Equals(Guid.Empty)) && (musicSlices != null))
			{
				for (int index = 0; index < musicSlices.Count; index++)
				{
					MusicSlice slice = musicSlices[index];
					if (!slice.IsFixed)
					{
						if (slice.StanzaID.Equals(stanzaID))
						{
							slices.Add(slice);
						}
					}
				}
			}

			return slices;
		}

		private void RefreshHoveredSlices()
		{
			foreach (MusicSliceVisual visual in panel.Children.OfType<MusicSliceVisual>())
			{
				visual.IsHovered = hoveredSlices.Contains(visual.MusicSlice);
			}
		}

		private void RefreshSelectedSlices()
		{
			foreach (MusicSliceVisual visual in panel.Children.OfType<MusicSliceVisual>())
			{
				visual.IsSelected = selectedSlices.Contains(visual.MusicSlice);
			}
		}

		private void SelectStanza()
		{
			// Replaces the selection with the stanza's unfixed slices and raises SelectionChanged.
			selectedSlices = GetRelatedSlices(selectedStanzaID);
			RefreshSelectedSlices();
			OnSelectionChanged(EventArgs.Empty);
		}

		private void OnSelectionChanged(EventArgs e)
		{
			if (SelectionChanged != null)
			{
				SelectionChanged(this, e);
			}
		}

		#region handgrip scrolling

		private double gripY = double.NaN;
		private bool isGripped = false;

		private bool IsGripped
		{
			get { return isGripped; }
			set
			{
				if (isGripped != value)
				{
					if (value == true)
					{
						isGripped = true;
						// Stores the content Y under the pointer as scroll offset plus pointer Y.
						gripY = (scroller.VerticalOffset + RENVATRA.Controls.Utilities.MouseUtilities.GetMousePosition(scroller).Y);
						panel.SetValue(Control.CursorProperty, RENVATRA.Controls.CustomCursors.HandGrip);
					}
					else
					{
						isGripped = false;
						gripY = double.NaN;
						panel.SetValue(Control.CursorProperty, RENVATRA.Controls.CustomCursors.HandOpen);
					}
				}
			}
		}

		private void panel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			IsGripped = false;
		}

		private void scroller_MouseLeave(object sender, MouseEventArgs e)
		{
			IsGripped = false;
		}

		private void panel_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (isGripped)
			{
				// Keeps that content point under the pointer. If gripY is 110 and the pointer
				// moves from Y 10 to Y 30, the offset goes from 100 to 80, so the content follows
				// the drag.
				double scroll = (gripY - RENVATRA.Controls.Utilities.MouseUtilities.GetMousePosition(scroller).Y);
				scroller.ScrollToVerticalOffset(scroll);
			}
		}

		private void panel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			IsGripped = true;
		}
		#endregion
	}
}
