/*
 * Generic base for trees of liturgy elements. Each collection belongs to a parent element, or to a
 * record at the top, and each element holds a child collection. StaticPackageChanged notifications
 * raised at any depth bubble up through the parents' families, so only the top-level collection
 * raises the event to its subscribers. It also provides a recursive search by element type and
 * structural equality through IComparable2.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Controls;

using RENVATRA;
using RENVATRA.Data;
using static RENVATRA.AppUtilities;
using RENVATRA.Controls;


namespace LANROTOR.Data
{
    public abstract class LiturgyElementCollectionBase<CollectionT, ElementT> : TreeNodeCollectionBase<ElementT, CollectionT>, ILiturgyElementCollection, IComparable2
        where ElementT: LiturgyElementBase<CollectionT, ElementT>, new()
        where CollectionT: LiturgyElementCollectionBase<CollectionT, ElementT>, new() 
    {
        TreeView4EventHandler staticPackageChanged;
        public event TreeView4EventHandler StaticPackageChanged
        {
            add { staticPackageChanged += value; }
            remove { staticPackageChanged -= value; }
        }

        public ILiturgyElementOwner Owner
        {
            // Null when there is no Record or when it does not implement ILiturgyElementOwner.
            get { return Record as ILiturgyElementOwner; }
        }

        public ElementT[] FindLiturgyElementType(LiturgyElementType type)
        {
            List<ElementT> output = new List<ElementT>();
            FindLiturgyElementTypeRecursive(this as CollectionT, type, ref output);
            ElementT[] q = new ElementT[output.Count];
            output.CopyTo(q, 0);
            return q;
        }
       
        protected internal virtual void OnStaticPackageChanged(TreeView4EventArgs e)
        {
            // Passes the notification to the collection holding the parent element. Only a
            // collection with no parent or no family raises its own event, so handlers attached to
            // nested collections are not called.
            if (Parent != null && Parent.Family != null)
                Parent.Family.OnStaticPackageChanged(e);
            else if (staticPackageChanged != null) staticPackageChanged(this, e);
        }

        protected override void Unassimilate(ElementT value)
        {
            // An option element leaving the collection is deselected before the base removal runs.
            if (value.IsOption) value.IsOptionSelected = false;
            base.Unassimilate(value);
        }

        private void FindLiturgyElementTypeRecursive(CollectionT elements, LiturgyElementType type,
            ref List<ElementT> output)
        {
            // Pre-order traversal: each element is listed before its descendants, and siblings
            // keep their order.
            foreach (ElementT element in elements)
            {
                if (element.Type == type) output.Add(element);
                FindLiturgyElementTypeRecursive(element.Elements, type, ref output);
            }
        }

        #region IComparable2 Members

        bool IComparable2.IsEqualTo(object obj)
        {
            if(object.ReferenceEquals(this, obj))
                return true;
            
            // Objects that are not CollectionT, including null, are unequal.
            CollectionT input = obj as CollectionT;

            if (input == null) return false;

            if (this.Count != input.Count)
                return false;

            // Order matters: element i is compared only with element i of the other collection.
            for(int i =0; i < Count; i++)
                if(!((IComparable2)this[i]).IsEqualTo(input[i]))
                    return false;

            return true;
        }

        #endregion IComparable2 Members
    }
}
