using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using RENVATRA.Controls;
using LANROTOR.Controls;
using LANROTOR.Data;
using LANROTOR.UnlockWebServices;
using WApplication = System.Windows.Application;
using Extensions = System.Windows._SystemWindowsExtensions;
using WMessageBox = System.Windows.MessageBox;
using System.IO;


namespace LANROTOR
{
    /// <summary>
    /// Interaction logic for AppWindow.xaml
    /// </summary>
    public sealed partial class AppWindow : RENVATRA.Dialogs.PersistentWindowBase
    {
        #region Fields

        public const int WM_IMPORT = 1325;
        #region Private
        
        /// <summary>
        /// Empty means no file to import; OnFirstActivation imports only when this is non-empty.
        /// </summary>
        private string commandLineFile = "";
        private Tasks.TaskBase selectedTask;
        private IContent copyPrintSaveContent;

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="AppWindow"/>.
        /// </summary>
        public AppWindow()
        {
            // The main window is shown with Show(), so a close must not set DialogResult.
            ActionOnClose = RENVATRA.Dialogs.ActionOnClose.PromptToSave;
        }
        public void Initialize()
        {
            //initialize the window and register all instances used in this
            //application.
            InitializeComponent();
            // Subscribed after InitializeComponent, because the handler touches actionsOpenService
            // and the window title.
            App.Instance.OpenServiceChanged += Instance_OpenServiceChanged;
            //bind the tasks in the app to application window
            InitTasks();
        }

        private void InitTasks()
        {
            // Both taskbars share the one task panel, so choosing a task in either shows it in the
            // same viewer.
            taskbar.TaskPanel = taskPanel;
            taskbar.SetTaskSet(App.HomeTasks);
            actionsOpenService.TaskPanel = taskPanel;
            actionsOpenService.SetTaskSet(App.PlanServiceTasks);
        }

        

        /// <summary>
        /// Occurs when the application window receives a request
        /// to run a search.
        /// </summary>
        public event SearchEventHandler SearchClicked;

        #endregion

        #region Properties
        #region Custom

        /// <summary>
        /// Gets the currenct selected <see cref="TaskBase"/>.
        /// </summary>
        public Tasks.TaskBase SelectedTask
        {
            get
            {
                //gets located in the action viewer,
                //the task panel holds the tasks
                return taskPanel.SelectedTask;
            }
        }

        /// <summary>
        /// Gets or sets the current copy-print-save content.
        /// </summary>
        public IContent CopyPrintSaveContent
        {
            get { return copyPrintSaveContent; }
            set
            {
                //check to see if a different copy/save/print element has
                //been selected
                if (copyPrintSaveContent != value)
                {
                    //lost the content
                    //clear out the event handler for this specific element
                    if (copyPrintSaveContent != null)
                        copyPrintSaveContent.XamlChanged -=
                            copyPrintSaveContent_XamlChanged;
                    //set the new content
                    copyPrintSaveContent = value;
                    //gained new content
                    //add an event handler for this specific element
                    if (copyPrintSaveContent != null)
                        copyPrintSaveContent.XamlChanged +=
                            copyPrintSaveContent_XamlChanged;
                    //copy/print/save element does not exist
                    //hide it
                    if (value == null)
                        cpsToolbar.Visibility = Visibility.Hidden;
                    else
                    {
                        //copy/print/save element exists
                        //show it and update its label
                        cpsToolbar.Visibility = Visibility.Visible;
                        // The label comes from the content's ToString and is refreshed in
                        // copyPrintSaveContent_XamlChanged.
                        cpsToolbar.Label = copyPrintSaveContent.ToString();
                    }
                }                
            }
        }

        /// <summary>
        /// Gets a <see cref="Boolean"/> value representing whether the <see cref="PopupLayer"/>
        /// is currently visible: i.e. a PopupFrame is currently displayed.
        /// </summary>
        public bool IsPopupVisible
        {
            get { return gridPopup.Visibility == Visibility.Visible; }
        }

        #endregion
        #endregion

        #region Methods
        #region Public

        /// <summary>
        /// Changes the task in the action viewer to the task
        /// of the specified icon.
        /// </summary>
        /// <param name="taskIcon">The icon for the task to show.</param>
        public void ChangeToTask(Tasks.TaskIcon taskIcon)
        {
            taskPanel.ChangeToTask(taskIcon.Task);
        }

