using System;
using RENVATRA.Dialogs;

namespace RENVATRA.ApplicationServices
{
    /// <summary>
    /// Starts a RenvatraApplication that may run more than once at a time. An exception that
    /// escapes the application is logged and reported, and gives exit code -1.
    /// </summary>
    public static class AppLauncher<TApplication> where TApplication : RenvatraApplication, new()
    {
        /// <summary>
        /// Creates the application and runs it until it shuts down. WPF hands the command line to
        /// OnStartup itself (StartupEventArgs.Args); args is logged for the record.
        /// </summary>
        public static int Execute(string[] args)
        {
            try
            {
                TApplication application = new TApplication();
                if (args != null && args.Length > 0)
                {
                    AppUtilities.AppLog.WriteLine(typeof(TApplication).FullName + " arguments: " + string.Join(" ", args));
                }
                return application.Run();
            }
            catch (Exception ex)
            {
                AppUtilities.AppLog.WriteLine("AppLauncher.Execute (" + typeof(TApplication).FullName + "): " + ex.Message);
                AppUtilities.AppLog.WriteLine(ex.GetCallStack().WithoutOverloads);
                AppUtilities.ReportException(ReportExceptionButtons.Quit, ex);
                return -1;
            }
        }
    }
}
