namespace LANROTOR.Presentations
{
    /// <summary>
    /// Enumerates the background positions of the current technology.
    /// </summary>
    public enum SlidesBgPosition
    {
        /// <summary>
        /// Stretched is 0 and is the default for an unset position.
        /// </summary>
        Stretched,

        Centered,
        Tiled,
        Absolute,
    }
}