        /// <summary>
        /// Shows the <see cref="Task"/> that the user most recently
        /// indicated should be shown at startup.
        /// </summary>
        public void ShowStartupTask()
        {
            // Any value other than "Calendar" or "Search", including null, opens the home task.
            switch (Globals.Preferences.StartupPage)
            {
                case "Calendar":
                    ChangeToTask(App.CalendarTask);
                    break;
                case "Search":
                    ChangeToTask(App.SearchTask);
                    break;
                default:
                    ChangeToTask(App.HomeTask);
                    break;
            }
        }
        #region Popup Methods

        /// <summary>
        /// Displays an about frame popup.
        /// </summary>
        public void ShowPopupAboutBox()
        {
            AboutPopup popup = new AboutPopup();
            gridPopup.ShowPopup(popup, null);
        }

        /// <summary>
        /// Displays an advanced search frame popup for the user to 
        /// enter parameters for a search.
        /// </summary>
        public void ShowPopupAdvancedSearch(SearchEventHandler searchInvoker)
        {
            AdvancedSearchPopup popup = new AdvancedSearchPopup();
            popup.Search += searchInvoker;
            gridPopup.ShowPopup(popup, null);
        }

        /// <summary>
        /// Displays a dialog asking the user whether they
        /// would like to purchase Builder.
        /// </summary>
        /// <param name="callback">Called when the user completes the dialog with an answer.</param>
        public void ShowPopupBuyBuilder(AsyncResultCallback callback)
        {
            BuyBuilderPopup popup = new BuyBuilderPopup();
            // Wraps the caller's callback so that Accept first tries activation and passes on
            // success or cancellation, and Reject always cancels.
            AsyncResultCallback buyCallback
                = new AsyncResultCallback(new AsnycResultCallbackDelegate(buyBuilderPopup_Accept),
                                          new AsnycResultCallbackDelegate(buyBuilderPopup_Reject),
                                          callback);
            gridPopup.ShowPopup(popup, buyCallback);
        }

        /// <summary>
        /// Displays a dialog asking the user to accept
        /// the terms of usage for content in the current
        /// service.
        /// </summary>
        /// <param name="copyrightProvider">The <see cref="ICopyrightProvider"/> which called this method.</param>
        /// <param name="usedPackages">The <see cref="UsedContentPackageCollection"/> representing all 
        /// packages in use by the invoking method.</param>
        /// <param name="callback">An <see cref="AsyncResultCallback"/> representing the result of the
        /// dialog after it is finished.</param>
        public void ShowPopupCopyrightPermission(ICopyrightProvider copyrightProvider,
            UsedContentPackageCollection usedPackages, AsyncResultCallback callback)
        {
            CopyrightPermissionPopup popup = new CopyrightPermissionPopup();
            popup.Initialize(copyrightProvider, usedPackages);
            gridPopup.ShowPopup(popup, callback);
        }

        /// <summary>
        /// Displays a dialog in a popup layer that will allow the user
        /// to edit the order of service.
        /// </summary>
        /// <param name="callback">An <see cref="AsyncResultCallback"/> that
        /// is called when the popup has finished.</param>
        public void ShowPopupOrderOfService(AsyncResultCallback callback)
        {
            OrderOfServicePopup popup = new OrderOfServicePopup();
            // Expects a service to be open; OpenService is used without a null check.
            popup.Initialize(App.Instance.OpenService.Liturgy);
            gridPopup.ShowPopup(popup, callback);
        }

        /// <summary>
        /// Displays a dialog in a popup layer that will allow the user
        /// to edit the name of a service.
        /// </summary>
        /// <param name="service">The <see cref="Service"/> to edit the name of.</param>
        /// <param name="mode">The mode for editing the name.</param>
        /// <param name="callback">An <see cref="AsyncResultCallback"/> that
        /// is called when the editing has finished.</param>
        public void ShowPopupServiceName(Data.Service service, ServiceNameEditorMode mode,
            AsyncResultCallback callback)
        {
            // A null service shows no popup, and the callback is then never called.
            if (service != null)
            {
                ServiceNameEditor popup = new ServiceNameEditor();
                popup.Initialize(service, mode);
                gridPopup.ShowPopup(popup, callback);
            }
        }

        /// <summary>
        /// Displays a custom popup in the app window.
        /// </summary>
        /// <param name="popup">The <see cref="PopupFrame"/> to display.</param>
        /// <param name="callback">An <see cref="AsyncResultCallback"/> that
        /// is called when the popup has finished.</param>
        public void ShowPopup(PopupFrame popup, AsyncResultCallback callback)
        {
            gridPopup.ShowPopup(popup, callback);
        }

        #endregion

        #endregion
        #region Protected

