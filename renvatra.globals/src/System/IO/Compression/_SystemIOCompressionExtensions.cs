/*
 * Decompresses a GZip stream into another stream in 1024-byte chunks, first rewinding the
 * compressed source to its start. Before each read it reports progress as a percentage of the
 * compressed stream's position.
 */
using System;
using System.IO;
using RENVATRA.Controls;

namespace System.IO.Compression {
	public static class _SystemIOCompressionExtensions {
		public static void CopyTo(this GZipStream readZipStream, Stream writeStream, IProgress progress) {
			const int bufferSize = 1024;

			byte[] buffer = new byte[bufferSize];

			readZipStream.BaseStream.Seek(0, SeekOrigin.Begin);

			int numBytesJustRead;
            long position;

            long totalLength = readZipStream.BaseStream.Length;

            if (progress != null) progress.Maximum = 100;

			while(true) {
                position = readZipStream.BaseStream.Position;
                // Percent uses compressed bytes only: position 512 of 2048 gives 25, whatever the
                // output size.
                if (progress != null) progress.Value = (int)((position) * 100 / totalLength);

				numBytesJustRead = readZipStream.Read(buffer, 0, bufferSize);
				if(numBytesJustRead == 0)
					return;

				writeStream.Write(buffer, 0, numBytesJustRead);
			}

		}

	}
}
