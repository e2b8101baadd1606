using Ionic.Zip;
using RENVATRA.Controls;

namespace RENVATRA.IO
{
	/// <summary>
	/// Saving and extracting zip files while reporting the bytes done to an IProgress, which can
	/// cancel the work through UserCancelled. A null progress just saves or extracts.
	/// </summary>
	public static class _ZipFileExtensions
	{
		/// <summary>
		/// Value counts the uncompressed bytes written so far; the caller sets Maximum.
		/// </summary>
		public static void Save(this ZipFile zip, IProgress e)
		{
			if (e != null)
			{
				double done = e.Value;
				zip.SaveProgress += (sender, args) =>
				{
					if (args.EventType == ZipProgressEventType.Saving_EntryBytesRead)
						e.Value = done + args.BytesTransferred;
					else if (args.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
						e.Value = done += args.CurrentEntry.UncompressedSize;
					if (e.UserCancelled)
						args.Cancel = true;
				};
			}
			zip.Save();
		}

		/// <summary>
		/// Maximum becomes the total uncompressed size and Value the bytes extracted so far.
		/// </summary>
		public static void ExtractAll(this ZipFile zip, string path, bool overwrite, IProgress e)
		{
			if (e != null)
			{
				double total = 0;
				foreach (ZipEntry entry in zip)
					total += entry.UncompressedSize;
				e.Maximum = total;
				e.Value = 0;
				double done = 0;
				zip.ExtractProgress += (sender, args) =>
				{
					if (args.EventType == ZipProgressEventType.Extracting_EntryBytesWritten)
						e.Value = done + args.BytesTransferred;
					else if (args.EventType == ZipProgressEventType.Extracting_AfterExtractEntry)
						e.Value = done += args.CurrentEntry.UncompressedSize;
					if (e.UserCancelled)
						args.Cancel = true;
				};
			}
			zip.ExtractAll(path, overwrite ? ExtractExistingFileAction.OverwriteSilently : ExtractExistingFileAction.DoNotOverwrite);
		}
	}
}
