namespace RENVATRA.Controls
{
    using RENVATRA.Data;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// A collection of <see cref="ITreeNode"/> objects
    /// that passes its <see cref="CollectionChanged"/>
    /// event on to the collections of its ancestors.
    /// </summary>
    public abstract class TreeNodeCollectionBase<NodeT, CollectionT> :
            XmlObjectCollection<NodeT>,
            ITreeNodeCollection
        where NodeT : TreeNodeBase<NodeT, CollectionT>, new()
        where CollectionT : TreeNodeCollectionBase<NodeT, CollectionT>, new()
    {
        /// <summary>
        /// Occurs when a node is added to the
        /// collection or any of its sub-collections.
        /// </summary>
        public event CustomTreeViewEventHandler NodeAssimilated;

        /// <summary>
        /// Occurs when a node on which the <see cref="CheckState"/> property has changed is
        /// added to the collection or any of its sub-collections.
        /// </summary>
        public event TreeView4EventHandler NodeChecked;

        /// <summary>
        /// Occurs when the specified node in the collection or any of its
        /// sub-collections has a property changed.
        /// </summary>
        public event NodePropertyChangedEventHandler NodePropertyChanged;

        /// <summary>
        /// Occurs when a node is toggled to show or hide its subordinate nodes.
        /// </summary>
        public event TreeView4EventHandler NodeToggled;

        public event EventHandler ParentSet;
        private NodeT parent = null;

        protected TreeNodeCollectionBase() { }

        /// <summary>
        /// Number-of-all-nodes-in-collection getter.
        /// </summary>
        /// <remarks>
        /// Count all the nodes, including the parents.
        /// </remarks>
        public int CountAll
        {
            get
            {
                int count = 0;
                CountElementsRecursive(
                        collection: (CollectionT)this,
                        count: ref count);
                return count;
            }
        }

        /// <summary>
        /// First-node-in-collection getter.
        /// </summary>
        public NodeT FirstNode
        {
            get
            {
                if (Count == 0) return null;
                return this[0];
            }
        }

        /// <summary>
        /// Last-node-in-collection getter.
        /// </summary>
        public NodeT LastNode
        {
            get
            {
                if (Count == 0) return null;
                return this[Count - 1];
            }
        }

        /// <summary>
        /// Parent getter.
        /// </summary>
        public NodeT Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// Creates a new node and adds it to
        /// the collection.
        /// </summary>
        public NodeT Append()
        {
            NodeT node = new NodeT();
            Add(node);
            return node;
        }

        /// <summary>
        /// Returns a deep clone copy of this collection.
        /// </summary>
        public virtual CollectionT Clone()
        {
            CollectionT clone = new CollectionT();
            for (int index = 0; index < Count; index++)
            {
                NodeT node = this[index];
                clone.Add(node.Clone());
            }
            return clone;
        }

        /// <summary>
        /// Copies the collection to a one-dimensional array, starting
        /// at the specified index.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
        }

        /// <summary>
        /// Returns an object that starts enumeration at the first node in the collection.
        /// </summary>
        public IEnumerator GetTreeEnumerator()
        {
            return new TreeEnumerator(this);
        }

        /// <summary>
        /// Does the given action for each node in the collection.
        /// </summary>
        public void Do(Action<NodeT> action)
        {
            for (int i = 0; i < this.Count; i++)
            {
                NodeT node = this[i];
                action(node);
            }
        }

        /// <summary>
        /// Does the given action for each node in the collection
        /// and that collection's sub-collections recursively.
        /// </summary>
        public void DoRecursive(Action<NodeT> action)
        {
            CollectionT subNodes;
            NodeT node;
            for (int i = 0; i < this.Count; i++)
            {
                node = this[i];
                action(node);
                subNodes = node.Nodes;
                subNodes.DoRecursive(action);
            }
        }

        /// <summary>
        /// Runs the function on each node depth first, parent before children, and stops at the
        /// first non-null result, returning it; returns null when every call returned null or the
        /// collection is empty.
        /// </summary>
        public object DoFnRecursive(Func<NodeT, object> action)
        {
            object exitVariable;
            CollectionT subNodes;
            NodeT node;
            for (int i = 0; i < this.Count; i++)
            {
                node = this[i];
                exitVariable = action(node);
                if (exitVariable != null)
                {
                    return exitVariable;
                }
                subNodes = node.Nodes;
                exitVariable = subNodes.DoFnRecursive(action);
                if (exitVariable != null)
                {
                    return exitVariable;
                }
            }
            return null;
        }

