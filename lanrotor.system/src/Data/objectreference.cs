/*
 * Identifies an indexable object by recordset name, record ID and package ID. An empty package ID
 * means a reference to a record, and any other package ID means a reference to a package. Equality
 * and hashing use only the two IDs, so references that differ only in recordset name are equal.
 */
using System;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data
{
    public class ObjectReference : PackageReference
    {
        #region Public Constructors
        public ObjectReference(IModuleRecord record)
            : base(record)
        {
        }

        public ObjectReference(IPackage package)
            : base(package)
        {
        }

        protected ObjectReference()
        {
        }

        public ObjectReference(string recordsetName, Guid recordID, Guid packageID)
            : base(recordsetName, recordID, packageID)
        {
        }
        #endregion


        #region Public Properties
        public IIndexableObject Object
        {
            get
            {
                if (Type == ObjectReferenceType.RecordReference)
                    return Record;
                else
                    return Package;
            }
        }

        public ObjectReferenceType Type
        {
            get { return packageID == Guid.Empty ? ObjectReferenceType.RecordReference : ObjectReferenceType.PackageReference; }
        }
        #endregion

        #region Public Methods
        public override bool Equals(object value)
        {
            // An argument that is not an ObjectReference becomes null and so compares unequal.
            ObjectReference that = value as ObjectReference;
            return Equals(that);
        }

        public bool Equals(ObjectReference that)
        {
            if (that == null)
                return false;

            return recordID.Equals(that.recordID) && packageID.Equals(that.packageID);
        }

        public override int GetHashCode()
        {
            // XORs the hashes of the same two IDs that Equals compares, so equal references always
            // hash alike.
            return recordID.GetHashCode() ^ packageID.GetHashCode();
        }
        #endregion
    }
}
