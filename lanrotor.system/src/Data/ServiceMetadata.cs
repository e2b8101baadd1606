using System;
using System.Collections.Generic;
using System.Linq;
using RENVATRA.Data;
using RENVATRA.Xml;
using LANROTOR.Data.Packages;
using LANROTOR.Data.BibleML;

namespace LANROTOR.Data
{
    /// <summary>
    /// Records the packages that were used to construct a service.
    /// </summary>
    public class ServiceMetadata : XmlObjectBase
    {
        /// <summary>
        /// Entries are keyed by the position-qualified element names built in
        /// GetUniquelyNamedElementsRecursive, such as "Hymn1" and "Hymn2".
        /// </summary>
        private PackageMetadataCollection selectedPackages = new PackageMetadataCollection();

        /// <summary>
        /// Gets the collection of selected packages.
        /// </summary>
        public PackageMetadataCollection SelectedPackages
        {
            get
            {
                return this.selectedPackages;
            }
        }


        #region Hymns

        /// <summary>
        /// Checks if this metadata contains a reference to a
        /// particular hymn as indicated by the specified id.
        /// </summary>
        /// <param name="hymn"></param>
        /// <returns></returns>
        public bool ContainsHymn(Hymn hymn)
        {
            return ContainsPackage(hymn.id);
        }

        /// <summary>
        /// Checks if this metadata contains a reference to a
        /// particular hymn as indiated by the specified id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool ContainsHymn(Guid id)
        {
            return ContainsPackage(id);
        }

        /// <summary>
        /// Checks if this metadata contains a reference to a
        /// particular package.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool ContainsPackage(Guid id)
        {
            foreach (PackageMetadata md in this.selectedPackages)
            {
                LiturgyElementPackage p = md.SelectedPackage;

                if (p != null)
                {
                    // Only the first entry whose content package ID matches is needed. Entries
                    // without a selected package, or whose package does not resolve to content,
                    // are skipped.
                    IContentPackage content = p.Package.ToContentPackage();

                    if (content != null)
                    {
                        if (((IPackage)content).PackageID.Equals(id))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets a list of Hymns that are referenced by this metadata. If no hymns are
        /// referenced, an empty list is returned.
        /// </summary>
        /// <returns></returns>
        public List<Hymn> GetUniqueHymns()
        {
            List<Hymn> hymns = new List<Hymn>();

            foreach (PackageMetadata md in this.selectedPackages)
            {
                LiturgyElementPackage p = md.SelectedPackage;

                if (p != null)
                {
                    HymnPackage h = p.Package.ToContentPackage() as HymnPackage;

                    if (h != null)
                    {
                        Hymn m = h.Hymn;

                        // Contains uses the equality defined by Hymn, so a hymn picked for several
                        // elements appears once, in the order it was first met.
                        if (!hymns.Contains(m))
                        {
                            hymns.Add(m);
                        }
                    }
                }
            }

            return hymns;
        }

        #endregion

        /// <summary>
        /// Records the selected packages for the specified service element tree. Any named
        /// service elements will have their selected package recorded in this metadata.
        /// </summary>
        /// <param name="elements"></param>
        public void RecordSelectedPackages(ServiceElementCollection elements)
        {
            if (elements == null)
            {
                return;
            }

            // Both recording and plugging in walk the tree with the same naming. A recorded name
            // only matches the same element again if the element structure is unchanged.
            Dictionary<string, ServiceElement> uniqueNames = new Dictionary<string, ServiceElement>();

            GetUniquelyNamedElementsRecursive(elements, uniqueNames);

            foreach (string name in uniqueNames.Keys)
            {
                ServiceElement element = uniqueNames[name];
                LiturgyElementPackage package = element.SelectedPackage;

                if (package != null)
                {
                    IPackage content = package.Package;

                    // A static link is recorded only when the element has no index into its
                    // package list, meaning it was not one of the listed choices. Entries already
                    // recorded are never removed here.
                    if (!(content is StaticPackageLink) || element.SelectedPackageIndex < 0)
                    {
                        this.selectedPackages[name] = package;
                    }
                }
            }
        }

        /// <summary>
        /// Populates the selected packages for the specified service elements
        /// using this metadata.
        /// </summary>
        /// <param name="elements"></param>
        public void PluginSelectedPackages(ServiceElementCollection elements)
        {
            Dictionary<string, ServiceElement> uniqueNames = new Dictionary<string, ServiceElement>();

            GetUniquelyNamedElementsRecursive(elements, uniqueNames);

            // Associate the selected packages where possible.
            //=================================================

            foreach (string name in uniqueNames.Keys)
            {
                // Names with no recorded entry keep their current selection.
                int index = this.selectedPackages.IndexOf(name);

                if (index >= 0)
                {
                    uniqueNames[name].SelectedPackage = this.selectedPackages[index].SelectedPackage;
                }
            }
        }

        #region RENVATRA.Data.IXmlObject

        /// <summary>
        /// Unparseable or empty input gives an empty metadata object instead of null.
        /// </summary>
        public static ServiceMetadata PreLoad(string value)
        {
            ServiceMetadata md = XmlObjectSerializer.ParseObject<ServiceMetadata>(value, null);

            if (md == null)
            {
                md = new ServiceMetadata();
            }

            return md;
        }

        public static string PreSave(ServiceMetadata value)
        {
            return XmlObjectSerializer.WriteObject(value);
        }

        #endregion

        /// <summary>
        /// Returns a dictionary of service elements that have been uniquely named, based upon the
        /// duplicity of their relative position. That is, if we have a bulletin that contains more
        /// than one service element of Name "test", we'll note the first instance as "test1"
        /// and the seconds instane as "test2".
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="uniqueNames"></param>
        private void GetUniquelyNamedElementsRecursive(ServiceElementCollection elements, Dictionary<string, ServiceElement> uniqueNames)
        {
            for (int i = 0; i < elements.Count; i++)
            {
                ServiceElement element = elements[i];

                // Only elements that expect content take a name, but children are always searched,
                // so named elements nested inside unnamed ones are still found.
                if (element.FunctionalType.ExpectsContent)
                {
                    string name = element.Name;
                    int pivot = 0;
                    string newName;

                    // The suffix starts at 1 and rises until the name is free. For example, if
                    // "Hymn1" and "Hymn2" are taken, the next "Hymn" becomes "Hymn3".
                    do
                    {
                        pivot++;
                        newName = name + pivot.ToString();
                    }
                    while (uniqueNames.ContainsKey(newName));

                    uniqueNames.Add(newName, element);
                }

                // Recurse into child elements
                GetUniquelyNamedElementsRecursive(element.Elements, uniqueNames);
            }
        }

        protected override Dictionary<string, IXmlCollection> Collections
        {
            get
            {
                Dictionary<string, IXmlCollection> collections = base.Collections;

                // This registers the package list for XML serialization under the name
                // "SelectedPackages". Renaming it would stop saved data from loading back.
                collections.Add("SelectedPackages", this.selectedPackages);

                return collections;
            }
        }
    }
}
