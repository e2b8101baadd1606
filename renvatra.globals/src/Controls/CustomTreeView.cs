/*
 * Shows a collection of nodes as a tree and keeps a cache that maps each node to the
 * CustomTreeViewItem built for it. It handles selection, label editing in a shared TextBox,
 * keyboard navigation, drag-and-drop with an insertion marker, and scrolling while a drag is near
 * an edge. Setting Nodes before the template is applied only stores the collection and the node to
 * select; OnApplyTemplate loads them once PART_panel and PART_scroller exist. Whenever the node
 * collection raises Changed, the panel is cleared and refilled from the cache. Mouse handling is a
 * chain of timers and fields: a press, a 100 ms hold and then a move starts a drag, and a second
 * click on the selected node within 900 ms starts a label edit.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using RENVATRA.Controls.Decorators;
using System.Timers;
using RENVATRA.Controls.Utilities;

namespace RENVATRA.Controls
{
    /// <summary>
    /// A node-based control that can be used to implement trees and menu-type structures.
    /// </summary>
    [TemplatePart(Name = "PART_scroller", Type = typeof(ScrollViewer))]
    [TemplatePart(Name = "PART_panel", Type = typeof(Panel))]
    public class CustomTreeView : Control
    {
        #region Fields

        /// <summary>
        /// Tick period of the auto-scroll DispatcherTimer, and also the multiplier that turns
        /// velocity into a pixel step: at the starting velocity a tick moves 0.05 * 30 = 1.5
        /// pixels.
        /// </summary>
        private const double DragInterval = 30; // milliseconds
        private const double DragAcceleration = 0.0005;
        /// <summary>
        /// Upper bound on _dragVelocity, so no single auto-scroll tick moves more than 2 * 30 = 60
        /// pixels.
        /// </summary>
        private const double DragMaxVelocity = 2d;
        /// <summary>
        /// Velocity given to each new auto-scroll timer, so every edge scroll starts slowly
        /// whatever speed the previous one reached.
        /// </summary>
        private const double DragInitialVelocity = 0.05;
        /// <summary>
        /// Height in pixels of the band at the top and the bottom of the control where a drag
        /// starts and keeps auto-scrolling.
        /// </summary>
        private const double DragMargin = 40.0;

        /// <summary>
        /// Identifies the ItemStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemStyleProperty =
            DependencyProperty.Register("ItemStyle", typeof(Style), typeof(CustomTreeView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// When entireNodeChecks is true, a left click anywhere on a node flips its check box or
        /// sets its radio button. eventOnlyOnNewSelection is forced to false during the selection
        /// step of SetNodes and restored afterwards.
        /// </summary>
        private bool
            entireNodeChecks = false,
            eventOnlyOnNewSelection = false;

        /// <summary>
        /// nMouseDown is the node under the latest left press. It is cleared on release, when a
        /// drag starts and in BeginUpdate. nSelected holds the value returned by SelectedNode.
        /// </summary>
        protected INode
            nMouseDown,
            nSelected;

        private bool
            scrollOnSelection = false;

        /// <summary>
        /// Cache of built items, filled lazily by GetItem and emptied by SetNodes. A node counts as
        /// part of this tree (BelongsToThisTree) only while it has an entry here.
        /// </summary>
        private Dictionary<INode, CustomTreeViewItem> items = new Dictionary<INode, CustomTreeViewItem>();

        /// <summary>
        /// nMouseGrab is copied from nMouseDown when the 100 ms grab timer fires; a later mouse
        /// move over that same node starts the drag. nDragOver is the last node that accepted a
        /// drop during drag-over, and OnDrop uses it as the drop target.
        /// </summary>
        private INode
            nMouseGrab,
            nDragOver;

        /// <summary>
        /// Placement worked out by the latest drag-over event; OnDrop passes it on with nDragOver.
        /// </summary>
        private DropAction dropAction = DropAction.None;
        /// <summary>
        /// One TextBox serves every label edit: BeginEdit puts it into a node's header. The
        /// keyboard handlers read its IsVisible to tell whether an edit is in progress.
        /// </summary>
        private TextBox
            textLabel;
        /// <summary>
        /// Nesting depth of BeginUpdate/EndUpdate pairs; DuringUpdate is true while it is above
        /// zero.
        /// </summary>
        private int duringUpdate = 0;
        /// <summary>
        /// timerGrab (100 ms) turns a held press into a grab, and timerClick (900 ms) closes the
        /// second-click window for label editing. HighlightNode starts timerBlink at 3000 ms and
        /// ClearHighlightedNode stops it. All three are System.Timers.Timer, so their Elapsed
        /// handlers run on thread-pool threads and not on the UI thread.
        /// </summary>
        private System.Timers.Timer
            timerGrab,
            timerClick,
            timerBlink;
        /// <summary>
        /// Starting behaviour: Delete removes the selected node, nodes can be dragged, reordering
        /// inside the tree is off, a click anywhere on a node toggles its expansion, and F2 or a
        /// slow second click edits labels.
        /// </summary>
        private bool
            enableDelete = true,
            allowDrag = true,
            allowReorder = false,
            entireNodeToggles = true,
            allowLabelEdit = true,
            editLabelOnNextClick = false;
        private Panel
            panel;
        private ScrollViewer
            scroller;
        private InsertionPointAdorner
            insertionPoint;
        /// <summary>
        /// The collection that is actually displayed and subscribed to; the Nodes getter returns
        /// the pending collection instead until the template is applied.
        /// </summary>
        private INodeCollection
            nodes = new CustomNodeCollection();
        /// <summary>
        /// Node whose header holds textLabel; it is null whenever no edit is in progress.
        /// </summary>
        private INode
            nodeInEdit;
        /// <summary>
        /// Node painted with the system highlight brush by RefreshNode, unless it is also the
        /// selected node.
        /// </summary>
        private INode
            nHighlight;
        /// <summary>
        /// disableDuringUpdate holds the flag passed to the outermost BeginUpdate call only; nested
        /// calls do not change it.
        /// </summary>
        private bool
            scrollOnDrag = true,
            disableDuringUpdate = true;
        private DateTime
            lastScroll = new DateTime(0);
        private bool
            canNodesHaveChildren = true;
        /// <summary>
        /// A collection and selection stored by SetNodes or SelectedNode while PART_panel does not
        /// exist yet; OnApplyTemplate loads them and clears both fields.
        /// </summary>
        private INodeCollection
            loadNodesWhenTemplated;
        private INode
            selectNodeWhenTemplated;

        #endregion

        #region Events

        public event AfterNodeLabelEditEventHandler AfterLabelEdit;
        public event EventHandler AfterSelect;
        public event CustomTreeViewCancelEventHandler BeforeDelete;
        public event BeforeNodeLabelEditEventHandler BeforeLabelEdit;
        public event CustomTreeViewCancelEventHandler BeforeSelect;
        /// <summary>
        /// Raised for drag-over when reordering inside this tree is not allowed; handlers decide
        /// through CanDrop and ShowInsertionPoint whether the node under the mouse accepts the
        /// drop.
        /// </summary>
        public event CustomTreeViewCanDropEventHandler CanDrop;
        /// <summary>
        /// Raised only for drops whose dragged node is not part of this tree; drags inside the tree
        /// go through OnDragReorder instead.
        /// </summary>
        public event CustomDragDropEventHandler DragDrop;
        public event CustomTreeViewEventHandler DoubleClick;
        public event CustomTreeViewEventHandler NodeChecked;
        public event EventHandler NodeCollectionChanged;
        public event CustomTreeViewEventHandler NodeContextMenu;
        public event EventHandler NodesSet;
        public event CustomTreeViewEventHandler Reorder;

        #endregion
 
        #region Constructors

        static CustomTreeView()
        {
            // Makes WPF look up the theme style keyed by this type, which must supply the
            // PART_scroller and PART_panel parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomTreeView), new FrameworkPropertyMetadata(typeof(CustomTreeView)));
        }

        public CustomTreeView()
        {
            // The blink timer gets no interval here; HighlightNode sets 3000 ms before each start.
            timerBlink = new System.Timers.Timer();
            timerClick = new System.Timers.Timer(900);
            timerClick.Elapsed += new ElapsedEventHandler(timerClick_Elapsed);
            timerGrab = new System.Timers.Timer(100);
            timerGrab.Elapsed += new ElapsedEventHandler(timerGrab_Elapsed);
            // GiveFeedback fires repeatedly while a drag started here is in progress, and each
            // time the drag visual from DragHelper is repositioned.
            GiveFeedback += new GiveFeedbackEventHandler(CustomTreeView3_GiveFeedback);
            textLabel = new TextBox();
            // Losing focus commits the edit, so clicking elsewhere keeps the typed label, while
            // Escape (see OnKeyDown) discards it.
            textLabel.LostFocus += new RoutedEventHandler(textLabel_LostFocus);
            // These are local values, so they take precedence over setters in the default style; a
            // style can't change padding, background or border unless the caller clears them.
            SetValue(PaddingProperty, new Thickness(3));
            SetValue(BackgroundProperty, Brushes.White);
            SetValue(BorderBrushProperty, Brushes.Black);
            SetValue(BorderThicknessProperty, new Thickness(1));
        }

        #endregion

        #region Public Properties
        public bool AllowDrag
        {
            get { return allowDrag; }
            set { allowDrag = value; }
        }

        public bool AllowLabelEdit
        {
            get { return allowLabelEdit; }
            set { allowLabelEdit = value; }
        }

        /// <summary>
        /// Turning reordering on also turns on AllowDrop and AllowDrag, since a reorder needs both.
        /// Turning it off leaves them as they were.
        /// </summary>
        public bool AllowReorder
        {
            get { return allowReorder; }
            set
            {
                allowReorder = value;
                if (value == true)
                {
                    AllowDrop = true;
                    AllowDrag = true;
                }
            }
        }

        public bool CanNodesHaveChildren
        {
            get { return canNodesHaveChildren; }
            set { canNodesHaveChildren = value; }
        }

        public bool EnableScrollOnDrag
        {
            get { return scrollOnDrag; }
            set { scrollOnDrag = value; }
        }

        public bool EntireNodeChecks
        {
            get { return entireNodeChecks; }
            set { entireNodeChecks = value; }
        }

        public bool EntireNodeToggles
        {
            get { return entireNodeToggles; }
            set { entireNodeToggles = value; }
        }

        public bool ScrollOnSelection
        {
            get { return scrollOnSelection; }
            set { scrollOnSelection = value; }
        }

        /// <summary>
        /// Gets or sets the default style set to all CustomTreeViewItem.
        /// </summary>
        /// <remarks>
        /// If a style is set to the ItemStyle property of a particular CustomTreeViewItem, that
        /// style will have precedence over the one set by this property.
        /// </remarks>
        public Style ItemStyle
        {
            // The property is registered with Inherits, so a value set on an ancestor element also
            // reaches this control; GetItem then applies it to each item it creates.
            get { return (Style)GetValue(ItemStyleProperty); }
            set { SetValue(ItemStyleProperty, value); }
        }

        /// <summary>
        /// Returns the count of all nodes attached to this particular CustomTreeView
        /// </summary>
        /// <returns>A count of the nodes when it counts child nodes as well.</returns>
        public int CountAll
        {
            get
            {
                // Counts nested nodes as well, through the collection's CountAll; pending nodes
                // are counted before the template is applied.
                if (Nodes == null)
                    return 0;
                else
                    return Nodes.CountAll;
            }
        }

        /// <summary>
        /// Gets and sets the collection of nodes shown.
        /// </summary>
        /// <remarks>
        /// This method is a bit resource intensive. It creates a whole set of UI components for
        /// each node.
        /// </remarks>
        public INodeCollection Nodes
        {
            get
            {
                // Before the template is applied, callers see the collection they set, not the
                // empty default one.
                if (loadNodesWhenTemplated != null)
                    return loadNodesWhenTemplated;
                return nodes;
            }
            // Always goes through SetNodes with no selection, so assigning Nodes clears the
            // current selection.
            set { SetNodes(value, null); }
        }

        /// <summary>
        /// Gets or sets the vertical scrollbar position.
        /// </summary>
        public double ScrollPos
        {
            // Reads the template's ScrollViewer directly, so this property (and GetState/SetState)
            // needs the template to be applied first.
            get { return scroller.VerticalOffset; }
            set { scroller.ScrollToVerticalOffset(value); }
        }

        /// <summary>
        /// Gets or sets the currently selected node.
        /// </summary>
        public INode SelectedNode
        {
            get
            {
                return nSelected;
            }
            set
            {
                // Before templating, the value is only stored; OnApplyTemplate hands it to
                // SetNodes together with the pending collection.
                if (panel == null)
                {
                    selectNodeWhenTemplated = value;
                    return;
                }
                if (nSelected == value)
                    return;
                // A non-null node without a cached item is ignored without any event. Null passes
                // this check, so assigning null raises BeforeSelect and, unless canceled, clears
                // the selection.
                if ((value != null) && (!BelongsToThisTree(value)))
                    return;
                CustomTreeViewCancelEventArgs e = new CustomTreeViewCancelEventArgs(value, false);
                OnBeforeSelect(e);
                if (!e.Cancel)
                {
                    // The ancestors are expanded before the item is fetched, so the item is on
                    // screen when BringIntoView runs.
                    ExpandIfBuried(value);
                    CustomTreeViewItem item = GetItem(value);
                    if ((item != null) && (item.Header is UIElement))
                        item.BringIntoView(new Rect(new Point(0, 0), ((UIElement)item.Header).RenderSize));
                    // The old item loses its selected state before nSelected changes, because
                    // after the change GetItem(nSelected) returns the new item.
                    CustomTreeViewItem selectedItem = GetItem(nSelected);
                    if (selectedItem != null)
                        selectedItem.IsSelected = false;
                    nSelected = value;
                    selectedItem = GetItem(nSelected);
                    if (selectedItem != null)
                        selectedItem.IsSelected = true;
                    OnAfterSelect(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Tag of the currently selected node.
        /// </summary>
        public object SelectedValue
        {
            get
            {
                INode node = SelectedNode;
                if (node != null) return node.Tag;
                return null;
            }
            set
            {
                // FindValue searches only the top-level nodes. If nothing matches, null is
                // assigned, which clears the selection.
                SelectedNode = FindValue(value);
            }
        }
        #endregion

        #region Public Methods

        public void BeginEdit()
        {
            BeginEdit(SelectedNode);
        }

        public void BeginEdit(INode node)
        {
            if (node == null)
                return;
            // Starting a new edit first cancels any edit already in progress, so its typed text is
            // thrown away.
            if (nodeInEdit != null)
                EndEdit(true);
            // Handlers of BeforeLabelEdit can cancel, replace the starting text or change
            // MaxLength before the TextBox is filled.
            BeforeNodeLabelEditEventArgs e = new BeforeNodeLabelEditEventArgs(node, node.Text, false);
            OnBeforeLabelEdit(e);
            if (e.Cancel)
                return;
            nodeInEdit = node;
            if (e.Label == null)
                e.Label = "";
            // Text longer than MaxLength is cut: a label "Quarterly summary" with MaxLength 9
            // starts the edit as "Quarterly".
            textLabel.Text = (e.Label.Length > e.MaxLength) ? e.Label.Substring(0, e.MaxLength) : e.Label;
            textLabel.MaxLength = e.MaxLength;
            CustomTreeViewItem item = GetItem(node);
            // The item's Tag keeps the original header while the TextBox replaces it; EndEdit puts
            // it back from there.
            item.Tag = item.Header;
            item.Header = textLabel;
            // Focus and select-all must wait until the TextBox is in the visual tree, so they run
            // in its Loaded handler, which then unsubscribes itself.
            textLabel.Loaded += new RoutedEventHandler(textLabel_Loaded);
        }

        public void RefreshNode(INode node)
        {
            if (node == null)
                return;
            // Background priority is selected, then highlighted, then hovered, then transparent; a
            // node that is both selected and highlighted gets the selection brush.
            FrameworkElement content = GetNodeContent(node);
            if (node == nSelected)
            {
                content.SetValue(BackgroundProperty, new SolidColorBrush(Color.FromArgb(40, 40, 80, 180)));
            }
            else if (node == nHighlight)
            {
                // The highlighted item uses the system highlight brush.
                content.SetValue(BackgroundProperty, SystemColors.HighlightBrush);
            }
            else
            {
                if (content.IsMouseOver)
                    content.SetValue(BackgroundProperty, new SolidColorBrush(Color.FromArgb(40, 0, 180, 40)));
                else
                    content.SetValue(BackgroundProperty, Brushes.Transparent);
            }
        }

        public void RefreshNodes(params INode[] nodes)
        {
            for (int i = 0; i < nodes.Length; i++)
            {
                RefreshNode(nodes[i]);
            }
        }

        /// <summary>
        /// Expands the tree if the given node is buried in collapsed nodes.
        /// </summary>
        public void ExpandIfBuried(INode node)
        {
            if (node == null)
                return;
            if (!BelongsToThisTree(node))
                return;
            INode ancestor = node;
            while (true)
            {
                // Walks every ancestor up to the root and sets each one's item to expanded. Asking
                // for an item with GetItem creates it if it is missing.
                ancestor = ancestor.Parent;
                if (ancestor == null)
                    return;
                GetItem(ancestor).IsExpanded = true;
            }
        }

        /// <summary>
        /// Scrolls the node into view.
        /// </summary>
        public void ScrollIfOffscreen(INode node)
        {
            if (!BelongsToThisTree(node))
                return;
            CustomTreeViewItem item = GetItem(node);
            if (item != null)
                item.BringIntoView();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.panel = (Panel)GetTemplateChild("PART_panel");
            this.scroller = (ScrollViewer)GetTemplateChild("PART_scroller");
            if (this.loadNodesWhenTemplated != null)
            {
                // Goes through SetNodes now that panel exists, so the deferred selection is
                // applied with the normal BeforeSelect/AfterSelect events.
                this.SetNodes(this.loadNodesWhenTemplated, this.selectNodeWhenTemplated);
                this.loadNodesWhenTemplated = null;
                this.selectNodeWhenTemplated = null;
            }
        }

        /// <summary>
        /// Clears any pending press or grab so a rebuild can't turn into a drag. Only the outermost
        /// call records disableDuringUpdate, and every call increases the depth counter.
        /// </summary>
        public virtual void BeginUpdate(bool disableDuringUpdate)
        {
            nMouseDown = null;
            nMouseGrab = null;
            if (duringUpdate == 0)
                this.disableDuringUpdate = disableDuringUpdate;
            duringUpdate++;
        }

        public void BeginUpdate()
        {
            BeginUpdate(true);
        }

        public void ClearHighlightedNode()
        {
            if (nHighlight != null)
            {
                INode node = nHighlight;
                nHighlight = null;
                RefreshNode(node);
            }
            timerBlink.Stop();
        }

        public virtual void EndUpdate()
        {
            // Only lowers the depth counter; no rebuild runs here, because the UI is already
            // rebuilt on each collection Changed event.
            duringUpdate--;
        }

        /// <summary>
        /// Gets the state of the control, including nodes and scroll position.
        /// </summary>
        /// <returns>An object reference describing the current state of the control.</returns>
        public TreeState GetState()
        {
            // Stores the node collection object itself, not a copy, together with the current
            // selection and scroll offset.
            return new TreeState() { Nodes = this.Nodes, SelectedNode = this.SelectedNode, scroll = this.ScrollPos };
        }

        public void HighlightNode(INode node)
        {
            ClearHighlightedNode();
            // The previous highlight is cleared and repainted first, so at most one node carries
            // the highlight brush.
            nHighlight = node;
            RefreshNode(node);
            timerBlink.Interval = 3000;
            timerBlink.Start();
        }

        public bool IsNodeVisible(INode node)
        {
            if (!BelongsToThisTree(node))
                return false;
            INode ancestor;
            // Visible here means every ancestor is expanded; whether the node is scrolled into
            // view is not checked.
            for(ancestor = node.Parent;ancestor != null;ancestor = ancestor.Parent)
            {
                if (!GetItem(ancestor).IsExpanded)
                    return false;
            }
            return true;
        }

        public void ScrollToTop()
        {
            if (scroller != null)
                scroller.ScrollToTop();
        }

        public void ScrollToNode(INode node)
        {
            if (node == null)
                return;
            if (!BelongsToThisTree(node))
                return;
            ScrollIfOffscreen(node);
        }

        public void SetNodes(INodeCollection value, INode selected)
        {
            // The selection is dropped even when the call is deferred, because the old selected
            // node may not exist in the new collection.
            nSelected = null;
            if (panel == null)
            {
                loadNodesWhenTemplated = value;
                selectNodeWhenTemplated = selected;
                return;
            }
            BeginUpdate();
            // Emptying the cache before subscribing the new collection means nodes of the old tree
            // stop counting as members right away.
            items.Clear();
            if (nodes != null)
                Unassimilate(nodes);
            // A null collection is replaced by an empty one, so Nodes never returns null once a
            // template is applied.
            if (value == null)
                value = new CustomNodeCollection();
            Assimilate(value);
            nodes = value;
            RebuildUI();
            bool oldEventOnlyOnNewSelection = eventOnlyOnNewSelection;
            eventOnlyOnNewSelection = false;
            // The selection is set after RebuildUI, because SelectedNode ignores nodes that have
            // no cached item yet.
            SelectedNode = selected;
            eventOnlyOnNewSelection = oldEventOnlyOnNewSelection;
            EndUpdate();
            OnNodesSet(EventArgs.Empty);
        }

        /// <summary>
        /// Sets the state information given.
        /// </summary>
        /// <param name="state">The state information returned from the GetState method.</param>
        public void SetState(TreeState state)
        {
            // State is applied only when it refers to a different node collection; with the same
            // collection, the selection and scroll position in the state are ignored.
            if (this.Nodes != state.Nodes)
            {
                this.Nodes = state.Nodes;
                this.SelectedNode = state.SelectedNode;
                this.ScrollPos = state.scroll;
            }

        }

        #endregion

        #region Public Static Methods

        public static INode GetDragNode(DragEventArgs e)
        {
            // Returns the first data format whose payload is an INode, or null when no format
            // carries one.
            string[] formats = e.Data.GetFormats();
            for (int i = 0; i < formats.Length; i++)
            {
                object data = e.Data.GetData(formats[i]);
                if (data is INode)
                    return (INode)data;
            }
            return null;
        }

        #endregion

        #region Public Methods

        public void InsertNode(INode newNode, INode dropTarget, DropAction dropAction)
        {
            switch (dropAction)
            {
                // First puts the node at the top of the root collection; dropTarget is not used.
                case DropAction.First:
                    Nodes.Insert(0, newNode);
                    return;
                case DropAction.Under:
                    // Under appends the node as the last child of the target.
                    if (dropTarget == null) return;
                    dropTarget.Nodes.Add(newNode);
                    return;
                case DropAction.Before:
                case DropAction.After:
                    // Before and After insert into the target's parent collection, or into the
                    // root collection for a top-level target, so these two cases need a non-null
                    // target.
                    INodeCollection coll = Nodes;
                    if (dropTarget.Parent != null)
                        coll = dropTarget.Parent.Nodes;
                    int index;
                    // Indexes are read when this runs. For siblings A, B, C with target B at index
                    // 1, Before inserts at 1 and After inserts at 2, unless B is expanded and has
                    // children, in which case the node becomes B's first child.
                    if (dropAction == DropAction.Before)
                        index = dropTarget.Index;
                    else if ((dropTarget.Nodes.Count > 0) && (dropTarget.IsExpanded))
                    {
                        coll = dropTarget.Nodes;
                        index = 0;
                    }
                    else
                        index = dropTarget.Index + 1;
                    coll.Insert(index, newNode);
                    return;
            }
        }

        /// <summary>
        /// Determines if a node is part of this particular tree.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>True if the node is part of this tree, otherwise false.</returns>
        public bool BelongsToThisTree(INode node)
        {
            if (node == null) return false;
            // Membership is true only for nodes that GetItem has built an item for since the last
            // SetNodes.
            return items.ContainsKey(node);
        }

        public INode FindValue(object tag)
        {
            // Walks only the top-level nodes through Next and compares Tag values by reference, so
            // an equal but separate object (such as a second boxed copy of the same number) does
            // not match.
            for (INode root = Nodes.FirstNode; root != null; root = root.Next)
            {
                if (root.Tag == tag)
                    return root;
            }
            return null;
        }
        #endregion

        #region Delete Methods

        public void DeleteNode()
        {
            DeleteNode(SelectedNode);
        }

        public void DeleteNode(INode node)
        {
            if (node == null)
                return;
            if (!BelongsToThisTree(node))
                return;
            CustomTreeViewCancelEventArgs e = new CustomTreeViewCancelEventArgs(node, false);
            OnBeforeDelete(e);
            if (e.Cancel)
                return;
            // The new selection is chosen before removal: the visible node just above, or, if
            // there is none, the next visible node that is not a descendant of the deleted one.
            INode visible = node.PreviousVisible;
            if (visible == null)
            {
                // The node's own descendants go with it, so they are skipped.
                visible = node.NextVisible;
                // Example: deleting root A whose expanded children A1 and A2 are followed by root
                // B skips A1 and A2 (deeper level) and selects B; with nothing after them, the
                // selection becomes null.
                while (visible != null && visible.Level > node.Level)
                    visible = visible.NextVisible;
                SelectedNode = visible;
            }
            else
                SelectedNode = visible;
            // Removal happens after the selection change, so BeforeSelect and AfterSelect fire
            // while the deleted node is still in the tree.
            DeleteNodeInternal(node);
        }

        #endregion

        #region Delegate Methods

        public virtual bool CanSelectNode(INode node)
        {
            return (node == null) || node.IsSelectable;
        }

        public virtual bool CanReorderToNode(INode dragNode, ref INode dropTarget)
        {
            // Nodes from another source never reorder; nodes of this tree reorder only when
            // AllowReorder is on. dropTarget is passed by reference so overrides can redirect the
            // drop to another node.
            if (BelongsToThisTree(dragNode))
                return allowReorder;
            return false;
        }

        public virtual bool CanDragNode(INode dragNode)
        {
            return (dragNode != null);
        }

        public virtual bool CanNodeHaveChildren(INode node)
        {
            // Both the control-wide switch and the node's own AllowsChildren must allow children;
            // GetDropAction offers Under only when this is true.
            return canNodesHaveChildren && node.AllowsChildren;
        }
        #endregion

        #region Internal Methods

        protected internal CustomTreeViewItem GetItem(INode node)
        {
            if (node == null)
                return null;
            CustomTreeViewItem item;
            // Items are created on first request and cached, so later calls return the same
            // instance with its expansion and selection state kept.
            if (items.ContainsKey(node))
            {
                item = (CustomTreeViewItem)items[node];
            }
            else
            {
                item = new CustomTreeViewItem(this, node);
                // Only a non-null ItemStyle is applied, so an item keeps the style it already has
                // when none is set here.
                if (ItemStyle != null)
                    item.Style = ItemStyle;
                item.Header = node.CreateHeader();
                // Every item's mouse and drag events feed the press, grab, click-edit and reorder
                // logic of this control; the sender is cast back to CustomTreeViewItem to get the
                // node.
                item.MouseLeftButtonDown += new MouseButtonEventHandler(node_MouseLeftButtonDown);
                item.MouseLeftButtonUp += new MouseButtonEventHandler(node_MouseLeftButtonUp);
                item.MouseDoubleClick += new MouseButtonEventHandler(node_MouseDoubleClick);
                item.MouseMove += new MouseEventHandler(node_MouseMove);
                item.MouseRightButtonUp += new MouseButtonEventHandler(node_MouseRightButtonUp);
                item.DragOver += new DragEventHandler(node_DragOver);
                items.Add(node, item);
            }
            return item;
        }

        protected virtual void Assimilate(INodeCollection nodes)
        {
            // The collection's Changed event triggers a full rebuild of the panel, and its
            // NodeChecked event is raised again as this control's NodeChecked.
            nodes.Changed += new EventHandler(INodeCollection_Changed);
            nodes.NodeChecked += new CustomTreeViewEventHandler(INodeCollection_NodeChecked);
        }

        protected virtual void Unassimilate(INodeCollection nodes)
        {
            // Removing through new delegates works because delegates built from the same instance
            // method on the same object compare equal.
            nodes.Changed -= new EventHandler(INodeCollection_Changed);
            nodes.NodeChecked -= new CustomTreeViewEventHandler(INodeCollection_NodeChecked);
        }

        public INode FindNodeWithText(string text)
        {
            // An empty search string matches nothing rather than every node.
            if (text.Length == 0) { return null; }
            return FindNodeWithTextRecursive(Nodes, text);
        }

        private INode FindNodeWithTextRecursive(INodeCollection nodes, string text)
        {
            INode n;
            // Depth-first and parent first: each node is checked before its children, and the
            // first match found ends the search.
            for (int i = 0; i < nodes.Count; i++)
            {
                n = nodes[i];
                if (n != null)
                {
                    // The string returned by StringUtilities.ProcessString for the node text is
                    // compared with StartsWith, which uses the current culture.
                    string tmp = StringUtilities.ProcessString(n.Text, true, true, true);
                    if (tmp.StartsWith(text)) { return n; }

                    n = FindNodeWithTextRecursive(n.Nodes, text);
                    if (n != null) { return n; }
                }
            }
            return null;
        }

        protected virtual void OnAfterLabelEdit(AfterNodeLabelEditEventArgs e)
        {
            if (AfterLabelEdit != null)
                AfterLabelEdit(this, e);
        }

        protected virtual void OnAfterSelect(EventArgs e)
        {
            if (AfterSelect != null)
                AfterSelect(this, e);
        }

        protected virtual void OnBeforeDelete(CustomTreeViewCancelEventArgs e)
        {
            if (BeforeDelete != null)
                BeforeDelete(this, e);
        }

        protected virtual void OnBeforeLabelEdit(BeforeNodeLabelEditEventArgs e)
        {
            if (BeforeLabelEdit != null)
                BeforeLabelEdit(this, e);
        }

        protected virtual void OnBeforeSelect(CustomTreeViewCancelEventArgs e)
        {
            if (BeforeSelect != null)
                BeforeSelect(this, e);
        }

        protected virtual void OnDoubleClick(CustomTreeViewEventArgs e)
        {
            if (DoubleClick != null)
                DoubleClick(this, e);
        }

        protected virtual void OnNodeChecked(CustomTreeViewEventArgs e)
        {
            if (NodeChecked != null)
                NodeChecked(this, e);
        }

        protected virtual void OnNodeCollectionChanged(EventArgs e)
        {
            if (NodeCollectionChanged != null)
                NodeCollectionChanged(this, e);
        }

        protected virtual void OnNodesSet(EventArgs e)
        {
            if (NodesSet != null)
                NodesSet(this, e);
        }

        protected virtual void OnReorder(CustomTreeViewEventArgs e)
        {
            if (Reorder != null)
                Reorder(this, e);
        }

        #endregion

        #region Protected Properties

        protected bool EnableDelete
        {
            get { return enableDelete; }
            set { enableDelete = value; }
        }

        protected bool DuringUpdate
        {
            get { return duringUpdate > 0; }
        }

        #endregion

        #region Keyboard Methods

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            switch (e.Key)
            {
                case Key.Delete:
                    // Delete and F2 act on key release and only when no label edit is running, so
                    // pressing them inside the edit box does not delete or restart the edit.
                    if (!textLabel.IsVisible)
                    {
                        if (enableDelete)
                            this.DeleteNode();
                        e.Handled = true;
                    }
                    break;
                case Key.F2:
                    if (!textLabel.IsVisible)
                    {
                        if (AllowLabelEdit)
                            BeginEdit(SelectedNode);
                        e.Handled = true;
                    }
                    break;
                case Key.Up:
                    // Arrow keys act on release and ignore auto-repeat. Up and Down are marked
                    // handled even when nothing moves, so they don't travel further up the tree of
                    // elements.
                    if ((!textLabel.IsVisible) && (!e.IsRepeat))
                    {
                        INode Node = SelectedNode;
                        if (Node != null)
                        {
                            // Nodes that CanSelectNode rejects are skipped one by one; if the top
                            // is reached first, the selection stays where it was.
                            while (true)
                            {
                                Node = Node.PreviousVisible;
                                if (Node != null)
                                {
                                    if (!CanSelectNode(Node))
                                        continue;
                                    SelectedNode = Node;
                                }
                                break;
                            }
                        }
                    }
                    e.Handled = true;
                    break;
                case Key.Down:
                    if ((!textLabel.IsVisible) && (!e.IsRepeat))
                    {
                        INode node = SelectedNode;
                        if (node != null)
                        {
                            // Same walk as Up but through NextVisible; the selection stays put
                            // when no selectable node is found below.
                            while (true)
                            {
                                node = node.NextVisible;
                                if (node != null)
                                {
                                    if (!CanSelectNode(node))
                                        continue;
                                    SelectedNode = node;
                                }
                                break;
                            }
                        }
                    }
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.Key)
            {
                case Key.Return:
                    // Enter commits an open edit; otherwise it raises DoubleClick for the selected
                    // node, which may be null.
                    if (textLabel.IsVisible)
                    {
                        this.EndEdit(false);
                        e.Handled = true;
                    }
                    else
                    {
                        OnDoubleClick(new CustomTreeViewEventArgs(nSelected));
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    // Escape only cancels an open edit and is left unhandled otherwise.
                    if (textLabel.IsVisible)
                    {
                        this.EndEdit(true);
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Event Handlers

        private void INodeCollection_Changed(object sender, EventArgs e)
        {
            // Any change anywhere in the collection rebuilds the whole panel, and the selection is
            // dropped if its node has left the tree.
            RebuildUI();
        }

        private void INodeCollection_NodeChecked(object sender, CustomTreeViewEventArgs e)
        {
            OnNodeChecked(e);
        }

        #endregion

        #region Private Methods

        private void RebuildUI()
        {
            // The panel is cleared and refilled with cached items, so items for nodes that are
            // still present keep their state.
            panel.Children.Clear();
            RebuildUIRecursive(Nodes);
            ResetSelection();
        }

        private void RebuildUIRecursive(INodeCollection nodes)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                INode node = nodes[i];
                // A visible node's item goes into the panel and its children are not walked here.
                // A hidden node adds nothing itself, but its children are walked in its place, so
                // they take its position in the list.
                if (node.IsVisible)
                {
                    CustomTreeViewItem item = GetItem(node);
                    panel.Children.Add(item);
                }
                else
                    RebuildUIRecursive(node.Nodes);
            }
        }

        private void ResetSelection()
        {
            if (nSelected == null)
                return;
            // If the selected node is no longer in the collection, the selection is cleared and
            // AfterSelect fires without a BeforeSelect, since the removal can't be canceled.
            if (!nodes.IsNodeInTree(nSelected))
            {
                CustomTreeViewItem item = GetItem(nSelected);
                if (item != null)
                    item.IsSelected = false;
                nSelected = null;
                OnAfterSelect(EventArgs.Empty);
            }
        }

        protected virtual void DeleteNodeInternal(INode node)
        {
            if (node == null)
                return;
            // The cache entry is removed first, so the node stops counting as a member before it
            // leaves its collection.
            items.Remove(node);
            node.Remove();
        }

        #endregion

        #region Node GUI Events

        private void node_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CustomTreeViewItem item = (CustomTreeViewItem)sender;
            INode node = item.Node;
            nMouseDown = node;
            // A draggable press starts the 100 ms grab timer. Otherwise any earlier grab is
            // dropped and the timer stopped, so a move can't start a drag from a stale press.
            if (CanDragNode(node))
            {
                timerGrab.Start();
            }
            else
            {
                nMouseGrab = null;
                timerGrab.Stop();
            }
        }

        private void node_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            INode node = ((CustomTreeViewItem)sender).Node;
            // Releasing the button ends any pending grab, so a press released within 100 ms never
            // starts a drag.
            nMouseGrab = null;
            nMouseDown = null;
            // Expansion depends on entireNodeToggles; checking depends on entireNodeChecks.
            if (entireNodeToggles)
            {
                // Expansion and checking are toggled on every release, before the selection logic
                // runs.
                node.IsExpanded = !node.IsExpanded;
            }
            if (entireNodeChecks)
            {
                if (node.ShowCheckBox)
                    node.IsChecked = !node.IsChecked;
                else if (node.ShowRadioButton)
                    node.IsChecked = true;
            }
            // A click on a different selectable node selects it and disarms click-editing. A click
            // that doesn't change the selection starts an edit if armed within the last 900 ms, or
            // else arms editing and starts the window timer.
            if (CanSelectNode(node) && (SelectedNode != node))
            {
                SelectedNode = node;
                editLabelOnNextClick = false;
            }
            else if (editLabelOnNextClick)
            {
                BeginEdit(node);
            }
            else if (AllowLabelEdit)
            {
                editLabelOnNextClick = true;
                timerClick.Start();
            }
        }

        private void node_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            CustomTreeViewItem item = sender as CustomTreeViewItem;
            if (item == null)
                return;
            // DoubleClick is raised only when the double-clicked item is the selected one; the
            // first click of the pair has normally selected it already.
            if (item.Node == nSelected)
                OnDoubleClick(new CustomTreeViewEventArgs(nSelected));
        }

        private void timerGrab_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs 100 ms after a press and promotes the pressed node to the grabbed node; a
            // one-shot, because it stops itself.
            nMouseGrab = nMouseDown;
            timerGrab.Stop();
        }

        private void timerClick_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Closes the click-edit window, so a second click after 900 ms re-arms editing instead
            // of starting it.
            editLabelOnNextClick = false;
            timerClick.Stop();
        }
        #endregion

        #region Node Text Edit Events
        private void textLabel_Loaded(object sender, RoutedEventArgs e)
        {
            textLabel.Focus();
            textLabel.SelectAll();
            textLabel.Loaded -= new RoutedEventHandler(textLabel_Loaded);
        }

        private void textLabel_LostFocus(object sender, RoutedEventArgs e)
        {
            EndEdit(false);
        }

        internal void EndEdit(bool cancel)
        {
            if (nodeInEdit == null)
                return;
            // The saved header is restored before AfterLabelEdit is raised, so handlers see the
            // node's normal header again.
            CustomTreeViewItem item = GetItem(nodeInEdit);
            item.Header = item.Tag;
            // Handlers may cancel or change Label; nodeInEdit is cleared before the text is
            // written, so a second EndEdit call from the same edit returns at once.
            AfterNodeLabelEditEventArgs e = new AfterNodeLabelEditEventArgs(nodeInEdit, textLabel.Text, cancel);
            OnAfterLabelEdit(e);
            nodeInEdit = null;
            if (!e.Cancel)
                e.Node.Text = e.Label;
        }
        #endregion

        #region Dragging Stuff

        private void node_MouseMove(object sender, MouseEventArgs e)
        {
            INode node = ((CustomTreeViewItem)sender).Node;
            // Dragging starts only when the move is over the node that was held for 100 ms.
            if (nMouseGrab == node)
                DragNode(node);
        }

        /// <summary>
        /// Initiates drag and drop, and nulls various nodes.
        /// </summary>
        /// <param name="dragNode">The node initiating the drag</param>
        private void DragNode(INode dragNode)
        {
            // When dragging is off, the press and grab fields are left as they are.
            if (!allowDrag)
                return;
            // The press and grab fields are cleared before the checks, so a rejected drag is not
            // retried on the next mouse move.
            nMouseDown = null;
            nMouseGrab = null;
            if (dragNode == null)
                return;
            if (!BelongsToThisTree(dragNode))
                return;
            CustomTreeViewItem item = GetItem(dragNode);
            DragHelper.BeginDrag(this, item);
            // DoDragDrop does not return until the drop or cancel finishes, so FinishDrag always
            // runs after the drag ends.
            System.Windows.DragDrop.DoDragDrop(this, dragNode, DragDropEffects.All);
            DragHelper.FinishDrag();
        }

        private void CustomTreeView3_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            DragHelper.OffsetDrag();
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);
            nDragOver = null;
            EraseInsertionPoint();
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            // Handles drags over the empty part of the scroll area below the items; drags over
            // items are handled in node_DragOver.
            if (e.OriginalSource == scroller)
            {
                INode target = null;
                UIElement element = panel;
                if (Nodes.Count > 0)
                {
                    // The target is the last top-level node. If its header is not a UIElement the
                    // target becomes null, the marker goes on the panel and the drop action
                    // becomes First.
                    target = Nodes[Nodes.Count - 1];
                    element = GetItem(target).Header as UIElement;
                    if (element == null)
                        target = null;
                }
                CustomTreeViewCanDropEventArgs eArgs = new CustomTreeViewCanDropEventArgs(e, target);
                DragOverNode(eArgs);
                bool flag = false;
                if (eArgs.CanDrop && (nDragOver != target))
                {
                    nDragOver = target;
                    flag = true;
                }
                if (eArgs.CanDrop && eArgs.ShowInsertionPoint)
                {
                    if (insertionPoint == null)
                    {
                        EraseInsertionPoint();
                        insertionPoint = new InsertionPointAdorner(element);
                        AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
                        adornerLayer.Add(insertionPoint);
                    }
                    // With a target the drop goes Under the last top-level node, appending as its
                    // last child; with none it goes First.
                    dropAction = (target == null) ? DropAction.First : DropAction.Under;
                    insertionPoint.DropAction = dropAction;
                    if (flag)
                        insertionPoint.TransformToVisual(element);
                }
                else if (insertionPoint != null)
                {
                    EraseInsertionPoint();
                }
            }
        }

        private void node_DragOver(object sender, DragEventArgs e)
        {
            CustomTreeViewItem item = sender as CustomTreeViewItem;
            INode node = item.Node;
            CustomTreeViewCanDropEventArgs eArgs = new CustomTreeViewCanDropEventArgs(e, node);
            // Reordering inside this tree shows the marker without asking CanDrop handlers; drags
            // from elsewhere are decided by CanDrop handlers.
            if (CanReorderToNode(eArgs.DragNode, ref node))
            {
                eArgs.ShowInsertionPoint = true;
                eArgs.CanDrop = true;
            }
            else
            {
                DragOverNode(eArgs);
            }
            bool flag = false;
            // nDragOver changes only for nodes that accept the drop, so a later drop on a refused
            // node still uses the last accepted target.
            if (eArgs.CanDrop && (nDragOver != node))
            {
                nDragOver = node;
                flag = true;
            }
            if (eArgs.CanDrop && eArgs.ShowInsertionPoint)
            {
                if (insertionPoint == null)
                {
                    CreateInsertionPoint(node);
                    flag = true;
                }
                // The placement is recomputed on every drag-over event, because it depends on the
                // mouse height within the node's header.
                dropAction = GetDropAction(node);
                insertionPoint.DropAction = dropAction;
                if (flag)
                    insertionPoint.TransformToVisual(item);
            }
            else if (insertionPoint != null)
            {
                EraseInsertionPoint();
            }
        }

        protected virtual void DragOverNode(CustomTreeViewCanDropEventArgs e)
        {
            if (CanDrop != null)
                CanDrop(this, e);
        }

        private void EraseInsertionPoint()
        {
            if (insertionPoint != null)
            {
                // The marker is removed from the adorner layer and the field reset, so the next
                // accepted drag-over creates a new one.
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
                adornerLayer.Remove(insertionPoint);
                insertionPoint = null;
            }
        }

        protected virtual void CreateInsertionPoint(INode node)
        {
            EraseInsertionPoint();
            // The marker is attached to the node's header content, not to the whole item with its
            // children.
            insertionPoint = new InsertionPointAdorner(GetNodeContent(node));
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
            adornerLayer.Add(insertionPoint);
        }

        private DropAction GetDropAction(INode dropTarget)
        {
            // An empty tree can only receive a First drop.
            if (Nodes.Count == 0)
                return DropAction.First;
            FrameworkElement content = GetNodeContent(dropTarget);
            Point position = MouseUtilities.GetMousePosition(content);
            double height = content.ActualHeight;
            // The middle third means Under, but only for nodes that may have children and are
            // empty or collapsed; the upper half means Before and the rest After. With a header 30
            // px high, y = 12 is Under (9.9 < 12 <= 19.8), y = 5 is Before and y = 25 is After;
            // without the Under case, y = 12 is Before.
            if ((CanNodeHaveChildren(dropTarget)) && ((dropTarget.Nodes.Count == 0) || (!dropTarget.IsExpanded)))
                if ((position.Y > (height * 0.33)) && (position.Y <= (height * 0.66)))
                    return DropAction.Under;
            if (position.Y < (height / 2))
                return DropAction.Before;
            return DropAction.After;
        }

        protected override void OnDrop(DragEventArgs dea)
        {
            EraseInsertionPoint();
            // The drop uses the placement and target recorded by the last accepted drag-over
            // event, not the mouse position at the moment of the drop.
            CustomDragDropEventArgs e = new CustomDragDropEventArgs(this, dea, dropAction, nDragOver);
            if (e.DragNode == null)
                return;
            if (BelongsToThisTree(e.DragNode))
            {
                if (!allowReorder)
                    return;
                if (e.DropTarget == null)
                    return;
                // A node dropped onto one of its own descendants is refused, because moving it
                // there would cut the subtree off from the tree.
                for (INode node = e.DropTarget.Parent; node != null; node = node.Parent)
                {
                    if (e.DragNode == node)
                        return;
                }
                // Dropping a node onto itself only selects it.
                if (e.DragNode == e.DropTarget)
                {
                    SelectedNode = e.DragNode;
                    return;
                }
                OnDragReorder(e);
            }
            else
            {
                OnDragDrop(e);
            }
            // The base handler runs only when the drop reaches a handler; every early return above
            // skips it.
            base.OnDrop(dea);
        }

        protected virtual void OnDragReorder(CustomDragDropEventArgs e)
        {
            // The update depth is raised for the whole remove-then-insert step, and with false the
            // control is not disabled during it. The node is removed before inserting, so target
            // indexes count siblings without it.
            BeginUpdate(false);
            e.DragNode.Remove();
            e.InsertNode();
            SelectedNode = e.DragNode;
            EndUpdate();
            ScrollToNode(e.DragNode);
            OnReorder(new CustomTreeViewEventArgs(e.DragNode));
        }

        protected virtual void OnDragDrop(CustomDragDropEventArgs e)
        {
            if (DragDrop != null)
            {
                // Handled is reset before handlers run; each handler decides for itself whether it
                // took the drop.
                e.Handled = false;
                DragDrop(this, e);
            }
        }

        #endregion

        #region Right-Click Node Events

        INode contextNode;

        private void node_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The right-clicked node is stored so that a context menu opening next can mark that
            // node's item.
            contextNode = ((CustomTreeViewItem)sender).Node;
            if (NodeContextMenu != null)
                NodeContextMenu(this, new CustomTreeViewEventArgs(contextNode));
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            if (this.ContextMenu != null) {
            	// Only when a ContextMenu is set: the previous menu node loses its marker and the
            	// right-clicked node's item gets it. GetItem returns null for a null node, so
            	// nothing is marked when no node was right-clicked.
            	if (cmNode != null) {
            		CustomTreeViewItem item = GetItem(cmNode);
            		if (item != null)
            			item.IsContextMenuShowing = false;
            	}
            	cmNode = contextNode;
            	CustomTreeViewItem selectedItem = GetItem(cmNode);
            	if (selectedItem != null)
            		selectedItem.IsContextMenuShowing = true;
            }
            	
            base.OnContextMenuOpening(e);
        }

        protected override void OnContextMenuClosing(ContextMenuEventArgs e)
        {
            base.OnContextMenuClosing(e);
            // Closing clears the marker and forgets the node, so the next opening starts from a
            // clean state.
            CustomTreeViewItem item = GetItem(cmNode);
            if (item != null)
                item.IsContextMenuShowing = false;
            cmNode = null;
        }

        #endregion

        #region Scroll

        DispatcherTimer _dragScrollTimer;
        double _dragVelocity;
        INode cmNode;

        FrameworkElement GetNodeContent(INode node)
        {
            // Returns null when the header is not a FrameworkElement, such as a plain string.
            return GetItem(node).Header as FrameworkElement;
        }

        protected override void OnPreviewQueryContinueDrag(QueryContinueDragEventArgs e)
        {
            base.OnPreviewQueryContinueDrag(e);

            // Cancel the "scroll during drag" feature if necessary.
            if (e.Action == DragAction.Cancel || e.Action == DragAction.Drop)
            {
                CancelDrag();
                return;
            }

            // Continue or start the "scroll during drag" feature.
            else if (e.Action == DragAction.Continue)
            {
                // Get the position of the mouse relative to this control.
                Point pt = MouseUtilities.GetMousePosition(this);
                if ((pt.Y < DragMargin) || (pt.Y > this.RenderSize.Height - DragMargin))
                {
                    // Begin the timer that will scroll the tree view during the drag/drop.
                    if (_dragScrollTimer == null)
                    {
                        _dragVelocity = DragInitialVelocity;
                        _dragScrollTimer = new DispatcherTimer();
                        _dragScrollTimer.Tick += new EventHandler(TickDragScroll);
                        _dragScrollTimer.Interval =
                            new TimeSpan(0, 0, 0, 0, (int) DragInterval);
                        _dragScrollTimer.Start();
                    }
                }
            }
        }

        private void TickDragScroll(object sender, EventArgs e)
        {
            // The timer stops itself on any tick where the control isn't loaded or the mouse has
            // left the edge bands, so moving back to the middle ends auto-scroll.
            bool cancelTimer = true;

            // First make sure this control is loaded.
            if (this.IsLoaded)
            {
                // Determine if the mouse is currently within the ScrollViewer.
                Rect elemRect = new Rect(scroller.RenderSize);
                Point pt = MouseUtilities.GetMousePosition(scroller);
                if (elemRect.Contains(pt))
                {
                    if (pt.Y < DragMargin)
                    {
                        // Scroll up.
                        DragScroll(DragDirection.Up);
                        cancelTimer = false;
                    }
                    else if (pt.Y > this.RenderSize.Height - DragMargin)
                    {
                        // Scroll down.
                        DragScroll(DragDirection.Down);
                        cancelTimer = false;
                    }
                }
            }

            if (cancelTimer)
                CancelDrag();
        }

        private void CancelDrag()
        {
            if (_dragScrollTimer != null)
            {
                // The Tick handler is unhooked and the field reset, so the next edge entry builds
                // a new timer starting at DragInitialVelocity.
                _dragScrollTimer.Tick -= new EventHandler(TickDragScroll);
                _dragScrollTimer.Stop();
                _dragScrollTimer = null;
            }
        }

        private void DragScroll(DragDirection direction)
        {
            bool fUp = direction == DragDirection.Up;
            // Step = velocity * 30 px, clamped at zero at the top. Velocity rises by 0.015 per
            // tick from 0.05, so it reaches the cap of 2 after (2 - 0.05) / 0.015 = 130 ticks,
            // about 3.9 s at 30 ms a tick, after which each step is 60 px.
            double pos = Math.Max(0, scroller.VerticalOffset + (fUp ? -(_dragVelocity * DragInterval) : _dragVelocity * DragInterval));
            scroller.ScrollToVerticalOffset(pos);
            _dragVelocity = Math.Min(DragMaxVelocity, _dragVelocity + 0.015);
        }

        enum DragDirection { Down = 0, Up }

        #endregion
    }
}
