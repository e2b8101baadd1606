using System;

namespace RENVATRA.ApplicationServices
{
    /// <summary>
    /// Raised by RenvatraApplication for an exception that no code caught. A handler that sets
    /// Handled takes care of the exception itself; ExitApplication says whether the application
    /// ends afterwards.
    /// </summary>
    public class UnhandledExceptionEventArgs : EventArgs
    {
        public UnhandledExceptionEventArgs(Exception exception, bool exitApplication)
        {
            Exception = exception;
            ExitApplication = exitApplication;
        }

        public Exception Exception { get; private set; }

        public bool ExitApplication { get; set; }

        public bool Handled { get; set; }
    }
}
