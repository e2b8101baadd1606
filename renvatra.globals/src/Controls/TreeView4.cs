/*
 * Shows a tree of ITreeNode objects as a flat list of visible rows inside a templated ListBox, and
 * handles selection, label editing, deletion, and drag-and-drop for those rows. Keyboard and mouse
 * handlers work out which node and which part of it was hit, then route selection through the
 * SelectedNode setter, which raises BeforeSelect, stores the choice, pushes it to the ListBox and
 * raises AfterSelect from a dispatcher callback. Label editing swaps a node's row for one shared
 * TextBox and swaps it back in EndEdit. Drags start in OnPreviewMouseMove and are tracked in
 * OnDragOver with an insertion adorner. OnDrop then either moves the node within this tree or
 * passes it to the DragDrop event, while a timer scrolls when the pointer nears the top or bottom
 * edge. Until OnApplyTemplate has run, itemsControl and scroller are null and the visual
 * operations return early.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using RENVATRA.Controls;
using RENVATRA.Controls.Decorators;
using RENVATRA.Controls.Utilities;


namespace RENVATRA.Controls {
    /// <summary>
    /// OnApplyTemplate casts this part to ListBox and calls ApplyTemplate on it at once, so a
    /// template must supply a ListBox under this name.
    /// </summary>
    [TemplatePart(Name = "PART_ItemsControl", Type = typeof(ListBox))]
    public class TreeView4 : Control {
        // Constants
        public const double MIN_DRAG_DISTANCE = 5.0;
        /// <summary>
        /// With these values the first scroll tick moves 0.05 × 30 = 1.5 pixels, and each tick adds
        /// 0.0005 × 30 = 0.015 to the velocity. The cap of 2 pixels per ms, or 60 pixels per tick,
        /// is reached after (2 − 0.05) / 0.015 = 130 ticks, about 3.9 seconds.
        /// </summary>
        private const double DragInterval = 30; // 30ms = ~33fps 
        private const double DragAcceleration = 0.0005; // Pixels the scroll accelerates by per ms
        private const double DragMaxVelocity = 2;       // Pixels per ms
        private const double DragInitialVelocity = 0.05;// Pixels per ms
        private const double DragMargin = 40;           // Distance from edges to start scrolling
        
        /// <summary>
        /// All of these are registered in the static constructor, which runs before any instance
        /// can read them.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty;
        public static readonly DependencyProperty ItemsProperty;
        public static readonly DependencyProperty NodeTemplateProperty;
        public static readonly DependencyProperty SelectedNodeProperty;
        public static readonly DependencyProperty ShowButtonsProperty;
        public static readonly DependencyProperty ShowHandlesProperty;

        /// <summary>
        /// Attached property that any UIElement can carry; it is read and written only through
        /// GetIsInReadOnlyTree and SetIsInReadOnlyTree and defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsInReadOnlyTreeProperty;

        /// <summary>
        /// Flat list of visible rows that the template shows through ItemsProperty. SetNodes points
        /// it at the current root collection, and label editing swaps a node and the edit TextBox
        /// inside it. It is readonly, so the instance stored in ItemsProperty stays valid.
        /// </summary>
        private readonly VisibleNodeCollection items = new VisibleNodeCollection();
        /// <summary>
        /// Root collection. It is only replaced through SetNodes, which first detaches this
        /// control's handlers from the previous collection.
        /// </summary>
        private ITreeNodeCollection nodes;
        private bool enableDelete = true;
        private bool allowDrag = true;
        /// <summary>
        /// When true, a click anywhere on a node's body toggles its expansion and its check state,
        /// not only a click on the handle or the check button.
        /// </summary>
        private bool entireNodeToggles = true;
        /// <summary>
        /// When true, the SelectedNode setter ignores an assignment of the node that is already
        /// selected. SetNodes clears it for one assignment so that a new tree always raises the
        /// selection events.
        /// </summary>
        private bool eventOnlyOnNewSelection = true;
        private bool scrollOnSelection = false;
        private bool allowLabelEdit = true;
        private bool disableDuringUpdate = true;
        private DateTime lastScroll = new DateTime(0);
        /// <summary>
        /// Node under the pointer when the left button went down; it is the only node a drag can
        /// start from. It is cleared when the button is released over a node, when a drag starts,
        /// and in BeginUpdate.
        /// </summary>
        protected ITreeNode nMouseDown;
        /// <summary>
        /// Backing selection that the setter compares against and that SyncSelectionToVisual pushes
        /// into the ListBox; the SelectedNode getter reads the dependency property instead.
        /// </summary>
        protected ITreeNode nSelected;
        /// <summary>
        /// Drop target accepted during the latest drag-over; OnDrop passes it on as the target.
        /// </summary>
        private ITreeNode nDragOver = null;
        /// <summary>
        /// Drop position computed during the latest drag-over that showed an insertion point;
        /// OnDrop hands it to the drop arguments.
        /// </summary>
        private DropAction dropAction;
        /// <summary>
        /// One TextBox reused for every label edit; its IsVisible state is how the key handlers
        /// tell whether an edit is in progress.
        /// </summary>
        private TextBox textLabel = null;
        private ITreeNode contextNode = null;
        /// <summary>
        /// Nesting depth of BeginUpdate/EndUpdate pairs; IsDuringUpdate is true while it is above
        /// zero.
        /// </summary>
        private int duringUpdate = 0;
        private bool allowReorder = false;
        private bool editLabelOnMouseUp = false;    // Set when label is edited in response to a mouse click
        /// <summary>
        /// Pointer position relative to this control at the last left-button press; the drag
        /// threshold is measured from it.
        /// </summary>
        private Point nGrabLocation = new Point();
        private ScrollViewer scroller;
        private ListBox itemsControl;
        private InsertionPointAdorner insertionPoint;
        /// <summary>
        /// Node whose row is currently replaced by textLabel. Non-null means an edit is active, and
        /// the mouse handlers then leave the click to the TextBox.
        /// </summary>
        private ITreeNode nodeInEdit = null;
        /// <summary>
        /// True only while SetNodes runs; it is passed into the selection-change arguments so
        /// AfterSelect handlers can tell a tree swap from a user selection.
        /// </summary>
        private bool duringSetNodes;
        private bool canNodesHaveChildren = true;

        public event AfterNodeLabelEditEventHandler AfterLabelEdit;
        public event EventHandler<ITreeNodeChangedEventArgs> AfterSelect;
        public event TreeView4CancelEventHandler BeforeDelete;
        public event BeforeNodeLabelEditEventHandler BeforeLabelEdit;
        public event TreeView4CancelEventHandler BeforeSelect;
        public event TreeView4CanDropEventHandler CanDrop;
        public event CustomDragDrop4EventHandler DragDrop;
        public event TreeView4EventHandler DoubleClick;
        public event TreeView4EventHandler NodeChecked;
        public event TreeView4EventHandler NodeClicked;
        public event EventHandler NodeCollectionChanged;
        public event TreeView4EventHandler NodeContextMenu;
        public event EventHandler NodesSet;
        public event EventHandler<ReorderTreeNodeEventArgs> Reorder;
        
        /// <summary>
        /// Assigning Nodes goes through SetNodes with an empty collection, so nodes is never null
        /// after construction. The selection it clears does not touch textLabel, which is created
        /// afterwards.
        /// </summary>
        public TreeView4() {
            this.Nodes = new TreeNodeCollection();

            // The same items instance is stored once and never replaced; later changes reach the
            // template through the collection itself.
            this.SetValue(ItemsProperty, items);

            this.GiveFeedback += new GiveFeedbackEventHandler(TreeView4_GiveFeedback);

            this.textLabel = new TextBox();
            // Moving focus away from the edit box commits the edit, just as Return does.
            this.textLabel.LostFocus += new RoutedEventHandler(this.textLabel_LostFocus);
        }

        /// <summary>
        /// The default style key makes WPF look up the control template registered for TreeView4,
        /// which must contain PART_ItemsControl.
        /// </summary>
        static TreeView4() {
            // Create style and behavior
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeView4), new FrameworkPropertyMetadata(typeof(TreeView4)));

            // Register properties
            IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TreeView4), new FrameworkPropertyMetadata(false));
            ItemsProperty = DependencyProperty.Register("Items", typeof(VisibleNodeCollection), typeof(TreeView4), new FrameworkPropertyMetadata());
            NodeTemplateProperty = DependencyProperty.Register("NodeTemplate", typeof(DataTemplate), typeof(TreeView4), new FrameworkPropertyMetadata());
            // A binding writes this property through SetValue, not through the CLR setter. Such
            // writes therefore raise neither BeforeSelect nor AfterSelect and leave nSelected
            // unchanged.
            SelectedNodeProperty = DependencyProperty.Register("SelectedNode", typeof(ITreeNode), typeof(TreeView4), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedNodePropertyChanged));
            ShowButtonsProperty = DependencyProperty.Register("ShowButtons", typeof(bool), typeof(TreeView4), new FrameworkPropertyMetadata(false));
            ShowHandlesProperty = DependencyProperty.Register("ShowHandles", typeof(bool), typeof(TreeView4), new FrameworkPropertyMetadata(true));

            IsInReadOnlyTreeProperty = DependencyProperty.RegisterAttached("IsInReadOnlyTree", typeof(bool), typeof(TreeView4), new FrameworkPropertyMetadata(false));
        }

        // Properties
        public bool AllowDelete {
            get {
                return enableDelete;
            }
            set {
                enableDelete = value;
            }
        }

        public bool AllowDrag {
            get {
                return allowDrag;
            }
            set {
                allowDrag = value;
            }
        }

        public bool AllowLabelEdit {
            get {
                return allowLabelEdit;
            }
            set {
                allowLabelEdit = value;
            }
        }

        /// <summary>
        /// Turning reordering on also turns on AllowDrop and AllowDrag; turning it off leaves both
        /// as they were.
        /// </summary>
        public bool AllowReorder {
            get {
                return allowReorder;
            }
            set {
                allowReorder = value;
                if (value) {
                    AllowDrop = true;
                    AllowDrag = true;
                }
            }
        }

        public bool CanNodesHaveChildren {
            get {
                return canNodesHaveChildren;
            }
            set {
                canNodesHaveChildren = value;
            }
        }

        /// <summary>
        /// Returns 0 when there is no root collection; otherwise the count comes from the
        /// collection itself.
        /// </summary>
        public int CountAll {
            get {
                if (Nodes == null)
                    return 0;
                return Nodes.CountAll;
            }
        }

        public bool EnableScrollOnDrag {
            get {
                return scrollOnDrag;
            }
            set {
                scrollOnDrag = value;
            }
        }

        public bool EntireNodeToggles {
            get {
                return entireNodeToggles;
            }
            set {
                entireNodeToggles = value;
            }
        }

        public bool IsReadOnly {
            get {
                return (bool)this.GetValue(IsReadOnlyProperty);
            }
            set {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        public VisibleNodeCollection Items {
            get {
                return items;
            }
        }

        /// <summary>
        /// SetNodes touches visual state, so it runs on the dispatcher thread. A call from another
        /// thread is handed to Dispatcher.InvokeSafe. Either way the new tree starts with no
        /// selection.
        /// </summary>
        public ITreeNodeCollection Nodes {
            get {
                return nodes;
            }
            set {
                if (Dispatcher.CheckAccess()) {
                    SetNodes(value, null);
                } else {
                    Dispatcher.InvokeSafe(() => {
                        SetNodes(value, null);
                    });
                }
            }
        }

        public DataTemplate NodeTemplate {
            get {
                return (DataTemplate)GetValue(NodeTemplateProperty);
            }
            set {
                SetValue(NodeTemplateProperty, value);
            }
        }

        /// <summary>
        /// Before the template is applied, the getter reports 0 and the setter has no effect.
        /// </summary>
        public double ScrollPos {
            get {
                if (scroller != null) {
                    return scroller.VerticalOffset;
                }
                return 0;
            }
            set {
                if (scroller != null) {
                    scroller.ScrollToVerticalOffset(value);
                }
            }
        }

        public virtual ITreeNode SelectedNode {
            get {
                return this.GetValue(SelectedNodeProperty) as ITreeNode;
            }
            set {
                // Reselecting the current node is a no-op unless eventOnlyOnNewSelection has been
                // cleared, as SetNodes does.
                if (nSelected == value && eventOnlyOnNewSelection)
                    return;

                //Cancel if expectng so
                TreeView4CancelEventArgs beforeSelect = new TreeView4CancelEventArgs(value, false);
                OnBeforeSelect(beforeSelect);
                // On a veto the selection stays at nSelected. If a different node was requested,
                // any open edit is cancelled and the ListBox is reset to nSelected, so the visual
                // state matches the unchanged selection.
                if (beforeSelect.Cancel) {
                    if (nSelected != value) {
                        this.EndEdit(true, false);
                        SyncSelectionToVisual();
                    }
                    return;
                }
                
                // The arguments are built before nSelected is overwritten, so they carry both the
                // new and the previous node.
                ITreeNodeChangedEventArgs e = new ITreeNodeChangedEventArgs(value, nSelected, duringSetNodes);
                nSelected = value;

                SetValue(SelectedNodeProperty, value);
                SyncSelectionToVisual();
                // AfterSelect is raised from a dispatcher callback after WPF.DoEvents rather than
                // inline. The arguments were captured earlier, so handlers see this change even if
                // another selection follows.
                this.Dispatcher.InvokeSafe(() => {
                    WPF.DoEvents();
                    OnAfterSelect(e);
                });
            }
        }

        /// <summary>
        /// Maps the selection to and from node Tag values; setting a value that FindValue does not
        /// find selects null.
        /// </summary>
        public virtual object SelectedValue {
            get {
                var selectedNode = this.SelectedNode;
                if (selectedNode != null) {
                    return selectedNode.Tag;
                }
                return null;
            }
            set {
                SelectedNode = this.FindValue(value);
            }
        }

        public bool ScrollOnSelection {
            get {
                return scrollOnSelection;
            }
            set {
                scrollOnSelection = value;
            }
        }

        public bool ShowButtons {
            get {
                return (bool)GetValue(ShowButtonsProperty);
            }
            set {
                SetValue(ShowButtonsProperty, value);
            }
        }

        public bool ShowHandles {
            get {
                return (bool)GetValue(ShowHandlesProperty);
            }
            set {
                SetValue(ShowHandlesProperty, value);
            }
        }

        // Public Methods
        public void BeginEdit() {
            BeginEdit(SelectedNode);
        }

        public void BeginEdit(ITreeNode node) {
            // Editing the node already in edit is ignored. Any other open edit is cancelled first,
            // so only one node is edited at a time.
            if (node == null || nodeInEdit == node)
                return;
            if (nodeInEdit != null) {
                EndEdit(true, true);
            }

            // Setup and raise event
            var label = node.Text;
            BeforeNodeLabelEditEventArgs e = new BeforeNodeLabelEditEventArgs(node, label, false);
            // BeforeLabelEdit handlers can cancel the edit or replace Label and MaxLength before
            // the text box is filled.
            OnBeforeLabelEdit(e);
            // Cancel?
            if (e.Cancel)
                return;

            nodeInEdit = node;

            // Setup and show textbox
            // Text
            if (e.Label == null)
                textLabel.Text = "";
            else
                textLabel.Text = e.Label.Length > e.MaxLength ? e.Label.Substring(0, e.MaxLength) : e.Label;
            // MaxLength
            textLabel.MaxLength = e.MaxLength;
            // Stylistic things
            items.Swap(node, textLabel);
            this.textLabel.Loaded += new RoutedEventHandler(textLabel_Loaded);
        }

        /// <summary>
        /// Only the outermost call records disableDuringUpdate, so nested calls keep the outer
        /// setting. Clearing nMouseDown stops a pending press from starting a drag.
        /// </summary>
        public virtual void BeginUpdate(bool disableDuringUpdate) {
            nMouseDown = null;
            if (duringUpdate == 0)
                this.disableDuringUpdate = disableDuringUpdate;
            duringUpdate++;
        }

        public void BeginUpdate() {
            BeginUpdate(true);
        }

        public void DeleteNode() {
            DeleteNode(SelectedNode);
        }

        public void DeleteNode(ITreeNode node) {
            if (node == null)
                return;
            // Nodes from another tree are ignored, as are deletions that a BeforeDelete handler
            // cancels.
            if (!BelongsToThisTree(node))
                return;
            
            TreeView4CancelEventArgs e = new TreeView4CancelEventArgs(node, false);
            OnBeforeDelete(e);
            if (e.Cancel) {
                return;
            }

            // New selection
            ITreeNode previous = node.PreviousVisible;
            if (previous == null) {
                // The node's own descendants go with it, so they are skipped.
                ITreeNode next = node.NextVisible;
                while (next != null && next.Level > node.Level)
                    next = next.NextVisible;
                SelectedNode = next;
            } else {
                SelectedNode = previous;
            }
            // Delete node
            DeleteNodeInternal(node);
        }

        /// <summary>
        /// Pairs with BeginUpdate; it only lowers the counter that IsDuringUpdate reads.
        /// </summary>
        public virtual void EndUpdate() {
            duringUpdate--;
        }

        public ITreeNode FindNodeWithText(string text) {
            // An empty search text returns null instead of matching every node.
            if (text.Length == 0) {
                return null;
            }
            return FindNodeWithTextRecursive(Nodes, text);
        }

        /// <summary>
        /// Starts at Nodes.FirstNode and follows Next links, matching with Object.Equals, so a null
        /// tag matches the first node whose Tag is null.
        /// </summary>
        public ITreeNode FindValue(object tag) {
            for (var node = this.Nodes.FirstNode; node != null; node = node.Next) {
                if (Object.Equals(node.Tag, tag)) {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Captures references only: the root collection, the selected node and the vertical
        /// offset.
        /// </summary>
        public TreeState GetState() {
            return new TreeState { Nodes = Nodes, SelectedNode = SelectedNode, scroll = ScrollPos};
        }

        /// <summary>
        /// A node counts as in view when its row overlaps the scroll viewport at all, so a partly
        /// visible row returns true. Hidden nodes and rows without a generated container return
        /// false.
        /// </summary>
        public bool IsNodeInView(ITreeNode node) {
            if (scroller == null)
                return false;

            if (!node.IsVisible) // it might be in a collapsed node
                return false;

            var item = GetItem(node);
            if (item == null)
                return false;

            // Get the bounding rectangle of the item relative to the ScrollViewer
            var itemRect = item.TransformToAncestor(scroller)
                .TransformBounds(new Rect(new Point(0.0, 0.0), item.RenderSize));

            var clippedRect = Rect.Intersect(
                new Rect(new Point(0.0, 0.0), scroller.RenderSize),
                itemRect
            );

            // the ItemsControl bounds define the bounds of the ListBox, which allows it to be outside the view of the scroller and still be "visible" per environment below
            if (clippedRect == Rect.Empty)
                return false;

            return true;
        }

        public void ScrollIfOffscreen(ITreeNode node) {
            if (node == null) {
                return;
            }

            // Scrolling happens only when no part of the row is visible, so rows already on screen
            // do not jump.
            if (IsNodeInView(node)) {
                return;
            }

            ScrollToNode(node);
        }

        public void ScrollToTop() {
            if (scroller != null) {
                scroller.ScrollToTop();
            }
        }

        /// <summary>
        /// Uses ListBox.ScrollIntoView on the node as an item, so it does nothing until the
        /// template has been applied.
        /// </summary>
        public void ScrollToNode(ITreeNode node) {
            if (node == null)
                return;
            if (itemsControl == null)
                return;

            itemsControl.ScrollIntoView(node);
        }
        
        public void SetNodes(ITreeNodeCollection value, ITreeNode selected) {
            this.duringSetNodes = true;
            // Clearing nSelected first makes the selection event for the new tree report no
            // previous node.
            nSelected = null;
            BeginUpdate();
            // Handlers are detached from the old root before attaching to the new one, so changes
            // in a discarded tree no longer reach this control.
            if (nodes != null)
                Unassimilate(nodes);

            // A null tree is replaced by an empty collection, keeping nodes non-null for every
            // other member.
            if (value == null)
                value = new TreeNodeCollection();
            Assimilate(value);
            nodes = value;
            items.Nodes = value;
            ScrollToTop();

            // Clearing the flag forces the setter to run even when selected equals the old
            // selection, so BeforeSelect and AfterSelect always fire for a new tree. The flag is
            // restored right afterwards.
            bool oldEventOnlyOnNewSelection = eventOnlyOnNewSelection;
            eventOnlyOnNewSelection = false;
            SelectedNode = selected;
            eventOnlyOnNewSelection = oldEventOnlyOnNewSelection;

            EndUpdate();
            this.duringSetNodes = false;
            // NodesSet is raised after duringSetNodes is reset, once the new tree and its
            // selection are in place.
            OnNodesSet(EventArgs.Empty);
        }

        public void SetState(TreeState state) {
            if (this.Nodes != state.Nodes) {
                this.Nodes = state.Nodes;
                this.SelectedNode = state.SelectedNode;
                this.ScrollPos = state.scroll;
            }
        }

        /// <summary>
        /// Returns the collection that received the node, or null when nothing was inserted. For
        /// example, with target T at Index 2 under parent P: Before inserts at P[2], pushing T
        /// down. After on a collapsed T inserts at P[3]. After on an expanded T with children makes
        /// the node T's first child. Under appends it as T's last child.
        /// </summary>
        public ITreeNodeCollection InsertNode(ITreeNode newNode, ITreeNode dropTarget, DropAction dropAction) {
            switch (dropAction) {
                case DropAction.First:
                    Nodes.Insert(0, newNode);
                    return Nodes;
                case DropAction.Before:
                case DropAction.After:
                    if (dropTarget != null) {
                        ITreeNodeCollection collection = Nodes;
                        if (dropTarget.Parent != null)
                            collection = dropTarget.Parent.Nodes;
                        int index;
                        if (dropAction == DropAction.Before)
                            index = dropTarget.Index;
                        else if (dropTarget.Nodes.Count > 0 && dropTarget.IsExpanded) {
                            collection = dropTarget.Nodes;
                            index = 0;
                        }
                        else {
                            index = dropTarget.Index + 1;
                        }
                        // An index outside 0..Count is logged and nothing is inserted; the method
                        // then falls through to return null.
                        if (index >= 0 && index <= collection.Count) {
                            collection.Insert(index, newNode);
                            return collection;
                        }
                        else {
                            AppUtilities.AppLog.WriteLine("TreeView4.InsertNode: failed to insert node " + dropAction.ToString().ToLower() + "\"" + (dropTarget == null ? "<null>" : dropTarget.ToString()) + "\"; drop target is invalid.");
                        }

                    }
                    break;
                case DropAction.Under:
                    if (dropTarget != null) {
                        dropTarget.Nodes.Add(newNode);
                        return dropTarget.Nodes;
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// False for a null node or a missing root; otherwise the root collection decides
        /// membership.
        /// </summary>
        public bool BelongsToThisTree(ITreeNode node) {
            if (node == null)
                return false;
            if (nodes == null)
                return false;
            return nodes.IsNodeInTree(node);
        }

        /// <summary>
        /// A null node counts as selectable. The arrow keys use this check to skip nodes whose
        /// IsSelectable is false.
        /// </summary>
        public virtual bool CanSelectNode(ITreeNode node) {
            return node == null || node.IsSelectable;
        }

        /// <summary>
        /// In the base rule, reordering applies only to nodes dragged from this tree while
        /// AllowReorder is on. Overrides can widen it, and DragOverNodeInternal then accepts the
        /// drop without asking CanDrop handlers.
        /// </summary>
        public virtual bool CanReorderToNode(TreeView4CanDropEventArgs e) {
            return BelongsToThisTree(e.DragNode) && allowReorder;
        }

        public virtual bool CanDragNode(ITreeNode dragNode) {
            return dragNode != null;
        }

        /// <summary>
        /// Both the control-wide switch and the node's own AllowsChildren must allow children;
        /// GetDropAction offers Under only then.
        /// </summary>
        public virtual bool CanNodeHaveChildren(ITreeNode node) {
            return canNodesHaveChildren && node.AllowsChildren;
        }

        public static bool GetIsInReadOnlyTree(UIElement element) {
            return (bool)element.GetValue(IsInReadOnlyTreeProperty);
        }

        public static void SetIsInReadOnlyTree(UIElement element, bool value) {
            element.SetValue(IsInReadOnlyTreeProperty, value);
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            itemsControl = this.GetTemplateChild("PART_ItemsControl") as ListBox;
            // The ListBox's own template is applied at once so that its inner ScrollViewer can be
            // found now. Any selection made before loading is then pushed into the ListBox.
            itemsControl.ApplyTemplate();
            scroller = itemsControl.FindVisualChild<ScrollViewer>();
            SyncSelectionToVisual();
        }
        
        // Property side effects
        private static void SelectedNodePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            var treeView = obj as TreeView4;
        }

        // Utility
        protected virtual void Assimilate(ITreeNodeCollection nodes) {
            // Subscribes to the root collection's NodeChecked and CollectionChanged events, then
            // visits every existing node through the virtual per-node hook.
            nodes.NodeChecked += new TreeView4EventHandler(nodes_NodeChecked);
            nodes.CollectionChanged += new CollectionChangedEventHandler(nodes_CollectionChanged);
            AssimilateNodesRecursive(nodes);
        }

        protected virtual void Unassimilate(ITreeNodeCollection nodes) {
            // Removing with a new delegate instance works because delegates compare equal when
            // their target and method match.
            nodes.NodeChecked -= new TreeView4EventHandler(nodes_NodeChecked);
            nodes.CollectionChanged -= new CollectionChangedEventHandler(nodes_CollectionChanged);
            UnassimilateNodesRecursive(nodes);
        }

        /// <summary>
        /// Keeps the per-node hooks in step with the collection: added nodes are assimilated and
        /// removed ones unassimilated. For a replacement the old node is released before the new
        /// one is attached.
        /// </summary>
        private void nodes_CollectionChanged(object sender, CollectionChangedEventArgs e) {
            foreach (var change in e.Changes) {
                switch (change.Type) {
                    case CollectionChangeType.Added:
                        if (change.Item is ITreeNode) {
                            var node = change.Item as ITreeNode;
                            AssimilateNode(node);
                        }
                        break;
                    case CollectionChangeType.Removed:
                        if (change.Item is ITreeNode) {
                            var node = change.Item as ITreeNode;
                            UnassimilateNode(node);
                        }
                        break;
                    case CollectionChangeType.Replaced:
                        if (change.OldItem is ITreeNode) {
                            var node = change.OldItem as ITreeNode;
                            UnassimilateNode(node);
                        }
                        if (change.Item is ITreeNode) {
                            var node = change.Item as ITreeNode;
                            AssimilateNode(node);
                        }
                        break;
                }
            }
        }

        protected void AssimilateNodesRecursive(ITreeNodeCollection nodes) {
            for (int i = 0; i < nodes.Count; i++)
                AssimilateNode(nodes[i]);
        }

        protected void UnassimilateNodesRecursive(ITreeNodeCollection nodes) {
            for (int i = 0; i < nodes.Count; i++)
                UnassimilateNode(nodes[i]);
        }

        /// <summary>
        /// The base version only recurses into children; overrides can attach per-node handling and
        /// still rely on the traversal.
        /// </summary>
        protected virtual void AssimilateNode(ITreeNode node) {
            AssimilateNodesRecursive(node.Nodes);
        }

        protected virtual void UnassimilateNode(ITreeNode node) {
            UnassimilateNodesRecursive(node.Nodes);
        }

        /// <summary>
        /// Depth-first search that tests each node before its children, so the first match in
        /// display order wins. Only the node text is normalized by ProcessString, not the search
        /// text, and null entries are skipped.
        /// </summary>
        private ITreeNode FindNodeWithTextRecursive(ITreeNodeCollection nodes, string text) {
            for (int i = 0; i < nodes.Count; i++) {
                ITreeNode node = nodes[i];
                if (node == null)
                    continue;
                var nodeText = StringUtilities.ProcessString(node.ToString(), true, true, true);
                if (nodeText.StartsWith(text))
                    return node;
                node = FindNodeWithTextRecursive(node.Nodes, text);
                if (node != null)
                    return node;
            }
            return null;
        }
        
        // Events
        protected virtual void OnAfterLabelEdit(AfterNodeLabelEditEventArgs e) {
            // Each On* method is the override point for its event and skips the call when no
            // handler is attached.
            if (AfterLabelEdit != null) {
                AfterLabelEdit(this, e);
            }
        }

        protected virtual void OnAfterSelect(ITreeNodeChangedEventArgs e) {
            if (AfterSelect != null) {
                AfterSelect(this, e);
            }
        }

        protected virtual void OnBeforeDelete(TreeView4CancelEventArgs e) {
            if (BeforeDelete != null) {
                BeforeDelete(this, e);
            }
        }

        protected virtual void OnBeforeLabelEdit(BeforeNodeLabelEditEventArgs e) {
            if (BeforeLabelEdit != null) {
                BeforeLabelEdit(this, e);
            }
        }

        protected virtual void OnBeforeSelect(TreeView4CancelEventArgs e) {
            if (BeforeSelect != null) {
                BeforeSelect(this, e);
            }
        }

        protected virtual void OnDoubleClick(TreeView4EventArgs e) {
            if (DoubleClick != null) {
                DoubleClick(this, e);
            }
        }

        protected virtual void OnNodeClicked(TreeView4EventArgs e) {
            if (NodeClicked != null) {
                NodeClicked(this, e);
            }
        }

        protected virtual void OnNodeChecked(TreeView4EventArgs e) {
            if (NodeChecked != null) {
                NodeChecked(this, e);
            }
        }

        protected virtual void OnNodeCollectionChanged(EventArgs e) {
            if (NodeCollectionChanged != null) {
                NodeCollectionChanged(this, e);
            }
        }

        protected virtual void OnNodesSet(EventArgs e) {
            if (NodesSet != null) {
                NodesSet(this, e);
            }
        }

        protected virtual void OnReorder(ReorderTreeNodeEventArgs e) {
            if (Reorder != null) {
                Reorder(this, e);
            }
        }

        // Event handlers
        private void nodes_NodeChecked(object sender, TreeView4EventArgs e) {
            OnNodeChecked(e);
        }

        // Selecting
        private void SyncSelectionToVisual() {
            if (itemsControl == null) // not loaded yet
                return;
            itemsControl.SelectedItem = nSelected;
            if (nSelected != null) {
                // EnsureVisible comes before the scroll check because IsNodeInView returns false
                // for a node hidden under a collapsed parent.
                nSelected.EnsureVisible();
                ScrollIfOffscreen(nSelected);
            }

        }

        // Internal properties
        protected bool IsDuringUpdate {
            get {
                return duringUpdate > 0;
            }
        }

        // Event processing (User input)
        bool isDoubleClick;
        // Keyboard
        protected override void OnPreviewKeyUp(KeyEventArgs e) {
            // Delete and F2 act on key release and only while no edit box is visible, so during an
            // edit these keys reach the TextBox. The key is marked handled even when deletion or
            // editing is switched off.
            base.OnPreviewKeyUp(e);
            switch (e.Key) {
                case Key.Delete:
                    if (!textLabel.IsVisible) {
                        if (enableDelete)
                            DeleteNode();
                        e.Handled = true;
                    }
                    break;
                case Key.F2:
                    if (!textLabel.IsVisible) {
                        if (AllowLabelEdit) {
                            BeginEdit(SelectedNode);
                        }
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            base.OnPreviewKeyDown(e);

            switch (e.Key) {
                case Key.Up:
                    // Walks PreviousVisible, skipping nodes CanSelectNode rejects, and selects the
                    // first one it accepts. If none is found the selection stays put. Auto-repeat
                    // is ignored, so holding the key moves one step.
                    if (!textLabel.IsVisible && !e.IsRepeat) {
                        var node = SelectedNode;
                        while (node != null) {
                            node = node.PreviousVisible;
                            if (node != null && !CanSelectNode(node))
                                continue;
                            if (node != null)
                                SelectedNode = node;
                            break;
                        }
                    }
                    e.Handled = true;
                    break;
                case Key.Down:
                    if (!textLabel.IsVisible && !e.IsRepeat) {
                        var node = SelectedNode;
                        // Example: with A selected, B unselectable and C next, Down steps past B
                        // through continue and selects C. With nothing selected, nothing happens.
                        while (node != null) {
                            node = node.NextVisible;
                            if (node != null && !CanSelectNode(node))
                                continue;
                            if (node != null)
                                SelectedNode = node;
                            break;
                        }
                    }
                    e.Handled = true;
                    break;
                // Right is handled, while Up and Down are always marked handled; any other key
                // returns without being handled.
                case Key.Right:
                    break;
                default:
                    return;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            base.OnKeyDown(e);
            switch (e.Key) {
                // Return commits an open edit; otherwise it raises DoubleClick for the current
                // selection, so the keyboard can trigger the same action as a double-click.
                case Key.Return:
                    if (textLabel.IsVisible) {
                        EndEdit(false, true);
                        e.Handled = true;
                    } else {
                        OnDoubleClick(new TreeView4EventArgs(nSelected));
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    // Escape cancels the edit, keeping the node's old text unless an
                    // AfterLabelEdit handler clears Cancel.
                    if (textLabel.IsVisible) {
                        EndEdit(true, true);
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Override point for the actual removal; DeleteNode has already moved the selection by the
        /// time this runs.
        /// </summary>
        protected virtual void DeleteNodeInternal(ITreeNode node) {
            if (node == null) {
                return;
            }
            node.Remove();
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseLeftButtonDown(e);

            // Clicks on hyperlinks, on scroll bars, or during an edit are left to those controls.
            if ((e.OriginalSource as TextElement).FindSelfOrParent<Hyperlink>() != null ||
                (e.OriginalSource as Visual).IsInVisualTreeOf<ScrollBar>() ||
                nodeInEdit != null) {
                return;
            }
            // Marking the press handled keeps the ListBox from changing its own selection;
            // selection changes happen on button release instead. The press position and node are
            // stored so a later move can start a drag.
            e.Handled = true;

            ITreeNode node = GetNode(e);
            nMouseDown = node;
            nGrabLocation = e.GetPosition(this);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e) {
            base.OnPreviewMouseLeftButtonUp(e);
            
            // The flag set by a double-click is read once and cleared, so only the release that
            // ends the double-click sees it.
            bool doubleClick = isDoubleClick;
            isDoubleClick = false;

            if ((e.OriginalSource as TextElement).FindSelfOrParent<Hyperlink>() != null ||
                (e.OriginalSource as Visual).IsInVisualTreeOf<ScrollBar>() ||
                nodeInEdit != null) {
                return;
            }
            e.Handled = true;

            NodeClickTarget target;
            ITreeNode node = GetNode(e, out target);

            if (node == null) {
                return;
            }
            // A release over a node ends any pending drag candidate; a release over empty space
            // leaves nMouseDown set.
            nMouseDown = null;
            
            ITreeNode savedSelectedNode = SelectedNode;
            // Click-to-edit: the first click on a node selects it and arms editLabelOnMouseUp. A
            // later single click on the body of the now selected node starts editing. The release
            // of a double-click never starts one.
            if ((object)savedSelectedNode == (object)node && target == NodeClickTarget.Node) {
                // If the node was already selected, trigger a click
                OnNodeClicked(new TreeView4EventArgs(node));
                if (editLabelOnMouseUp && !doubleClick) { // trigger edit
                    BeginEdit();
                    e.Handled = true;
                    return;
                }
            } else {
                SelectedNode = node;
            }
            // Re-armed after every release that reaches this point; a double-click release disarms
            // it.
            editLabelOnMouseUp = (AllowLabelEdit && !doubleClick);
            
            // The handle always toggles expansion, and the node body does so only when
            // entireNodeToggles is set.
            if (target == NodeClickTarget.Handle || (target == NodeClickTarget.Node && entireNodeToggles)) {
                node.IsExpanded = !node.IsExpanded;
            }
            // With entireNodeToggles set, any hit target toggles a check box, including the
            // handle. A radio button is only ever set to checked, never cleared.
            if (entireNodeToggles || target == NodeClickTarget.Button) {
                if (node.ShowCheckBox) {
                    node.IsChecked = !node.IsChecked;
                } else if (node.ShowRadioButton) {
                    node.IsChecked = true;
                }
            }
        }

        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e) {
            base.OnPreviewMouseDoubleClick(e);
            // Clicks on handles and check buttons resolve to null here, so double-clicking them
            // raises no DoubleClick. The flag is still set for the following button release.
            ITreeNode node = GetNode(e, false, false);
            isDoubleClick = true;
            if (node == nSelected) {
                OnDoubleClick(new TreeView4EventArgs(nSelected));
            }
        }

        /// <summary>
        /// The TextBox can take focus only once it is in the visual tree. The handler removes
        /// itself, so the next edit subscribes afresh.
        /// </summary>
        private void textLabel_Loaded(object sender, RoutedEventArgs e) {
            textLabel.Focus();
            textLabel.SelectAll();
            textLabel.Loaded -= new RoutedEventHandler(textLabel_Loaded);
        }

        private void textLabel_LostFocus(object sender, RoutedEventArgs e) {
            EndEdit(false, true);
        }

        private void EndEdit(bool cancel, bool selectEditedNode) {
            // Cleared before the null check, so even a call with no edit in progress disarms
            // click-to-edit.
            editLabelOnMouseUp = false;
            if (nodeInEdit == null)
                return;

            // Unselect the edit box and restore the old label
            var item = GetItem(textLabel);
            if (item != null)
                item.IsSelected = false;

            // The original node goes back into the row the TextBox occupied.
            items.Swap(textLabel, nodeInEdit);

            if (selectEditedNode) {
                // Selecting the edited node goes through the setter. A BeforeSelect veto there can
                // re-enter EndEdit, which clears nodeInEdit, hence the check that follows.
                SelectedNode = nodeInEdit;

                if (nodeInEdit == null)
                    return;
                item = GetItem(nodeInEdit);
                if (item != null)
                    item.IsSelected = true;
            }

            // Change the node's label; raising AfterLabelEdit if it was changed
            AfterNodeLabelEditEventArgs e = new AfterNodeLabelEditEventArgs(nodeInEdit, textLabel.Text, cancel);
            OnAfterLabelEdit(e);
            if (!e.Cancel) {
                e.Node.Text = e.Label;
            }
            nodeInEdit = null;
        }

        private bool scrollOnDrag = true;

        protected override void OnPreviewMouseMove(MouseEventArgs e) {
            base.OnPreviewMouseMove(e);
            // A drag starts only while the pointer is over the same node that was pressed. Handles
            // and check buttons resolve to null here, and CanDragNode rejects null, so pressing on
            // them never starts a drag.
            ITreeNode node = GetNode(e, false, false);
            if (nMouseDown == node) { // Ok to drag?
                if (CanDragNode(node) && e.GetPosition(this).GetDistanceFrom(nGrabLocation) >= MIN_DRAG_DISTANCE) {
                    DragNode(node);
                }
            }
        }

        private void DragNode(ITreeNode dragNode) {
            if (!allowDrag) 
                return;

            // The candidate is cleared first, so later moves during this drag do not start another
            // one.
            nMouseDown = null;

            if (dragNode == null)
                return;

            if (!BelongsToThisTree(dragNode))
                return;

            nDragOver = null;

            var item = GetItem(dragNode);
            DragHelper.BeginDrag(this, item);
            try {
                // The node object itself is the drag data, which GetDragNode finds again by
                // scanning the data formats. DoDragDrop returns only when the drag ends, so
                // FinishDrag runs afterwards whether or not it threw.
                System.Windows.DragDrop.DoDragDrop(this, dragNode, DragDropEffects.All);
            }
            catch (Exception ex) {
                AppUtilities.AppLog.WriteEx(ex, true);
            }
            DragHelper.FinishDrag();
        }

        /// <summary>
        /// Each feedback query during the drag lets DragHelper reposition its drag visual.
        /// </summary>
        private void TreeView4_GiveFeedback(object sender, GiveFeedbackEventArgs e) {
            DragHelper.OffsetDrag();
        }

        // Handles effects; forwards rest to OnDragOverNode
        protected override void OnDragLeave(DragEventArgs e) {
            base.OnDragLeave(e);
            // Leaving the control forgets the target and removes the insertion adorner.
            nDragOver = null;
            EraseInsertionPoint();
        }

        protected override void OnDragOver(DragEventArgs e) {
            base.OnDragOver(e);
            ITreeNode node = GetNode(e, false, false);

            e.Handled = true;
            if (node == null) {
                // A drag over the empty area of the scroller targets the tree as a whole. With no
                // nodes it checks the list itself with a null target; otherwise it uses the
                // deepest last node.
                if (e.OriginalSource == scroller) {
                    if (Nodes.Count == 0) {
                        TreeView4CanDropEventArgs e1 = new TreeView4CanDropEventArgs(e, null);
                        DragOverNodeInternal(itemsControl, e1);
                        e.Effects = e1.CanDrop ? e.AllowedEffects : DragDropEffects.None;
                        return;
                    } else {
                        // Get LastNode
                        var last = Nodes.LastNode;
                        // Follows LastNode down regardless of expansion. For example, root last
                        // node C with last child C2, whose last child is C2a, gives C2a.
                        for (var next = last; next != null; next = next.Nodes.LastNode) {
                            last = next;
                        }
                        node = last;
                    }
                } else {
                    // Pointer positions that belong neither to a node nor to the scroller refuse
                    // the drop.
                    e.Effects = DragDropEffects.None;
                    return;
                }
            }

            if (node != null) {
                TreeView4CanDropEventArgs e1 = new TreeView4CanDropEventArgs(e, node);
                DragOverNodeInternal(node.Header, e1);
                // When the drop is accepted, the effects the source allowed are passed back
                // unchanged.
                e.Effects = e1.CanDrop ? e.AllowedEffects : DragDropEffects.None;
            }
        }

        private void DragOverNodeInternal(UIElement item, TreeView4CanDropEventArgs e) {
            // The element must be attached to the visual tree, because the insertion adorner and
            // its transform depend on it.
            if (item == null || VisualTreeHelper.GetParent(item) == null) {
                return;
            }

            //Check canDrop event
            if (CanReorderToNode(e)) {
                e.CanDrop = true;
                // A drop of a node onto itself is accepted but shows no insertion point; OnDrop
                // then just reselects it.
                e.ShowInsertionPoint = e.DragNode != e.DropTarget;
            } else {
                DragOverNode(e);
            }

            bool mustInvalidate = false;
            if (e.CanDrop) {
                // nDragOver only tracks accepted targets. A new target forces the insertion point
                // to be refreshed.
                if (nDragOver != e.DropTarget) {
                    nDragOver = e.DropTarget;
                    mustInvalidate = true;
                }

                if (e.ShowInsertionPoint) {
                    // Create/Setup insertion point
                    if (insertionPoint == null) {
                        // The adorner is created once per drag and reused. Its DropAction is
                        // recomputed on every drag-over from the pointer's place within the target
                        // row.
                        CreateInsertionPoint(item);
                        mustInvalidate = true;
                    }
                    dropAction = GetDropAction(e.DropTarget);
                    insertionPoint.DropAction = dropAction;
                    // Focus to paint insertion point
                    if (mustInvalidate) {
                        try {
                            // TransformToVisual throws when the adorner and element share no
                            // visual ancestor; the error is logged and the adorner removed.
                            insertionPoint.TransformToVisual(item); // Adorner hates transformations
                        } catch (Exception ex) {
                            AppUtilities.AppLog.WriteLine("TreeView4.DragOverNodeInternal: " + ex.Message);
                            EraseInsertionPoint();
                        }
                    }
                } else {
                    if (insertionPoint != null) // Nodes already in tree, no need for indicator
                        EraseInsertionPoint();
                }
            }
        }

        protected virtual void DragOverNode(TreeView4CanDropEventArgs e) {
            if (CanDrop != null) {
                CanDrop(this, e);
            }
        }

        /// <summary>
        /// Removes the adorner from this control's adorner layer and drops the reference, so the
        /// next accepted drag-over creates a new one.
        /// </summary>
        private void EraseInsertionPoint() {
            if (insertionPoint != null) {
                var layer = AdornerLayer.GetAdornerLayer(this);
                layer.Remove(insertionPoint);
                insertionPoint = null;
            }
        }

        protected virtual void CreateInsertionPoint(UIElement node) {
            // Erase earlier insertion point
            EraseInsertionPoint();
            
            // Make a new one
            insertionPoint = new InsertionPointAdorner(node);
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            layer.Add(insertionPoint);
        }

        /// <summary>
        /// Example for a row 30 pixels high: a node that may have children and is collapsed or
        /// childless gets Under for 9.9 &lt; Y ≤ 19.8. Otherwise Y &lt; 15 gives Before and the
        /// rest gives After. An empty tree always gives First without reading dropTarget.
        /// </summary>
        private DropAction GetDropAction(ITreeNode dropTarget) {
            // Drop in empty tree
            if (Nodes.Count == 0) {
                return DropAction.First;
            }

            var container = dropTarget.Header as FrameworkElement;
            var point = MouseUtilities.GetMousePosition(container);
            var height = container.ActualHeight;
            if (CanNodeHaveChildren(dropTarget) && (dropTarget.Nodes.Count == 0 || !dropTarget.IsExpanded)) {
                if (point.Y > height * 0.33 && point.Y <= height * 0.66) {
                    // Test for 'under' by considering the y as percentage
                    return DropAction.Under;
                }
            }
            if (point.Y < height / 2) {
                return DropAction.Before;
            }
            return DropAction.After;
        }

        protected override void OnDrop(DragEventArgs dea) {
            // The drop uses dropAction and nDragOver as left by the last drag-over, not the
            // pointer position at release.
            EraseInsertionPoint();
            CustomDragDrop4EventArgs e1 = new CustomDragDrop4EventArgs(this, dea, dropAction, nDragOver);
            if (e1.DragNode != null) {
                if (BelongsToThisTree(e1.DragNode)) {
                    if (!allowReorder)
                        return;
                    // Validate result of drag
                    if (e1.DropTarget == null)
                        return;
                    // Catch parentless loop
                    for (var node = e1.DropTarget.Parent; node != null; node = node.Parent) {
                        if (Object.ReferenceEquals(e1.DragNode, node))
                            return;
                    }
                    // Cant parent on self    
                    if (e1.DragNode == e1.DropTarget) {
                        SelectedNode = e1.DragNode;
                        return;
                    }

                    // Move Node
                    OnDragReorder(e1);
                } else {
                    // Nodes from outside this tree are not inserted here; DragDrop handlers decide
                    // what to do with them.
                    OnDragDrop(e1);
                }
            }
            nDragOver = null;
            base.OnDrop(dea);
        }

        protected virtual void OnDragReorder(CustomDragDrop4EventArgs e) {
            // BeginUpdate(false) clears any pending press for the duration of the move.
            this.BeginUpdate(false);
            var dragNode = e.DragNode as ITreeNode;
            // Family is read before Remove so the Reorder event can report where the node came
            // from.
            var originalParent = dragNode.Family;
            e.DragNode.Remove();
            // The node is removed before InsertNode runs, so the node is never in two places at
            // once.
            var newParent = e.InsertNode();
            SelectedNode = dragNode;
            this.EndUpdate();
            ScrollToNode(dragNode);

            // Raise Event
            OnReorder(new ReorderTreeNodeEventArgs(originalParent, newParent, dragNode));
        }

        protected virtual void OnDragDrop(CustomDragDrop4EventArgs e) {
            if (DragDrop != null) {
                // Handled is reset before handlers run, so each drop starts unhandled.
                e.Handled = false;
                DragDrop(this, e);
            }
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e) {
            base.OnMouseRightButtonUp(e);
            // Right clicks on handles or check buttons resolve to null and raise no
            // NodeContextMenu. The node is stored in contextNode.
            contextNode = GetNode(e, false, false);
            if (contextNode != null && NodeContextMenu != null) {
                NodeContextMenu(this, new TreeView4EventArgs(contextNode));
            }
        }

        /// <summary>
        /// Returns null before the template is applied, and also when the ListBox has not generated
        /// a row for the item, for example one scrolled out of a virtualized list.
        /// </summary>
        protected ListBoxItem GetItem(object node) {
            if (node == null)
                return null;
            if (itemsControl == null)
                return null;
            return itemsControl.ItemContainerGenerator.ContainerFromItem(node) as ListBoxItem;
        }

        private ITreeNode GetNode(RoutedEventArgs e) {
            return GetNode(e, true, true);
        }

        /// <summary>
        /// The flags decide whether hits on check buttons or on expand handles still count as hits
        /// on the node.
        /// </summary>
        private ITreeNode GetNode(RoutedEventArgs e, bool recognizeClicksToButtons, bool recognizesClicksToHandles) {
            NodeClickTarget target;
            ITreeNode node = GetNode(e, out target);
            if (target == NodeClickTarget.Button && recognizeClicksToButtons == false)
                node = null;
            if (target == NodeClickTarget.Handle && recognizesClicksToHandles == false)
                node = null;
            return node;
        }

        private ITreeNode GetNode(RoutedEventArgs e, out NodeClickTarget target) {
            target = NodeClickTarget.Invalid;
            if (itemsControl == null) {
                return null;
            }

            // Text elements such as runs are not Visuals, so the nearest Visual above them is used
            // instead. A hit on the ScrollViewer itself belongs to no node.
            Visual source = e.OriginalSource as Visual;
            if (source == null)
                source = (e.OriginalSource as TextElement).FindParent<Visual>();
            if (source == null || source is ScrollViewer)
                return null;

            FrameworkElement container = GetItemContainer(source);
            if (container == null) {
                return null;
            }

            // Figure out what was clicked
            if (source.IsInVisualTreeOf<TreeNodeHandle>()) {
                target = NodeClickTarget.Handle;
            } else if (source.IsInVisualTreeOf<RadioButton>() ||
                        source.IsInVisualTreeOf<CheckBox>()) {
                target = NodeClickTarget.Button;
            } else {
                target = NodeClickTarget.Node;
            }

            // Return node
            return itemsControl.ItemContainerGenerator.ItemFromContainer(container) as ITreeNode;
        }

        /// <summary>
        /// Finds the nearest ListBoxItem above the hit visual. If it is not the container this
        /// control's generator produced for its DataContext, such as an item of a ListBox nested
        /// inside a row, the result is null. An item with no DataContext is returned unchecked.
        /// </summary>
        public FrameworkElement GetItemContainer(Visual bottomMostVisual) {
            if (itemsControl == null) {
                return null;
            }
            if (bottomMostVisual == null) {
                return null;
            }
            ListBoxItem container = bottomMostVisual.FindVisualParent<ListBoxItem>();
            if (container != null && container.DataContext != null) {
                // Get correct container, since ListBox uses it in a weird way
                var ancestor = this.itemsControl.ItemContainerGenerator.ContainerFromItem(container.DataContext) as FrameworkElement;
                if (container != ancestor) {
                    container = null;
                }
            }
            return container;
        }

        /// <summary>
        /// Walks visual parents starting with the visual itself; the result is null when nothing of
        /// the type is found or the match is not a FrameworkElement.
        /// </summary>
        public static FrameworkElement FindAncestor(Type ancestorType, Visual visual) {
            while (visual != null && !ancestorType.IsInstanceOfType(visual)) {
                visual = (Visual)VisualTreeHelper.GetParent(visual);
            }
            return visual as FrameworkElement;
        }

        /// <summary>
        /// Reads every format on the data object and returns the first value that is an ITreeNode,
        /// matching how DragNode packs the node.
        /// </summary>
        public static ITreeNode GetDragNode(DragEventArgs e) {
            foreach (string format in e.Data.GetFormats()) {
                object dragObj = e.Data.GetData(format);
                if (dragObj is ITreeNode)
                    return dragObj as ITreeNode;
            }
            return null;
        }

        // Drag scrolling
        DispatcherTimer _dragScrollTimer;
        /// <summary>
        /// Scroll speed in pixels per ms; it is reset to DragInitialVelocity each time a new timer
        /// is created.
        /// </summary>
        double _dragVelocity;

        /// <summary>
        /// Up means a negative offset change in DragScroll, Down a positive one.
        /// </summary>
        private enum DragDirection {
            Down = 0,
            Up = 1,
        }

        protected override void OnPreviewQueryContinueDrag(QueryContinueDragEventArgs e) {
            base.OnPreviewQueryContinueDrag(e);

            // Ending or cancelling the drag stops the scroll timer, not the drag.
            if (e.Action == DragAction.Cancel || e.Action == DragAction.Drop) {
                CancelDrag();
            } else if (e.Action == DragAction.Continue) {
                Point mousePos = MouseUtilities.GetMousePosition(this);

                // Example for a control 300 pixels high: the timer starts when Y < 40 or Y > 260.
                // A timer that is already running is kept, so its velocity keeps building.
                if (mousePos.Y < DragMargin || (mousePos.Y > this.RenderSize.Height - DragMargin)) {
                    // We're in a drag, the mouse is close to the edge, and the timer hasn't been set up: let's take care of that.
                    if (_dragScrollTimer == null) {
                        _dragVelocity = DragInitialVelocity;
                        _dragScrollTimer = new DispatcherTimer();
                        _dragScrollTimer.Tick += this.TickDragScroll;
                        _dragScrollTimer.Interval = new TimeSpan(0, 0, 0, 0, (int)DragInterval);
                        _dragScrollTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// The timer stops itself on any tick where the control is unloaded, the pointer is outside
        /// the scroller, or the pointer is no longer within a margin.
        /// </summary>
        private void TickDragScroll(object sender, EventArgs e) {
            // Let's test whether scrolling is even necessecary
            bool cancelDrag = true;
            if (this.IsLoaded) {
                Rect viewSize = new Rect(scroller.RenderSize);
                // The position is relative to the scroller; the top margin is measured from the
                // scroller's top, the bottom margin from this control's height.
                Point mousePos = MouseUtilities.GetMousePosition(scroller); // Actually relative to x

                if (viewSize.Contains(mousePos)) { // Technically not necessecary, but reasonable.
                    if (mousePos.Y < DragMargin) {
                        DragScroll(DragDirection.Up);
                        cancelDrag = false;
                    } else if (mousePos.Y > this.RenderSize.Height - DragMargin) {
                        DragScroll(DragDirection.Down);
                        cancelDrag = false;
                    }
                }

            }
            if (cancelDrag) {
                CancelDrag();
            }
        }

        /// <summary>
        /// Unsubscribes and stops the timer, then clears the field so the next edge approach
        /// creates a fresh timer starting at the initial velocity.
        /// </summary>
        private void CancelDrag() {
            if (_dragScrollTimer != null) {
                _dragScrollTimer.Tick -= this.TickDragScroll;
                _dragScrollTimer.Stop();
                _dragScrollTimer = null;
            }
        }

        private void DragScroll(DragDirection direction) {
            bool directionUp = (direction == DragDirection.Up) ? true : false;
            // Each tick moves velocity × 30 pixels, for example 1.5 pixels at the start and 1.95
            // on the next tick. Scrolling up is clamped at offset 0.
            double newOffset = Math.Max(0.0, scroller.VerticalOffset + (directionUp ? -(_dragVelocity * DragInterval) : (_dragVelocity * DragInterval)));
            scroller.ScrollToVerticalOffset(newOffset);

            // The velocity grows by 0.015 pixels per ms each tick until it reaches
            // DragMaxVelocity.
            _dragVelocity = Math.Min(DragMaxVelocity, _dragVelocity + DragAcceleration * DragInterval);
        }
    }
}
