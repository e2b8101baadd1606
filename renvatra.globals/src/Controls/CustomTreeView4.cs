#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using RENVATRA.Controls.Decorators;
using RENVATRA.Controls.Utilities;

#endregion

namespace RENVATRA.Controls {
  public enum DropAction {
    None, Under, Before, After, First
  };

  #region --[A] CustomTreeView4

  /// <summary>
  ///   WPF port of the Winforms TreeView custom control.  Drag-and-drop behavior is intended to mimic Winforms behavior,
  ///   which is different from standard WPF behavior.
  /// </summary>
  [TemplatePart(Name = "PART_ItemsControl", Type = typeof (ListBox))]
  public class CustomTreeView4 : Control {
    //
    // DEPENDENCY PROPERTIES
    //
    public static readonly DependencyProperty IsReadOnlyProperty;
    public static readonly DependencyProperty ItemsProperty;
    public static readonly DependencyProperty NodeTemplateProperty;
    public static readonly DependencyProperty SelectedNodeProperty;
    public static readonly DependencyProperty ShowButtonsProperty;
    public static readonly DependencyProperty ShowHandlesProperty;

    private const double DragInterval = 30;
    /// <summary>
    /// Velocity units are px per millisecond. The acceleration is added per millisecond of tick
    /// interval.
    /// </summary>
    private const double DragAcceleration = 0.0005;
    private const double DragMaxVelocity = 2;
    private const double DragInitialVelocity = 0.05;
    /// <summary>
    /// Height in px of the top and bottom bands that trigger auto-scroll while dragging.
    /// </summary>
    private const double DragMargin = 40; // px

    //
    // PROPERTIES - PRIVATE
    //
    private bool entireNodeChecks = false;
    private bool eventOnlyOnNewSelection = false;
    private bool scrollOnSelection = false;
    protected ITreeNode nMouseDown = null;
    protected ITreeNode nSelected = null;
    private ITreeNode nMouseGrab = null;
    private ITreeNode nDragOver = null;

    //
    // INTERNAL MEMBERS
    //
    private DropAction dropAction;
    private TextBox textLabel;
    private ITreeNode contextNode = null;
    private int duringUpdate = 0;
    private readonly VisibleNodeCollection items = new VisibleNodeCollection();
    private System.Timers.Timer timerGrab;
    private System.Timers.Timer timerClick;
    private System.Timers.Timer timerBlink;
    private bool allowReorder;
    private bool editLabelOnNextClick;
    private bool enableDelete = true;
    private bool allowDrag = true;
    private bool entireNodeToggles = true;
    private bool allowLabelEdit = true;
    private ScrollViewer scroller;
    private ITreeNodeCollection nodes = new TreeNodeCollection();
    private ListBox itemsControl;
    private bool scrollOnDrag = true;
    private InsertionPointAdorner insertionPoint;
    private ITreeNode nodeInEdit;
    private ITreeNode nHighlight;
    private bool disableDuringUpdate = true;
    private DateTime lastScroll = new DateTime(0);
    private bool canNodesHaveChildren = true;
    private DispatcherTimer _dragScrollTimer;
    private double _dragVelocity;

    static CustomTreeView4() {
      DefaultStyleKeyProperty.OverrideMetadata(typeof (CustomTreeView4),
        new FrameworkPropertyMetadata(typeof (CustomTreeView4)));

      IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof (bool), typeof (CustomTreeView4),
        new FrameworkPropertyMetadata(false));
      ItemsProperty = DependencyProperty.Register("Items", typeof (VisibleNodeCollection), typeof (CustomTreeView4),
        new FrameworkPropertyMetadata());
      NodeTemplateProperty = DependencyProperty.Register("NodeTemplate", typeof (DataTemplate), typeof (CustomTreeView4),
        new FrameworkPropertyMetadata());
      SelectedNodeProperty = DependencyProperty.Register("SelectedNode", typeof (ITreeNode), typeof (CustomTreeView4));
      ShowButtonsProperty = DependencyProperty.Register("ShowButtons", typeof (bool), typeof (CustomTreeView4),
        new FrameworkPropertyMetadata(false));
      ShowHandlesProperty = DependencyProperty.Register("ShowHandles", typeof (bool), typeof (CustomTreeView4),
        new FrameworkPropertyMetadata(true));
    }

    public CustomTreeView4() {
      SetValue(ItemsProperty, items);
      timerBlink = new System.Timers.Timer();
      timerClick = new System.Timers.Timer(900);
      timerClick.Elapsed += timerClick_Elapsed;
      timerGrab = new System.Timers.Timer(100);
      timerGrab.Elapsed += timerGrab_Elapsed;
      GiveFeedback += CustomTreeView4_GiveFeedback;

      textLabel = new TextBox();
      textLabel.LostFocus += textLabel_LostFocus;
      SetValue(PaddingProperty, new Thickness(3));
      SetValue(BackgroundProperty, Brushes.White);
      SetValue(BorderBrushProperty, Brushes.Black);
      SetValue(BorderThicknessProperty, new Thickness(1));
    }

    /// <summary>
    ///   Fires after a node has finished editing its label.
    /// </summary>
    public event AfterNodeLabelEditEventHandler AfterLabelEdit;

    /// <summary>
    ///   Fires after selecting a node (also called BeforeSelect event fires).
    /// </summary>
    public event EventHandler AfterSelect;

    /// <summary>
    ///   Fires before a node has been deleted.
    /// </summary>
    public event CustomTreeViewCancelEventHandler BeforeDelete;

    /// <summary>
    ///   Fires before initiating node editing.
    /// </summary>
    public event BeforeNodeLabelEditEventHandler BeforeLabelEdit;

    /// <summary>
    ///   Fires before a node has changed what is selected (also called AfterSelect event fires).
    /// </summary>
    public event CustomTreeViewCancelEventHandler BeforeSelect;

