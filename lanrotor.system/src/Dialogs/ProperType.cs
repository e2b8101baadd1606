namespace LANROTOR.Dialogs
{
    /// <summary>
    /// Specifies the type of proper chosen.
    /// </summary>
    public enum ProperType
    {
        /// <summary>
        /// Proper is pinned to 0, so an unset value reads as Proper; Reading and Psalm follow as 1
        /// and 2.
        /// </summary>
        Proper = 0,
        Reading,
        Psalm,
    }
}
