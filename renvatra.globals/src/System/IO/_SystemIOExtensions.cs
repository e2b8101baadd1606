using System;
using System.Text;
using System.IO;
using RENVATRA.Controls;

namespace System.IO {
  /// <summary>
  /// Extension methods to the <see cref="Stream"/> class
  /// </summary>
  public static class _SystemIOExtensions {
    const int DEFAULT_BUFFERSIZE = 1024;

    /// <summary>Copies the contents of one stream into another</summary>
    /// <param name="readStream">the stream (starting from the beginning) to be read from</param>
    /// <param name="writeStream">the stream (to be written starting from the beginning) to be written to</param>
    public static void CopyTo(this Stream readStream, Stream writeStream) {
      CopyTo(readStream, writeStream, DEFAULT_BUFFERSIZE); 
    }
    /// <summary>Copies the contents of one stream into another</summary>
    /// <param name="readStream">the stream (starting from the beginning) to be read from</param>
    /// <param name="writeStream">the stream (to be written starting from the beginning) to be written to</param>
    /// <param name="bufferSize">number of bytes per copying iteration</param>
    public static void CopyTo(this Stream readStream, Stream writeStream, int bufferSize) {
      byte[] buffer;
      int readBytes;

      buffer = new byte[bufferSize];
      // Copying always starts at position 0 whatever the current position, so readStream must be
      // seekable.
      readStream.Seek(0, SeekOrigin.Begin);

      while ((readBytes = readStream.Read(buffer, 0, bufferSize)) > 0) {
        writeStream.Write(buffer, 0, readBytes);
      }
      writeStream.Flush();
    }
    /// <summary>Like <see cref="CopyTo(Stream,Stream)"/>, but reports progress</summary>
    /// <param name="readStream">the stream (starting from the beginning) to be read from</param>
    /// <param name="writeStream">the stream (to be written starting from the beginning) to be written to</param>
    /// <param name="e">progress object used to communicate progress about this operation, but can be null
    ///   in which case the copying will happen but there will be no progress reporting</param>
    public static void CopyTo(this Stream readStream, Stream writeStream, IProgress e) {
      CopyTo(readStream, writeStream, DEFAULT_BUFFERSIZE, e); 
    }
    /// <summary>Like <see cref="CopyTo(Stream,Stream,int)"/>, but reports progress</summary>
    /// <param name="readStream">the stream (starting from the beginning) to be read from</param>
    /// <param name="writeStream">the stream (to be written starting from the beginning) to be written to</param>
    /// <param name="bufferSize">number of bytes per copying iteration</param>
    /// <param name="e">progress object used to communicate progress about this operation, but can be null
    ///   in which case the copying will happen but there will be no progress reporting</param>
    public static void CopyTo(this Stream readStream, Stream writeStream, int bufferSize, IProgress e) {
      // A null progress object falls back to the plain copy, since CopyToInternal does not check
      // for null.
      if (e == null) { CopyTo(readStream, writeStream, bufferSize); return; }

      // Integer division: a 2500-byte stream with 1024-byte buffers gives a Maximum of 2, while
      // the copy takes 3 reads and leaves Value at 3.
      e.Maximum = readStream.Length / bufferSize;
      e.Value = 0;
      CopyToInternal(readStream, writeStream, bufferSize, e);
    }