    /// <summary>
    ///   Fires before a drag-drop reorder is complete.
    /// </summary>
    public event CustomTreeViewCanDropEventHandler CanDrop;

    /// <summary>
    ///   Fires when control captures another based node and wants to accept it.
    /// </summary>
    public event CustomDragDrop4EventHandler DragDrop;

    /// <summary>
    ///   Fires when a node is selected and clicked again.
    /// </summary>
    public event CustomTreeViewEventHandler DoubleClick;

    /// <summary>
    ///   Fires when checking/unchecking a node (not used at present).
    /// </summary>
    public event CustomTreeViewEventHandler NodeChecked;

    /// <summary>
    ///   Fires when the top level node collection for this tree is modified out-of-band.
    /// </summary>
    public event EventHandler NodeCollectionChanged;

    /// <summary>
    ///   Fires when a context menu-producing event has fired on a node.
    /// </summary>
    public event CustomTreeViewEventHandler NodeContextMenu;

    /// <summary>
    ///   Fires after a node collection has been applied to this tree.
    /// </summary>
    public event EventHandler NodesSet;

    /// <summary>
    ///   Fires after a drag-reorder of a node has completed.
    /// </summary>
    public event CustomTreeViewEventHandler Reorder;

    //
    // PROPERTIES - PUBLIC
    //
    public bool AllowDrag {
      get { return allowDrag; }
      set { allowDrag = value; }
    }

    public bool AllowLabelEdit {
      get { return allowLabelEdit; }
      set { allowLabelEdit = value; }
    }

    public bool AllowReorder {
      get { return allowReorder; }
      set {
        allowReorder = value;
        if (value) {
          AllowDrop = true;
          AllowDrag = true;
        }
      }
    }

    /// <summary>
    ///   Get or set whether nodes can have children (versus being leaf nodes).
    /// </summary>
    public bool CanNodesHaveChildren {
      get { return canNodesHaveChildren; }
      set { canNodesHaveChildren = value; }
    }

    /// <summary>
    ///   Get or set the ability to drag at the edges of the view to trigger the view to scroll.
    /// </summary>
    public bool EnableScrollOnDrag {
      get { return scrollOnDrag; }
      set { scrollOnDrag = value; }
    }

    /// <summary>
    /// OBSOLETE
    /// </summary>
    public bool EntireNodeChecks {
      get { return entireNodeChecks; }
      set { entireNodeChecks = value; }
    }

    /// <summary>
    ///   Get or set whether a mouse click anywhere within the node toggles expanded state.
    /// </summary>
    public bool EntireNodeToggles {
      get { return entireNodeToggles; }
      set { entireNodeToggles = value; }
    }

    /// <summary>
    /// Dependency property for whether the tree is readonly.
    /// </summary>
    public bool IsReadOnly {
      get { return (bool) GetValue(IsReadOnlyProperty); }
      set { SetValue(IsReadOnlyProperty, value); }
    }

    /// <summary>
    /// Dependency property, getting or setting a data template to be applied uniformly to all nodes.
    /// </summary>
    public DataTemplate NodeTemplate {
      get { return (DataTemplate) GetValue(NodeTemplateProperty); }
      set { SetValue(NodeTemplateProperty, value); }
    }

    /// <summary>
    /// Get or set whether selecting a node scrolls it into the view.
    /// </summary>
    public bool ScrollOnSelection {
      get { return scrollOnSelection; }
      set { scrollOnSelection = value; }
    }

    /// <summary>
    /// Dependency property, getting or setting whether child node "button" expander is shown.
    /// </summary>
    public bool ShowButtons {
      get { return (bool) GetValue(ShowButtonsProperty); }
      set { SetValue(ShowButtonsProperty, value); }
    }

    /// <summary>
    /// Dependency property, getting or setting whether node drag "handle" is shown.
    /// </summary>
    public bool ShowHandles {
      get { return (bool) GetValue(ShowHandlesProperty); }
      set { SetValue(ShowHandlesProperty, value); }
    }

    //
    // INTERFACE
    //
    public int CountAll {
      get {
        if (Nodes == null) {
          return 0;
        }
        return Nodes.CountAll;
      }
    }

    /// <summary>
    /// Items to be displayed in the tree.
    /// </summary>
    public VisibleNodeCollection Items {
      get { return items; }
    }

    /// <summary>
    /// Get or set the data provider for the nodes in the tree.
    /// </summary>
    public ITreeNodeCollection Nodes {
      get { return nodes; }
      set { SetNodes(value, null); }
    }

    /// <summary>
    /// Get or set the vertical scroll position (in pixels).
    /// </summary>
    public double ScrollPos {
      get { return scroller == null ? 0 : scroller.VerticalOffset; }
      set {
        if (scroller != null) {
          scroller.ScrollToVerticalOffset(value);
        }
      }
    }

