/*
 * A split button: a main button whose Click is passed straight through, and a toggle that opens a
 * ContextMenu below it. The menu's Items are exposed as the read-only DropDownItems content
 * property, so child elements given in XAML become menu entries. While the menu is open, every
 * MenuItem at any depth has a click handler attached; these are removed on close, and the toggle
 * is unchecked. A click sets SelectedItem, which raises a cancellable BeforeItemSelected, moves
 * the check mark and paints the chosen header onto PART_rectangle with a VisualBrush.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
namespace RENVATRA.Controls
{
	[ContentProperty("DropDownItems")]
	public partial class SplitButton
	{
		private static readonly DependencyProperty DropDownItemsProperty;
		/// <summary>
		/// The key stays private, so only this class can set DropDownItems.
		/// </summary>
		private static readonly DependencyPropertyKey DropDownItemsPropertyKey;

		private ContextMenu dropDown;
		private MenuItem miSelected;

		static SplitButton()
		{
			DropDownItemsPropertyKey = DependencyProperty.RegisterReadOnly("DropDownItems", typeof(ItemCollection), typeof(SplitButton), new UIPropertyMetadata(null));
			DropDownItemsProperty = DropDownItemsPropertyKey.DependencyProperty;
		}

		public SplitButton()
		{
			Loaded += SplitButton_Loaded;
			dropDown = new ContextMenu();
			dropDown.PlacementTarget = this;
			dropDown.Placement = PlacementMode.Bottom;

			dropDown.Closed += dropDown_Closed;
			dropDown.Opened += dropDown_Opened;
			// The property is set in the constructor, so DropDownItems already refers to the
			// menu's Items when XAML content is added to it.
			this.SetValue(DropDownItemsPropertyKey, dropDown.Items);

			InitializeComponent();

			//removes local values
			button.ClearValue(WidthProperty);
			button.ClearValue(HeightProperty);
			button.ClearValue(MarginProperty);
			toggle.ClearValue(WidthProperty);
			toggle.ClearValue(HeightProperty);
			toggle.ClearValue(MarginProperty);
		}

		public event BeforeItemSelectedEventHandler BeforeItemSelected;

		/// <summary>
		/// Only the main button raises Click; clicking the toggle does not.
		/// </summary>
		public event RoutedEventHandler Click
		{
			add { button.Click += value; }
			remove { button.Click -= value; }
		}

		#region Properties

		[Bindable(true)]
		public ItemCollection DropDownItems
		{
			get { return (ItemCollection)GetValue(DropDownItemsProperty); }
		}

		public MenuItem SelectedItem
		{
			get { return miSelected; }
			set
			{
				// Assigning the item that is already selected is a no-op and raises no event.
				if (miSelected != value)
				{
					BeforeItemSelectedEventArgs e = new BeforeItemSelectedEventArgs(miSelected, value);
					// The event is raised before any state changes, so a handler that sets Cancel
					// leaves the old selection and its check mark untouched.
					OnBeforeItemSelected(e);

					//cancel the event
					if (e.Cancel) return;

					//deselect previous menu item
					if (miSelected != null) miSelected.IsChecked = false;

					miSelected = value;

					if (miSelected != null)
					{
						miSelected.IsChecked = true;

						// Measuring with unbounded size gives the item's natural size, and the
						// rectangle is sized to match.
						miSelected.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
						PART_rectangle.Width = miSelected.DesiredSize.Width;
						PART_rectangle.Height = miSelected.DesiredSize.Height;
					}

					// This also runs when the selection is set to null, and in that case the
					// rectangle becomes transparent.
					RefreshVisual();
				}
			}
		}

		public int SelectedIndex
		{
			// Returns -1 when the item is not among the top-level items, for example when it sits
			// in a submenu.
			get { return DropDownItems.IndexOf(SelectedItem); }
		}

		public DataTemplate ItemTemplate
		{
			get { return dropDown.ItemTemplate; }
			set { dropDown.ItemTemplate = value; }
		}

		#endregion

		#region Methods

		public void RefreshVisual()
		{
			if (miSelected != null)
			{
				object header = miSelected.Header;

				if (header != null)
				{
					UIElement visual = header as UIElement;

					//Wrap in a text block
					if (visual == null)
					{
						string text = header.ToString();
						if (!string.IsNullOrEmpty(text))
							visual = new TextBlock(new Run(text));
					}

					if (visual != null)
					{
						visual.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
						// The visual is arranged at the menu item's measured size, not its own, so
						// the painted header keeps the item's footprint.
						visual.Arrange(new Rect(new Point(0, 0), miSelected.DesiredSize));
						PART_rectangle.Width = miSelected.DesiredSize.Width;
						PART_rectangle.Height = miSelected.DesiredSize.Height;

						VisualBrush brush = new VisualBrush(visual);
						// No stretching keeps the header at its natural scale, aligned to the left
						// and centred vertically.
						brush.Stretch = Stretch.None;
						brush.AlignmentX = AlignmentX.Left;
						brush.AlignmentY = AlignmentY.Center;
						PART_rectangle.Fill = brush;

						return;
					}
				}
			}

			PART_rectangle.Fill = Brushes.Transparent;
		}

		#endregion

		#region Events

		//----------------------------------------------------------------
		//ToggleButton

		private void ToggleButton_Checked(object sender, RoutedEventArgs e)
		{
			if (dropDown != null)
				dropDown.IsOpen = true;
		}

		private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
		{
			if (dropDown != null)
				dropDown.IsOpen = false;
		}

		//----------------------------------------------------------------
		//DropDown

		private void dropDown_Opened(object sender, RoutedEventArgs e)
		{
			// Subscribing on every open covers items added since the previous open, including
			// nested submenus.
			SubscribeToClickRecursive(dropDown.Items);
		}

		private void dropDown_Closed(object sender, RoutedEventArgs e)
		{
			// Unsubscribing on close stops handlers from piling up across openings. Unchecking the
			// toggle keeps it in step when the menu closes through a click elsewhere.
			UnsubscribeToClickRecursive(dropDown.Items);
			toggle.IsChecked = false;
		}

		private void SubscribeToClickRecursive(ItemCollection items)
		{
			for (int i = 0; i < items.Count; i++)
			{
				MenuItem mi = items[i] as MenuItem;
				if (mi != null)
				{
					mi.Click += new RoutedEventHandler(mi_Click);
					SubscribeToClickRecursive(mi.Items);
				}
			}
		}

		private void UnsubscribeToClickRecursive(ItemCollection items)
		{
			for (int i = 0; i < items.Count; i++)
			{
				MenuItem mi = items[i] as MenuItem;
				if (mi != null)
				{
					// Removing a new delegate works because delegates compare equal by target and
					// method.
					mi.Click -= new RoutedEventHandler(mi_Click);
					UnsubscribeToClickRecursive(mi.Items);
				}
			}
		}

		private void mi_Click(object sender, RoutedEventArgs e)
		{
			// OriginalSource is the item that was actually clicked. If the click bubbles to a
			// parent item's handler, that second call sees the same item and the setter ignores
			// it.
			SelectedItem = (MenuItem)e.OriginalSource;
		}

		//----------------------------------------------------------------
		//ToggleButton

		private void toggle_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// The toggle is visible only while the mouse is over it.
			toggle.Opacity = 1;
		}

		private void toggle_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			toggle.Opacity = 0;
		}

		#endregion

		#region Event Raisers

		protected virtual void OnBeforeItemSelected(BeforeItemSelectedEventArgs e)
		{
			if (BeforeItemSelected != null)
				BeforeItemSelected(this, e);
		}

		#endregion

		private void SplitButton_Loaded(object sender, RoutedEventArgs e)
		{
		}
	}
}
