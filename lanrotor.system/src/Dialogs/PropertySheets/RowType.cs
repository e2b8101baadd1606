namespace LANROTOR.Dialogs.PropertySheets
{
    /// <summary>
    /// Identifies the type of row in a grid.
    /// </summary>
    public enum RowType
    {
        /// <summary>
        /// Empty is 0, so a new or unset row reads as Empty.
        /// </summary>
        Empty = 0,
        Solid,
        Speckled,
    }
}