    /// <summary>
    /// Get or set the currently selected node in the tree.
    /// </summary>
    public ITreeNode SelectedNode {
      get { return GetValue(SelectedNodeProperty) as ITreeNode; }
      // The comparison uses nSelected, the field, and not the property. SetNodes clears that field
      // to force the event to fire.
      set {
        if (nSelected != value) {
          nSelected = value;
          SetValue(SelectedNodeProperty, value);
          OnAfterSelect(EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Get or set the data item associated with the currently selected node in the tree.
    /// </summary>
    public object SelectedValue {
      get {
        ITreeNode node = SelectedNode;
        if (node != null) {
          return node.Tag;
        }
        return null;
      }
      set { SelectedNode = FindValue(value); }
    }

    /// <summary>
    /// Begin editing the label of the currently selected node.
    /// </summary>
    public void BeginEdit() {
      BeginEdit(SelectedNode);
    }

    /// <summary>
    /// Begin editing the label of the specified node.
    /// </summary>
    /// <param name="node"></param>
    public void BeginEdit(ITreeNode node) {
      if (node == null) {
        return;
      }
      // End any previous edit
      if (nodeInEdit != null) {
        EndEdit(true);
      }
      BeforeNodeLabelEditEventArgs e = new BeforeNodeLabelEditEventArgs(node, node.Text, false);
      OnBeforeLabelEdit(e);
      if (e.Cancel) {
        return;
      }
      nodeInEdit = node;
      if (e.Label == null) {
        e.Label = "";
      }
      textLabel.Text = (e.Label.Length <= e.MaxLength) ? e.Label : e.Label.Substring(0, e.MaxLength);
      textLabel.MaxLength = e.MaxLength;
      // Selection is cleared while editing. EndEdit selects the node again.
      SelectedNode = null;

      items.Swap(node, textLabel);

      textLabel.Loaded += textLabel_Loaded;
    }

    /// <summary>
    /// Override this method to achieve some special handling at the beginning of a large-scale collection operation
    /// (sort, bulk-load, etc.)
    /// </summary>
    /// <param name="disableDuringUpdate"></param>
    public virtual void BeginUpdate(bool disableDuringUpdate) {
      nMouseDown = null;
      nMouseGrab = null;
      if (duringUpdate == 0) {
        this.disableDuringUpdate = disableDuringUpdate;
      }
      duringUpdate++;
    }

    /// <summary>
    /// Begin a bulk collection operation (where performance is enhanced by avoiding notifications to the view).
    /// </summary>
    public void BeginUpdate() {
      BeginUpdate(true);
    }

    /// <summary>
    /// Clears any highlighting from a node.
    /// </summary>
    public void ClearHighlightedNode() {
      if (nHighlight != null) {
        nHighlight = null;
      }
      timerBlink.Stop();
    }

    /// <summary>
    /// Delete the currently selected node.
    /// </summary>
    public void DeleteNode() {
      DeleteNode(SelectedNode);
    }

    /// <summary>
    /// Delete the specified node.
    /// </summary>
    /// <param name="node"></param>
    public void DeleteNode(ITreeNode node) {
      // Selection moves to the previous visible node, or to the next one when there is none,
      // before the node is removed. Nodes from another tree and deletes cancelled by BeforeDelete
      // are ignored.
      if (node == null) {
        return;
      }
      if (!BelongsToThisTree(node)) {
        return;
      }
      CustomTreeViewCancelEventArgs e = new CustomTreeViewCancelEventArgs(node, false);
      OnBeforeDelete(e);
      if (e.Cancel) {
        return;
      }
      ITreeNode prev = node.PreviousVisible;
      if (prev == null) {
        // The node's own descendants go with it, so they are skipped.
        ITreeNode next = node.NextVisible;
        while (next != null && next.Level > node.Level) {
          next = next.NextVisible;
        }
        SelectedNode = next;
      }
      else {
        SelectedNode = prev;
      }
      DeleteNodeInternal(node);
    }

    /// <summary>
    /// Override this method to achieve some special handling at the end of a large-scale collection operation
    /// (sort, bulk-load, etc.)
    /// </summary>
    public virtual void EndUpdate() {
      duringUpdate--;
    }

    /// <summary>
    /// Find the first node (descendant) with the specified text.
    /// </summary>
    /// <param name="text">Text to find</param>
    /// <returns>Node found if any</returns>
    public ITreeNode FindNodeWithText(string text) {
      if (text.Length == 0) {
        return null;
      }
      return FindNodeWithTextRecursive(Nodes, text);
    }

    /// <summary>
    /// Find the node associated with a specific data item.
    /// </summary>
    /// <param name="tag">Data item</param>
    /// <returns>Node if found</returns>
    public ITreeNode FindValue(object tag) {
      // Searches top-level nodes only, and compares by reference.
      for (ITreeNode n = Nodes.FirstNode; n != null; n = n.Next) {
        if (n.Tag == tag) {
          return n;
        }
      }
      return null;
    }

    /// <summary>
    /// Get current state.
    /// </summary>
    /// <returns>Current state</returns>
    public TreeState GetState() {
      return new TreeState {
          Nodes = Nodes,
          SelectedNode = SelectedNode,
          scroll = ScrollPos
        };
    }

    /// <summary>
    /// Applies highlighting to a different node.
    /// </summary>
    /// <param name="node"></param>
    public void HighlightNode(ITreeNode node) {
      ClearHighlightedNode();
      nHighlight = node;
      timerBlink.Interval = 3000;
      timerBlink.Start();
    }

    /// <summary>
    /// Determines if a node is visible.
    /// </summary>
    /// <param name="node"></param>
    /// <returns></returns>
    public bool IsNodeVisible(ITreeNode node) {
      return node.IsVisible;
    }

    /// <summary>
    /// Scroll such that the specified node will be in view.
    /// </summary>
    /// <param name="node"></param>
    public void ScrollIfOffscreen(ITreeNode node) {
      ScrollToNode(node);
    }

    /// <summary>
    /// Scroll the view to the top.
    /// </summary>
    public void ScrollToTop() {
      if (scroller != null) {
        scroller.ScrollToTop();
      }
    }

    /// <summary>
    /// Scroll to the specified node.
    /// </summary>
    /// <param name="node"></param>
    public void ScrollToNode(ITreeNode node) {
      if (node == null) {
        return;
      }
      if (itemsControl == null) {
        return;
      }
      itemsControl.ScrollIntoView(node);
    }

    /// <summary>
    /// Assign a new node collection (and port state).
    /// </summary>
    /// <param name="value">New collection</param>
    /// <param name="selected">New selected node</param>
    public void SetNodes(ITreeNodeCollection value, ITreeNode selected) {
      nSelected = null;
      BeginUpdate();
      if (nodes != null) {
        Unassimilate(nodes);
      }
      if (value == null) {
        // Assign an empty container.  Necessary so that the UI is initially empty.
        value = new TreeNodeCollection();
      }
      Assimilate(value);
      nodes = value;
      items.Nodes = value;

      bool oldEventOnlyOnNewSelection = eventOnlyOnNewSelection;
      eventOnlyOnNewSelection = false;

      if (selected == null) {
        SetValue(SelectedNodeProperty, null);
        OnAfterSelect(EventArgs.Empty);
      }
      else {
        SelectedNode = selected;
      }

      eventOnlyOnNewSelection = oldEventOnlyOnNewSelection;
      EndUpdate();

      OnNodesSet(EventArgs.Empty);
    }

    /// <summary>
    /// Set current state.
    /// </summary>
    /// <param name="state">Current state</param>
    public void SetState(TreeState state) {
      // State is restored only when the collection differs. Restoring the same collection leaves
      // selection and scroll as they are.
      if (Nodes != state.Nodes) {
        Nodes = state.Nodes;
        SelectedNode = state.SelectedNode;
        ScrollPos = state.scroll;
      }
    }

    /// <summary>
    /// Insert a node relative to a drop target.
    /// </summary>
    /// <param name="newNode">Node to insert</param>
    /// <param name="dropTarget">Target of insert</param>
    /// <param name="dropAction">Where to insert</param>
    public void InsertNode(ITreeNode newNode, ITreeNode dropTarget, DropAction dropAction) {
      switch (dropAction) {
      case DropAction.First:
        Nodes.Insert(0, newNode);
        break;
      case DropAction.Under:
        if (dropTarget != null) {
          dropTarget.Nodes.Add(newNode);
        }
        break;
      case DropAction.Before:
      case DropAction.After:
        // Top-level targets have no Parent, so their siblings are the root collection. Before and
        // After need a non-null dropTarget. Under with a null target is silently ignored.
        ITreeNodeCollection parent = Nodes;
        if (dropTarget.Parent != null) {
          parent = dropTarget.Parent.Nodes;
        }
        int index;
        if (dropAction == DropAction.Before) {
          index = dropTarget.Index;
        }
        else {
          // After an expanded node that has children means "first child". The marker sits between
          // the node and its first visible child, so inserting as a sibling would land below the
          // whole subtree instead.
          if (dropTarget.Nodes.Count > 0 && dropTarget.IsExpanded) {
            parent = dropTarget.Nodes;
            index = 0;
          }
          else {
            index = dropTarget.Index + 1;
          }
        }
        parent.Insert(index, newNode);
        break;
      }
    }

    /// <summary>
    /// Determines if a node belongs to this tree.
    /// </summary>
    /// <param name="node">Node to check</param>
    /// <returns>True, iff node belongs to this tree</returns>
    public bool BelongsToThisTree(ITreeNode node) {
      if (node == null) {
        return false;
      }
      if (nodes == null) {
        return false;
      }
      return nodes.IsNodeInTree(node);
    }

    /// <summary>
    /// Determines whether a node can be selected.
    /// </summary>
    /// <param name="node">Node to check</param>
    /// <returns>True, iff node is selectable</returns>
    public virtual bool CanSelectNode(ITreeNode node) {
      return node == null || node.IsSelectable;
    }

    /// <summary>
    /// Determines if a dragged node can be reordered to this node.
    /// </summary>
    /// <param name="e">Arguments to check</param>
    /// <returns></returns>
    public virtual bool CanReorderToNode(CustomTreeViewCanDropEventArgs e) {
      return BelongsToThisTree(e.DragNode) && allowReorder;
    }

    /// <summary>
    /// Determines if a node can be dragged.
    /// </summary>
    /// <param name="dragNode">Node to check</param>
    /// <returns>True, iff node can be dragged</returns>
    public virtual bool CanDragNode(ITreeNode dragNode) {
      return dragNode != null;
    }

    /// <summary>
    /// Determines if the node can have children.
    /// </summary>
    /// <param name="node">Node to check</param>
    /// <returns>True, iff the node can have children</returns>
    public virtual bool CanNodeHaveChildren(ITreeNode node) {
      return canNodesHaveChildren && node.AllowsChildren;
    }

    public override void OnApplyTemplate() {
      base.OnApplyTemplate();
      itemsControl = (ListBox) GetTemplateChild("PART_ItemsControl");
      itemsControl.ApplyTemplate();
      itemsControl.SelectionChanged += itemsControl_SelectionChanged;
      scroller = itemsControl.FindVisualChild<ScrollViewer>();
    }

    /// <summary>
    /// The ListBox's own selection is cleared on the previous node's container, and the tree's
    /// SelectedNode follows the ListBox's item.
    /// </summary>
    void itemsControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      ListBoxItem item = GetItem(nSelected);
      if (item != null) {
        item.IsSelected = false;
      }
      SelectedNode = itemsControl.SelectedItem as ITreeNode;
    }

    /// <summary>
    /// Assimilate the specified tree nodes into the custom tree view.
    /// </summary>
    /// <param name="nodes">Nodes to assimilate</param>
    protected virtual void Assimilate(ITreeNodeCollection nodes) {}

    /// <summary>
    /// Unassimilate the specified tree nodes into the custom tree view.
    /// </summary>
    /// <param name="nodes">Nodes to unassimilate</param>
    protected virtual void Unassimilate(ITreeNodeCollection nodes) {}

    /// <summary>
    /// Depth-first, in order. Matches on a prefix of the processed node text. Null entries are
    /// skipped. An empty search text returns null at once in FindNodeWithText.
    /// </summary>
    ITreeNode FindNodeWithTextRecursive(ITreeNodeCollection nodes, string text) {
      for (int i = 0; i < nodes.Count; i++) {
        ITreeNode n = nodes[i];
        if (n == null) {
          continue;
        }
        string s = StringUtilities.ProcessString(n.Text, true, true, true);
        if (s.StartsWith(text)) {
          return n;
        }
        n = FindNodeWithTextRecursive(n.Nodes, text);
        if (n != null) {
          return n;
        }
      }
      return null;
    }

    //
    // UI EVENTS
    //

    /// <summary>
    /// Fires after a node has finished editing its label.
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnAfterLabelEdit(AfterNodeLabelEditEventArgs e) {
      if (AfterLabelEdit != null) {
        AfterLabelEdit(this, e);
      }
    }

    /// <summary>
    /// Fires after selecting a node (also called BeforeSelect event fires).
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnAfterSelect(EventArgs e) {
      if (AfterSelect != null) {
        AfterSelect(this, e);
      }
    }

    /// <summary>
    /// Fires before a node has been deleted.
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnBeforeDelete(CustomTreeViewCancelEventArgs e) {
      if (BeforeDelete != null) {
        BeforeDelete(this, e);
      }
    }

    /// <summary>
    /// Fires before initiating node editing.
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnBeforeLabelEdit(BeforeNodeLabelEditEventArgs e) {
      if (BeforeLabelEdit != null) {
        BeforeLabelEdit(this, e);
      }
    }

    /// <summary>
    /// Fires before a node has changed what is selected (also called AfterSelect event fires).
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnBeforeSelect(CustomTreeViewCancelEventArgs e) {
      if (BeforeSelect != null) {
        BeforeSelect(this, e);
      }
    }

    /// <summary>
    /// Fires when a node is selected and clicked again.
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnDoubleClick(CustomTreeViewEventArgs e) {
      if (DoubleClick != null) {
        DoubleClick(this, e);
      }
    }

    /// <summary>
    /// Fires when checking/unchecking a node (not used at present).
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnNodeChecked(CustomTreeViewEventArgs e) {
      if (NodeChecked != null) {
        NodeChecked(this, e);
      }
    }

    /// <summary>
    /// Fires when the top level node collection for this tree is modified out-of-band.
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnNodeCollectionChanged(EventArgs e) {
      if (NodeCollectionChanged != null) {
        NodeCollectionChanged(this, e);
      }
    }

    /// <summary>
    /// Fires after a node collection has been applied to this tree.
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnNodesSet(EventArgs e) {
      if (NodesSet != null) {
        NodesSet(this, e);
      }
    }

    /// <summary>
    /// Fires after a drag-reorder of a node has completed.
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnReorder(CustomTreeViewEventArgs e) {
      if (Reorder != null) {
        Reorder(this, e);
      }
    }

    //
    // INTERNAL PROPERTIES
    //
    //
    protected bool EnableDelete {
      get { return enableDelete; }
      set { enableDelete = value; }
    }

    /// <summary>
    /// Determines whether a bulk collection operation is in progress (BeginUpdate/EndUpdate).
    /// </summary>
    protected bool IsDuringUpdate {
      get { return duringUpdate > 0; }
    }

    //
    // MOUSE AND KEY HANDLERS
    //
    protected override void OnPreviewKeyUp(KeyEventArgs e) {
      base.OnPreviewKeyUp(e);
      switch (e.Key) {
      case Key.Delete:
        if (textLabel.IsVisible) break;
        if (enableDelete) {
          DeleteNode();
        }
        e.Handled = true;
        break;
      case Key.F2:
        if (textLabel.IsVisible) break;
        if (AllowLabelEdit) {
          BeginEdit(SelectedNode);
        }
        e.Handled = true;
        break;
      case Key.Up:
        if (!textLabel.IsVisible && !e.IsRepeat) {
          ITreeNode p = SelectedNode;
          if (p != null) {
            // Loop until we find something selectable or we hit top
            while ((p = p.PreviousVisible) != null) {
              if (!CanSelectNode(p)) continue;
              SelectedNode = p;
              break;
            }
          }
        }
        e.Handled = true;
        break;
      case Key.Down:
        if (!textLabel.IsVisible && !e.IsRepeat) {
          ITreeNode n = SelectedNode;
          if (n != null) {
            // Loop until we find something selectable or we hit end
            while ((n = n.NextVisible) != null) {
              if (!CanSelectNode(n)) continue;
              SelectedNode = n;
              break;
            }
          }
        }
        e.Handled = true;
        break;
      case Key.Right:
        if (textLabel.IsVisible) break;
        break;
      }
    }

    protected override void OnKeyDown(KeyEventArgs e) {
      base.OnKeyDown(e);
      switch (e.Key) {
      case Key.Escape:
        if (textLabel.IsVisible) {
          EndEdit(true);
          e.Handled = true;
        }
        break;
      case Key.Return:
        if (textLabel.IsVisible) {
          EndEdit(false);
          e.Handled = true;
          break;
        }
        OnDoubleClick(new CustomTreeViewEventArgs(nSelected));
        e.Handled = true;
        break;
      }
    }

    protected virtual void DeleteNodeInternal(ITreeNode node) {
      if (node == null) {
        return;
      }
      node.Remove();
    }

    /// <summary>
    /// Pressing arms a 100 ms timer. A node becomes draggable only after the button has been held
    /// that long, which keeps ordinary clicks from turning into drags.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
      base.OnPreviewMouseLeftButtonDown(e);
      ITreeNode node = GetNode(e);
      nMouseDown = node;
      if (!CanDragNode(node)) {
        nMouseGrab = null;
        timerGrab.Stop();
      }
      else {
        timerGrab.Start();
      }
    }

    /// <summary>
    /// On release: toggle expansion (EntireNodeToggles), then toggle check state (EntireNodeChecks),
    /// then select. The release that selects a node does not arm a rename; a release on the node
    /// already selected arms it, and the next release begins it while editLabelOnNextClick is set.
    /// timerClick clears that flag after 900 ms, so a slow second click does not begin editing.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e) {
      base.OnPreviewMouseLeftButtonUp(e);
      ITreeNode node = GetNode(e);
      if (node == null) {
        return;
      }
      nMouseGrab = null;
      nMouseDown = null;
      if (entireNodeToggles) {
        node.IsExpanded = !node.IsExpanded;
      }
      if (entireNodeChecks) {
        if (node.ShowCheckBox) {
          node.IsChecked = !node.IsChecked;
        }
        else if (node.ShowRadioButton) {
          node.IsChecked = true;
        }
      }
      // Selecting a different node resets editLabelOnNextClick and arms nothing, so a double-click
      // on a node that was not selected does not begin a rename.
      if (CanSelectNode(node) && !ReferenceEquals(SelectedNode, node)) {
        SelectedNode = node;
        editLabelOnNextClick = false;
      }
      else if (editLabelOnNextClick) {
        BeginEdit(node);
      }
      else {
        if (AllowLabelEdit) {
          editLabelOnNextClick = true;
          timerClick.Start();
        }
      }
    }

    protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e) {
      base.OnPreviewMouseDoubleClick(e);
      ITreeNode node = GetNode(e);
      if (node == nSelected) {
        OnDoubleClick(new CustomTreeViewEventArgs(nSelected));
      }
    }

