/*
 * Starts the update application: Main passes its arguments to AppLauncher<App>, and OnStartup
 * builds an AppWindow that is shown only if CheckForUpdates returns true. Otherwise the window is
 * closed, or the process exits if no window remains.
 */
using System;
using System.Windows;
using RENVATRA.ApplicationServices;
using RENVATRA.Dialogs;
using RENVATRA.IO;
using RENVATRA.Update;


namespace RENVATRA.Update {
    public partial class  App : RenvatraApplication {
        [STAThread]
        static void Main(string[] args) {
            AppLauncher<App>.Execute(args);
        }

        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);

            try {
                InitializeComponent();

                MainWindow = new AppWindow();

                // The cast is needed because MainWindow is typed as a plain Window.
                if( ((AppWindow)MainWindow).CheckForUpdates()) {
                    MainWindow.Show();
                }
                else {
                    if( MainWindow == null) {
                        // stop the program
                        System.Environment.Exit(0);
                    }
                    else {
                        MainWindow.Close();
                    }
                }
            }
            catch(Exception ex) {
                AppUtilities.AppLog.WriteLine("RENVATRA.Update.App.OnStartup: " + ex.Message);
                AppUtilities.AppLog.WriteLine(ex.GetCallStack().WithoutOverloads);

                AppUtilities.ReportException(ReportExceptionButtons.Quit, ex);
                // Exit code -1 marks a failed startup, unlike the 0 used when no window remains.
                System.Environment.Exit(-1);
            }
        }
    }
}
