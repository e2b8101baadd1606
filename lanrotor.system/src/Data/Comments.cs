/*
 * Stores one xaml string per package in a user module's Comments table, keyed by PackageReference.
 * Keys are turned into their stored string with PackageReference.PreSave and parsed back with
 * PreLoad.
 */
using RENVATRA.Xml;
using RENVATRA.Data;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data
{
    /// <remarks>
    /// CREATE TABLE [Comments] (
    ///   [package] NVARCHAR(144) NOT NULL,
    ///   [xaml] NTEXT NULL,
    /// </remarks>
    public sealed class Comments: ModuleDictionaryBase<PackageReference, string>
    {
        #region Constructors
        public Comments(UserModule module) :
          base(module, schema, "Comments", "package", "xaml")
        {
        }
        #endregion
        #region ITable Members
        protected override PackageReference PreLoadKey(object key)
        {
            // The stored key comes back as a string and is parsed into a reference.
            return PackageReference.PreLoad((string)key);
        }


        protected override object PreSaveKey(PackageReference key)
        {
            return PackageReference.PreSave(key);
        }
        #endregion
        #region Storage
        /// <summary>
        /// The key column's length of 144 matches the width given in the table remark.
        /// </summary>
        private static RecordFieldSchema[] schema = {
          new RecordFieldSchema("package", typeof(string), 144, true, false),
          new RecordFieldSchema("xaml", typeof(string))
        };
        #endregion
    }
}
