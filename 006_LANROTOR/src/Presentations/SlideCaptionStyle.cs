namespace LANROTOR.Presentations
{
    /// <summary>
    /// Specifies when to apply a caption to a slide.
    /// </summary>
    public enum SlideCaptionStyle
    {

        #region PUBLIC AREA 1
        //=====================================================================
        /// <summary>
        /// Does not natively apply a caption. The parent choice applies.
        /// </summary>
        Default = -1,
        /// <summary>
        /// First slide displays a caption.
        /// </summary>
        First = 0,
        /// <summary>
        /// All slides display a caption.
        /// </summary>
        All,
        /// <summary>
        /// Each slide displays a different caption.
        /// </summary>
        Separate,
        /// <summary>
        /// No slides display a caption.
        /// </summary>
        None,
        /// <summary>
        /// Anchors a rubric caption.
        /// </summary>
        Rubric = 11,
        /// <summary>
        /// Anchors a labelled sub-heading.
        /// </summary>
        Heading = 12,
        #endregion
    }
}