    /// <summary>
    /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this handler and
    /// timerClick_Elapsed only set fields and stop their timer.
    /// </summary>
    void timerGrab_Elapsed(object sender, ElapsedEventArgs e) {
      nMouseGrab = nMouseDown;
      timerGrab.Stop();
    }

    private void timerClick_Elapsed(object sender, ElapsedEventArgs e) {
      editLabelOnNextClick = false;
      timerClick.Stop();
    }

    void textLabel_Loaded(object sender, RoutedEventArgs e) {
      textLabel.Focus();
      textLabel.SelectAll();
      textLabel.Loaded -= textLabel_Loaded;
    }

    /// <summary>
    /// Losing focus commits the edit. Escape calls EndEdit(true) first, so a lost-focus that
    /// follows does nothing.
    /// </summary>
    void textLabel_LostFocus(object sender, RoutedEventArgs e) {
      EndEdit(false);
    }

    /// <summary>
    /// The node row is swapped back in before AfterLabelEdit is raised. The handler can veto the
    /// change through Cancel, and the new text is applied only if it does not. nodeInEdit is
    /// cleared before the Text is set, so a lost-focus call during that step returns at once.
    /// </summary>
    internal void EndEdit(bool cancel) {
      if (nodeInEdit == null) {
        return;
      }
      items.Swap(textLabel, nodeInEdit);
      SelectedNode = nodeInEdit;
      AfterNodeLabelEditEventArgs ex = new AfterNodeLabelEditEventArgs(nodeInEdit, textLabel.Text, cancel);
      OnAfterLabelEdit(ex);
      nodeInEdit = null;
      if (!ex.Cancel) {
        ex.Node.Text = ex.Label;
      }
    }

