/*
 * Generic base for a node tree's child collections, where each collection knows the node that owns
 * it and each node knows its Family collection. Assimilate and Unassimilate set a node's Family,
 * and SetParent links a collection to its owning node and follows that node's attachment state.
 * Assimilation, check, toggle and property-change notices bubble upward: each collection raises
 * its own event, then hands off to its parent's Family, until a collection with no parent is
 * reached. Explicit IList<INode> members cast INode arguments to NodeT, and a small enumerator
 * exposes the items as INode.
 */
#pragma warning disable 1591

using System;
using System.Collections;
using RENVATRA.Data;
using System.Collections.Generic;

namespace RENVATRA.Controls
{
    public abstract class NodeCollectionBase<NodeT, CollectionT>
        : XmlObjectCollection<NodeT>, INodeCollection
        where NodeT : NodeBase<NodeT, CollectionT>, new()
        where CollectionT : NodeCollectionBase<NodeT, CollectionT>, new()
    {
        public event CustomTreeViewEventHandler NodeAssimilated;
        public event CustomTreeViewEventHandler NodeChecked;
        public event NodePropertyChangedEventHandler NodePropertyChanged;
        public event CustomTreeViewEventHandler NodeTextChanged;
        public event CustomTreeViewEventHandler NodeToggled;
        public event EventHandler ParentSet;

        /// <summary>
        /// Counts nodes at every depth, not just direct children. Example: two nodes, one of which
        /// holds three children, gives 2 + 3 = 5.
        /// </summary>
        public int CountAll
        {
            get
            {
                int count = 0;
                this.CountElementsRecursive((CollectionT)this, ref count);
                return count;
            }
        }

        public NodeT FirstNode
        {
            get { if (Count == 0) return null; else return this[0]; }
        }

        public NodeT Parent
        {
            get { return parent; }
        }

        public NodeT Append()
        {
            NodeT item = new NodeT();

            Add(item);

            return item;
        }

        /// <summary>
        /// A fresh CollectionT comes from the new() constraint and receives a Clone of each node in
        /// order. Handlers subscribed to this collection's events are not carried over to it.
        /// </summary>
        public virtual CollectionT Clone()
        {
            CollectionT collection = new CollectionT();

            for (int i = 0; i < Count; i++)
            {
                NodeT node = this[i];
                collection.Add(node.Clone());
            }

            return collection;
        }

        public void CopyTo(Array array, int index)
        {
        }

        /// <summary>
        /// A node that is not a NodeT is stored as null. With a parent, the collection attaches to
        /// the parent's Record if the parent is attached and detaches otherwise; without one it
        /// detaches. ParentSet fires in every case.
        /// </summary>
        void INodeCollection.SetParent(INode node)
        {
            this.parent = node as NodeT;

            if (this.parent != null)
            {
                IAttachableObject parent = (IAttachableObject)this.parent;
                if (parent.IsAttached)
                    this.Attach(parent.Record);
                else
                    this.Detach();
            }
            else
            {
                this.Detach();
            }

            OnParentSet(EventArgs.Empty);
        }

        INode INodeCollection.FirstNode
        {
            get { return this.FirstNode; }
        }

        INode INodeCollection.Parent
        {
            get { return this.Parent; }
        }

        /// <summary>
        /// Climbs parent to Family until a collection with no parent, or whose parent sits in no
        /// collection, is found; a collection that is never placed under a node is its own root.
        /// </summary>
        INodeCollection INodeCollection.RootCollection
        {
            get
            {
                INodeCollection source = this;
                INode parent;

                while (true)
                {
                    parent = source.Parent;

                    if (parent == null || parent.Family == null)
                        return source;

                    source = parent.Family;
                }
            }
        }

        INodeCollection INodeCollection.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Adds this level's Count, then recurses into each node's Nodes. Recursion depth equals
        /// tree depth.
        /// </summary>
        private void CountElementsRecursive(CollectionT collection, ref int count)
        {
            count = count + collection.Count;

            for (int i = 0; i < collection.Count; i++)
            {
                NodeT node = collection[i];
                this.CountElementsRecursive(node.Nodes, ref count);
            }
        }

        /// <summary>
        /// Removed is raised on the node while it is still at index, before the base removes it.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            NodeT item = this[index];
            item.RaiseRemoved(EventArgs.Empty);
            base.RemoveItem(index);
        }