        /// <summary>
        /// Called when the application window has been activated for
        /// the first time.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> indicating miscellaneous
        /// argument data for the event.</param>
        protected override void OnFirstActivation(EventArgs e)
        {
            base.OnFirstActivation(e);
            // Each licence is checked only for the Congregation edition, and not right after the
            // setup or activation wizard of this start (App.justActivated).
            ResetConditionalMenuItems();
            
            // check for expired license
            Preferences prefs = App.Preferences;
            if (prefs.Edition == LANROTOREdition2.Congregation && !App.Instance.justActivated)
            {
                if (prefs.OwnsLiturgyLicense)
                {
                    // has a license
                    if (prefs.LiturgyLicenseExpiration.Ticks >= DateTime.MinValue.AddMonths(1).Ticks)
                    {
                        // valid expiration date
                        if (DateTime.Today > prefs.LiturgyLicenseExpiration.AddMonths(-1))
                        {
                            // within a month of expiration
                            if (prefs.TimeSinceLastLiturgyNotification.Days >= 30)
                            {
                                // inform user of expiration
                                App.Instance.NotifyLiturgySubscriptionRenewal();
                            }
                        }
                    }

                    // display activation dialog?
                    if (DateTime.Today > prefs.LiturgyLicenseExpiration)
                    {
                        Dialogs.ActivationWizard activationWizard;
                        activationWizard = new Dialogs.ActivationWizard(true);
                        activationWizard.ShowDialog();
                    }
                    if (!App.Instance.UseLiturgyLicense)
                        RENVATRA.AppUtilities.AppLog.WriteLine("Liturgy License Expired");
                }
                if (prefs.OwnsHymnLicense)
                {
                    // has a license
                    if (prefs.HymnLicenseExpiration.Ticks >= DateTime.MinValue.AddMonths(1).Ticks)
                    {
                        // valid expiration date
                        if (DateTime.Today > prefs.HymnLicenseExpiration.AddMonths(-1))
                        {
                            // within a month of expiration
                            if (prefs.TimeSinceLastHymnNotification.Days >= 30)
                            {
                                // inform user of expiration
                                App.Instance.NotifyHymnSubscriptionRenewal();
                            }
                        }
                    }

                    // display activation dialog?
                    if (DateTime.Today > prefs.HymnLicenseExpiration)
                    {
                        Dialogs.ActivationWizard activationWizard;
                        activationWizard = new Dialogs.ActivationWizard(true);
                        activationWizard.ShowDialog();
                    }
                    if (!App.Instance.UseHymnLicense)
                        RENVATRA.AppUtilities.AppLog.WriteLine("Hymn License Expired");

                    // user accepted Hymn License EULA?
                    if (prefs.AcceptedHymnLicenseEula == null)
                    {
                        Dialogs.AcceptEulaDialog dialog = new Dialogs.AcceptEulaDialog();
                        bool? result = dialog.ShowDialog();
                        if (result.HasValue && result.Value)
                        {
                            prefs.AcceptedHymnLicenseEula = dialog.IsEulaAccepted;
                            prefs.Save();
                        }
                    }
                }
            }

            // report usage
            if (App.Instance.UseHymnLicense)
            {
                RENVATRA.AppUtilities.AppLog.WriteLine("Last Usage Report: "
                                + prefs.TimeSinceLastReport.TotalDays.ToString("#0 days ago"));
                if (prefs.TimeSinceLastReport.Days >= 30)
                {
                    App.Instance.ReportUsage();
                }
            }

            // The file import runs after the licence dialogs, so they come first.
            if (commandLineFile.Length > 0)
                App.Instance.Import(commandLineFile);

            if (prefs.AutoUpdates)
                App.Instance.CheckForUpdates(true);

            RENVATRA.AppUtilities.AppLog.WriteLine("");
        }

        /// <summary>
        /// Called when the application window closes.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            Tasks.TaskBase task = taskPanel.SelectedTask;
            if (task != null)
                task.ExitTask();
        }

        #endregion
        #endregion
        #region Methods
        #region Internal

        /// <summary>
        /// Updates the enabled state and visibility for
        /// conditional menu items.
        /// </summary>
        internal void ResetConditionalMenuItems()
        {
        }

