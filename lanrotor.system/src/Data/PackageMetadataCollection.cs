using System;
using RENVATRA;
using RENVATRA.Data;

namespace LANROTOR.Data
{
    public class PackageMetadataCollection : XmlObjectCollection<PackageMetadata>
    {
        /// <summary>
        /// Gets or sets the selected package for the specified element name. If
        /// no element exists in the collection, the set operation will add it.
        /// </summary>
        /// <param name="elementName"></param>
        /// <returns></returns>
        public LiturgyElementPackage this[string elementName]
        {
            get
            {
                int index = IndexOf(elementName);

                if (index >= 0)
                {
                    return this[index].SelectedPackage;
                }

                return null;
            }
            set
            {
                int index = IndexOf(elementName);

                if (index >= 0)
                {
                    this[index].SelectedPackage = value;
                }
                else
                {
                    this.Add(new PackageMetadata(elementName, value));
                }
            }
        }

        /// <summary>
        /// Checks whether the metadata collection contains a directive for the specified element.
        /// </summary>
        /// <param name="elementName"></param>
        /// <returns></returns>
        public bool Contains(string elementName)
        {
            return (IndexOf(elementName) >= 0);
        }

        /// <summary>
        /// Gets the index of the specified element.
        /// </summary>
        /// <param name="elementName"></param>
        /// <returns></returns>
        public int IndexOf(string elementName)
        {
            for (int i = 0; i < this.Count; i++)
            {
                PackageMetadata md = this[i];

                // The comparison is ordinal and case-sensitive. The first match wins, and a null
                // ElementName would throw here.
                if (md.ElementName.Equals(elementName))
                {
                    return i;
                }
            }
            
            return -1;
        }
    }
}
