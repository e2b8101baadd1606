/*
 * Links to a package kept on a holiday record, identified by recordset name, record ID and package
 * ID rather than by a provider. On the first read of Package, the holiday is found by record ID
 * through the global modules and asked for the package with that ID; both are cached once found.
 * The three IDs are what get written to and read from XML. Clone copies them, while equality and
 * hashing use the package ID alone.
 */
using System;
using RENVATRA.Xml;
using RENVATRA.Data;

namespace LANROTOR.Data.Packages
{
    public sealed class ProperPackageLink: PackageLinkBase<ProperPackageLink>
    {
        internal string recordsetName;
        internal Guid recordID;
        internal Guid packageID;


        #region Constructors
        /// <summary>
        /// Empty constructor
        /// </summary>
        public ProperPackageLink() : base()
        {
        }


        /// <summary>
        /// Package-based constructor
        /// </summary>
        public ProperPackageLink(ProperPackage package) :
          this(package.Record as Holiday, package)
        {
        }


        /// <summary>
        /// Holiday and package-based constructor
        /// </summary>
        public ProperPackageLink(Holiday holiday, ProperPackage package) :
          this(
            holiday == null ? string.Empty : holiday.RecordsetName,
            holiday == null ? Guid.Empty : holiday.id,
            package == null ? Guid.Empty : package.PackageID)
        {
            // Keeping the holiday passed in avoids a later lookup by record ID. A null holiday
            // gives an empty recordset name and Guid.Empty as the record ID, and a null package
            // gives Guid.Empty as the package ID.
            this.cachedHoliday = holiday;
        }


        /// <summary>
        /// Recordset-, holiday-, and package-based constructor
        /// </summary>
        public ProperPackageLink(string recordsetName, Guid recordID, Guid packageID)
        {
            // No provider reaches the base class, so the base Provider stays null; Name and
            // Package are overridden here to work without it.
            this.recordsetName = recordsetName;
            this.recordID = recordID;
            this.packageID = packageID;
        }
        #endregion


        public override bool IsEmpty => this.Package == null || this.Package.IsEmpty;
        public override string Name {
            // Uses the package's own name rather than the base class's provider-based name.
            get { return this.Package == null ? string.Empty : this.Package.Name; }
            set {
                //do nothing...since setting this breaks the link
            }
        }

        public override IContentPackage Package {
            get {
                // The lookup runs on every read until a package has been cached.
                if (this.cachedPackage == null) {
                    var holiday = this.Holiday;
                    if (holiday != null) {
                        var needsSave = false;
                        holiday.TryFindingPackage(this.packageID, out needsSave, ref this.cachedPackage);
                    }
                }

                // The cached IPackage is converted to a content package on every read.
                return this.cachedPackage.ToContentPackage();
            }
        }


        #region Equality and other Utility
        /// <summary>
        /// For equality testing
        /// </summary>
        public override bool Equals(object value)
        {
            return this.Equals(value as ProperPackageLink);
        }


        /// <summary>
        /// Best equality testing available
        /// </summary>
        public bool Equals(ProperPackageLink that)
        {
            if (that == null)
            {
                return false;
            }
            // Only the package ID counts, so links with different recordset names or record IDs
            // but the same package ID are equal. GetHashCode uses the same ID to match.
            return this.packageID.Equals(that.packageID);
        }


        /// <summary>
        /// Overriden to better support serialization
        /// </summary>
        public override int GetHashCode()
        {
            return this.packageID.GetHashCode();
        }


        #region IPackage Members
        public override IPackage Clone()
        {
            // The copy carries only the three IDs, so its holiday and package are looked up again
            // on first use.
            return new ProperPackageLink(this.recordsetName, this.recordID, this.packageID);
        }
        #endregion
        #endregion


        #region IXmlObject Members
        protected override XmlAttributeCollection ToAttributes()
        {
            var result = base.ToAttributes();
            // An empty or null name and Guid.Empty IDs are left out of the XML.
            result.AddAttributeIf("RecordName", this.recordsetName,
              this.recordsetName != null && this.recordsetName.Length > 0);
            result.AddAttributeIf("RecordID", this.recordID,
              !this.recordID.Equals(Guid.Empty));
            result.AddAttributeIf("PackageID", this.packageID,
              !this.packageID.Equals(Guid.Empty));
            return result;
        }


        protected override bool TryReadingAttribute(XmlAttribute attribute)
        {
            switch (attribute.Name)
            {
                case "RecordName":
                    this.recordsetName = attribute.Value;
                    break;
                case "RecordID":
                    // The result of the Guid parse decides whether the attribute counts as read.
                    return attribute.TryParseGuid(ref this.recordID);
                case "PackageID":
                    return attribute.TryParseGuid(ref this.packageID);
                default:
                    return base.TryReadingAttribute(attribute);
            }
            return true;
        }
        #endregion


        #region Utility
        private Holiday Holiday {
            get {
                if (this.cachedHoliday == null) {
                    // A null result is not cached, so the next read searches again.
                    this.cachedHoliday = Globals.Modules.FindHoliday(this.recordID);
                }
                return this.cachedHoliday;
            }
        }
        private Holiday cachedHoliday = null;
        private IPackage cachedPackage = null;
        #endregion
    }
}