        /// <summary>
        /// Called to display a tooltip showing detailed information about the
        /// currently loaded service.
        /// </summary>
        /// <param name="sender">The <see cref="App"/> instance that made the call.</param>
        /// <param name="e">The <see cref="ServiceChangedEventArgs"/> instance representing the new and
        /// original services.</param>
        void Instance_OpenServiceChanged(object sender, ServiceChangedEventArgs e)
        {
            // The open-service taskbar is shown only while a service is open.
            Visibility vis = e.NewService == null ? Visibility.Collapsed : Visibility.Visible;
            actionsOpenService.Visibility = vis;

            if (e.NewService != null)
            {
                this.Title = e.NewService.Name;

                // display default label as service name
                actionsOpenService.Label = e.NewService.Name;

                // display tool tip
                actionsOpenService.LabelToolTip = new ServiceTooltip(e.NewService);
            }
            else
            {
                this.Title = "";
            }
        }

        #endregion
        #endregion

        #region Event Handling
        #region App

        #endregion
        #region App Window

        /// <summary>
        /// The handler is detached from the previous task before the new one is tracked, so a task
        /// left behind cannot change the toolbar.
        /// </summary>
        private void taskPanel_TaskChanged(object sender, EventArgs e)
        {
            // handle transition between copy/print/save instances
            if (selectedTask != null)
                selectedTask.CopyPrintSaveContentChanged -= selectedTask_CopyPrintSaveContentChanged;
            selectedTask = taskPanel.SelectedTask;
            if (selectedTask != null)
            {
                CopyPrintSaveContent = selectedTask.CopyPrintSaveContent;
                selectedTask.CopyPrintSaveContentChanged += selectedTask_CopyPrintSaveContentChanged;
            }
            else
                CopyPrintSaveContent = null;

            // handle task toolbar placement
            UIElement newChild = selectedTask == null ? null : selectedTask.Toolbar;
            // The toolbar area is collapsed when the task has no toolbar, so it takes no space.
            gridToolbar.Child = newChild;
            gridToolbar.Visibility = newChild == null ? Visibility.Collapsed : Visibility.Visible;   
        }

        #endregion
        #region Buttons

        #region Navigation

