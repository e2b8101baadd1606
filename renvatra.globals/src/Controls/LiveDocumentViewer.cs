/*
 * A map from each node to the section built from its package records what is shown, and the
 * selection, hover and change handlers all look sections up in it. LoadDocument rebuilds every
 * section and subscribes to the collection, so any add or remove reloads the whole document, while
 * a node's XamlChanged replaces only that node's section. Mouse handlers find the section under
 * the pointer by walking up the logical tree. A section's Background shows its state:
 * selectionBrush when selected, highlightBrush when hovered and not selected, otherwise null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using RENVATRA.Documents;

namespace RENVATRA.Controls
{
    /// <summary>
    /// Shows a live document: the content of each node of an ILiveDocumentNodeCollection, one
    /// section per node, kept up to date as nodes change (XamlChanged) or come and go. The node under
    /// the mouse is highlighted, a click selects a node, and a right click raises NodeContextMenu
    /// for the node clicked.
    /// </summary>
    public class LiveDocumentViewer : XamlViewer
    {
        /// <summary>
        /// Both brushes use the same color at alphas 0x50 and 0x24 of 0xFF, so selection is drawn
        /// stronger than hover. They are frozen in the static constructor and shared by every
        /// viewer.
        /// </summary>
        public static readonly Brush selectionBrush;
        public static readonly Brush highlightBrush;

        /// <summary>
        /// The keys are the nodes currently shown. SelectedNode accepts only keys of this map, and
        /// each key has one XamlChanged subscription, added in CreateSection and removed in Clear.
        /// </summary>
        private readonly Dictionary<ILiveDocumentNode, LiveDocumentSection> sections = new Dictionary<ILiveDocumentNode, LiveDocumentSection>();
        private ILiveDocumentNodeCollection nodes;
        private ILiveDocumentNode selectedNode;
        /// <summary>
        /// The section under the mouse, or null. It is reset when that section is replaced or the
        /// viewer is cleared, so a detached section is never repainted.
        /// </summary>
        private LiveDocumentSection hoveredSection;
        private FormattingToken formattingToken = new FormattingToken();

        static LiveDocumentViewer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LiveDocumentViewer), new FrameworkPropertyMetadata(typeof(LiveDocumentViewer)));
            selectionBrush = new SolidColorBrush(Color.FromArgb(0x50, 0x31, 0x6A, 0xC5));
            selectionBrush.Freeze();
            highlightBrush = new SolidColorBrush(Color.FromArgb(0x24, 0x31, 0x6A, 0xC5));
            highlightBrush.Freeze();
        }

        public LiveDocumentViewer()
        {
            Document.MouseMove += Document_MouseMove;
            Document.MouseLeave += Document_MouseLeave;
            Document.PreviewMouseLeftButtonDown += Document_PreviewMouseLeftButtonDown;
            Document.PreviewMouseRightButtonDown += Document_PreviewMouseRightButtonDown;
        }

        public event EventHandler XamlChanged;
        public event EventHandler SelectedNodeChanged;
        public event LiveDocumentViewerEventHandler NodeContextMenu;

        /// <summary>
        /// The token each node is asked for its content with.
        /// </summary>
        public FormattingToken FormattingToken
        {
            get { return formattingToken; }
            // Null becomes a fresh token, so CreateSection always has one to pass. A new token is
            // used only for sections built later; sections already shown are not rebuilt.
            set { formattingToken = value ?? new FormattingToken(); }
        }

        public ILiveDocumentNodeCollection Nodes
        {
            get { return nodes; }
        }

        /// <summary>
        /// The node shown as selected; a node that is not in the document selects nothing.
        /// </summary>
        public ILiveDocumentNode SelectedNode
        {
            get { return selectedNode; }
            set
            {
                // A node missing from the map is turned into null, so setting an unknown node
                // clears the selection instead of failing at sections[selectedNode] below.
                if (value != null && !sections.ContainsKey(value))
                    value = null;
                if (selectedNode == value)
                    return;

                LiveDocumentSection section;
                // The old section goes back to the hover brush if the mouse is still over it;
                // otherwise it has no background.
                if (selectedNode != null && sections.TryGetValue(selectedNode, out section))
                    section.Background = section == hoveredSection ? highlightBrush : null;
                selectedNode = value;
                if (selectedNode != null)
                {
                    section = sections[selectedNode];
                    section.Background = selectionBrush;
                    section.BringIntoView();
                }
                OnSelectedNodeChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shows the nodes' content, replacing what was shown. The selection stays on its node when
        /// that node is still in the document.
        /// </summary>
        public void LoadDocument(ILiveDocumentNodeCollection value)
        {
            ILiveDocumentNode oldSelection = selectedNode;
            // Clear resets selectedNode, which is why the old value is saved first. Clear also
            // unsubscribes from the old collection, so reloading the same collection does not
            // subscribe twice.
            Clear();
            nodes = value;
            if (nodes != null)
            {
                nodes.CollectionChanged += nodes_CollectionChanged;
                // Each CreateSection call adds the node to the map, and the selection check below
                // relies on that. A node listed twice gets one map entry, which points at its last
                // section.
                foreach (ILiveDocumentNode node in nodes)
                    Document.Blocks.Add(CreateSection(node));
            }
            // The selection stays on its node, silently; it changes only when that node is gone.
            if (oldSelection != null && sections.ContainsKey(oldSelection))
            {
                selectedNode = oldSelection;
                sections[oldSelection].Background = selectionBrush;
            }
            else if (oldSelection != null)
            {
                // The selected node is gone and Clear already set selectedNode to null, so only
                // the event remains to be raised.
                OnSelectedNodeChanged(EventArgs.Empty);
            }
            OnXamlChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Empties the viewer and lets go of the nodes. The selection is dropped without
        /// SelectedNodeChanged, since no other node was chosen.
        /// </summary>
        public new void Clear()
        {
            if (nodes != null)
                nodes.CollectionChanged -= nodes_CollectionChanged;
            // Each node is unsubscribed before the map is emptied, so nodes no longer shown stop
            // calling back into this viewer.
            foreach (ILiveDocumentNode node in sections.Keys)
                node.XamlChanged -= node_XamlChanged;
            sections.Clear();
            nodes = null;
            hoveredSection = null;
            Document.Blocks.Clear();
            selectedNode = null;
        }

        protected virtual void OnXamlChanged(EventArgs e)
        {
            if (XamlChanged != null)
                XamlChanged(this, e);
        }

        protected virtual void OnSelectedNodeChanged(EventArgs e)
        {
            if (SelectedNodeChanged != null)
                SelectedNodeChanged(this, e);
        }

        protected virtual void OnNodeContextMenu(LiveDocumentViewerEventArgs e)
        {
            if (NodeContextMenu != null)
                NodeContextMenu(this, e);
        }

        private LiveDocumentSection CreateSection(ILiveDocumentNode node)
        {
            var section = new LiveDocumentSection(node);
            section.LoadXdmlPackage(node.ToXamlPackage(formattingToken));
            // A handler is added only the first time a node is seen. A rebuild for a node already
            // in the map keeps its existing handler and adds no second one.
            if (!sections.ContainsKey(node))
                node.XamlChanged += node_XamlChanged;
            sections[node] = section;
            // A rebuilt section of the selected node keeps the selection brush. The hover brush is
            // not restored, because node_XamlChanged drops the hovered section first.
            if (node == selectedNode)
                section.Background = selectionBrush;
            return section;
        }

        /// <summary>
        /// The section of a node whose content changed is built again in its place.
        /// </summary>
        private void node_XamlChanged(object sender, EventArgs e)
        {
            ILiveDocumentNode node = (ILiveDocumentNode)sender;
            LiveDocumentSection old;
            // Events from a node that is no longer shown, for example one that arrives after
            // Clear, are ignored.
            if (!sections.TryGetValue(node, out old))
                return;
            if (old == hoveredSection)
                hoveredSection = null;
            LiveDocumentSection fresh = CreateSection(node);
            // The new section is inserted after the old one before the old one is removed, so it
            // takes the same place in Blocks.
            Document.Blocks.InsertAfter(old, fresh);
            Document.Blocks.Remove(old);
            OnXamlChanged(EventArgs.Empty);
        }

        private void nodes_CollectionChanged(object sender, CollectionChangedEventArgs e)
        {
            // Any collection change reloads everything. LoadDocument calls Clear, which
            // unsubscribes this handler, and then subscribes it again.
            LoadDocument(nodes);
        }

        private LiveDocumentSection FindSection(object source)
        {
            // This walks the logical parents from the element hit, for example a Run inside a
            // Paragraph inside a section, up to the first LiveDocumentSection. The result is null
            // when the source is not a DependencyObject or lies outside every section.
            for (DependencyObject element = source as DependencyObject; element != null; element = LogicalTreeHelper.GetParent(element))
            {
                LiveDocumentSection section = element as LiveDocumentSection;
                if (section != null)
                    return section;
            }
            return null;
        }

        private void SetHovered(LiveDocumentSection section)
        {
            if (section == hoveredSection)
                return;
            // The selected node's section keeps selectionBrush; only sections that are not
            // selected are highlighted or reset.
            if (hoveredSection != null && hoveredSection.Node != selectedNode)
                hoveredSection.Background = null;
            hoveredSection = section;
            if (hoveredSection != null && hoveredSection.Node != selectedNode)
                hoveredSection.Background = highlightBrush;
        }

        private void Document_MouseMove(object sender, MouseEventArgs e)
        {
            SetHovered(FindSection(e.OriginalSource));
        }

        private void Document_MouseLeave(object sender, MouseEventArgs e)
        {
            SetHovered(null);
        }

        private void Document_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // As a Preview (tunneling) handler this runs before the document's own handling of the
            // click. It does not mark the event handled.
            LiveDocumentSection section = FindSection(e.OriginalSource);
            if (section != null)
                SelectedNode = section.Node;
        }

        private void Document_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            LiveDocumentSection section = FindSection(e.OriginalSource);
            if (section == null)
                return;
            // The node is selected first, so NodeContextMenu handlers already see it as
            // SelectedNode.
            SelectedNode = section.Node;
            OnNodeContextMenu(new LiveDocumentViewerEventArgs(section.Node));
        }
    }
}
