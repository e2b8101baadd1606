namespace RENVATRA.Data
{
    /// <summary>
    /// How an associated record stands to the record it goes along with.
    /// </summary>
    public enum Association
    {
        /// <summary>
        /// BuiltIn is installed locally; Linked is attached from elsewhere.
        /// </summary>
        BuiltIn,
        Linked,
        Link,
        Parent,
        Owns,
        Exclusive,
        Navigatable,
        NonNavigatable,
        Special
    }
}