    /// <summary>Reads the entire contents of the stream</summary>
    /// <param name="stream">the stream (starting from the beginning) to be read from</param>
    /// <returns>the bytes contained in the stream, starting from the beginning</returns>
    public static byte[] ReadAllBytes(this Stream stream) {
      return ReadAllBytes(stream, false);
    }
    /// <summary>Reads the entire contents of the stream</summary>
    /// <param name="stream">the stream (starting from the beginning) to be read from</param>
    /// <param name="closeStream">indicates whether to close the stream after reading</param>
    /// <returns>the bytes contained in the stream, starting from the beginning</returns>
    public static byte[] ReadAllBytes(this Stream stream, bool closeStream) {
      byte[] buffer;

      // Reads from position 0 into a buffer sized to the full Length, so the stream must be
      // seekable and report its length.
      stream.Seek(0, SeekOrigin.Begin);
      buffer = new byte[stream.Length];
      int offset = 0, read;
      while (offset < buffer.Length && (read = stream.Read(buffer, offset, buffer.Length - offset)) > 0) offset += read;
      if (closeStream) stream.Close();
      return buffer;
    }
    /// <summary>Reads the entire contents of the stream as UTF-8-encoded text</summary>
    /// <param name="stream">the stream (starting from the beginning) to be read from</param>
    /// <returns>the text contained in the stream, starting from the beginning</returns>
    public static string ReadAllText(this Stream stream) {
      stream.Seek(0, SeekOrigin.Begin);
      // Disposing the reader also closes the underlying stream.
      using (StreamReader reader = new StreamReader(stream)) return reader.ReadToEnd();
    }

    /// <summary>Writes bytes to a stream</summary>
    public static void Write(this Stream writeStream, byte[] bytes, int bufferSize, IProgress progress) {
      int writeStart; //index into array of bytes at which the next write will begin
      int nextStart; //index into array of bytes at which the following write will begin

      if (progress != null) {//set up to track progress
        // Counts one step per block by integer division; 2500 bytes in blocks of 1024 give a
        // Maximum of 2.
        progress.Maximum = bytes.Length / bufferSize;
        progress.Value = 0;
      }

      nextStart = 0;
      while (nextStart < bytes.Length) {
        writeStart = nextStart;
        nextStart += bufferSize; //determine next start, but may have to truncate the length
        // The final block is cut to the remaining bytes, and bufferSize is reused as that length,
        // so 2500 bytes are written as 1024, 1024 and 452.
        if (nextStart > bytes.Length) bufferSize = bytes.Length - writeStart;
        writeStream.Write(bytes, writeStart, bufferSize); //write block of bytes to stream
        if (progress != null) progress.Value += 1;
      }
    }

    /// <summary>Writes text to a file; encodes in UTF-8</summary>
    /// <param name="text">text to write</param>
    /// <param name="stream">stream to write to; the file, if any, will be replaced</param>
    public static void WriteAllText(this Stream stream, string text) {
      // Null or empty text returns without touching the stream, so existing content is kept.
      if (string.IsNullOrEmpty(text)) return;
      WriteAllBytes(stream, System.Text.Encoding.UTF8.GetBytes(text));
    }
    /// <summary>Writes a set of bytes to a stream</summary>
    /// <param name="bytes">bytes to write</param>
    /// <param name="stream">stream to write to; the file, if any, will be replaced</param>
    public static void WriteAllBytes(this Stream stream, byte[] bytes) {
      // Null bytes leave the stream untouched.
      if (bytes == null) return;
      // Setting the length first drops old bytes beyond the new end; the write itself starts at
      // the beginning of the stream.
      stream.SetLength(bytes.LongLength);
      stream.Seek(0, SeekOrigin.Begin);
      stream.Write(bytes, 0, bytes.Length);
      stream.Flush();
    }

    /// <summary>Internal implementation of <see cref="CopyTo(Stream,Stream,int,IProgress)"/> that doesn't perform any null
    ///   argument checks</summary>
    internal static void CopyToInternal(this Stream readStream, Stream writeStream, int bufferSize, IProgress e) {
      byte[] buffer;
      int readBytes;

      buffer = new byte[bufferSize];
      readStream.Seek(0, SeekOrigin.Begin);

      while ((readBytes = readStream.Read(buffer, 0, bufferSize)) > 0) {
        writeStream.Write(buffer, 0, readBytes);
        e.Value += 1;
        // Cancellation is checked only after a block is written, so the block in hand always
        // reaches writeStream, and the stream is still flushed after a break.
        if (e.UserCancelled) break;
      }
      writeStream.Flush();

    }

  }


}