    /// <summary>
    /// A drag starts only once the grab timer has marked the pressed node and the pointer is still
    /// over that same node. Moving to another row first does not start a drag.
    /// </summary>
    protected override void OnPreviewMouseMove(MouseEventArgs e) {
      base.OnPreviewMouseMove(e);
      ITreeNode n = GetNode(e);
      if (nMouseGrab == n) {
        DragNode(n);
      }
    }

    /// <summary>
    /// The node is only a candidate for dragging while a grab is pending. Clearing nMouseDown and
    /// nMouseGrab first means later mouse moves can't start the drag again. DoDragDrop blocks until
    /// the drag ends, so FinishDrag runs once the drop or cancel is complete.
    /// </summary>
    void DragNode(ITreeNode dragNode) {
      if (!allowDrag) {
        return;
      }
      nMouseDown = null;
      nMouseGrab = null;
      if (dragNode == null) {
        return;
      }
      if (!BelongsToThisTree(dragNode)) {
        // don't allow drag of a node from another tree
        return;
      }

      // set up drag images, highlighting
      ListBoxItem item = GetItem(dragNode);
      DragHelper.BeginDrag(this, item);

      // perform drag-drop, dragging dragNode
      System.Windows.DragDrop.DoDragDrop(this, dragNode, DragDropEffects.All);
      DragHelper.FinishDrag();
    }

