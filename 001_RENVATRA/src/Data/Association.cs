namespace RENVATRA.Data
{
    /// <summary>
    /// Designates whether a database was installed locally or attached
    /// remotely
    /// </summary>
    public enum Association
    {
        /// <summary>
        /// BuiltIn is installed locally; Linked is attached from elsewhere.
        /// </summary>
        BuiltIn,
        Linked
    }
}
