/*
 * Builds a tree of LiturgyElement objects that mirrors a tree of ServiceElement objects.
 */
using System;


namespace LANROTOR.Data
{
    public sealed class LiturgyElementCollection: LiturgyElementCollectionBase<LiturgyElementCollection, LiturgyElement>
    {
        public LiturgyElementCollection()
        {
        }

        public LiturgyElementCollection(ServiceElementCollection serviceElements) 
        {
            // A null source throws NullReferenceException instead of producing an empty
            // collection.
            if (serviceElements == null) throw new NullReferenceException("value 'serviceElements' cannot be null");
            Convert(serviceElements, this);
        }

        /// <summary>
        /// Works depth-first: each element's children are converted into its Elements before the
        /// element itself is added to liturgyElements. Every element, at any depth, is created with
        /// this root collection as its first argument, not with the nested collection it ends up
        /// in.
        /// </summary>
        private void Convert(ServiceElementCollection serviceElements, LiturgyElementCollection liturgyElements)
        {
            if (liturgyElements != null)
            {
                LiturgyElement newLiturgyElement;
                foreach (ServiceElement elem in serviceElements)
                {
                    newLiturgyElement = LiturgyElement.FromServiceElement(this, elem);
                    Convert(elem.Elements, newLiturgyElement.Elements);
                    liturgyElements.Add(newLiturgyElement);
                }
            }
        }
    }
}
