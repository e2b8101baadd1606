using System;
using System.Collections.Generic;
using System.Collections;
using RENVATRA.Controls;

namespace LANROTOR.Data
{
    /// <summary>
    /// A custom implementation of a live document node collection,
    /// designed to contain an assimilated version of an LS+B
    /// liturgy document.
    /// </summary>
    public class LiturgyLiveDocumentNodeCollection :
        RENVATRA.AssimilatingCollection<ILiveDocumentNode>,
        ILiveDocumentNodeCollection
    {
        //Assimilates a linked tree node collection
        private ITreeNodeCollection elements;

        /// <summary>
        /// Create a liturgy-specific live document node collection.
        /// </summary>
        /// <param name="elements">Collection</param>
        public LiturgyLiveDocumentNodeCollection(ITreeNodeCollection elements)
        {
            this.elements = elements;
            // A null collection gives an empty view that never updates.
            if (elements != null)
                elements.CollectionChanged += elements_CollectionChanged;
            Regenerate();
        }

        /// <summary>
        /// Custom collection-changed handler, assimilating the behavior of a liturgy document.
        /// </summary>
        /// <param name="sender">Source</param>
        /// <param name="e">Arguments</param>
        private void elements_CollectionChanged(object sender, RENVATRA.CollectionChangedEventArgs e)
        {
            int indexOfItem;
            object item, parent;
            int index;
            
            foreach (RENVATRA.CollectionChange change in e.Changes) {
                switch (change.Type) {
                    case RENVATRA.CollectionChangeType.Added:
                        /* 
                         * An element has added. To determine its index, find the index of the adjacent element
                         * in the original collection. If it's already at the end of our own collection, add it there:
                         * if it has an index available, then insert it there; otherwise, ignore it.
                         */
                        indexOfItem = GetIndexOfItem(change.Item);
                        // An index at or past Count appends. A negative index means the walk never
                        // reached the item, for example under an unselected option, so it stays
                        // out of the view.
                        if (indexOfItem >= Count) {
                            Add((ILiveDocumentNode) change.Item);
                            break;
                        } else if (indexOfItem >= 0) {
                            Insert(indexOfItem, (ILiveDocumentNode) change.Item);
                            break;
                        }
                        break;
                    case RENVATRA.CollectionChangeType.Removed:
                        Remove((ILiveDocumentNode) change.Item);
                        break;
                    case RENVATRA.CollectionChangeType.Replaced:
                        // The sender already holds the new item at change.Index; the item it
                        // replaced is looked up in this view, and that slot gets the new item.
                        item = change.OldItem;
                        index = IndexOf((ILiveDocumentNode) item);
                        this[index] = (ILiveDocumentNode) change.Item;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuild the assimilated collection.
        /// </summary>
        private void Regenerate()
        {
            // The view starts empty on every rebuild, so calling this again does not duplicate
            // nodes.
            Clear();
            if (elements == null)
                return;
            ILiturgyElement current = elements.FirstNode as ILiturgyElement;
            while (current != null)
            {
                // An unselected option is skipped with its whole subtree. Step to its next
                // sibling, climbing through parents until one has a sibling; if none does, the
                // walk ends.
                if (current.IsOption && !current.IsOptionSelected)
                {
                    ILiturgyElement sibling;
                    do
                    {
                        sibling = (ILiturgyElement)current.NextSibling;
                        if (sibling != null) break;
                        current = (ILiturgyElement)current.Parent;
                    } while (current != null);
                    if (current == null)
                        return;
                    current = sibling;
                }
                else
                {
                    // Invisible element types are left out of the flat view, but the walk still
                    // continues from them through NextVisible.
                    if (!current.Type.IsInvisible)
                        Add((ILiveDocumentNode)current);
                    current = (ILiturgyElement)current.NextVisible;
                }
            }
        }

        /// <summary>
        /// Given an element, determine the element's index in the document's assimilated collection.
        /// </summary>
        /// <param name="item">Item</param>
        /// <returns>Index of the item</returns>
        private int GetIndexOfItem(object item)
        {
            int index = 0;
            ILiturgyElement current = elements.FirstNode as ILiturgyElement;
            while (current != null)
            {
                if (current.IsOption && !current.IsOptionSelected)
                {
                    ILiturgyElement sibling;
                    do {
                        sibling = (ILiturgyElement)current.NextSibling;
                        if (sibling != null) break;
                        current = (ILiturgyElement)current.Parent;
                    } while (current != null);
                    if (current == null)
                        break;
                    current = sibling;
                }
                else
                {
                    // Option groups are not counted, so the returned index is a position among the
                    // other elements reached by the walk.
                    if (!current.IsOptionGroup) {
                        if (current.Equals(item))
                            return index;
                        ++index;
                    }
                    current = (ILiturgyElement)current.NextVisible;
                }
            }
            // The item was not reached by the walk.
            return -1;
        }
    }
}