        #region protected methods

        /// <summary>Removes the node at the specified index.</summary>
        protected override void RemoveItem(int index)
        {
            NodeT node = this[index];
            // Raised while the node is still at its index, so handlers can still reach it through
            // this collection.
            node.RaiseRemoved(EventArgs.Empty);
            base.RemoveItem(index);
        }

        /// <summary>Sets the node's host collection and raises
        /// <b>NodeAssimilated</b> on the collection and the
        /// collections of its ancestors.</summary>
        /// <exception cref="System.InvalidOperationException">
        /// When the node already belongs to a collection.
        /// </exception>
        protected override void Assimilate(NodeT node)
        {
            // The base call runs before the ownership check, so its work is already done when the
            // exception is thrown for a node that has a family.
            base.Assimilate(node);
            if (node.Family != null)
                throw new InvalidOperationException(
                    "The " + node.GetType().Name + " 'node' already belongs to a family.");

            // Only set after the check, so a node is never attached to two collections through
            // this path.
            node.SetFamily((CollectionT)this);
            RaiseNodeAssimilated(
                new TreeView4EventArgs(node));
        }

        /// <summary>Removes the node from its host (handled by the base method)
        /// and clears the node's host collection.</summary>
        protected override void Unassimilate(NodeT node)
        {
            // The family is cleared after the base call, so the base method still sees the node's
            // current collection.
            base.Unassimilate(node);
            node.SetFamily(null);
        }
        #endregion

        #region private methods

        /// <summary>
        /// The count is passed by reference so every recursion level adds into one total; for a
        /// root of 2 nodes each holding 3 children, the result is 2 + 3 + 3 = 8.
        /// </summary>
        private void CountElementsRecursive(CollectionT collection, ref int count)
        {
            count += collection.Count;
            for (int i = 0; i < collection.Count; i++)
            {
                NodeT node = collection[i];
                CountElementsRecursive(node.Nodes, ref count);
            }
        }
        #endregion

        #region protected internal methods

        /// <summary>
        /// Starts at the parent's collection, not at this one, because this collection's own
        /// handlers already ran in OnCollectionChanged before this call.
        /// </summary>
        protected internal void RaiseCollectionChanged(CollectionChangedEventArgs e)
        {
            NodeT parent = this.Parent;
            if (parent == null) return;
            CollectionT family = parent.Family;
            // Walks up one level per pass: collection, owning node, that node's collection; stops
            // when a collection has no parent node or the parent has no collection.
            while (family != null)
            {
                family.OnCollectionChanged(e);
                parent = family.Parent;
                if (parent == null) return;
                family = parent.Family;
            }
        }

        protected internal void RaiseNodeAssimilated(TreeView4EventArgs e)
        {
            // NOTE!! The event handling is handled in the OnNodeAssimilated method.
            for (CollectionT family = (CollectionT)this; family != null; )
            {
                family.OnNodeAssimilated(e);
                NodeT parent = family.Parent;
                if (parent == null) return;
                family = parent.Family;
            }
        }

        protected internal void RaiseNodeChecked(TreeView4EventArgs e)
        {
            for (CollectionT family = (CollectionT)this; family != null; )
            {
                family.OnNodeChecked(e);
                NodeT parent = family.Parent;
                if (parent == null) return;
                family = parent.Family;
            }
        }

        protected internal void RaiseNodeToggled(TreeView4EventArgs e)
        {
            for (CollectionT family = (CollectionT)this; family != null; )
            {
                family.OnNodeToggled(e);
                NodeT parent = family.Parent;
                if (parent == null) return;
                family = parent.Family;
            }
        }

