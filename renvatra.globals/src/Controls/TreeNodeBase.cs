/*
 * Defines a generic tree node that knows its containing collection (its family) and its own child
 * collection. It works out its index, depth, path and pre-order neighbours by walking those links
 * on each read rather than storing them. Parent is read from the family collection, so a node has
 * no parent or index until SetFamily gives it one. Setters compare before storing, then raise a
 * property-change notification and a matching named event; checked and expanded changes are also
 * passed to the family. Events from the child collection keep HasChildren current and are reported
 * as changes of this node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RENVATRA.Data;

namespace RENVATRA.Controls
{
	public abstract partial class TreeNodeBase<NodeT, CollectionT> : XmlObjectBase, ITreeNode
		where NodeT : TreeNodeBase<NodeT, CollectionT>, new()
		where CollectionT : TreeNodeCollectionBase<NodeT, CollectionT>, new()
	{
		private bool isChecked;
		private bool showCheckBox;
		private bool showRadioButton;
		private object tag;
		private string text;
		private UIElement _visual;

		public TreeNodeBase()
		{
			// This goes through the Nodes setter, so the new empty collection is hooked up and its
			// parent is set; Nodes stays non-null unless a caller later assigns null.
			Nodes = new CollectionT();
		}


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

		[Xma]
		public CollectionT Family { get { return family; } }
		private CollectionT family = default(CollectionT);

		[Xma]
		public int Index
		{
			get
			{
				// Searches the family by reference; the result is -1 when the node has no family
				// or is not found in it.
				var family = this.Family;
				if (family == null)
					return -1;

				var count = this.family.Count;
				for (int i = 0; i < count; i++)
					if (family[i] == this)
						return i;

				return -1;
			}
		}

		[Xma]
		public int Level
		{
			get
			{
				// Counts ancestors: a node whose Parent chain is B then A has Level 2, and a node
				// with no parent has Level 0.
				int retval = 0;
				for (var node = this.Parent; node != null; node = node.Parent)
					retval++;
				return retval;
			}
		}

		[Xma]
		public NodeT Next
		{
			get
			{
				if (this.Family == null)
					return default(NodeT);

				int index;

				// Pre-order successor: the first child if there is one, otherwise the next
				// sibling, otherwise the next sibling of the nearest ancestor that has one.
				if (Nodes.Count > 0)
					return this.Nodes[0];

				index = this.Index + 1;
				var node = (NodeT)this;

				// Climbs while the index runs past the end of the current family; for the last
				// child of C, where C is the last child of P and P is followed by D, it climbs
				// twice and returns D. It returns null once it reaches a node without a family.
				while (index >= node.Family.Count)
				{
					node = node.Parent;
					if (node == null || node.Family == null)
						return default(NodeT);

					index = node.Index + 1;
				}

				return node.Family[index];
			}
		}

		[Xma]
		public NodeT NextSibling
		{
			get
			{
				if (this.Family == null)
					return default(NodeT);

				// Null when this is the last entry of its family.
				int index = this.Index;
				index++;
				if (index >= Family.Count)
					return default(NodeT);

				return Family[index];
			}
		}

		[Xma]
		public NodeT NextVisible
		{
			get
			{
				if (this.Family == null)
					return default(NodeT);

				// Steps through pre-order successors and skips nodes whose IsVisible is false, so
				// descendants of collapsed nodes are passed over; null past the end of the tree.
				var retval = (NodeT)this;
				do { retval = retval.Next; } while (retval != null && !retval.IsVisible);
				return retval;
			}
		}

		[Xma]
		public CollectionT Nodes
		{
			get
			{
				return nodes;
			}
			set
			{
				// Assigning the same instance again does nothing and raises no event.
				if (nodes != value)
				{
					// The old collection is unhooked and its parent cleared, so it no longer
					// reports into this node.
					if (nodes != null)
					{
						nodes.Changed -= nodes_Changed;
						nodes.CollectionChanged -= nodes_CollectionChanged;
						((ITreeNodeCollection)nodes).SetParent(null);
					}

					this.nodes = value;
					// Recomputed here because the collection events only report changes made after
					// the handlers below are attached.
					this.HasChildren = value != null && value.Count > 0;

					if (nodes != null)
					{
						nodes.Changed += nodes_Changed;
						nodes.CollectionChanged += nodes_CollectionChanged;
						((ITreeNodeCollection)value).SetParent(this);
					}

					// Raised for any replacement, including assigning null.
					OnNodesChanged(EventArgs.Empty);
				}
			}
		}
		private CollectionT nodes = default(CollectionT);

		[Xma]
		public NodeT Parent
		{
			get
			{
				// The family's Parent is the node that owns that collection.
				if (family == null)
					return default(NodeT);

				return family.Parent;
			}
		}

		[Xma]
		public int PerceivedLevel
		{
			get
			{
				// Like Level, but counts only ancestors whose IsVisible is true.
				int retval = 0;
				for (var node = this.Parent; node != null; node = node.Parent)
					if (node.IsVisible)
						retval++;
				return retval;
			}
		}

		[Xma]
		public NodeT Previous
		{
			get
			{
				if (this.Family == null)
					return default(NodeT);

				// Pre-order walk backwards: the deepest last descendant of the previous sibling,
				// or the parent when there is no previous sibling.
				var node = this.PreviousSibling;
				if (node == null)
					return this.Parent;

				while (node.Nodes != null && node.Nodes.Count > 0)
					node = node.Nodes[node.Nodes.Count - 1];
				return node;
			}
		}

		[Xma]
		public NodeT PreviousSibling
		{
			get
			{
				if (this.Family == null)
					return default(NodeT);

				int index = this.Index;
				// Null for the first entry of the family.
				index--;
				if (index < 0)
					return default(NodeT);

				return this.Family[index];
			}
		}

		[Xma]
		public NodeT PreviousVisible
		{
			get
			{
				if (this.Family == null)
					return default(NodeT);

				var retval = (NodeT)this;
				// Mirrors NextVisible, walking pre-order predecessors until a visible one is found
				// or the start of the tree yields null.
				do { retval = retval.Previous; } while (retval != null && !retval.IsVisible);
				return retval;
			}
		}


		[Xma, Html(Tag = "td", Position = HtmlPosition.Before), Dependencies("HasChildren")]
		public virtual bool AllowsChildren
		{
			get
			{
				// Plain storage; setting it raises no change notification.
				return allowsChildren;
			}
			set
			{
				allowsChildren = value;
			}
		}
		private bool allowsChildren = true;

		[Xma]
		public virtual string FullPath
		{
			get
			{
				// Builds the path from the root down, joined with '/': node C under B under A
				// gives "A/B/C"; a null Text contributes an empty segment.
				var retval = Text;
				for (var node = Parent; node != null; node = node.Parent)
					retval = node.Text + "/" + retval;
				return retval;
			}
		}

		[Xma]
		public bool IsChecked
		{
			get { return isChecked; }
			// CheckedChanged fires first, then the family raises NodeChecked up to the root.
			set
			{
				if (isChecked != value)
				{
					isChecked = value;
					OnCheckedChanged(EventArgs.Empty);
					if (Family != null)
						Family.RaiseNodeChecked(new TreeView4EventArgs((NodeT)this));
				}
			}
		}

		[Xma]
		public bool IsExpanded
		{
			get { return isExpanded; }
			// ExpandedChanged fires first, then the family raises NodeToggled up to the root.
			set
			{
				if (isExpanded != value)
				{
					isExpanded = value;
					OnExpandedChanged(EventArgs.Empty);
					if (Family != null)
						Family.RaiseNodeToggled(new TreeView4EventArgs((NodeT)this));
				}
			}
		}
		private bool isExpanded = true;

		[Xma]
		public bool IsSelectable
		{
			get
			{
				return isSelectable;
			}
			set
			{
				if (isSelectable != value)
				{
					isSelectable = value;
					OnIsSelectableChanged(EventArgs.Empty);
				}
			}
		}
		bool isSelectable = true;

		[Xma] // The node is ever visible and all of its parents are expanded.
		public virtual bool IsVisible
		{
			get
			{
				// Only the ancestors' IsExpanded is checked; an ancestor's own IsEverVisible does
				// not affect this result.
				if (!isEverVisible)
					return false;

				for (var node = Parent; node != null; node = node.Parent)
				{
					if (!node.IsExpanded)
						return false;
				}

				return true;
			}
		}


		[Xma, Preference]
		public virtual bool IsEverVisible
		{
			get
			{
				return isEverVisible;
			}
			set
			{
				if (isEverVisible != value)
				{
					// The notification is named IsVisible because IsVisible is derived from this
					// flag.
					isEverVisible = value;
					OnVisibleChanged(EventArgs.Empty);
				}
			}
		}

		private bool isEverVisible = true;

		[Xma]
		public virtual bool ShowCheckBox
		{
			get
			{
				return showCheckBox;
			}
			set
			{
				if (showCheckBox == value)
					return;

				showCheckBox = value;

				// Check box and radio button are exclusive: turning one on turns the other off
				// through its setter, which raises that property's events before this one's.
				// Turning off never touches the other, so there is no recursion.
				if (value)
					ShowRadioButton = false;

				OnPropertyChanged("ShowCheckBox");
				OnShowCheckBoxChanged(EventArgs.Empty);
			}
		}

		[Xma]
		public virtual bool ShowRadioButton
		{
			get
			{
				return showRadioButton;
			}
			set
			{
				if (showRadioButton == value)
					return;

				showRadioButton = value;

				if (value)
					ShowCheckBox = false;

				OnPropertyChanged("ShowRadioButton");
				OnShowRadioButtonChanged(EventArgs.Empty);
			}
		}


		[Xma(Create = true)]
		public virtual object Tag
		{
			get
			{
				return tag;
			}
			set
			{
				// Stored as is, with no notification.
				tag = value;
			}
		}

		[Xma, Html(Tag = "p", Position = HtmlPosition.Before)]
		public virtual string Text
		{
			get
			{
				return text;
			}
			set
			{
				// TextChanged is not raised here but by the OnPropertyChanged override when it
				// sees the name Text.
				if (text != value)
				{
					text = value;
					OnPropertyChanged("Text");
				}
			}
		}

		[Xma]
		public object Tooltip { get; set; }


		public bool IsHeaderCreated { get { return _visual != null; } }

		public UIElement Header
		{
			get
			{
				// Created on first read and cached; IsHeaderCreated reports whether that has
				// happened.
				if (_visual == null)
					_visual = CreateVisual();

				return _visual;
			}
		}

		public bool HasChildren
		{
			get
			{
				return hasChildren;
			}
			set
			{
				if (hasChildren != value)
				{
					hasChildren = value;
					OnPropertyChanged("HasChildren");
				}
			}
		}
		private bool hasChildren;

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
		private double? fontSize = default(double?);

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
		private FontWeight? fontWeight = default(FontWeight?);

		public Thickness Margin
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
		private Thickness margin = new Thickness(0);


		public virtual NodeT Clone()
		{
			// Flag fields are copied directly, so the copy raises no change events. The same Tag
			// object is assigned, and Tooltip, font and margin keep their defaults. The family is
			// cleared, so the copy stands outside any collection; the cloned children go through
			// the Nodes setter, which hooks them to the copy.
			var retval = new NodeT();
			retval.allowsChildren = this.allowsChildren;
			retval.isChecked = this.isChecked;
			retval.isExpanded = this.isExpanded;
			retval.isSelectable = this.isSelectable;
			retval.isEverVisible = this.isEverVisible;
			retval.showCheckBox = this.showCheckBox;
			retval.showRadioButton = this.showRadioButton;
			retval.tag = this.tag;
			retval.text = this.text;
			retval.family = default(CollectionT);
			retval.Nodes = this.Nodes.Clone();
			return retval;
		}


		public override string ToString()
		{
			// Returns the raw text, which may be null.
			return this.text;
		}


		protected virtual UIElement CreateVisual()
		{
			return new TreeNodeVisual(this);
		}


		[Xm]
		protected override Dictionary<string, IXmlCollection> Collections
		{
			get
			{
				// Adds the child collection under the key "Nodes" to whatever the base reports.
				var retval = base.Collections;
				retval.Add("Nodes", nodes);
				return retval;
			}
		}


		[Xm]
		protected override string DefaultProperty
		{
			get
			{
				return "Nodes";
			}
		}

		internal void SetFamily(CollectionT family)
		{
			// FamilySet is raised only when the family actually changes.
			if (this.family != family)
			{
				this.family = family;
				OnFamilySet(EventArgs.Empty);
			}
		}


		protected virtual void OnCheckedChanged(EventArgs e)
		{
			OnPropertyChanged("IsChecked");
			if (CheckedChanged != null)
				CheckedChanged(this, e);
		}
		protected virtual void OnExpandedChanged(EventArgs e)
		{
			OnPropertyChanged("IsExpanded");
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
			OnPropertyChanged("IsSelectable");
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
			OnPropertyChanged("IsVisible");
			if (VisibleChanged != null)
				VisibleChanged(this, e);
		}


		protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Base handling runs first; a Text change then also raises TextChanged, which is the
			// only path that raises it.
			base.OnPropertyChanged(e);

			if (e.PropertyName.Equals("Text"))
				OnTextChanged(EventArgs.Empty);
		}


		void nodes_Changed(object sender, EventArgs e)
		{
			// Any change reported by the child collection is passed on as a change of this node.
			OnObjectChanged();
		}

		void nodes_CollectionChanged(object sender, CollectionChangedEventArgs e)
		{
			var nodes = this.Nodes;
			// Keeps HasChildren in step with the child count; removing the last child sets it to
			// false and raises its notification.
			HasChildren = nodes.Count > 0;

			OnNodesChanged(EventArgs.Empty);
		}


		internal void RaiseRemoved(EventArgs e)
		{
			// Lets collection code raise Removed from outside, since OnRemoved is protected.
			OnRemoved(e);
		}


		protected override void OnAttached(RecordEventArgs e)
		{
			base.OnAttached(e);

			// Attaching this node also attaches its child collection to the same Record.
			if (nodes != null)
				nodes.Attach(this.Record);
		}


		ITreeNode ITreeNode.Clone()
		{
			return this.Clone();
		}

		object ITreeNode.CreateHeader()
		{
			// Unlike Header, this creates a fresh visual on every call and does not cache it.
			return CreateVisual();
		}

		ITreeNodeCollection ITreeNode.Family
		{
			get { return this.family; }
		}

		ITreeNode ITreeNode.Next
		{
			get { return this.Next; }
		}

		ITreeNode ITreeNode.NextSibling
		{
			get { return this.NextSibling; }
		}

		ITreeNode ITreeNode.NextVisible
		{
			get { return this.NextVisible; }
		}

		ITreeNodeCollection ITreeNode.Nodes
		{
			get { return this.Nodes; }
			// A non-null collection of another type makes this cast throw InvalidCastException.
			set { this.Nodes = (CollectionT)value; }
		}

		ITreeNode ITreeNode.Parent
		{
			get { return this.Parent; }
		}

		ITreeNode ITreeNode.Previous
		{
			get { return this.Previous; }
		}

		ITreeNode ITreeNode.PreviousSibling
		{
			get { return this.PreviousSibling; }
		}

		ITreeNode ITreeNode.PreviousVisible
		{
			get { return this.PreviousVisible; }
		}

	}
}
