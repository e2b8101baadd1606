namespace RENVATRA.Controls
{
    /// <summary>
    /// Dimensions that the slow zoom scales.
    /// </summary>
    public enum StretchDimensions
    {
        /// <summary>
        /// Both scales horizontally and vertically together.
        /// </summary>
        Both,
        Horizontal,
        Vertical,
    }
}
