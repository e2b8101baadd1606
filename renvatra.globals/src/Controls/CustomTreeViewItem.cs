/*
 * Presents one INode as a tree item and keeps the two in step. The constructor copies the node's
 * expansion, selectability, check box, radio button and checked state into dependency properties
 * and subscribes to the node's change events. The IsChecked and IsSelectable property callbacks
 * write edits back to the node. Child items come from the owning tree's GetItem, so item instances
 * are moved between parents rather than created here. Mouse and drag events raised on the header
 * element are re-raised through this item's own events, with the item as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RENVATRA.Controls
{
	public class CustomTreeViewItem : HeaderedItemsControl
	{
		public static readonly DependencyProperty IsExpandedProperty;
		public static readonly DependencyProperty ShowRadioButtonProperty;
		public static readonly DependencyProperty ShowCheckBoxProperty;
		public static readonly DependencyProperty IsCheckedProperty;
		public static readonly DependencyProperty IsSelectableProperty;
		public static readonly DependencyProperty IsSelectedProperty;
		public static readonly DependencyProperty HasChildrenProperty;
		public static readonly DependencyProperty IsContextMenuShowingProperty;

		/// <summary>
		/// The owning tree, which supplies the item for every child node in RebuildUIRecursive.
		/// </summary>
		private CustomTreeView tree;
		private INode node;
		
		/// <summary>
		/// Backing delegates for the custom events below; the header handlers invoke them so
		/// subscribers receive this item, not the header element, as sender.
		/// </summary>
		private MouseButtonEventHandler MouseLeftButtonDownEvent;
		private MouseButtonEventHandler MouseLeftButtonUpEvent;
		private MouseEventHandler MouseMoveEvent;
		private MouseButtonEventHandler MouseRightButtonUpEvent;
		private DragEventHandler DragOverEvent;

		static CustomTreeViewItem()
		{
			// Makes the default style lookup use this type as key, so a theme style for
			// CustomTreeViewItem applies instead of the HeaderedItemsControl one.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata( typeof( CustomTreeViewItem ), new FrameworkPropertyMetadata( typeof( CustomTreeViewItem ) ) );
			
			// Items start expanded by default, but the constructor overwrites this from
			// node.IsExpanded right away.
			IsExpandedProperty = DependencyProperty.Register( "IsExpanded", typeof( bool ), typeof( CustomTreeViewItem ), new FrameworkPropertyMetadata( true ) );
			ShowCheckBoxProperty = DependencyProperty.Register( "ShowCheckBox", typeof( bool ), typeof( CustomTreeViewItem ), new FrameworkPropertyMetadata( false ) );
			ShowRadioButtonProperty = DependencyProperty.Register( "ShowRadioButton", typeof( bool ), typeof( CustomTreeViewItem ), new FrameworkPropertyMetadata( false ) );
			// Only IsChecked and IsSelectable have change callbacks, so only these two flow from
			// the item back to the node; the other properties are one-way copies of the node's
			// state.
			IsCheckedProperty = DependencyProperty.Register( "IsChecked", typeof( bool ), typeof( CustomTreeViewItem ), new FrameworkPropertyMetadata( false, IsCheckedPropertyChanged ) );
			IsSelectedProperty = DependencyProperty.Register( "IsSelected", typeof( bool ), typeof( CustomTreeViewItem ), new FrameworkPropertyMetadata( false ) );
			IsSelectableProperty = DependencyProperty.Register( "IsSelectable", typeof( bool ), typeof( CustomTreeViewItem ), new FrameworkPropertyMetadata( true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsSelectablePropertyChanged ) );
			HasChildrenProperty = DependencyProperty.Register( "HasChildren", typeof( bool ), typeof( CustomTreeViewItem ), new FrameworkPropertyMetadata( false ) );
			IsContextMenuShowingProperty = DependencyProperty.Register( "IsContextMenuShowing", typeof( bool ), typeof( CustomTreeViewItem ), new FrameworkPropertyMetadata( false ) );
		}
		
		public CustomTreeViewItem( CustomTreeView tree, INode node )
		{
			this.tree = tree;
			// The node must be set before the property assignments below, because the IsSelectable
			// and IsChecked callbacks read item.node. For example, a node with IsSelectable false
			// changes the default true, fires the callback, and writes false back to the same
			// node.
			this.node = node;

			this.IsExpanded = node.IsExpanded;
			this.node.ExpandedChanged += node_ExpandedChanged;
			
			this.IsSelectable = node.IsSelectable;
			this.node.IsSelectableChanged += node_IsSelectableChanged;
			
			this.ShowCheckBox = node.ShowCheckBox;
			node.ShowCheckBoxChanged += node_ShowCheckBoxChanged;

			this.ShowRadioButton = node.ShowRadioButton;
			node.ShowRadioButtonChanged += node_ShowRadioButtonChanged;
			
			this.IsChecked = node.IsChecked;
			this.node.CheckedChanged += node_CheckedChanged;

			// Children are built before the NodesChanged subscription, and HasChildren is computed
			// afterwards from the node's direct children, hidden ones included.
			RebuildUI();
			this.node.NodesChanged += node_NodesChanged;			
			
			this.HasChildren = node.Nodes.Count > 0;
		}
		
		/// <summary>
		/// Accessors marked Synchronized lock on the instance while changing the delegate, so
		/// concurrent adds and removes of handlers don't overwrite each other.
		/// </summary>
		public event MouseButtonEventHandler MouseLeftButtonDown
		{
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			add{ MouseLeftButtonDownEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			remove{ MouseLeftButtonDownEvent -= value; }
		}

		public event MouseButtonEventHandler MouseLeftButtonUp
		{
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			add{ MouseLeftButtonUpEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			remove{ MouseLeftButtonUpEvent -= value; }
		}
		
		public event MouseEventHandler MouseMove
		{
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			add{ MouseMoveEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			remove{ MouseMoveEvent -= value; }
		}

		public event MouseButtonEventHandler MouseRightButtonUp
		{
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			add{ MouseRightButtonUpEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			remove{ MouseRightButtonUpEvent -= value; }
		}
		
		public event DragEventHandler DragOver
		{
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			add{ DragOverEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			remove{ DragOverEvent -= value; }
		}
		
		/// <summary>
		/// Private setter: only the constructor and node_NodesChanged update it, from
		/// node.Nodes.Count, so it reflects the node's children rather than the Items actually
		/// shown.
		/// </summary>
		public bool HasChildren
		{
			get{ return (bool)GetValue( HasChildrenProperty ); }
			private set{ SetValue( HasChildrenProperty, value ); }
		}
		
		public bool IsChecked
		{
			get{ return (bool)GetValue( IsCheckedProperty ); }
			set{ SetValue( IsCheckedProperty, value ); }
		}

		public bool IsContextMenuShowing
		{
			get{ return (bool)GetValue( IsContextMenuShowingProperty ); }
			set{ SetValue( IsContextMenuShowingProperty, value ); }
		}
		
		public bool IsExpanded
		{
			get{ return (bool)GetValue( IsExpandedProperty ); }
			set{ SetValue( IsExpandedProperty, value ); }
		}
		
		public bool IsSelectable
		{
			get{ return (bool)GetValue( IsSelectableProperty ); }
			set{ SetValue( IsSelectableProperty, value ); }
		}
		
		public bool IsSelected
		{
			get{ return (bool)GetValue( IsSelectedProperty ); }
			set{ SetValue( IsSelectedProperty, value ); }
		}
		
		public INode Node
		{
			get{ return node; }
		}
		
		public bool ShowCheckBox
		{
			get{ return (bool)GetValue( ShowCheckBoxProperty ); }
			set{ SetValue( ShowCheckBoxProperty, value ); }
		}

		public bool ShowRadioButton
		{
			get{ return (bool)GetValue( ShowRadioButtonProperty ); }
			set{ SetValue( ShowRadioButtonProperty, value ); }
		}
		
		public CustomTreeView Tree
		{
			get{ return tree; }
		}
		
		/// <summary>
		/// Each node_* handler copies one node value into the matching property; for IsChecked and
		/// IsSelectable this re-enters the callbacks below, which run only when the value differs
		/// from the current one.
		/// </summary>
		private void node_CheckedChanged( object sender, EventArgs e )
		{
			IsChecked = node.IsChecked;
		}
		
		private void node_ExpandedChanged( object sender, EventArgs e )
		{
			IsExpanded = node.IsExpanded;
		}
		
		private void node_IsSelectableChanged( object sender, EventArgs e )
		{
			IsSelectable = node.IsSelectable;
		}
		
		private void node_ShowRadioButtonChanged( object sender, EventArgs e )
		{
			ShowRadioButton = node.ShowRadioButton;
		}
		
		private void node_ShowCheckBoxChanged( object sender, EventArgs e )
		{
			ShowCheckBox = node.ShowCheckBox;
		}
		
		/// <summary>
		/// Any change to the child collection rebuilds the whole item list rather than applying the
		/// single change.
		/// </summary>
		private void node_NodesChanged( object sender, EventArgs e )
		{
			RebuildUI(); 
			HasChildren = node.Nodes.Count > 0;
		}

		private void RebuildUI()
		{
			// An invisible node keeps its current Items untouched, neither cleared nor rebuilt.
			if( node.IsVisible == false )
			{
				return;
			}
			
			Items.Clear();
			
			RebuildUIRecursive( node.Nodes );
		}

		private void RebuildUIRecursive( INodeCollection nodes )
		{
			// Children that are never visible are skipped, but their own children are pulled up a
			// level. For node A with hidden child B holding C and D, A's Items become C and D.
			for( int i = 0; i < nodes.Count; i++ )
			{
				INode node = nodes[ i ];
				
				if( node.IsEverVisible )
				{ 
					CustomTreeViewItem  item = tree.GetItem( node );
					
					// A WPF element may have only one logical parent, so the item is detached from
					// its previous parent item before being added here; the cast assumes that
					// parent is a CustomTreeViewItem.
					if( item.Parent != null )
					{
						( (CustomTreeViewItem)item.Parent ).Items.Remove( item );
					}
					
					Items.Add( item );
				}
				else
				{
					RebuildUIRecursive( node.Nodes );
				}
			}
		}

		/// <summary>
		/// Moves the five mouse and drag handlers from the old header to the new one, so events
		/// follow whatever element is currently the header and a replaced header stops raising them
		/// here.
		/// </summary>
		protected override void OnHeaderChanged( object oldHeader, object newHeader )
		{
			if( oldHeader is UIElement )
			{
				UIElement element = (UIElement)oldHeader;

				element.MouseLeftButtonDown -= Header_MouseLeftButtonDown;
				element.MouseLeftButtonUp -= Header_MouseLeftButtonUp;
				element.MouseMove -= Header_MouseMove;
				element.MouseRightButtonUp -= Header_MouseRightButtonUp;
				element.DragOver -= Header_DragOver;
			}

			if( newHeader is UIElement )
			{
				UIElement element = (UIElement)newHeader;

				element.MouseLeftButtonDown += Header_MouseLeftButtonDown;
				element.MouseLeftButtonUp += Header_MouseLeftButtonUp;
				element.MouseMove += Header_MouseMove;
				element.MouseRightButtonUp += Header_MouseRightButtonUp;
				element.DragOver += Header_DragOver;
			}
			
			base.OnHeaderChanged( oldHeader, newHeader );
		}
		
		/// <summary>
		/// Re-raises with this item as sender; the original event args pass through unchanged, so
		/// setting Handled on them affects the header's event too.
		/// </summary>
		private void Header_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
		{
			if( MouseLeftButtonUpEvent != null )
			{
				MouseLeftButtonUpEvent( this, e );
			}
		}
		
		private void Header_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			if( MouseLeftButtonDownEvent != null )
			{
				MouseLeftButtonDownEvent( this, e );
			}
		}

		private void Header_MouseMove( object sender, MouseEventArgs e )
		{
			if( MouseMoveEvent != null )
			{
				MouseMoveEvent( this, e );
			}
		}
		
		private void Header_MouseRightButtonUp( object sender, MouseButtonEventArgs e )
		{
			if( MouseRightButtonUpEvent != null )
			{
				MouseRightButtonUpEvent( this, e );
			}
		}

		private void Header_DragOver( object sender, DragEventArgs e )
		{
			if( DragOverEvent != null )
			{
				DragOverEvent( this, e );
			}
		}

		/// <summary>
		/// Runs on every change of IsChecked, whether set by the UI, a binding or
		/// node_CheckedChanged, and pushes the new value into the node.
		/// </summary>
		private static void IsCheckedPropertyChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
		{
			CustomTreeViewItem item = sender as CustomTreeViewItem;
			
			if( item == null )
			{
				return;
			}
			
			item.node.IsChecked = (bool)e.NewValue;
		}

		/// <summary>
		/// Same write-back for IsSelectable, which binds two-way by default, so a bound source
		/// changes the node as well.
		/// </summary>
		private static void IsSelectablePropertyChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
		{
			CustomTreeViewItem item = sender as CustomTreeViewItem;
			
			if( item == null )
			{
				return;
			}
			
			item.node.IsSelectable = (bool)e.NewValue;
		}
	}
}
