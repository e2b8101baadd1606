namespace Ionic.Utils.Zip
{
    /// <summary>
    /// A callback that allows the application to specify the compression to use
    /// for a given entry that is about to be added to the zip archive.
    /// </summary>
    ///
    /// <remarks>
    /// See the documentation on the WantCompression delegate for details
    /// details.
    /// </remarks>
    /// 
    /// <param name="localFilename">
    /// The name of the file, potentially with a relative path, that the
    /// application wants to add to the zip archive.
    /// </param>
    /// 
    /// <param name="filenameInArchive">
    /// The name of the file, as it would appear in the archive.  This string
    /// includes a relative path, and will use ForwardSlashes as directory
    /// separators, as described in the AppNote.TXT. 
    /// </param>
    public delegate bool WantCompressionCallback(string localFilename, string filenameInArchive);
}
