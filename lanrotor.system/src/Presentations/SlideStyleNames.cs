namespace LANROTOR.Presentations
{
    /// <summary>
    /// Lists many of the different presentation style names used by the LANROTOR system.
    /// </summary>
    public enum SlideStyleNames
    {
        #region PUBLIC AREA 1
        //=====================================================================
        /// <summary>
        /// The main body of text.
        /// </summary>
        Body,
        /// <summary>
        /// The scene, etc.
        /// </summary>
        Caption,
        /// <summary>
        /// The topic, anything fine-print.
        /// </summary>
        Copyright,
        /// <summary>
        /// Non-spoken instructions.
        /// </summary>
        Rubric,
        /// <summary>
        /// Headings defined by the content. &lt;h1&gt; - &lt;h6&gt;
        /// </summary>
        Heading,
        /// <summary>
        /// The title set before the content.
        /// </summary>
        Title,
        #endregion
    }
}
