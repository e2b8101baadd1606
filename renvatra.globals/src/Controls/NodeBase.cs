/*
 * Tree node base in which each node owns a child collection (Nodes) and remembers the collection
 * that holds it (family). Parent, Index, Level, siblings and the depth-first walk are all derived
 * from these two links rather than stored. Setting Nodes subscribes to the new collection's events
 * and makes this node its parent, so child-list changes surface here as NodesChanged and
 * object-changed notifications. Visibility combines the node's own IsEverVisible flag with the
 * expanded state of every ancestor. Setters raise their events only when the value actually
 * changes, and CustomNode is the concrete node type.
 */
namespace RENVATRA.Controls
{
    using RENVATRA.Data;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    public abstract partial class NodeBase<NodeT, CollectionT> : XmlObjectBase, INode, INotifyPropertyChanged
        where NodeT : NodeBase<NodeT, CollectionT>, new()
        where CollectionT : NodeCollectionBase<NodeT, CollectionT>, new()
    {
        public event EventHandler CheckedChanged;
        public event EventHandler ExpandedChanged;
        public event EventHandler FamilySet;
        public event EventHandler IsSelectableChanged;
        public event EventHandler NodesChanged;
        public event EventHandler Removed;
        public event EventHandler ShowCheckBoxChanged;
        public event EventHandler ShowRadioButtonChanged;
        public event EventHandler TextChanged;
        public event EventHandler VisibleChanged;

        /// <summary>
        /// Collection that contains this node; null while detached. It is assigned through
        /// SetFamily and reset to null for clones.
        /// </summary>
        private CollectionT family;
        private CollectionT nodes;

        private bool allowsChildren = true;
        private bool isChecked = false;
        private bool isExpanded = true;
        private bool isSelectable = true;
        /// <summary>
        /// The node's own visibility switch, as opposed to IsVisible, which also requires every
        /// ancestor to be expanded.
        /// </summary>
        private bool isEverVisible = true;
        private bool showCheckBox = false;
        private bool showRadioButton = false;
        private object tag;
        private string text = null;
        private double? fontSize = null;
        private FontWeight? fontWeight = null;
        private Thickness? margin = null;

        /// <summary>
        /// Goes through the Nodes setter so that even a new node has its child collection wired to
        /// it (event handlers plus parent link).
        /// </summary>
        public NodeBase()
        {
            Nodes = new CollectionT();
        }

        public CollectionT Family
        {
            get { return family; }
        }

        /// <summary>
        /// Returns -1 for a detached node; otherwise a linear IndexOf search in the family.
        /// </summary>
        public int Index
        {
            get
            {
                if (Family == null)
                    return -1;

                return Family.IndexOf((NodeT)this);
            }
        }

        /// <summary>
        /// Counts ancestors by following Parent until null, so a node in a parentless collection is
        /// level 0 and a grandchild of such a node is level 2.
        /// </summary>
        public int Level
        {
            get
            {
                int level = 0;
                for (NodeT ancestor = Parent; ancestor != null; ancestor = ancestor.Parent)
                    level++;
                return level;
            }
        }

        /// <summary>
        /// Pre-order successor: first child if any, otherwise the next sibling, otherwise the next
        /// sibling of the nearest ancestor that has one. It ignores IsExpanded, so it also walks
        /// into collapsed subtrees.
        /// </summary>
        public NodeT Next
        {
            get
            {
                if (Family == null)
                    return null;

                // if this node has children, just return the first one
                if (Nodes.Count > 0)
                    return Nodes[0];

                int index = Family.IndexOf((NodeT)this) + 1;

                // otherwise climb up until a following sibling is found
                NodeT current = (NodeT)this;
                // Example: A has children [B, C] and A is last in its family. From C, index 2
                // equals Count, so the loop climbs to A, finds A's index + 1 also out of range,
                // climbs again and returns null at the top.
                while (index >= current.Family.Count)
                {
                    current = current.Parent;

                    // sorry, not found
                    if (current == null || current.Family == null)
                        return null;

                    index = current.Family.IndexOf(current) + 1;
                }

                return current.Family[index];
            }
        }

        /// <summary>
        /// Null when this is the last child or the node is detached.
        /// </summary>
        public NodeT NextSibling
        {
            get
            {
                if (Family == null)
                    return null;

                int index = Index;
                index++;
                if (index >= Family.Count)
                    return null;
                return Family[index];
            }
        }

        /// <summary>
        /// Steps with Next and skips every node whose IsVisible is false. Because Next enters
        /// collapsed subtrees, each hidden descendant is visited and skipped one by one.
        /// </summary>
        public NodeT NextVisible
        {
            get
            {
                if (Family == null)
                    return null;

                NodeT next = (NodeT)this;

                do
                {
                    next = next.Next;
                } while (next != null && !next.IsVisible);

                return next;
            }
        }

        public CollectionT Nodes
        {
            get
            {
                return nodes;
            }
            set
            {
                // Assigning the same instance does nothing and raises no event.
                if (nodes != value)
                {
                    // The old collection is unhooked before being replaced so that its later
                    // changes no longer reach this node and it stops reporting this node as its
                    // parent.
                    if (nodes != null)
                    {
                        nodes.Changed -= new EventHandler(nodes_Changed);
                        nodes.CollectionChanged -= nodes_CollectionChanged;
                        ((INodeCollection)nodes).SetParent(null);
                    }

                    nodes = value;

                    if (nodes != null)
                    {
                        nodes.Changed += new EventHandler(nodes_Changed);
                        nodes.CollectionChanged += nodes_CollectionChanged;
                        ((INodeCollection)value).SetParent(this);
                    }

                    // Raised once per replacement, including replacement with null.
                    OnNodesChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Null both for detached nodes and for nodes whose collection has no parent (top-level
        /// nodes).
        /// </summary>
        public NodeT Parent
        {
            get
            {
                if (family == null)
                    return null;
                return family.Parent;
            }
        }

        /// <summary>
        /// Like Level, but counts only ancestors whose IsVisible is true. Example: with a visible
        /// grandparent and a parent whose IsEverVisible is false, the result is 1 instead of 2.
        /// </summary>
        public int PerceivedLevel
        {
            get
            {
                int level = 0;
                for (NodeT ancestor = Parent; ancestor != null; ancestor = ancestor.Parent)
                {
                    if (ancestor.IsVisible)
                        level++;
                }
                return level;
            }
        }

        public NodeT PreviousSibling
        {
            get
            {
                if (Family == null)
                    return null;

                // Example: at index 0 this drops to -1 and returns null.
                int index = Index;
                index--;
                if (index < 0)
                    return null;
                return Family[index];
            }
        }

        /// <summary>
        /// Mirror of NextVisible, stepping backwards with Previous until a visible node or null is
        /// reached.
        /// </summary>
        public NodeT PreviousVisible
        {
            get
            {
                if (Family == null)
                    return null;

                NodeT previous = (NodeT)this;

                do
                {
                    previous = previous.Previous;
                } while (previous != null && !previous.IsVisible);

                return previous;
            }
        }

        public virtual bool AllowsChildren
        {
            get { return allowsChildren; }
            set { allowsChildren = value; }
        }

        /// <summary>
        /// Joins Text from the top ancestor down with "/". Example: "A" &gt; "B" &gt; "C" gives
        /// "A/B/C". A null Text concatenates as an empty segment.
        /// </summary>
        public virtual string FullPath
        {
            get
            {
                string path = Text;
                for (NodeT ancestor = Parent; ancestor != null; ancestor = ancestor.Parent)
                    path = ancestor.Text + "/" + path;
                return path;
            }
        }

        /// <summary>
        /// Read-only here; the only shown writer is Clone, which copies the field.
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            // Raises ExpandedChanged first and then reports the toggle through the family. A
            // detached node only raises its own event.
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    OnExpandedChanged(EventArgs.Empty);
                    if (Family != null)
                        Family.RaiseNodeToggled(new CustomTreeViewEventArgs((NodeT)this));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether this is allowed to be selected.
        /// </summary>
        public bool IsSelectable
        {
            get { return isSelectable; }
            set
            {
                if (isSelectable != value)
                {
                    isSelectable = value;
                    OnIsSelectableChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// False when the node's own flag is off or any ancestor is collapsed. The node's own
        /// IsExpanded and the ancestors' IsEverVisible flags are not consulted.
        /// </summary>
        public virtual bool IsVisible
        {
            get
            {
                if (!isEverVisible)
                    return false;

                for (NodeT ancestor = Parent; ancestor != null; ancestor = ancestor.Parent)
                {
                    if (!ancestor.IsExpanded)
                        return false;
                }

                return true;
            }
        }

        public virtual bool IsEverVisible
        {
            get { return isEverVisible; }
            set
            {
                if (isEverVisible != value)
                {
                    isEverVisible = value;
                    OnVisibleChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The check box and the radio button are mutually exclusive. Setting this to true sets
        /// ShowRadioButton to false, so ShowRadioButtonChanged (if it was on) fires before
        /// ShowCheckBoxChanged. The false value passed across stops any recursion.
        /// </summary>
        public virtual bool ShowCheckBox
        {
            get { return showCheckBox; }
            set
            {
                if (showCheckBox != value)
                {
                    showCheckBox = value;
                    if (value)
                        ShowRadioButton = false;
                    OnShowCheckBoxChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Same exclusivity rule as ShowCheckBox, with the roles reversed.
        /// </summary>
        public virtual bool ShowRadioButton
        {
            get { return showRadioButton; }
            set
            {
                if (showRadioButton != value)
                {
                    showRadioButton = value;
                    if (value)
                        ShowCheckBox = false;
                    OnShowRadioButtonChanged(EventArgs.Empty);
                }
            }
        }

        public virtual object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        /// <summary>
        /// The change goes out as PropertyChanged("Text"), which the OnPropertyChanged override
        /// turns into TextChanged as well.
        /// </summary>
        public virtual string Text
        {
            get { return text; }
            set
            {
                if (text != value)
                {
                    text = value;
                    OnPropertyChanged("Text");
                }
            }
        }

        /// <summary>
        /// FontSize, FontWeight and Margin are nullable so that null can mean "not set on this
        /// node". They raise only PropertyChanged and no dedicated event.
        /// </summary>
        public double? FontSize
        {
            get
            {
                return fontSize;
            }
            set
            {
                if (fontSize != value)
                {
                    fontSize = value;
                    OnPropertyChanged("FontSize");
                }
            }
        }

        public FontWeight? FontWeight
        {
            get
            {
                return fontWeight;
            }
            set
            {
                if (fontWeight != value)
                {
                    fontWeight = value;
                    OnPropertyChanged("FontWeight");
                }
            }
        }

        public Thickness? Margin
        {
            get
            {
                return margin;
            }
            set
            {
                if (margin != value)
                {
                    margin = value;
                    OnPropertyChanged("Margin");
                }
            }
        }

        /// <summary>
        /// Copies the state fields and deep-copies the children through Nodes.Clone. Tag is copied
        /// as a reference, and FontSize, FontWeight, Margin and event subscribers are not copied.
        /// </summary>
        public virtual NodeT Clone()
        {
            NodeT clone = new NodeT();

            clone.allowsChildren = allowsChildren;
            clone.isChecked = isChecked;
            clone.isExpanded = isExpanded;
            clone.isSelectable = isSelectable;
            clone.isEverVisible = isEverVisible;
            clone.showCheckBox = showCheckBox;
            clone.showRadioButton = showRadioButton;
            clone.tag = tag;
            clone.text = text;
            // The clone starts detached, whatever this node's family is.
            clone.family = null;
            // Assigning through the setter wires the cloned collection's events and makes the
            // clone its parent.
            clone.Nodes = Nodes.Clone();

            return clone;
        }

        /// <summary>
        /// Returns the raw text, so the result is null when Text was never set.
        /// </summary>
        public override string ToString()
        {
            return text;
        }

        #region INode Members

        INode INode.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Routed through the virtual CreateVisual so that subclasses can supply a different header
        /// visual.
        /// </summary>
        object INode.CreateHeader()
        {
            return CreateVisual();
        }

        INodeCollection INode.Family
        {
            get { return (INodeCollection)family; }
        }

        INode INode.Next
        {
            get { return Next; }
        }

        INode INode.NextSibling
        {
            get { return NextSibling; }
        }

        INode INode.NextVisible
        {
            get { return NextVisible; }
        }

        INodeCollection INode.Nodes
        {
            get { return (INodeCollection)Nodes; }
            set { Nodes = (CollectionT)value; }
        }

        INode INode.Parent
        {
            get { return Parent; }
        }

        INode INode.Previous
        {
            get { return Previous; }
        }

        INode INode.PreviousSibling
        {
            get { return PreviousSibling; }
        }

        INode INode.PreviousVisible
        {
            get { return PreviousVisible; }
        }
        
        #endregion

        protected virtual object CreateVisual()
        {
            return new NodeVisual(this);
        }

        #region XmlObjectBase Members
        
        /// <summary>
        /// Adds the child collection to the base class's collection map under the key "Nodes",
        /// matching DefaultProperty below.
        /// </summary>
        protected override Dictionary<string, IXmlCollection> Collections
        {
            get
            {
                var collections = base.Collections;
                collections.Add("Nodes", (IXmlCollection)nodes);
                return collections;
            }
        }

        protected override string DefaultProperty
        {
            get { return "Nodes"; }
        }
        
        #endregion

        #region Event helpers

        /// <summary>
        /// Raises FamilySet only when the containing collection actually changes.
        /// </summary>
        internal void SetFamily(CollectionT family)
        {
            if (this.family != family)
            {
                this.family = family;
                OnFamilySet(EventArgs.Empty);
            }
        }

        protected virtual void OnCheckedChanged(EventArgs e)
        {
            if (CheckedChanged != null)
                CheckedChanged(this, e);
        }

        protected virtual void OnExpandedChanged(EventArgs e)
        {
            if (ExpandedChanged != null)
                ExpandedChanged(this, e);
        }

        protected virtual void OnFamilySet(EventArgs e)
        {
            if (FamilySet != null)
                FamilySet(this, e);
        }

        protected virtual void OnIsSelectableChanged(EventArgs e)
        {
            if (IsSelectableChanged != null)
                IsSelectableChanged(this, e);
        }

        protected virtual void OnNodesChanged(EventArgs e)
        {
            if (NodesChanged != null)
                NodesChanged(this, e);
        }

        protected virtual void OnRemoved(EventArgs e)
        {
            if (Removed != null)
                Removed(this, e);
        }

        protected virtual void OnShowCheckBoxChanged(EventArgs e)
        {
            if (ShowCheckBoxChanged != null)
                ShowCheckBoxChanged(this, e);
        }

        protected virtual void OnShowRadioButtonChanged(EventArgs e)
        {
            if (ShowRadioButtonChanged != null)
                ShowRadioButtonChanged(this, e);
        }

        protected virtual void OnTextChanged(EventArgs e)
        {
            if (TextChanged != null)
                TextChanged(this, e);
        }

        protected virtual void OnVisibleChanged(EventArgs e)
        {
            if (VisibleChanged != null)
                VisibleChanged(this, e);
        }

        /// <summary>
        /// Runs base handling first, then maps "Text" to TextChanged; other property names get no
        /// specific event.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            switch (e.PropertyName)
            {
                case "Text":
                    OnTextChanged(EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// Any change the child collection reports is re-reported as a change of this object.
        /// </summary>
        private void nodes_Changed(object sender, EventArgs e)
        {
            OnObjectChanged();
        }

        /// <summary>
        /// Structural changes to the child list raise the same NodesChanged event as replacing the
        /// whole collection.
        /// </summary>
        void nodes_CollectionChanged(object sender, CollectionChangedEventArgs e)
        {
            OnNodesChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Internal hook that lets other code raise Removed for this node.
        /// </summary>
        internal void RaiseRemoved(EventArgs e)
        {
            OnRemoved(e);
        }

        /// <summary>
        /// After the base attaches this object to the record, the same record is passed on to the
        /// child collection so the whole subtree is attached.
        /// </summary>
        protected override void OnAttached(RecordEventArgs e)
        {
            base.OnAttached(e);
            if (nodes != null)
                nodes.Attach(Record);
        }

        #endregion
    }

    public class CustomNode : NodeBase<CustomNode, CustomNodeCollection>
    {
        public CustomNode()
            : base()
        { }

        public CustomNode(string text)
            : base()
        { Text = text; }

        /// <summary>
        /// A null tag leaves both Text and Tag null; otherwise Text is taken from tag.ToString().
        /// </summary>
        public CustomNode(object tag)
        {
            if (tag != null)
            {
                Text = tag.ToString();
                Tag = tag;
            }
        }

        public CustomNode(object tag, string text)
            : base()
        {
            Text = text;
            Tag = tag;
        }
    }

    public delegate void CustomDragDropEventHandler(object sender, CustomDragDropEventArgs e);
}