        /// <summary>
        /// Family is set after base processing and before the event, so handlers and the upward
        /// walks can already reach this collection from the node.
        /// </summary>
        protected override void Assimilate(NodeT node)
        {
            base.Assimilate(node);
            node.SetFamily((CollectionT)this);
            this.RaiseNodeAssimilated(new CustomTreeViewEventArgs(node));
        }

        /// <summary>
        /// Clearing Family cuts the node off from this collection's upward event chain.
        /// </summary>
        protected override void Unassimilate(NodeT node)
        {
            base.Unassimilate(node);
            node.SetFamily(null);
        }

        /// <summary>
        /// Starting here, each collection raises NodeAssimilated and then moves to its parent's
        /// Family. The walk ends at a collection with no parent, or when a parent has no Family.
        /// Example: a node added three levels down fires the event on that collection, then its
        /// parent's and grandparent's collections, all with the same args but each collection as
        /// sender.
        /// </summary>
        protected internal void RaiseNodeAssimilated(CustomTreeViewEventArgs e)
        {
            CollectionT source = (CollectionT)this;

            while (source != null)
            {
                source.OnNodeAssimilated(e);
                NodeT parent = source.Parent;

                if (parent == null)
                    break;

                source = parent.Family;
            }
        }

        /// <summary>
        /// Bubbles NodeChecked upward the same way as RaiseNodeAssimilated.
        /// </summary>
        protected internal void RaiseNodeChecked(CustomTreeViewEventArgs e)
        {
            CollectionT source = (CollectionT)this;

            while (source != null)
            {
                source.OnNodeChecked(e);
                NodeT parent = source.Parent;

                if (parent == null)
                    break;

                source = parent.Family;
            }
        }

        /// <summary>
        /// Bubbles NodeToggled upward the same way as RaiseNodeAssimilated.
        /// </summary>
        protected internal void RaiseNodeToggled(CustomTreeViewEventArgs e)
        {
            CollectionT source = (CollectionT)this;

            while (source != null)
            {
                source.OnNodeToggled(e);
                NodeT parent = source.Parent;

                if (parent == null)
                    break;

                source = parent.Family;
            }
        }

        /// <summary>
        /// Wraps the base change notice once, and that single args object is passed to every
        /// collection up the chain. Node is null if the item is not an INode.
        /// </summary>
        protected override void OnItemPropertyChanged(ItemPropertyChangedEventArgs e)
        {
            CollectionT source = (CollectionT)this;
            NodePropertyChangedEventArgs ne = new NodePropertyChangedEventArgs(e.Item as INode, e.PropertyName);

            while (source != null)
            {
                source.OnNodePropertyChanged(ne);
                NodeT parent = source.Parent;

                if (parent == null)
                    break;

                source = parent.Family;
            }
        }

        protected virtual void OnNodeAssimilated(CustomTreeViewEventArgs e)
        {
            if (NodeAssimilated != null)
                NodeAssimilated(this, e);
        }

        protected virtual void OnNodeChecked(CustomTreeViewEventArgs e)
        {
            if (NodeChecked != null)
                NodeChecked(this, e);
        }

        /// <summary>
        /// PropertyName must not be null, since Equals is called on it. A "Text" change also raises
        /// NodeTextChanged at every level the notice bubbles through.
        /// </summary>
        protected virtual void OnNodePropertyChanged(NodePropertyChangedEventArgs e)
        {
            if (NodePropertyChanged != null)
                NodePropertyChanged(this, e);

            if (e.PropertyName.Equals("Text"))
                this.OnNodeTextChanged(new CustomTreeViewEventArgs(e.Node));
        }
        
