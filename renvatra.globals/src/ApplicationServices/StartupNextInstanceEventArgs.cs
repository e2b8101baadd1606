using System;
using System.Collections.ObjectModel;

namespace RENVATRA.ApplicationServices
{
    /// <summary>
    /// Carries the command line of a further start of a single-instance application to the
    /// instance that is already running.
    /// </summary>
    public class StartupNextInstanceEventArgs : EventArgs
    {
        public StartupNextInstanceEventArgs(ReadOnlyCollection<string> commandLine, bool bringToForeground)
        {
            CommandLine = commandLine;
            BringToForeground = bringToForeground;
        }

        /// <summary>
        /// The arguments the further start was given, without the executable's name.
        /// </summary>
        public ReadOnlyCollection<string> CommandLine { get; private set; }

        /// <summary>
        /// Whether the running instance should come to the front.
        /// </summary>
        public bool BringToForeground { get; set; }
    }
}
