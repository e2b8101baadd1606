/*
 * Implements a toggle button that opens a context menu below itself and paints the chosen item's
 * header as a preview next to a small arrow glyph. Checking the button opens the menu, and closing
 * the menu unchecks it. While the menu is open, the Click of each nested menu item is wired to a
 * handler that makes the clicked item the selection. A selection change first raises the
 * cancelable BeforeItemSelected, then moves the check mark and updates SelectedText and the
 * preview brush, and finally raises the routed ItemSelected event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RENVATRA.Controls
{
	public abstract class DropDownButtonBase : ToggleButton
	{
		public static readonly RoutedEvent ItemSelectedEvent;
		private static readonly DependencyProperty ItemsProperty;
		private static readonly DependencyPropertyKey ItemsPropertyKey;
		public static readonly DependencyPropertyKey SelectedTextPropertyKey;
		public static readonly DependencyProperty SelectedTextProperty;
		/// <summary>
		/// Created in the constructor and never replaced; its Items collection is what the
		/// read-only Items property exposes.
		/// </summary>
		private ContextMenu dropDown;
		private MenuItem miSelected;
		/// <summary>
		/// Sits in the first grid column, and its Fill shows the selected header as a brush; the
		/// Fill is transparent when nothing is selected.
		/// </summary>
		private Rectangle rcSelected;
		/// <summary>
		/// When true, the preview brush stretches uniformly to fit the rectangle instead of keeping
		/// its natural size.
		/// </summary>
		private bool scale;

		public event BeforeItemSelectedEventHandler BeforeItemSelected;

		public event RoutedEventHandler ItemSelected
		{
			add { this.AddHandler(DropDownButtonBase.ItemSelectedEvent, value); }
			remove { this.RemoveHandler(DropDownButtonBase.ItemSelectedEvent, value); }
		}

		public object SelectedValue
		{
			get
			{
				MenuItem item = this.SelectedItem;
				return item != null ? item.Tag : null;
			}
			// Setting searches the whole menu tree for an item whose Tag equals the value; if
			// nothing matches, including when the value is null, the selection is cleared.
			set { this.SelectedItem = this.FindItemTagRecursive(this.DropDownItems, value); }
		}

		static DropDownButtonBase()
		{
			DropDownButtonBase.ItemsPropertyKey = DependencyProperty.RegisterReadOnly("Items", typeof(ItemCollection), typeof(DropDownButtonBase), new UIPropertyMetadata(null));

			DropDownButtonBase.ItemsProperty = DropDownButtonBase.ItemsPropertyKey.DependencyProperty;

			DropDownButtonBase.ItemSelectedEvent = EventManager.RegisterRoutedEvent("ItemSelected", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DropDownButtonBase));

			DropDownButtonBase.SelectedTextPropertyKey = DependencyProperty.RegisterReadOnly("SelectedText", typeof(String), typeof(DropDownButtonBase), new FrameworkPropertyMetadata(""));

			DropDownButtonBase.SelectedTextProperty = DropDownButtonBase.SelectedTextPropertyKey.DependencyProperty;
		}

		public DropDownButtonBase()
		{
			dropDown = new ContextMenu();

			dropDown.PlacementTarget = this;
			dropDown.Placement = PlacementMode.Bottom;
			dropDown.Closed += dropDown_Closed;
			dropDown.Opened += dropDown_Opened;

			// Items is read-only, so it is set through its key, and it holds the menu's own
			// collection, so items added to Items appear in the drop-down.
			this.SetValue(ItemsPropertyKey, dropDown.Items);

			rcSelected = new Rectangle();
			rcSelected.Height = 23;
			rcSelected.SetValue(Grid.ColumnProperty, 0);

			Path glyph = new Path();
			glyph.SnapsToDevicePixels = true;
			glyph.VerticalAlignment = VerticalAlignment.Center;
			glyph.Fill = Brushes.Black;
			// A small downward triangle, 7 units wide and 4 high.
			glyph.Data = Geometry.Parse("M 0,0 L 3.5,4 L 7,0 Z");
			glyph.SetValue(Grid.ColumnProperty, 1);

			Grid content = new Grid();
			content.VerticalAlignment = VerticalAlignment.Stretch;
			content.HorizontalAlignment = HorizontalAlignment.Stretch;
			content.Margin = new Thickness(1, 0, 2, 0);
			// Column 0 takes the remaining width for the preview, and column 1 sizes itself to the
			// glyph.
			content.ColumnDefinitions.Add(new ColumnDefinition());
			ColumnDefinition c = new ColumnDefinition();
			c.Width = new GridLength(0, GridUnitType.Auto);
			content.ColumnDefinitions.Add(c);
			content.Children.Add(rcSelected);
			content.Children.Add(glyph);

			this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
			this.Height = 23;
			this.VerticalAlignment = VerticalAlignment.Top;

			this.Content = content;
		}

		public bool Scale
		{
			get { return scale; }
			set { scale = value; }
		}

		protected ItemCollection DropDownItems
		{
			get { return (ItemCollection)this.GetValue(DropDownButtonBase.ItemsProperty); }
		}

		protected MenuItem SelectedItem
		{
			get { return miSelected; }
			set
			{
				// Assigning the item that is already selected does nothing and raises no events.
				if (miSelected != value)
				{
					BeforeItemSelectedEventArgs args = new BeforeItemSelectedEventArgs(miSelected, value);
					OnBeforeItemSelected(args);
					// A canceled change leaves the old item checked and raises no ItemSelected.
					if (args.Cancel)
						return;

					if (miSelected != null)
						miSelected.IsChecked = false;

					miSelected = value;
					// SelectedText holds header text only for non-visual headers; a visual header
					// or a null item or header gives an empty string.
					this.SetValue(DropDownButtonBase.SelectedTextPropertyKey, value != null && value.Header != null && !(value.Header is Visual) ? value.Header.ToString() : "");
					if (value == null)
						rcSelected.Fill = Brushes.Transparent;
					else
					{
						miSelected.IsChecked = true;

						Visual v;
						// A visual header is painted directly, a text header is wrapped in a new
						// TextBlock, and a null header leaves the brush with nothing to draw.
						if (value.Header is Visual)
							v = (Visual)value.Header;
						else if (value.Header == null)
							v = null;
						else
							v = new TextBlock(new Run(value.Header.ToString()));
						VisualBrush vb = new VisualBrush(v);
						vb.Stretch = Stretch.None;
						if (this.scale)
							vb.Stretch = Stretch.Uniform;
						vb.AlignmentX = AlignmentX.Left;
						rcSelected.Fill = vb;
					}

					OnItemSelected(new RoutedEventArgs(DropDownButtonBase.ItemSelectedEvent));
				}
			}
		}

		protected override void OnChecked(RoutedEventArgs e)
		{
			base.OnChecked(e);

			if (dropDown != null)
				dropDown.IsOpen = true;
		}

		protected override void OnUnchecked(RoutedEventArgs e)
		{
			base.OnUnchecked(e);

			if (dropDown != null)
				dropDown.IsOpen = false;
		}

		private MenuItem FindItemTagRecursive(ItemCollection items, object tag)
		{
			// Search is depth first: each item's own Tag is checked before its children, and the
			// first match in menu order wins. Entries that are not MenuItems, and anything beneath
			// them, are skipped.
			for (int i = 0; i < items.Count; i++)
			{
				MenuItem item = items[i] as MenuItem;
				if (item != null)
				{
					if (item.Tag != null && item.Tag.Equals(tag))
						return item;

					item = this.FindItemTagRecursive(item.Items, tag);
					if (item != null)
						return item;
				}
			}

			return null;
		}

		private void dropDown_Opened(object sender, RoutedEventArgs e)
		{
			// Handlers are attached on open and removed on close, so items added while the menu is
			// closed are picked up the next time it opens.
			this.SubscribeToClickRecursive(dropDown.Items);
		}

		private void dropDown_Closed(object sender, RoutedEventArgs e)
		{
			this.UnsubscribeToClickRecursive(dropDown.Items);
			this.IsChecked = false;
		}

		private void SubscribeToClickRecursive(ItemCollection items)
		{
			for (int i = 0; i < items.Count; i++)
			{
				MenuItem item = items[i] as MenuItem;
				if (item != null)
				{
					item.Click += mi_Click;
					SubscribeToClickRecursive(item.Items);
				}
			}
		}

		private void UnsubscribeToClickRecursive(ItemCollection items)
		{
			for (int i = 0; i < items.Count; i++)
			{
				MenuItem item = items[i] as MenuItem;
				if (item != null)
				{
					item.Click -= mi_Click;
					UnsubscribeToClickRecursive(item.Items);
				}
			}
		}

		private void mi_Click(object sender, RoutedEventArgs e)
		{
			// OriginalSource is the item actually clicked. Ancestor items also have this handler,
			// so a bubbling Click can arrive more than once, but each repeat assigns the same item
			// and is ignored.
			this.SelectedItem = (MenuItem)e.OriginalSource;
		}

		/// <summary>
		/// Runs before a change is applied; an override can set Cancel on the arguments to block
		/// the change.
		/// </summary>
		protected virtual void OnBeforeItemSelected(BeforeItemSelectedEventArgs e)
		{
			if (BeforeItemSelected != null)
				BeforeItemSelected(this, e);
		}

		protected virtual void OnItemSelected(RoutedEventArgs e)
		{
			base.RaiseEvent(e);
		}
	}
}