        /// <summary>
        /// Goes back in task history when clicked.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            taskPanel.GoBack();
        }

        /// <summary>
        /// Goes forwards in task history when clicked.
        /// </summary>
        private void btnForward_Click(object sender, RoutedEventArgs e)
        {
            taskPanel.GoForward();
        }

        private void taskPanel_CanGoBackChanged(object sender, EventArgs e)
        {
            btnBack.IsEnabled = taskPanel.CanGoBack;
        }

        private void taskPanel_CanGoForwardChanged(object sender, EventArgs e)
        {
            btnForward.IsEnabled = taskPanel.CanGoForward;
        }

        #endregion
        #region Search

        private void searchBox_SearchClicked(object sender, SearchEventArgs e)
        {
            // A subscriber takes over the search completely; without one, the app runs the search
            // itself.
            if (SearchClicked != null)
                SearchClicked(sender, e);
            else
                App.Instance.Search(e.SearchString, e.SearchRecordsetFilter);
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            ChangeToTask(App.SearchTask);
        }


        #endregion

        #region Open Service Actions

        private void btnGotoHomeTask_Click(object sender, RoutedEventArgs e)
        {
            ChangeToTask(App.HomeTask);
        }

        private void btnOpenServiceProperties_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.ShowPopupServiceName(ServiceNameEditorMode.Edit);
        }

        #endregion

        #region Copy-Print-Save

        private void selectedTask_CopyPrintSaveContentChanged(object sender, EventArgs e)
        {
            // Follows the selected task's content; the setter ignores it when the content is
            // unchanged.
            CopyPrintSaveContent = selectedTask == null ? null : selectedTask.CopyPrintSaveContent;
        }

        private void copyPrintSaveContent_XamlChanged(object sender, EventArgs e)
        {
            // Also guards the case where the toolbar is not yet created when the event fires.
            if (cpsToolbar != null)
            {
                if (copyPrintSaveContent != null)
                    cpsToolbar.Label = copyPrintSaveContent.ToString();
            }
        }

        private void cpsToolbar_Copy(object sender, RoutedEventArgs e)
        {
            App.Instance.Copy(copyPrintSaveContent);
        }

        private void cpsToolbar_Print(object sender, RoutedEventArgs e)
        {
            App.Instance.Print(copyPrintSaveContent);
        }

        private void cpsToolbar_Save(object sender, RoutedEventArgs e)
        {
            App.Instance.Save(copyPrintSaveContent);
        }

        #endregion
        #endregion
        #region Popups

        /// <summary>
        /// Fired when user accepts purchase builder popup querying purchase of Builder.
        /// </summary>
        /// <param name="callback"></param>
        private void buyBuilderPopup_Accept(AsyncResultCallback callback)
        {
            // The accept path completes the callback only when activation reports success;
            // otherwise it cancels.
            bool successfulPurchase = App.Instance.Activate(false);
            if (successfulPurchase) callback.Accept();
            else callback.Cancel();
        }

        private void buyBuilderPopup_Reject(AsyncResultCallback callback)
        {
            callback.Cancel();
        }

        #endregion
        #region Menus

        #region File

        private void miFile_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Export is enabled whenever a service is open, or when the selected task supports its
            // own export.
            miExport.IsEnabled = App.Instance.OpenService != null ||
                (SelectedTask != null && SelectedTask.CanExport);
            // Save and Print act on the selected task's copy/print/save content.
            miSave.IsEnabled = miPrint.IsEnabled = copyPrintSaveContent != null;
        }

        private void miImport_Click(object sender, RoutedEventArgs e)
        {
            RENVATRA.Dialogs.CommonDialog cd = new RENVATRA.Dialogs.CommonDialog();
            cd.DefaultExtension = "lsbx";
            cd.Filter = new RENVATRA.Dialogs.FilterEntryCollection
                       {
                            new RENVATRA.Dialogs.FilterEntry("LANROTOR Data File", new string[] { "lsbx" }, true)
                       };

            //check if the accepted extension file is correct
            if (cd.ShowOpen(this))
            {
                //validate the file
                App.Instance.Import(cd.FileName);
            }
        }

        private void miExport_Click(object sender, RoutedEventArgs e)
        {
            //get a selected task from the LANROTOR application,
            //check if the task can be export
            if (SelectedTask != null && SelectedTask.CanExport)
            {
                //export the currently selected task
                SelectedTask.DoExport();
            }
            else
            {
                //check if there is an open service in the app
                Data.Service service = App.Instance.OpenService;

                // Nothing to export; no dialog is shown.
                if (service == null)
                    return;
                
                //specify a lanrotor extension file
                RENVATRA.Dialogs.CommonDialog cd = new RENVATRA.Dialogs.CommonDialog();
                cd.DefaultExtension = "lsbx";
                cd.Filter = new RENVATRA.Dialogs.FilterEntryCollection
                        {
                            new RENVATRA.Dialogs.FilterEntry("LANROTOR Data File", new string[] { "lsbx" }, true)
                        };
                // Pre-fills the save dialog with a name derived from the open service.
                cd.FileName = App.Instance.GetSuggestedFilenameForOpenService();

                //check if the accepted extension file is correct
                if (cd.ShowSave(this))
                {
                    //export the service
                    App.Instance.Export(cd.FileName, service);
                }
            }
        }

        private void miSave_Click(object sender, RoutedEventArgs e)
        {
            // Saves what the selected task shows, as the toolbar's Save does.
            App.Instance.Save(copyPrintSaveContent);
        }

        private void miPageSetup_Click(object sender, RoutedEventArgs e)
        {
            // The default paper settings are edited and stored back in the preferences.
            RENVATRA.Documents.PaperSettings settings = LANROTOR.Globals.Preferences.PaperSettings;
            if (new LANROTOR.Dialogs.BulletinSizeDialog(settings).ShowDialog() == true)
                LANROTOR.Globals.Preferences.PaperSettings = settings;
        }

        private void miPrint_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.Print(copyPrintSaveContent);
        }

        private void miExit_Click(object sender, RoutedEventArgs e)
        {
            WApplication.Current.Shutdown();
        }

        #endregion
        #region Tools
        private void miPreferences_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.EditPreferences();
        }

        private void miStylesheets_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.EditStylesheets();
        }

        private void miSlideTemplates_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.EditSlideTemplates();
        }

        private void miActivate_Click(object sender, RoutedEventArgs e)
        {
            // false here and true in miRefreshSubscriptions_Click; the popup accept path also
            // passes false.
            App.Instance.Activate(false);
        }

        private void miInstallUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The updater installs the update it finds.
            App.Instance.CheckForUpdates();

        }

        private void miRefreshSubscriptions_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.Activate(true);
        }

        private void miCheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.CheckForUpdates();
        }

        private void miBackup_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.BackupDatabases();
        }

        private void miRestore_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.RestoreDatabases();
        }

        #endregion

        #region Help

        private void miOnlineHelp_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://support.example/builder/help");
        }

        private void miOnlineManual_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://support.example/builder/docs");
        }

        private void miRecentNews_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://support.example/builder/news");
        }

        private void miSupportRequest_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://support.example/builder/askforhelp");
        }

        private void miAbout_Click(object sender, RoutedEventArgs e)
        {
            ShowPopupAboutBox();
        }

        #endregion

        #endregion
        #endregion
        
    }
}