    void CustomTreeView4_GiveFeedback(object sender, GiveFeedbackEventArgs e) {
      DragHelper.OffsetDrag();
    }

    protected override void OnDragLeave(DragEventArgs e) {
      base.OnDragLeave(e);
      nDragOver = null;
      EraseInsertionPoint();
    }

    protected override void OnDragOver(DragEventArgs e) {
      base.OnDragOver(e);
      // Get current node...  
      ITreeNode node = GetNode(e);
      if (node != null) {
        CustomTreeViewCanDropEventArgs e2 = new CustomTreeViewCanDropEventArgs(e, node);
        DragOverNodeInternal(node.Header, e2);
        // Effects reflect the CanDrop result. Returning None makes the system show the no-drop
        // cursor.
        e.Effects = e2.CanDrop ? e.AllowedEffects : DragDropEffects.None;
        e.Handled = true;
      }
      else {
        // Check if dragging over whitespace outside node view 
        // Since no HitTest on data (like in Windows Forms), use ScrollViewer
        if (e.OriginalSource == scroller) {
          // Is at bottom of last node?
          UIElement uie = itemsControl;
          if (Nodes.Count > 0) {
            node = Nodes[Nodes.Count - 1];
            uie = node.Header;
          }
          CustomTreeViewCanDropEventArgs e2 = new CustomTreeViewCanDropEventArgs(e, node);
          DragOverNodeInternal(uie, e2);
          e.Effects = e2.CanDrop ? e.AllowedEffects : DragDropEffects.None;
        }
        // Dragging over whitespace...no drop
        else {
          e.Effects = DragDropEffects.None;
        }
      }
    }

