using System;
using Microsoft.VisualBasic.ApplicationServices;

namespace RENVATRA.ApplicationServices
{
    /// <summary>
    /// Starts a RenvatraApplication so that only one instance runs: a further start hands its
    /// command line to the running instance (RenvatraApplication.OnStartupNextInstance) and ends.
    /// The single-instance service is the one of Visual Basic's WindowsFormsApplicationBase.
    /// </summary>
    public class SingleInstanceLauncher<TApplication> : WindowsFormsApplicationBase
        where TApplication : RenvatraApplication, new()
    {
        private TApplication application;

        public SingleInstanceLauncher()
        {
            IsSingleInstance = true;
        }

        /// <summary>
        /// The running application, once the first start has created it.
        /// </summary>
        public TApplication Application
        {
            get { return application; }
        }

        /// <summary>
        /// The first start: creates the WPF application, hands it the command line and runs it
        /// here. Returning false keeps the base class from starting a Windows Forms message loop
        /// of its own.
        /// </summary>
        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs eventArgs)
        {
            application = new TApplication();
            application.CommandLine = eventArgs.CommandLine;
            application.Run();
            return false;
        }

        /// <summary>
        /// A further start: passes its command line on to the running application on the
        /// application's own thread.
        /// </summary>
        protected override void OnStartupNextInstance(Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventArgs eventArgs)
        {
            base.OnStartupNextInstance(eventArgs);
            if (application == null)
            {
                return;
            }
            var e = new StartupNextInstanceEventArgs(eventArgs.CommandLine, eventArgs.BringToForeground);
            application.Dispatcher.Invoke(new Action(() => application.OnStartupNextInstance(e)));
        }
    }
}
