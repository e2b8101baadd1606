namespace RENVATRA.Documents.Serialization
{
    /// <summary>
    /// Revert clears the local value so inherited values apply again.
    /// </summary>
    public enum ApplyPropertyMode
    {
        /// <summary>
        /// Apply the property normally
        /// </summary>
        Apply,

        /// <summary>
        /// Revert the property back to no local value
        /// </summary>
        Revert,
    }
}
