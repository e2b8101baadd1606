#region

using System;

#endregion

namespace RENVATRA.Data
{
    /// <summary>
    /// Represents a database table index and provides methods and properties to programmatically check and alter 
    /// and index.
    /// </summary>
    public class TableIndex
    {
        #region Fields /////////////////////////////////////////////////////////////////////////////////////
        private string[] fieldNames;
        private string name;
        private bool isClustered, isUnique;
        #endregion

        #region Misc Constructors /////////////////////////////////////////////////////////////////////////////
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <overloads>
        /// Initializes a new instance of the <see cref="TableIndex"/> class. 
        /// </overloads>
        /// <param name="name">The name of the index.</param>
        /// <param name="fields">The fields that are contained in the index.</param>
        public TableIndex(string name, params string[] fields) : this(name, false, false, fields) { }

        /// <exception cref="ArgumentException"><c>fields</c> contains more than one item when <c>isClustered</c> is
        /// <see langword="true"/>.</exception>
        /// <param name="name">The name of the index.</param>
        /// <param name="isClustered">Whether the index is clustered.</param>
        /// <param name="isUnique">Whether the index is unique.</param>
        /// <param name="fields">The fields that are contained in the index.</param>
        public TableIndex(string name, bool isClustered, bool isUnique, params string[] fields)
        {
            // The name must be neither null nor empty. The field list must hold at least one
            // entry.
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("name");
            if (fields.Length == 0) throw new ArgumentException("fields");
            // A clustered index is limited to exactly one field. An unclustered index may list
            // several.
            if (isClustered && fields.Length > 1)
                throw new ArgumentException("A clustered index can only have one field", "fields");
            this.name = name;
            // The array is kept as passed in, not copied.
            fieldNames = fields;
            this.isClustered = isClustered;
            this.isUnique = isUnique;
        }
        #endregion

        #region Methods //////////////////////////////////////////////////////////////////////////////
        #region Equals()
        /// <summary>
        /// Determines whether two specified <see cref="TableIndex"/> objects
        /// have the same values.
        /// </summary>
		/// <param name="obj">
		/// The <see cref="TableIndex"/> object to compare with the next.
		/// </param>
        /// <returns>
		/// <see langword="true"/> if the fields, <c>IsClustered</c>, <c>IsUnique</c> values are the same; otherwise,
		/// <see langword="false"/>; <see langword="false"/> if obj is a <see langword="null"/> reference.
		/// </returns>
        public override bool Equals(object obj)
        {
            // Anything that is not a TableIndex becomes null here, so it compares unequal.
            return Equals(obj as TableIndex);
        }

		/// <summary>
		/// Determines whether two specified <see cref="TableIndex"/> objects
		/// have the same values.
		/// </summary>
		/// <param name="that">
		/// The <see cref="TableIndex"/> object to compare with this instance.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if the fields, <c>IsClustered</c>, <c>IsUnique</c> values are the same; otherwise,
		/// <see langword="false"/>; <see langword="false"/> if obj is a <see langword="null"/> reference.
		/// </returns>
		public bool Equals(TableIndex that)
        {
            if (that == null) return false;
            // The index name is not compared. Two indexes with different names but the same fields
            // and the same clustered and unique flags count as equal.
            return DataUtilities.AreArraysEqual(FieldNames, that.FieldNames) &&
                IsClustered == that.IsClustered && IsUnique == that.IsUnique;
        }
        #endregion

        #region GetHashCode()
        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            return (FieldNames.Length * 4) ^ (IsClustered ? 1 : 0) ^ (IsUnique ? 2 : 0);
        }
        #endregion

        #region ToString()
        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString()
        {
            // Only the name is shown, so two indexes that differ only in fields or flags print the
            // same.
            return name;
        }
        #endregion
        #endregion

        #region Properties ///////////////////////////////////////////////////////////////////////////
        #region FieldNames
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the name of each field that make up the index.
        /// </summary>
        /// <value>The field names.</value>
        public string[] FieldNames { get { return fieldNames; } }
        #endregion

        #region IsClustered
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets a value indicating whether the index is clustered.
        /// </summary>
        /// <value><see langword="true"/> if the index is clustered; otherwise, <see langword="false"/>.</value>
        public bool IsClustered { get { return isClustered; } }
        #endregion

        #region IsUnique
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets a value indicating whether all the values in the index must be unique 
        /// </summary>
        /// <value><see langword="true"/> if the all the values in the index are unique; otherwise, 
        /// <see langword="false"/>.</value>
        public bool IsUnique { get { return isUnique; } }
        #endregion

        #region Name
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the name of the index.
        /// </summary>
        /// <value>The name of the index.</value>
        public string Name { get { return name; } }
        #endregion
        #endregion
    }
}
