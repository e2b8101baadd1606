/*
 * A GridSplitter subclass that shrinks the row or column beside it in its parent Grid to zero and
 * restores it later, either instantly or with a short storyboard animation. OnApplyTemplate finds
 * the parent Grid and picks the neighbouring row or column from ExpandDirection. After that,
 * changes to IsExpanded call Expand or Collapse. Collapse saves the current actual size and
 * minimum size in fields, and Expand puts those values back, so the restored size comes from the
 * most recent Collapse. ResizeDirection is derived from ExpandDirection. Collapsed and Expanded
 * fire once the size change, or its animation, has finished.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
namespace LANROTOR.Controls
{
	/// <summary> A Splitter that can collapse or expand with animation when the double arrows are clicked on.</summary>
	public sealed class CollapsibleGridSplitter : GridSplitter
	{
		public static readonly DependencyProperty ExpandDirectionProperty;
		public static readonly DependencyProperty IsExpandedProperty;
		public static readonly DependencyProperty UsesAnimationProperty;
		/// <summary>
		/// Its value is coerced against ExpandDirection by CoerceExpandButtonLocationProperty.
		/// </summary>
		public static readonly DependencyProperty ExpandButtonLocationProperty;

		static CollapsibleGridSplitter()
		{
			// Makes the control look up a default style keyed by its own type instead of
			// inheriting the GridSplitter style.
			CollapsibleGridSplitter.DefaultStyleKeyProperty.OverrideMetadata(typeof(CollapsibleGridSplitter),
				new FrameworkPropertyMetadata(typeof(CollapsibleGridSplitter)));

			// ExpandDirectionProperty
			ExpandDirectionProperty =
				DependencyProperty.Register("ExpandDirection",typeof(ExpandDirection),typeof(CollapsibleGridSplitter),
				new FrameworkPropertyMetadata(ExpandDirection.Left,ExpandDirectionPropertyChanged));

			// ExpandButtonLocationProperty
			ExpandButtonLocationProperty =
				DependencyProperty.Register("ExpandButtonLocation",typeof(Dock),typeof(CollapsibleGridSplitter),
				new FrameworkPropertyMetadata(Dock.Top,FrameworkPropertyMetadataOptions.None,ExpandButtonLocationPropertyChanged,CoerceExpandButtonLocationProperty));

			// UsesAnimationProperty
			UsesAnimationProperty =
				DependencyProperty.Register("UsesAnimation",typeof(bool),typeof(CollapsibleGridSplitter),
				new FrameworkPropertyMetadata(true));

			// IsExpandedProperty
			IsExpandedProperty =
				DependencyProperty.Register("IsExpanded",typeof(bool),typeof(CollapsibleGridSplitter),
				new FrameworkPropertyMetadata(true,IsExpandedPropertyChanged));

			// Resize direciton will coerce to Rows or Columns based on where the splitter is dragged from (horizontal or vertical)
			CollapsibleGridSplitter.ResizeDirectionProperty.AddOwner(typeof(CollapsibleGridSplitter),
				new FrameworkPropertyMetadata() {CoerceValueCallback = CoerceResizeDirectionProperty});
		}

		public CollapsibleGridSplitter()
		{
			// Coerces ResizeDirection at once, so the default ExpandDirection.Left already gives
			// Columns before any property is changed.
			CoerceValue(CollapsibleGridSplitter.ResizeDirectionProperty);
		}

		/// <summary>
		/// Null until OnApplyTemplate finds a Grid as the direct parent; while null, IsExpanded
		/// changes are ignored.
		/// </summary>
		Grid gridParent;
		ColumnDefinition collapsableColumn;
		RowDefinition collapsableRow;
		/// <summary>
		/// The sizes saved by Collapse from ActualHeight and ActualWidth. Expand restores them as
		/// pixel lengths, so a star column that measured 240 comes back as 240 pixels.
		/// </summary>
		double rowHeight;
		double columnWidth;
		/// <summary>
		/// The minimum sizes are saved because Collapse sets them to 0; otherwise the row or column
		/// could not shrink below its minimum.
		/// </summary>
		double rowMinHeight;
		double columnMinWidth;

		/// <summary>Raised when the splitter has collapsed.</summary>
		public event RoutedEventHandler Collapsed;
		/// <summary>Raised when the splitter has expanded.</summary>
		public event RoutedEventHandler Expanded;

		/// <summary> The direction in which the collapsible row or column lies.</summary>
		public ExpandDirection ExpandDirection
		{
			get { return (ExpandDirection)this.GetValue(ExpandDirectionProperty); }
			set { this.SetValue(ExpandDirectionProperty,value); }
		}
		/// <summary> Determines whether the collapsible row or column is expanded.</summary>
		public bool IsExpanded
		{
			get { return (bool)GetValue(IsExpandedProperty); }
			set { SetValue(IsExpandedProperty,value); }
		}
		/// <summary>Whether we use animation for collapsing and expanding.</summary>
		public bool UsesAnimation
		{
			get { return (bool)GetValue(UsesAnimationProperty); }
			set { SetValue(UsesAnimationProperty,value); }
		}

		/// <summary> Locates the parent grid and the collapsible row or column when the template is applied.</summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			this.gridParent = this.Parent as Grid;
			if(this.gridParent==null)
				return;
			GetCollapsableColumn();
			// If IsExpanded was already false at load, the changed callback returned early because
			// gridParent was null. The collapse is therefore queued at Loaded priority so the
			// actual size has been measured before it is saved. IsExpanded is checked again in
			// case it changed in the meantime.
			if(!this.IsExpanded)
				Dispatcher.BeginInvoke(new Action(() => { if(!this.IsExpanded) Collapse(); }),
					System.Windows.Threading.DispatcherPriority.Loaded);
		}

		private static void ExpandDirectionPropertyChanged(DependencyObject o,DependencyPropertyChangedEventArgs e)
		{
			// ResizeDirection depends on ExpandDirection, so it is coerced again before the target
			// row or column is picked again.
			o.CoerceValue(CollapsibleGridSplitter.ResizeDirectionProperty);
			((CollapsibleGridSplitter)o).OnExpandDirectionChanged(e);
		}

		private static void ExpandButtonLocationPropertyChanged(DependencyObject o,DependencyPropertyChangedEventArgs e)
		{
		}

		private static void IsExpandedPropertyChanged(DependencyObject o,DependencyPropertyChangedEventArgs e)
		{
			CollapsibleGridSplitter splitter = o as CollapsibleGridSplitter;
			// Changes made before a parent Grid has been found have no effect on the layout.
			if(splitter==null || splitter.gridParent==null) return;
			if((bool)e.NewValue)
				splitter.Expand();
			else
				splitter.Collapse();
		}

		/// <summary>
		/// Up and Down resize rows, Left and Right resize columns; any other value keeps the
		/// requested base value.
		/// </summary>
		public static Object CoerceResizeDirectionProperty(DependencyObject o,Object baseValue)
		{
			switch((ExpandDirection)o.GetValue(ExpandDirectionProperty))
			{
				case ExpandDirection.Down:
				case ExpandDirection.Up:
					return GridResizeDirection.Rows;

				case ExpandDirection.Left:
				case ExpandDirection.Right:
					return GridResizeDirection.Columns;

				default:
					return baseValue;
			}
		}

		/// <summary>
		/// Moves the button off the edges that run along the split. For example, ExpandDirection.Up
		/// with Dock.Bottom becomes Dock.Left, and ExpandDirection.Right with Dock.Left becomes
		/// Dock.Top.
		/// </summary>
		public static Object CoerceExpandButtonLocationProperty(DependencyObject o,Object baseValue)
		{
			Dock dock = (Dock)baseValue;
			switch((ExpandDirection)o.GetValue(ExpandDirectionProperty))
			{
				case ExpandDirection.Down:
				case ExpandDirection.Up:
					if((dock==Dock.Top) || (dock==Dock.Bottom))
						dock=Dock.Left;
					break;

				case ExpandDirection.Left:
				case ExpandDirection.Right:
					if((dock==Dock.Right) || (dock==Dock.Left))
						dock=Dock.Top;

					break;
			}

			return dock;
		}

		private void OnExpandDirectionChanged(DependencyPropertyChangedEventArgs e)
		{
			if(this.gridParent==null)
				return;
			GetCollapsableColumn();
		}

		/// <summary>
		/// Up targets the row after the splitter and Down the row before it; Left targets the
		/// column after it and Right the column before it. For example, a splitter in column 1 with
		/// ExpandDirection.Left collapses column 2. The neighbouring definition must exist, or the
		/// collection indexer throws.
		/// </summary>
		private void GetCollapsableColumn()
		{
			switch(this.ExpandDirection)
			{
				case ExpandDirection.Up:
				{
					int index = (int)GetValue(Grid.RowProperty);
					index++;
					this.collapsableRow = this.gridParent.RowDefinitions[index];
					// The storyboard finds its target by name when it is started on the Grid. An
					// unnamed definition therefore gets a unique name, registered through the
					// Grid; an existing name is kept.
					if(String.IsNullOrEmpty(this.collapsableRow.Name))
					{
						this.collapsableRow.Name = "collapsableRow" + Guid.NewGuid().ToString("N");
						this.gridParent.RegisterName(this.collapsableRow.Name,this.collapsableRow);
					}
					break;
				}
				case ExpandDirection.Down:
				{
					int index = (int)GetValue(Grid.RowProperty);
					index--;
					this.collapsableRow = this.gridParent.RowDefinitions[index];
					if(String.IsNullOrEmpty(this.collapsableRow.Name))
					{
						this.collapsableRow.Name = "collapsableRow" + Guid.NewGuid().ToString("N");
						this.gridParent.RegisterName(this.collapsableRow.Name,this.collapsableRow);
					}
					break;
				}
				case ExpandDirection.Left:
				{
					int index = (int)GetValue(Grid.ColumnProperty);
					index++;
					this.collapsableColumn = this.gridParent.ColumnDefinitions[index];
					if(String.IsNullOrEmpty(this.collapsableColumn.Name))
					{
						this.collapsableColumn.Name = "collapsableColumn" + Guid.NewGuid().ToString("N");
						this.gridParent.RegisterName(this.collapsableColumn.Name,this.collapsableColumn);
					}
					break;
				}
				case ExpandDirection.Right:
				{
					int index = (int)GetValue(Grid.ColumnProperty);
					index--;
					this.collapsableColumn = this.gridParent.ColumnDefinitions[index];
					if(String.IsNullOrEmpty(this.collapsableColumn.Name))
					{
						this.collapsableColumn.Name = "collapsableColumn" + Guid.NewGuid().ToString("N");
						this.gridParent.RegisterName(this.collapsableColumn.Name,this.collapsableColumn);
					}
					break;
				}
			}
		}

		/// <summary> Expands the content in the Grid that is collapsed.</summary>
		private void Expand()
		{
			// Without animation, the saved size and minimum are written directly and Expanded is
			// raised synchronously.
			if(!this.UsesAnimation)
			{
				if(ResizeDirection == GridResizeDirection.Columns)
				{
					collapsableColumn.Width = new GridLength(columnWidth);
					collapsableColumn.MinWidth = columnMinWidth;
				}
				else
				{
					collapsableRow.Height = new GridLength(rowHeight);
					collapsableRow.MinHeight = rowMinHeight;
				}
				OnExpanded(new RoutedEventArgs());
			}
			else
			{
				// Expanding takes 150 ms. A DecelerationRatio of 1 starts fast and slows to a
				// stop.
				Duration dur = new Duration(TimeSpan.FromMilliseconds(150));
				double acceleration = 0;
				double deceleration = 1;
				//Expanded == true //we are goint to expand
				GridLengthAnimation animation = new GridLengthAnimation();

				if(ResizeDirection == GridResizeDirection.Columns)
				{
					animation.To = new GridLength(columnWidth);
					animation.From = new GridLength(0); 
					// With FillBehavior.Stop the animated value is dropped at the end and the
					// property falls back to its base value. For this reason expand_Completed
					// writes the final size.
					animation.FillBehavior = FillBehavior.Stop;
					animation.Duration = dur;
					animation.AccelerationRatio = acceleration;
					animation.DecelerationRatio = deceleration;

					Storyboard.SetTargetName(animation,collapsableColumn.Name);
					Storyboard.SetTargetProperty(animation,new PropertyPath(ColumnDefinition.WidthProperty));
				}
				else
				{
					animation.To = new GridLength(rowHeight);
					animation.From = new GridLength(0);
					animation.FillBehavior = FillBehavior.Stop;
					animation.Duration = dur;
					animation.AccelerationRatio = acceleration;
					animation.DecelerationRatio = deceleration;

					Storyboard.SetTargetName(animation,collapsableRow.Name);
					Storyboard.SetTargetProperty(animation,new PropertyPath(RowDefinition.HeightProperty));
				}

				// A new storyboard is used for each call, and its Completed handler receives the
				// root clock as its sender.
				Storyboard board = new Storyboard();
				board.Completed += new EventHandler(expand_Completed);
				board.Children.Add(animation);
				board.Begin(gridParent);

			}
		}

		/// <summary> Collapses the content in the Grid that is not collapsed.</summary>
		private void Collapse()
		{
			// The size must be read before it is zeroed, because Expand relies on these saved
			// values.
			if (ResizeDirection == GridResizeDirection.Columns)
			{
				columnMinWidth = collapsableColumn.MinWidth;
				columnWidth = collapsableColumn.ActualWidth;
				collapsableColumn.MinWidth = 0;
			}
			else
			{
				rowMinHeight = collapsableRow.MinHeight;
				rowHeight = collapsableRow.ActualHeight;
				collapsableRow.MinHeight = 0;
			}

			if(this.UsesAnimation)
			{
				// Collapsing takes 100 ms, animating from the saved size down to 0.
				Duration dur = new Duration(TimeSpan.FromMilliseconds(100));
				double deceleration = 1;
				// width needs to collapse to 0
				GridLengthAnimation animation = new GridLengthAnimation();
				animation.To = new GridLength(0);
				animation.FillBehavior = FillBehavior.Stop;
				animation.Duration = dur;
				animation.DecelerationRatio = deceleration;

				if(ResizeDirection == GridResizeDirection.Columns)
				{
					animation.From = new GridLength(columnWidth);

					Storyboard.SetTargetName(animation,collapsableColumn.Name);
					Storyboard.SetTargetProperty(animation,new PropertyPath(ColumnDefinition.WidthProperty));
				}
				else
				{
					animation.From = new GridLength(rowHeight);
					Storyboard.SetTargetName(animation,collapsableRow.Name);
					Storyboard.SetTargetProperty(animation,new PropertyPath(RowDefinition.HeightProperty));
				}

				Storyboard board = new Storyboard();
				board.Completed += new EventHandler(collapse_Completed);
				board.Children.Add(animation);
				board.Begin(gridParent);
			}
			else
			{
				if(ResizeDirection == GridResizeDirection.Columns)
					collapsableColumn.Width = new GridLength(0);
				else
					collapsableRow.Height = new GridLength(0);
				OnCollapsed(new RoutedEventArgs());
			}
		}

		private void expand_Completed(object sender,EventArgs e)
		{
			// Reads each GridLengthAnimation's To value from the clock's timeline and writes it as
			// the base value, since FillBehavior.Stop removes the animated value. Only then are
			// the minimum size restored and Expanded raised.
			ClockGroup clock = (ClockGroup)sender;
			TimelineGroup timeline = clock.Timeline;
			for(int i=0; i<timeline.Children.Count; i++)
			{
				GridLengthAnimation ganim = timeline.Children[i] as GridLengthAnimation;
				if(ganim != null)
				{
					if(ResizeDirection == GridResizeDirection.Columns)
					{
						collapsableColumn.Width = ganim.To;
						collapsableColumn.MinWidth = columnMinWidth;
					}
					else
					{
						collapsableRow.Height = ganim.To;
						collapsableRow.MinHeight = rowMinHeight;
					}
				}
			}
			OnExpanded(new RoutedEventArgs());
		}

		private void collapse_Completed(object sender,EventArgs e)
		{
			// Writes the animation's target of 0 as the base size; the minimum stays 0 until the
			// next expand.
			ClockGroup clock = (ClockGroup)sender;
			TimelineGroup timeline = clock.Timeline;
			for(int i=0; i<timeline.Children.Count; i++)
			{
				GridLengthAnimation ganim = timeline.Children[i] as GridLengthAnimation;
				if(ganim != null)
				{
					if(ResizeDirection == GridResizeDirection.Columns)
						collapsableColumn.Width = ganim.To;
					else
						collapsableRow.Height = ganim.To;
				}
			}
			OnCollapsed(new RoutedEventArgs());
		}

		private void OnCollapsed(RoutedEventArgs e)
		{
			// These are plain CLR events raised with this splitter as sender; the RoutedEventArgs
			// carry no RoutedEvent.
			if(Collapsed!=null)
				Collapsed(this,e);
		}

		private void OnExpanded(RoutedEventArgs e)
		{
			if(Expanded != null)
				Expanded(this,e);
		}
	}
}
