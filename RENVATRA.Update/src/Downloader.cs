using System;
using System.IO;
using System.Net;
using RENVATRA.Controls;
using RENVATRA.Dialogs;

namespace RENVATRA.Update
{
	/// <summary>
	/// Downloads a file through the web proxy the updater has set (WebRequest.DefaultWebProxy).
	/// </summary>
	public static class Downloader
	{
		private const int BUFFER_SIZE = 0x10000;

		/// <summary>
		/// Downloads uri to localPath, reporting the bytes received through progress. A failed or
		/// cancelled download is logged and leaves no file at localPath; the result tells whether
		/// the file arrived.
		/// </summary>
		public static bool DownloadUri(Uri uri, string localPath, IProgress progress)
		{
			try
			{
				WebRequest request = WebRequest.Create(uri);

				using (WebResponse response = request.GetResponse())
				using (Stream input = response.GetResponseStream())
				using (FileStream output = File.Create(localPath))
				{
					if (progress != null)
					{
						progress.Value = 0;
						progress.Maximum = response.ContentLength > 0 ? response.ContentLength : 0;
					}

					byte[] buffer = new byte[BUFFER_SIZE];
					long received = 0;
					int read;

					while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						output.Write(buffer, 0, read);
						received += read;

						if (progress != null)
						{
							if (progress.UserCancelled)
								throw new UserCancelException();

							progress.Value = received;
						}
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				AppUtilities.AppLog.WriteLine("RENVATRA.Update.Downloader.DownloadUri: " + uri + ": " + ex.Message);

				try
				{
					if (File.Exists(localPath))
						File.Delete(localPath);
				}
				catch (Exception ex2)
				{
					AppUtilities.AppLog.WriteLine("RENVATRA.Update.Downloader.DownloadUri: " + ex2.Message);
				}

				return false;
			}
		}
	}
}