        protected virtual void OnNodeToggled(CustomTreeViewEventArgs e)
        {
            if (NodeToggled != null)
                NodeToggled(this, e);
        }

        protected virtual void OnNodeTextChanged(CustomTreeViewEventArgs e)
        {
            if (NodeTextChanged != null)
                NodeTextChanged(this, e);
        }

        protected virtual void OnParentSet(EventArgs e)
        {
            if (ParentSet != null)
                ParentSet(this, e);
        }

        /// <summary>
        /// These explicit members cast INode to NodeT, so passing an INode of another node type
        /// throws InvalidCastException.
        /// </summary>
        int IList<INode>.IndexOf(RENVATRA.Controls.INode item)
        {
            return this.IndexOf((NodeT)item);
        }

        void IList<RENVATRA.Controls.INode>.Insert(int index, RENVATRA.Controls.INode item)
        {
            this.Insert(index, (NodeT)item);
        }

        INode IList<RENVATRA.Controls.INode>.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                this[index] = (NodeT)value;
            }
        }

        void ICollection<RENVATRA.Controls.INode>.Add(RENVATRA.Controls.INode item)
        {
            this.Add((NodeT)item);
        }

        bool ICollection<RENVATRA.Controls.INode>.Contains(RENVATRA.Controls.INode item)
        {
            return this.Contains((NodeT)item);
        }

        /// <summary>
        /// Writes Count items starting at arrayIndex without checking bounds first, so the array
        /// must have room for them all.
        /// </summary>
        void ICollection<RENVATRA.Controls.INode>.CopyTo(RENVATRA.Controls.INode[] array, int arrayIndex)
        {
            for (int i = 0; i < Count; i++)
                array[arrayIndex + i] = this[i];
        }

        bool ICollection<RENVATRA.Controls.INode>.IsReadOnly
        {
            get { return false; }
        }

        bool ICollection<RENVATRA.Controls.INode>.Remove(RENVATRA.Controls.INode item)
        {
            return this.Remove((NodeT)item);
        }

        IEnumerator<INode> IEnumerable<INode>.GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>
        /// Reads the list by index on each MoveNext. index is the next position, 0 before the first
        /// call and Count + 1 once the end is reached.
        /// </summary>
        [Serializable]
        public struct Enumerator : IEnumerator<INode>, IEnumerator
        {
            private IList<INode> list;
            private int index;
            private INode current;

            internal Enumerator(IList<INode> list)
            {
                this.list = list;
                this.index = 0;
                this.current = null;
            }

            public void Dispose()
            {
            }

            /// <summary>
            /// Moves to the next item when one remains; otherwise it falls to MoveNextRare, which
            /// marks the end.
            /// </summary>
            public bool MoveNext()
            {
                IList<INode> localList = this.list;
                if (this.index < localList.Count)
                {
                    this.current = localList[index];
                    this.index++;
                    return true;
                }
                return this.MoveNextRare();
            }

            /// <summary>
            /// Setting index to Count + 1 is the finished marker that the object Current checks.
            /// </summary>
            private bool MoveNextRare()
            {
                this.index = list.Count + 1;
                this.current = null;
                return false;
            }

            public INode Current
            {
                get
                {
                    return this.current;
                }
            }

            /// <summary>
            /// Throws before the first MoveNext and after the end. The typed Current returns null
            /// in those states.
            /// </summary>
            object IEnumerator.Current
            {
                get
                {
                    if (this.index == 0 || this.index == (list.Count + 1))
                        throw new InvalidOperationException();
                    return this.Current;
                }
            }

            /// <summary>
            /// Returns to the start state, so the next MoveNext yields the first item again.
            /// </summary>
            void IEnumerator.Reset()
            {
                this.index = 0;
                this.current = null;
            }
        }

        /// <summary>
        /// Assigned only in SetParent. A null value marks a root for the upward walks and
        /// RootCollection.
        /// </summary>
        private NodeT parent;
    }
}

#pragma warning restore 1591
