namespace LANROTOR.Dialogs.PropertySheets
{
    /// <summary>
    /// Specifies the type of cut.
    /// </summary>
    public enum CutType
    {
        /// <summary>
        /// Music is pinned to 0, the default for an unset field; Text follows as 1.
        /// </summary>
        Music = 0,
        Text,
    }
}
