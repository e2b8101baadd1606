/*
 * Stands in for a package that lives elsewhere and is reached through an IPackageProvider. The
 * target package comes from the provider in the constructor, or on the first read of Package if
 * the constructor got none, and is then cached. Its Changed event is relayed as this object's
 * change. Content names, content, search text, pericopes and associated records all forward to
 * that package and return empty results when it is null. Two links are equal when they have the
 * same concrete type and share the same provider object.
 */
using System;
using System.Collections.Generic;
using RENVATRA.Xml;
using RENVATRA.Data;
using LANROTOR.Data.Indexing;

namespace LANROTOR.Data.Packages
{
    public abstract class PackageLinkBase<PackageT>: PackageBase<PackageT>, IPackageProvider
      where PackageT: PackageLinkBase<PackageT>, new()
    {
        /// <summary>
        /// Empty constructor
        /// </summary>
        protected PackageLinkBase() : base()
        {
        }


        /// <summary>
        /// Provided-based constructor
        /// </summary>
        protected PackageLinkBase(IPackageProvider provider)
        {
            if (provider == null)
            {
                this.cachedProvider = null;
                this.cachedPackage = null;
            }
            else
            {
                this.cachedProvider = provider;
                this.cachedPackage = provider.Package;
                // Subscribing here re-raises the linked package's changes as this object's change;
                // a null provider.Package is left for the lazy getter to resolve.
                if (this.cachedPackage != null) {
                    this.cachedPackage.Changed += new EventHandler(cachedPackage_Changed);
                }
            }
        }


        /// <summary>
        /// A link with no reachable package counts as empty.
        /// </summary>
        public override bool IsEmpty => this.Package == null || this.Package.IsEmpty;
        public override string Name {
            get {
                var provider = this.Provider;
                // The provider's ToString names the link. When the link is its own provider, it
                // uses the package name instead, or an empty string if there is no package.
                if (provider != null && provider != this) {
                    return provider.ToString();
                }
                else {
                    var package = this.Package;
                    return package == null ? string.Empty : package.Name;
                }
            }
            set {
                //do nothing...since setting this breaks the link
            }
        }


        public virtual IContentPackage Package {
            get {
                // Once a package is cached it is never looked up again, so the Changed handler is
                // attached at most once per link.
                if (this.cachedPackage == null) {
                    var provider = this.Provider;
                    if (provider != null) {
                        this.cachedPackage = provider.Package;
                        if (this.cachedPackage != null) {
                            this.cachedPackage.Changed += new EventHandler(cachedPackage_Changed);
                        }
                    }
                }
                return this.cachedPackage;
            }
        }


        public override bool Equals(object value)
        {
            var package = value as PackageT;
            // Providers are compared by reference, because == on interface types is reference
            // equality. A value of any other type never matches.
            return package == null ? false : this.Provider == package.Provider;
        }
        public override int GetHashCode()
        {
            return this.Provider.GetHashCode();
        }

        public override IList<ContentName> QueryContentNames()
        {
            var package = this.Package;
            return package == null ? base.QueryContentNames() : package.QueryContentNames();
        }
        public override byte[] GetContent(ContentName name)
        {
            var package = this.Package;
            // With no package, an empty byte array is returned rather than null.
            return package == null ? new byte[0] : package.GetContent(name);
        }



        #region IIndexableObject and Magic
        /// <summary>
        /// Like the other members these guard against a null Package.
        /// </summary>
        public override IList<string> GetTextIndicated(iHitContext context, IList<iHit> hits)
        {
            var package = this.Package;
            return package == null ? new List<string>() : package.GetTextIndicated(context, hits);
        }


        public override string GetPericopesIndicated(iHit hit)
        {
            var package = this.Package;
            return package == null ? string.Empty : package.GetPericopesIndicated(hit);
        }
        #endregion


        #region Associations
        public override AssociatedRecordCollection GetAssociatedRecords()
        {
            var package = this.Package;
            if (package == null) {
                return new AssociatedRecordCollection();
            }

            // Every record from the target package is marked as Linked before the collection is
            // returned.
            var values = package.GetAssociatedRecords();
            foreach (var value in values) {
                value.Association = Association.Linked;
            }
            return values;
        }
        #endregion


        /// <summary>
        /// Returns the provider given to the constructor; it is virtual, so derived links can
        /// supply their own.
        /// </summary>
        protected virtual IPackageProvider Provider {
            get { return this.cachedProvider; }
        }


        /// <summary>
        /// Relays the target package's changes as this link's own change.
        /// </summary>
        private void cachedPackage_Changed(object sender, EventArgs e)
        {
            this.OnObjectChanged();
        }


        private IPackageProvider cachedProvider = null;
        private IContentPackage cachedPackage = null;
    }
}
