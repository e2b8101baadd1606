namespace RENVATRA.IO.Packaging.OpenXml
{
    /// <summary>
    /// Specifies the document type of the file.
    /// </summary>
    public enum WordprocessingDocumentType
    {
        /// <summary>
        /// Document.
        /// </summary>
        Document = 0,
        /// <summary>
        /// Template.
        /// </summary>
        Template = 1,
        /// <summary>
        /// Macro-Enabled Document.
        /// </summary>
        MacroEnabledDocument = 2,
        /// <summary>
        /// Macro-Enabled Template.
        /// </summary>
        MacroEnabledTemplate = 3,
    }
}
