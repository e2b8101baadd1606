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

        // Layout names the slide builder and the SSC writer use.
        /// <summary>No caption is laid out (same as None).</summary>
        NoCaption = None,
        /// <summary>A heading slide precedes the content (same as Heading).</summary>
        HeadingThenContent = Heading,
        /// <summary>A rubric precedes the content (same as Rubric).</summary>
        RubricThenContent = Rubric,
        /// <summary>A title precedes the content.</summary>
        TitleThenContent = 13,
        /// <summary>The caption stands above the content.</summary>
        CaptionThenContent,
        /// <summary>The caption stands below the content.</summary>
        ContentThenCaption,
        /// <summary>The caption alone, centred in a huge font.</summary>
        CenteredHuge,
        /// <summary>The caption alone, centred in a large font.</summary>
        CenteredLarge,
        /// <summary>The caption is set to the right.</summary>
        Right,
        /// <summary>The caption stands at the top of the slide.</summary>
        Top,
        /// <summary>The caption stands at the bottom of the slide.</summary>
        Bottom,
        /// <summary>A description stands below the lyrics.</summary>
        DescriptionBelowLyrics,
        /// <summary>A description stands centred with the lyrics.</summary>
        DescriptionCenterLyrics,
    }
}