        /// <summary>
        /// Invokes item property change events.
        /// </summary>
        protected override void OnItemPropertyChanged(ItemPropertyChangedEventArgs e)
        {
            NodeT parent;
            // The wrapped args are built once and the same instance is passed to every ancestor
            // collection, so a handler that inspects it sees the same node and property name at
            // each level.
            NodePropertyChangedEventArgs ee = new NodePropertyChangedEventArgs(e.Item as ITreeNode, e.PropertyName);
            for (CollectionT family = (CollectionT)this; family != null; )
            {
                family.OnNodePropertyChanged(ee);
                parent = family.Parent;
                if (parent == null) break;
                family = parent.Family;
            }
            // Ancestors are notified before the base handler runs, so handlers on outer
            // collections see the change before this collection's own item-changed processing.
            base.OnItemPropertyChanged(e);
        }

        /// <summary>
        /// Invokes <see cref="NodeAssimilated"/>.
        /// </summary>
        protected virtual void OnNodeAssimilated(TreeView4EventArgs e)
        {
            if (NodeAssimilated != null)
                NodeAssimilated(this, e);
        }

        protected virtual void OnNodeChecked(TreeView4EventArgs e)
        {
            if (NodeChecked != null)
                NodeChecked(this, e);
        }

        /// <summary>
        /// Invokes <see cref="NodePropertyChanged"/>.
        /// </summary>
        protected virtual void OnNodePropertyChanged(NodePropertyChangedEventArgs e)
        {
            if (NodePropertyChanged != null)
                NodePropertyChanged(this, e);
        }

        /// <summary>
        /// Invokes <see cref="NodeToggled"/>.
        /// </summary>
        protected virtual void OnNodeToggled(TreeView4EventArgs e)
        {
            if (NodeToggled != null)
                NodeToggled(this, e);
        }

        protected virtual void OnParentSet(EventArgs e)
        {
            if (ParentSet != null)
                ParentSet(this, e);
        }

        protected override void OnCollectionChanged(CollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            RaiseCollectionChanged(e);
        }
        #endregion

        #region explicit implementations

        ITreeNode ITreeNodeCollection.FirstNode
        {
            get { return FirstNode; }
        }

        ITreeNode ITreeNodeCollection.LastNode
        {
            get { return LastNode; }
        }

        ITreeNode ITreeNodeCollection.Parent
        {
            get { return Parent; }
        }

        ITreeNodeCollection ITreeNodeCollection.RootCollection
        {
            get
            {
                // Climbs until a collection has no parent node, or has a parent that has no
                // family.
                ITreeNodeCollection root = this;
                while (root.Parent != null && root.Parent.Family != null)
                    root = root.Parent.Family;
                return root;
            }
        }

        ITreeNodeCollection ITreeNodeCollection.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Mirrors the parent's attachment: attached parents pass their record down, while a
        /// detached or non-NodeT parent detaches the collection; ParentSet is raised in every case.
        /// </summary>
        void ITreeNodeCollection.SetParent(ITreeNode node)
        {
            // A node of another ITreeNode type becomes null here and is treated like clearing the
            // parent.
            this.parent = node as NodeT;
            if (this.parent != null)
            {
                IAttachableObject it = this.parent;
                if (it.IsAttached)
                    Attach(it.Record);
                else
                    Detach();
            }
            else 
                Detach();
            OnParentSet(EventArgs.Empty);
        }

        #region IList<ITreeNode> explicit members

        int IList<ITreeNode>.IndexOf(ITreeNode item)
        {
            return base.IndexOf((NodeT)item);
        }

        void IList<ITreeNode>.Insert(int index, ITreeNode item)
        {
            base.Insert(index, (NodeT)item);
        }

        ITreeNode IList<ITreeNode>.this[int index]
        {
            get { return base[index]; }
            set { base[index] = (NodeT)value; }
        }

        #endregion

        #region ICollection<ITreeNode> explicit implementations

        void ICollection<ITreeNode>.Add(ITreeNode item)
        {
            base.Add((NodeT)item);
        }

        bool ICollection<ITreeNode>.Contains(ITreeNode item)
        {
            return base.Contains((NodeT)item);
        }

        void ICollection<ITreeNode>.CopyTo(ITreeNode[] array, int arrayIndex)
        {
            for (int i = 0; i < Count; i++)
                array[arrayIndex + i] = this[i];
        }

        bool ICollection<ITreeNode>.IsReadOnly
        {
            get { return false; }
        }

        bool ICollection<ITreeNode>.Remove(ITreeNode item)
        {
            return base.Remove((NodeT)item);
        }
        #endregion

        #region IEnumerable<ITreeNode> explicit implementations

