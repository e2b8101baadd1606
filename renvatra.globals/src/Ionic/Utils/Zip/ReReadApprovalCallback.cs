using System;

namespace Ionic.Utils.Zip
{
	/// <summary>
	/// Called when ZipFile.Read() detects that a file is written in multi-part
	/// format.  This callback is invoked only from within a call to
	/// <c>ZipFile.Read(System.String)</c>.
	/// </summary>
    /// 
    /// <remarks>
    /// This callback allows the application to specify whether ZipFile.Read()
    /// should continue reading the file, or throw an exception.  In some
    /// situations this or other read methods receive a file that is formatted
    /// for multi-part zip files, but the data within that file span just a
    /// single part.  If your application is not expecting a multi-part zip
    /// file, you probably should not continue reading the file.
    /// 
    /// <para>
    /// If you want to continue reading the first part as if it were a regular
    /// .zip file, then you can use <see cref="ReadOptions"/> with
    /// ReReadApprovalCallback and specify a System.IO.Stream for the StatusStream member. You cannot use this overload of the ZipFile.Read() method.
    /// </para>
    /// 
    /// </remarks>
	/// 
    /// <param name="uncompressedSize">
    /// On the way in, the caller specifies the uncompressed size of the
    /// zip file that will be read.  
    /// </param>
    /// 
    /// <param name="compressedSize">
    /// On the way in, the caller specifies the compressed size of the zip
    /// file that will be read.
    /// </param>
    ///
    /// <param name="filename">
    /// The name of the file whose headers are being checked for multipart
    /// format.
    /// </param>
    /// 
    /// <returns>
    /// <c>true</c> if the read should continue, <c>false</c> if not.
    /// </returns>
	public delegate bool ReReadApprovalCallback(int uncompressedSize, int compressedSize, string filename);

}
