namespace RENVATRA.IO.Packaging.OpenXml
{
    /// <summary>
    /// Specifies content type of a thumbnail part.
    /// </summary>
    public enum ThumbnailPartType
    {
        /// <summary>
        /// Part contains a JPEG picture.
        /// </summary>
        Jpeg = 0,
        /// <summary>
        /// Part contains an Enhanced Meta File.
        /// </summary>
        Emf = 1,
        /// <summary>
        /// Part contains a Windows Meta File.
        /// </summary>
        Wmf = 2,
    }
}