        IEnumerator<ITreeNode> IEnumerable<ITreeNode>.GetEnumerator()
        {
            return new Enumerator(this);
        }
        #endregion

        #region Enumerator enumerator

        /// <summary>
        /// Enumerates the elements of a <see cref="IList{T}">System.Collections.Generic.IList(Of T)</see>.
        /// </summary>
        [Serializable]
        public struct Enumerator : IEnumerator<ITreeNode>
        {
            IList<ITreeNode> list; // Do not rename (binary serialization)
            int index; // Do not rename (binary serialization)
            ITreeNode current; // Do not rename (binary serialization)

            /// <summary>
            /// Initializes this instance with the specified list.
            /// </summary>
            internal Enumerator(IList<ITreeNode> list)
            {
                this.list = list;
                this.index = 0;
                this.current = default(ITreeNode);
            }

            /// <summary>
            /// Releases all resources used by this
            /// <see cref="IEnumerator{T}">System.Collections.Generic.IEnumerator(Of T)</see>.
            /// </summary>
            public void Dispose()
            {
            }

            /// <summary>
            /// Advances the enumerator to the next element of the collection.
            /// </summary>
            public bool MoveNext()
            {
                IList<ITreeNode> list = this.list;
                if (index < list.Count)
                {
                    current = list[index];
                    index++;
                    return true;
                }
                // Once past the end, the index is parked at Count + 1, which the non-generic
                // Current reads as the finished state.
                return MoveNextRare();
            }

            bool MoveNextRare()
            {
                index = list.Count + 1;
                current = default(ITreeNode);
                return false;
            }

            /// <summary>
            /// Gets the element at the current position of the enumerator.
            /// </summary>
            public ITreeNode Current
            {
                get { return current; }
            }

            object IEnumerator.Current
            {
                get
                {
                    // Index 0 means MoveNext was never called and Count + 1 means enumeration
                    // ended; in both states the non-generic Current throws, while the generic
                    // Current returns null.
                    if (index == 0 || index == list.Count + 1)
                        throw new InvalidOperationException();
                    return Current;
                }
            }

            void IEnumerator.Reset()
            {
                index = 0;
                current = default(ITreeNode);
            }
        }
        #endregion

        #region TreeEnumerator enumerator

        /// <summary>
        /// A <see cref="IEnumerator{T}"/> that enumerates
        /// an <see cref="ITreeNodeCollection"/>
        /// top-down and left-to-right.
        /// </summary>
        [Serializable]
        public struct TreeEnumerator : IEnumerator<ITreeNode>
        {
            ITreeNodeCollection list; // Do not rename (binary serialization)
            ITreeNode current; // Do not rename (binary serialization)
            ITreeNode next; // not used in the IList enumerator above

            internal TreeEnumerator(ITreeNodeCollection list)
            {
                this.list = list;
                this.current = default(ITreeNode);
                // The first node is read when the enumerator is created, so nodes inserted at the
                // front afterwards are not seen unless Reset is called.
                this.next = this.list.FirstNode;
            }

            /// <summary>
            /// Releases all resources used by this
            /// <see cref="IEnumerator{T}">System.Collections.Generic.IEnumerator(Of T)</see>.
            /// </summary>
            public void Dispose()
            {
            }

            /// <summary>
            /// Advances the enumerator to the next element of the collection.
            /// </summary>
            public bool MoveNext()
            {
                // Walks sibling links through Next, not indexes, so only the first level is
                // visited unless Next itself descends; enumeration ends when a null node is
                // reached.
                current = next;
                if (current == null)
                {
                    return false;
                }

                next = next.Next;
                return true;
            }

