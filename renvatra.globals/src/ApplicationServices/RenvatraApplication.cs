using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using RENVATRA.Dialogs;

namespace RENVATRA.ApplicationServices
{
    /// <summary>
    /// The application class of the RENVATRA programs (App.xaml names it). It writes the start of
    /// the program and the lines of debugLogLines to the application log, logs and reports any
    /// exception that reaches the dispatcher, and receives the further starts that
    /// SingleInstanceLauncher hands on.
    /// </summary>
    public class RenvatraApplication : Application
    {
        /// <summary>
        /// Extra lines a program sets in its constructor (for example its licences); they are
        /// written to the log when the program starts.
        /// </summary>
        protected string[] debugLogLines;

        public RenvatraApplication()
        {
            DispatcherUnhandledException += Application_DispatcherUnhandledException;
        }

        public event UnhandledExceptionEventHandler UnhandledException;
        public event StartupNextInstanceEventHandler StartupNextInstance;

        /// <summary>
        /// The title of the program, as the log and the dialogs show it.
        /// </summary>
        public string Title
        {
            get { return AppUtilities.AppTitle; }
        }

        /// <summary>
        /// The arguments of the first start, without the executable's name, as
        /// SingleInstanceLauncher hands them on.
        /// </summary>
        public ReadOnlyCollection<string> CommandLine { get; internal set; }

        /// <summary>
        /// Supplies the description that identifies this application in exception reports.
        /// </summary>
        public virtual ApplicationDescription GetApplicationDescription()
        {
            return new ApplicationDescription();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            AppUtilities.AppLog.WriteLine(Title + " " + AppUtilities.AppVersionString + " started " + DateTime.Now.ToString("u"));
            if (debugLogLines != null)
            {
                foreach (string line in debugLogLines)
                {
                    AppUtilities.AppLog.WriteLine(line);
                }
            }
            base.OnStartup(e);
        }

        /// <summary>
        /// Called on the running instance when the program is started again; the command line of
        /// the new start is in e.
        /// </summary>
        protected internal virtual void OnStartupNextInstance(StartupNextInstanceEventArgs e)
        {
            StartupNextInstance?.Invoke(this, e);
        }

        protected virtual void OnUnhandledException(UnhandledExceptionEventArgs e)
        {
            UnhandledException?.Invoke(this, e);
        }

        /// <summary>
        /// Logs the exception, lets OnUnhandledException take it, and otherwise shows the report
        /// dialog: Ignore goes on, Quit ends the program with exit code -1.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Exception ex = e.Exception;
            AppUtilities.AppLog.WriteLine(GetType().FullName + ": unhandled exception: " + ex.Message);
            AppUtilities.AppLog.WriteLine(ex.GetCallStack().WithoutOverloads);
            e.Handled = true;

            UnhandledExceptionEventArgs args = new UnhandledExceptionEventArgs(ex, false);
            OnUnhandledException(args);
            if (!args.Handled)
            {
                args.ExitApplication = AppUtilities.ReportException(ReportExceptionButtons.IgnoreQuit, ex) != true;
            }
            if (args.ExitApplication)
            {
                Shutdown(-1);
            }
        }
    }
}
