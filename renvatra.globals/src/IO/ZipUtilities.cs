using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENVATRA.Controls;
using Ionic.Utils.Zip;
using Ionic.Zip;

namespace RENVATRA.IO
{
	/// <summary>Provides functionality to zip and unzip files.</summary>
	public static class ZipUtilities
	{
		private const int BUFFER_SIZE = 4096;

		/// <summary>Creates a new zip file.</summary>
		/// <param name="zipFileName">The full name of the zip file to create.</param>
		/// <param name="e">The progress reporter.</param>
		/// <param name="sourceFiles">The list of files to add.</param>
		public static void Zip(string zipFileName, IProgress e, params string[] sourceFiles)
		{
			ZipList(zipFileName, false, e, sourceFiles);
		}

		/// <summary>Creates a new zip file.</summary>
		/// <param name="zipFileName">The full name of the zip file to create.</param>
		/// <param name="e">The progress reporter.</param>
		/// <param name="sourceFiles">The list of files to add.</param>
		public static void Zip(string zipFileName, bool useSubdirectories, IProgress e, params string[] sourceFiles)
		{
			ZipList(zipFileName, useSubdirectories, e, sourceFiles);
		}

		/// <summary>Creates a new zip file.</summary>
		/// <param name="zipFileName">The full name of the zip file to create.</param>
		/// <param name="useSubdirectories">Indicates whether to store the folder structure of the zip files.</param>
		/// <param name="e">The progress reporter.</param>
		/// <param name="sourceFiles">The list of files to add.</param>
		public static void ZipList(string zipFileName, bool useSubdirectories, IProgress e, IEnumerable<string> sourceFiles)
		{
			// Setup progress indicator
			if (e != null)
			{
				// Progress is measured in bytes; every source file is opened for its length here,
				// so a missing file throws before the zip is created.
				long totalBytes = 0;
				foreach (string file in sourceFiles)
				{
					FileInfo f = new FileInfo(file);
					totalBytes += f.Length;
				}

				e.Maximum = Convert.ToDouble(totalBytes);
				e.Value = 0;
			}

			// Determine the common directory structure
			string dir = "";
			// The common directory is only computed when the first file exists; otherwise dir
			// stays empty and every directory part is kept as the in-archive path.
			string file0 = sourceFiles.FirstOrDefault();
			if (useSubdirectories && File.Exists(file0))
			{
				dir = Path.GetDirectoryName(file0);

				foreach (string file in sourceFiles)
					dir = GetCommonDirectory(dir, Path.GetDirectoryName(file));
			}

			// Create zip file
			using (ZipFile file = new ZipFile(zipFileName))
			{
				if (useSubdirectories)
				{
					// Each file's directory minus this prefix becomes its folder inside the zip,
					// e.g. common C:\a\ and file in C:\a\b\c gives "b\c".
					int prefix = dir.Length;
					string d;
					foreach (string filepath in sourceFiles)
					{
						d = Path.GetDirectoryName(filepath);
						// Files in the common directory itself, or shorter, go to the archive
						// root.
						if (d.Length <= prefix)
							file.AddFile(filepath, "");
						else
							file.AddFile(filepath, d.Substring(prefix));
					}
				}
				else
				{
					// Add files from the list
					foreach (string filepath in sourceFiles)
						file.AddFile(filepath, "");
				}

				// Save zip file
				file.Save(e);
			}

			// Delete zip file if user cancelled
			if (e != null && e.UserCancelled)
				new Action<string>(File.Delete).Try(zipFileName);
		}

		/// <summary>Extracts all files from the zip file to a specific path.</summary>
		/// <param name="zipFileName">The full name of the zip file.</param>
		/// <param name="destinationPath">The destination path.</param>
		/// <param name="e">The progress reporter.</param>
		public static bool Extract(string zipFileName, string destinationPath, IProgress e)
		{
			using (ZipFile zip = ZipFile.Read(zipFileName))
			{
				// A trailing separator is needed so a prefix match cannot accept a sibling folder
				// such as C:\out2 for C:\out.
				string root = Path.GetFullPath(string.IsNullOrEmpty(destinationPath) ? "." : destinationPath);
				if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
					root += Path.DirectorySeparatorChar;

				// Every entry is checked before anything is written, so a single entry resolving
				// outside the destination aborts the whole extraction.
				foreach (ZipEntry entry in zip)
				{
					string target = Path.GetFullPath(Path.Combine(root, entry.FileName));
					if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
						throw new InvalidDataException("The zip entry '" + entry.FileName + "' would be extracted outside of the destination path.");
				}

				zip.ExtractAll(destinationPath, true, e);
			}

			return true;
		}


		/// <summary>Returns the common path for files within two directories.</summary>
		/// <param name="directory1">The first directory.</param>
		/// <param name="directory2">The second directory.</param>
		/// <returns>The common path.</returns>
		private static string GetCommonDirectory(string directory1, string directory2)
		{
			// Both separators are accepted, but the result is always built with backslashes and
			// ends with one.
			string[] dirParts1 = directory1.Split(new char[] { '\\', '/' });
			string[] dirParts2 = directory2.Split(new char[] { '\\', '/' });

			string commonPath = "";
			for (int i = 0; i < dirParts1.Length && i < dirParts2.Length; i++)
			{
				if (!dirParts1[i].Equals(dirParts2[i]))
					break;

				// Empty segments, such as the one before a leading separator, are kept so the
				// result's length matches the original path; only a trailing empty one is skipped.
				if (dirParts1[i].Length > 0 || i < dirParts1.Length - 1)
					commonPath += dirParts1[i] + "\\";
			}

			return commonPath;
		}
	}
}