            /// <summary>
            /// Gets the element at the current position of the enumerator.
            /// </summary>
            public ITreeNode Current
            {
                get { return current; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            void IEnumerator.Reset()
            {
                current = default(ITreeNode);
                next = list.FirstNode;
            }
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Provides data to the <see cref="TreeNodeCollectionBase{NodeT, CollectionT}.NodePropertyChanged"/> event.
    /// </summary>
    public class NodePropertyChangedEventArgs
    {
        /// <summary>
        /// Gets the name of the property that changed.
        /// </summary>
        public readonly string PropertyName;

        /// <summary>
        /// Gets the node whose property changed.
        /// </summary>
        public readonly ITreeNode Node;

        /// <summary>
        /// Initializes a new instance of this object.
        /// </summary>
        public NodePropertyChangedEventArgs(ITreeNode node, string property)
        {
            this.Node = node;
            this.PropertyName = property;
        }
    }
    
    /// <summary>
    /// Provides extension methods for <see cref="ITreeNodeCollection"/>.
    /// </summary>
    public static class _ITreeNodeCollectionExtensions
    {
        /// <summary>
        /// Method used internally.
        /// </summary>
        public static bool IsNodeInTree(this ITreeNodeCollection collection, ITreeNode node)
        {
            // A null node is never reported as in the tree; other nodes are matched with Equals,
            // depth first.
            if (node == null) return false;
            for (int i = 0; i < collection.Count; i++)
            {
                if (collection[i].Equals(node))
                    return true;
                if (IsNodeInTree(collection[i].Nodes, node))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Does the given action for each node in the collection
        /// and that collection's sub-collections recursively.
        /// </summary>
        public static void DoRecursive(this ITreeNodeCollection nodes, Action<ITreeNode> action)
        {
            ITreeNode node;
            for (int i = 0; i < nodes.Count; i++)
            {
                node = nodes[i];
                action(node);
                DoRecursive(node.Nodes, action);
            }
        }

        /// <summary>
        /// Does the given action for each node in the collection
        /// and that collection's sub-collections recursively.
        /// </summary>
        public static void DoRecursive(
            this ITreeNodeCollection nodes,
            Action<ITreeNode> action,
            Func<ITreeNode, bool> forChildren)
        {
            ITreeNode node;
            for (int i = 0; i < nodes.Count; i++)
            {
                node = nodes[i];
                action(node);
                // Children are visited only when forChildren returns true for their parent, but
                // the parent itself always gets the action.
                if (forChildren(node))
                    DoRecursive(node.Nodes, action, forChildren);
            }
        }

        public static object DoFnRecursive(this ITreeNodeCollection nodes, Func<ITreeNode, object> action)
        {
            object exitVariable;
            ITreeNode node;
            for (int i = 0; i < nodes.Count; i++)
            {
                node = nodes[i];
                exitVariable = action(node);
                if (exitVariable != null)
                {
                    return exitVariable;
                }
                exitVariable = DoFnRecursive(node.Nodes, action);
                if (exitVariable != null)
                {
                    return exitVariable;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first node with the specified Text property.
        /// </summary>
        public static ITreeNode Find(this ITreeNodeCollection collection, string text)
        {
            ITreeNode node = null;
            TryFindingNode(collection, text, ref node);
            return node;
        }

        public static bool TryFindingNode(this ITreeNodeCollection collection, string text, ref ITreeNode node)
        {
            int index = IndexOf(collection, text);
            if (index < 0)
            {
                return false;
            }
            node = collection[index];
            return true;
        }

        /// <summary>
        /// Indexes the first node with the specified Text property.
        /// </summary>
        public static int IndexOf(this ITreeNodeCollection collection, string text)
        {
            ITreeNode node;
            for (int i = 0; i < collection.Count; i++)
            {
                node = collection[i];
                // Equals is called on the node's Text, so a node whose Text is null throws instead
                // of being skipped.
                if (node.Text.Equals(text))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Determines whether the specified collection contains
        /// the first node with the specified Text property.
        /// </summary>
        public static bool Contains(this ITreeNodeCollection collection, string text)
        {
            ITreeNode n = null;
            return TryFindingNode(collection, text, ref n);
        }

        /// <summary>
        /// Determines whether the specified collection or
        /// any of its sub-collections contain a node
        /// with the specified Text property.
        /// </summary>
        public static bool HierarchyContains(this ITreeNodeCollection collection, string text)
        {
            ITreeNode n = null;
            return TryFindingNodeInHierarchy(collection, text, ref n);
        }

       /// <summary>
        /// Determines whether a node can be found with the specified Text property.
        /// </summary>
        public static bool TryFindingNodeInHierarchy(this ITreeNodeCollection collection, string text, ref ITreeNode node)
        {
            ITreeNode n;
            for (int i = 0; i < collection.Count; i++)
            {
                n = collection[i];
                if (n.Text.Equals(text))
                {
                    node = n;
                    return true;
                }
                if (TryFindingNodeInHierarchy(n.Nodes, text, ref node))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sorts the items of a given list of nodes based on the elements' position in the sorted list.
        /// </summary>
        /// <returns>The modified collection.</returns>
        public static ITreeNodeCollection Sort(this ITreeNodeCollection collection, Func<ITreeNode, ITreeNode, int> comparer)
        {
            Sort(collection, comparer, System.ComponentModel.ListSortDirection.Ascending);
            return collection;
        }

        /// <summary>
        /// Sorts the items of a given list of nodes based on the elements' position in the sorted list.
        /// </summary>
        /// <returns>The modified collection.</returns>
        public static ITreeNodeCollection Sort(this ITreeNodeCollection collection, Func<ITreeNode, ITreeNode, int> comparer, System.ComponentModel.ListSortDirection direction)
        {
            if (direction == System.ComponentModel.ListSortDirection.Ascending)
                SortAscending(collection, comparer, false);
            else
                SortDescending(collection, comparer, false);
            return collection;
        }

        /// <summary>
        /// Sorts the items of a given list of nodes based on the elements' position in the sorted list.
        /// </summary>
        /// <returns>The modified collection.</returns>
        public static ITreeNodeCollection SortRecursive(this ITreeNodeCollection collection, Func<ITreeNode, ITreeNode, int> comparer)
        {
            SortRecursive(collection, comparer, System.ComponentModel.ListSortDirection.Ascending);
            return collection;
        }

        /// <summary>
        /// Sorts the items of a given list of nodes based on the elements' position in the sorted list.
        /// </summary>
        /// <returns>The modified collection.</returns>
        public static ITreeNodeCollection SortRecursive(this ITreeNodeCollection collection, Func<ITreeNode, ITreeNode, int> comparer, System.ComponentModel.ListSortDirection direction)
        {
            if (direction == System.ComponentModel.ListSortDirection.Ascending)
                SortAscending(collection, comparer, true);
            else
                SortDescending(collection, comparer, true);
            return collection;
        }

        #region Helpers

        /// <summary>
        /// Insertion sort done in place through RemoveAt and Insert, so each moved node raises the
        /// collection's removal and insertion behaviour.
        /// </summary>
        private static void SortAscending(ITreeNodeCollection collection, Func<ITreeNode, ITreeNode, int> comparer, bool doRecursive)
        {
            // The first node's children are sorted here because the loop below starts at index 1
            // and only sorts the children of the nodes it visits.
            if (doRecursive && collection.Count > 0)
                SortAscending(collection[0].Nodes, comparer, true);
            ITreeNode node;
            int index;
            for (int i = 1; i < collection.Count; i++)
            {
                node = collection[i];
                // A node moves only when it is out of order with its left neighbour; it then goes
                // before the first earlier node that compares greater, so equal nodes keep their
                // order.
                if (comparer(collection[i - 1], node) > 0)
                {
                    // The scan ends at i at the latest, so the removed node can always be put back
                    // at a valid index.
                    for (index = 0; index < i; index++)
                    {
                        if (comparer(node, collection[index]) < 0)
                        {
                            break;
                        }
                    }
                    collection.RemoveAt(i);
                    collection.Insert(index, node);
                }
                if (doRecursive)
                    SortAscending(node.Nodes, comparer, true);
            }
        }

        /// <summary>
        /// Same as SortAscending with the comparisons reversed: a node moves before the first
        /// earlier node that compares smaller.
        /// </summary>
        private static void SortDescending(ITreeNodeCollection collection, Func<ITreeNode, ITreeNode, int> comparer, bool doRecursive)
        {
            if (doRecursive && collection.Count > 0)
                SortDescending(collection[0].Nodes, comparer, true);
            ITreeNode node;
            int index;
            for (int i = 1; i < collection.Count; i++)
            {
                node = collection[i];
                if (comparer(collection[i - 1], node) < 0)
                {
                    for (index = 0; index < i; index++)
                    {
                        if (comparer(node, collection[index]) > 0)
                        {
                            break;
                        }
                    }
                    collection.RemoveAt(i);
                    collection.Insert(index, node);
                }
                if (doRecursive)
                    SortDescending(node.Nodes, comparer, true);
            }
        }
        #endregion
    }
}
