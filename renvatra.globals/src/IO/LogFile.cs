using System;
using System.IO;
using System.Text;

namespace RENVATRA.IO
{
	/// <summary>
	/// The application's text log. Each WriteLine starts with the time; Write continues the
	/// current line. A failed write is swallowed, so logging never breaks the caller.
	/// </summary>
	public class LogFile
	{
		private readonly object sync = new object();
		private string path;

		/// <summary>
		/// Logs to AppUtilities.AppLogPath, found at the first write.
		/// </summary>
		public LogFile()
		{
		}

		public LogFile(string path)
		{
			this.path = path;
		}

		public string Path
		{
			get
			{
				if (path == null)
					path = AppUtilities.AppLogPath;
				return path;
			}
		}

		public void Write(string text)
		{
			Append(text);
		}

		/// <summary>
		/// Writes the value's ToString(), e.g. a call stack.
		/// </summary>
		public void Write(object value)
		{
			Append(value == null ? "" : value.ToString());
		}

		public void WriteLine(object value)
		{
			WriteLine(value == null ? "" : value.ToString());
		}

		public void WriteLine(string text)
		{
			Append(Environment.NewLine + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text);
		}

		/// <summary>
		/// Logs the exception's type and message, with its stack trace when writeCallStack is
		/// true.
		/// </summary>
		public void WriteEx(Exception ex, bool writeCallStack)
		{
			if (ex == null)
				return;
			StringBuilder sb = new StringBuilder();
			sb.Append(ex.GetType().Name).Append(": ").Append(ex.Message);
			if (writeCallStack && ex.StackTrace != null)
				sb.Append(Environment.NewLine).Append(ex.StackTrace);
			for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
				sb.Append(Environment.NewLine).Append("  inner ").Append(inner.GetType().Name).Append(": ").Append(inner.Message);
			WriteLine(sb.ToString());
		}

		private void Append(string text)
		{
			try
			{
				lock (sync)
				{
					string file = Path;
					string folder = System.IO.Path.GetDirectoryName(file);
					if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
						Directory.CreateDirectory(folder);
					File.AppendAllText(file, text);
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
