/*
 * Adds logging helpers to ProgressedMethodArgs that write a line to the application log and the
 * progress log, and can also show it as the label.
 */
using RENVATRA.Controls;

namespace LANROTOR.Legacy
{
	public static class _ProgressedMethodArgsExtensions
	{
		public static void Log(this ProgressedMethodArgs e, string line)
		{
			Log(e, line, true);
		}

		public static void Log(this ProgressedMethodArgs e, string line, bool putInLabel)
		{
			if (putInLabel)
			{
				e.Label = line;
			}
			RENVATRA.AppUtilities.AppLog.WriteLine(line);
			e.LogWriteLine(line);
		}
	}
}
