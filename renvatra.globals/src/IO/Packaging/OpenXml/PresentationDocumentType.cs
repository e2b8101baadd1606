namespace RENVATRA.IO.Packaging.OpenXml
{
    /// <summary>
    /// Specifies the document type of the file.
    /// </summary>
    public enum PresentationDocumentType
    {
        /// <summary>
        /// Presentation document.
        /// </summary>
        Presentation = 0,
        /// <summary>
        /// Template document.
        /// </summary>
        Template = 1,
        /// <summary>
        /// Slideshow document.
        /// </summary>
        Slideshow = 2,
        /// <summary>
        /// Macro-Enabled Presentation document.
        /// </summary>
        MacroEnabledPresentation = 3,
        /// <summary>
        /// Macro-Enabled Template document.
        /// </summary>
        MacroEnabledTemplate = 4,
        /// <summary>
        /// Macro-Enabled Slideshow document.
        /// </summary>
        MacroEnabledSlideshow = 5,
        /// <summary>
        /// Add-In document.
        /// </summary>
        AddIn = 6,
    }
}