    /// <summary>
    /// A reorder within this tree that passes CanReorderToNode decides the drop here, and the
    /// CanDrop event is not raised. Only other cases are left to DragOverNode and its handlers.
    /// </summary>
    void DragOverNodeInternal(UIElement item, CustomTreeViewCanDropEventArgs e) {
      // Overridden before?
      if (CanReorderToNode(e)) {
        e.CanDrop = true;
        e.ShowInsertionPoint = true;
      }
      else {
        DragOverNode(e);
      }

      // Display insertion point if node selected and we can drop
      bool created = false;
      // The marker is recreated or re-anchored only when the target changes. Otherwise only its
      // DropAction is updated, so moving within one row doesn't rebuild the adorner.
      if (e.CanDrop) {
        if (nDragOver != e.DropTarget) {
          nDragOver = e.DropTarget;
          created = true;
        }
        if (e.ShowInsertionPoint) {
          if (insertionPoint == null) {
            CreateInsertionPoint(e.DropTarget);
            created = true;
          }
          dropAction = GetDropAction(e.DropTarget);
          insertionPoint.DropAction = dropAction;
          if (created) {
            insertionPoint.TransformToVisual(item);
          }
        }
        else {
          if (insertionPoint != null) {
            EraseInsertionPoint();
          }
        }
      }
    }

    protected virtual void DragOverNode(CustomTreeViewCanDropEventArgs e) {
      if (CanDrop != null) {
        CanDrop(this, e);
      }
    }

    void EraseInsertionPoint() {
      if (insertionPoint != null) {
        AdornerLayer al = AdornerLayer.GetAdornerLayer(this);
        al.Remove(insertionPoint);
        insertionPoint = null;
      }
    }

    protected virtual void CreateInsertionPoint(ITreeNode node) {
      EraseInsertionPoint();
      insertionPoint = new InsertionPointAdorner(node != null ? (UIElement) node.Header : itemsControl);
      AdornerLayer al = AdornerLayer.GetAdornerLayer(this);
      al.Add(insertionPoint);
    }

    /// <summary>
    /// Splits the target row's header height into bands. For a 30 px row: Y &lt;= 9.9 gives Before.
    /// 9.9 &lt; Y &lt;= 19.8 gives Under, but only if the node can have children and is collapsed
    /// or childless. Any other Y below 15 gives Before, and the rest gives After. An empty tree
    /// always gives First, without reading the target, which may then be null.
    /// </summary>
    DropAction GetDropAction(ITreeNode dropTarget) {
      if (Nodes.Count == 0) {
        return DropAction.First;
      }
      FrameworkElement fe = dropTarget.Header as FrameworkElement;
      Point position = MouseUtilities.GetMousePosition(fe);
      double height = fe.ActualHeight;
      // Only allow drop as child if node can have children
      if (CanNodeHaveChildren(dropTarget)) {
        // An expanded node that has children is excluded from Under. For such a node InsertNode
        // treats After as "first child", which gives the same visual result.
        if (dropTarget.Nodes.Count == 0 || !dropTarget.IsExpanded) {
          // 0.33 and 0.66 mark the middle third of the row as the drop-as-child band.
          if (position.Y > height * 0.33 && position.Y <= height * 0.66) {
            return DropAction.Under;
          }
        }
      }
      if (position.Y < (height / 2)) {
        return DropAction.Before;
      }
      return DropAction.After;
    }

    /// <summary>
    /// The insertion marker is erased before any early return, so a rejected drop never leaves the
    /// adorner behind. dropAction and nDragOver are values left by the last DragOver, so the drop
    /// uses the position the marker last showed.
    /// </summary>
    protected override void OnDrop(DragEventArgs dea) {
      EraseInsertionPoint();
      CustomDragDrop4EventArgs ea = new CustomDragDrop4EventArgs(this, dea, dropAction, nDragOver);
      if (ea.DragNode == null) {
        // not a valid node being dragged
        return;
      }
      if (BelongsToThisTree(ea.DragNode)) {
        // Source of drag is this tree
        if (!allowReorder) {
          // reorder disallowed
          return;
        }
        if (ea.DropTarget == null) {
          return;
        }
        // Prevent insertion of node into one of its own children
        for (ITreeNode p = ea.DropTarget.Parent; p != null; p = p.Parent) {
          if (ea.DragNode == p) {
            return;
          }
        }
        //Check if we are trying to insert our node where it already is
        if (ea.DragNode == ea.DropTarget) {
          SelectedNode = ea.DragNode;
          return;
        }
        OnDragReorder(ea);
      }
      else {
        OnDragDrop(ea);
      }
      // Only drops that were carried out reach the base call. Every rejected case returns before
      // it.
      base.OnDrop(dea);
    }

    /// <summary>
    /// The node must be removed before reinsertion, so that its Index and parent no longer count
    /// it. BeginUpdate(false) clears any pending grab so the mouse-up that follows can't start a
    /// second drag. Selecting and scrolling happen after the move, so they see the node in its new
    /// place.
    /// </summary>
    protected virtual void OnDragReorder(CustomDragDrop4EventArgs e) {
      BeginUpdate(false);
      e.DragNode.Remove();
      e.InsertNode();
      SelectedNode = e.DragNode;
      EndUpdate();
      ScrollToNode(e.DragNode);

      OnReorder(new CustomTreeViewEventArgs(e.DragNode));
    }

    protected virtual void OnDragDrop(CustomDragDrop4EventArgs e) {
      if (DragDrop != null) {
        e.Handled = false;
        DragDrop(this, e);
      }
    }

    protected override void OnMouseRightButtonUp(MouseButtonEventArgs e) {
      base.OnMouseRightButtonUp(e);
      contextNode = GetNode(e);
      if (contextNode != null && NodeContextMenu != null) {
        NodeContextMenu(this, new CustomTreeViewEventArgs(contextNode));
      }
    }

    //
    // UI OPERATIONS
    //
    protected ListBoxItem GetItem(ITreeNode node) {
      if (node == null) {
        return null;
      }
      return itemsControl.ItemContainerGenerator.ContainerFromItem(node) as ListBoxItem;
    }

    /// <summary>
    /// Clicks on a NodeHandle resolve to no node, so the handle doesn't select, toggle or start a
    /// grab.
    /// </summary>
    ITreeNode GetNode(RoutedEventArgs e) {
      var v = e.OriginalSource as Visual;
      if (v == null) {
        return null;
      }
      if (e.OriginalSource is NodeHandle) {
        return null;
      }
      var container = GetItemContainer(v);
      if (container == null) {
        return null;
      }
      return itemsControl.ItemContainerGenerator.ItemFromContainer(container) as ITreeNode;
    }


    /// <summary>
    ///  returns the model ancestor of the given visual.
    ///  implementation walks up from the visual and checks
    ///  - that there exists an itemscontrol higher up the tree than the visual, and
    ///  - if there is an item corresponding to visual
    /// </summary>
    public FrameworkElement GetItemContainer(Visual bottomMostVisual) {
      FrameworkElement result = null;
      if (itemsControl != null && bottomMostVisual != null) {
        if (itemsControl.Items.Count >= 1) {
          var container = itemsControl.ItemContainerGenerator.ContainerFromIndex(0);
          if (container != null) {
            var ty = container.GetType();
            result = FindAncestor(ty, bottomMostVisual);

            if (result != null) {
              if (result.DataContext != null) {
                var c = itemsControl.ItemContainerGenerator.ContainerFromItem(result.DataContext) as FrameworkElement;
                if (result != c) {
                  result = null;
                }
              }
            }
          }
        }
      }
      return result;
    }

    //walks up the visual tree from visual until it finds element of specified type
    public static FrameworkElement FindAncestor(System.Type ancestorType, Visual visual) {
      while (visual != null && !ancestorType.IsInstanceOfType(visual)) {
        visual = (Visual) VisualTreeHelper.GetParent(visual);
      }

      return visual as FrameworkElement;
    }

    /// <summary>
    /// Returns the first payload in any format that is an ITreeNode, or null.
    /// </summary>
    public static ITreeNode GetDragNode(DragEventArgs e) {
      foreach (var format in e.Data.GetFormats()) {
        var data = e.Data.GetData(format);
        if (data is ITreeNode) {
          return (ITreeNode) data;
        }
      }
      return null;
    }

    #region HELPERS
    
    protected override void OnPreviewQueryContinueDrag(QueryContinueDragEventArgs e) {
      base.OnPreviewQueryContinueDrag(e);

      switch (e.Action) {
      // Both cancel and drop stop auto-scrolling. Without this the timer would keep scrolling
      // after the drag ends.
      case DragAction.Cancel:
      case DragAction.Drop:
        CancelDrag();
        break;
      case DragAction.Continue:
        // Get position relative to the scroll viewer.
        var position = MouseUtilities.GetMousePosition(this);

        // Drag up or down?
        if (position.Y < DragMargin || position.Y > RenderSize.Height - DragMargin) {
          // Create a timer to handle scrolling in the background.
          if (_dragScrollTimer == null) {
            _dragVelocity = DragInitialVelocity;
            _dragScrollTimer = new DispatcherTimer();
            _dragScrollTimer.Tick += TickDragScroll;
            // DragInterval is in milliseconds. The velocity and acceleration constants are per
            // millisecond, so a step is velocity * 30.
            _dragScrollTimer.Interval = new TimeSpan(0, 0, 0, 0, (int)DragInterval);
            _dragScrollTimer.Start();
          }
        }
        break;
      }
    }

    /// <summary>
    /// Runs on the UI thread because it is a DispatcherTimer, so it can touch the scroller
    /// directly. Any tick where the pointer is outside the scroller or outside both edge bands
    /// stops the timer. A later QueryContinueDrag in an edge band starts a fresh timer at the
    /// initial velocity.
    /// </summary>
    private void TickDragScroll(object sender, EventArgs e) {
      var continueDragging = true;

      // Ensure scroll viewer is capturing mouse events.
      if (IsLoaded) {
        // Get position relative to the scroll viewer.
        var bounds = new Rect(scroller.RenderSize);
        var position = MouseUtilities.GetMousePosition(scroller);

        if (bounds.Contains(position)) {
          // Drag up or down?
          if (position.Y < DragMargin) {
            DragScroll(DragDirection.Up);
            continueDragging = false;
          }
          else if (position.Y > RenderSize.Height - DragMargin) {
            DragScroll(DragDirection.Down);
            continueDragging = false;
          }
        }
      }

      // continueDragging starts as true and is set to false only after a scroll step, so a true
      // value here means "stop auto-scrolling".
      if (continueDragging)
        CancelDrag();
    }

    private void CancelDrag() {
      if (_dragScrollTimer != null) {
        _dragScrollTimer.Tick -= TickDragScroll;
        _dragScrollTimer.Stop();
        _dragScrollTimer = null;
      }
    }

    private enum DragDirection { Down, Up }

    private void DragScroll(DragDirection direction) {
      var up = direction == DragDirection.Up;

      // Calculate new height.
      var height = Math.Max(0, scroller.VerticalOffset + (up ? -(_dragVelocity*DragInterval) : _dragVelocity*DragInterval));

      // Scroll to new position.
      scroller.ScrollToVerticalOffset(height);

      // Accelerate.
      _dragVelocity = Math.Min(DragMaxVelocity, _dragVelocity + DragAcceleration*DragInterval);
    }

    #endregion
  }
}
 
 #endregion
