namespace LANROTOR {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Diagnostics;
  using System.IO;
  using System.IO.Packaging;
  using System.Reflection;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;
  using System.Windows.Media;
  using System.Windows.Threading;
  using RENVATRA;
  using RENVATRA.ApplicationServices;
  using RENVATRA.Controls;
  using RENVATRA.Data;
  using RENVATRA.Dialogs;
  using RENVATRA.Documents;
  using RENVATRA.IO;
  using Microsoft.Win32;
  using LANROTOR.Controls;
  using LANROTOR.Data;
  using LANROTOR.Data.Packages;
  using LANROTOR.Data.Search;
  using LANROTOR.Dialogs;
  using LANROTOR.UnlockWebServices;
  using LANROTOR.HymnLicenseWebServices;
  using LANROTOR.Tasks;
  using static RENVATRA.AppUtilities;
  using Forms = System.Windows.Forms;
  using Copyright = LANROTOR.Data.Copyright;

  public partial class App : RenvatraApplication {
    /// <summary>
    /// The first three messages end with a blank line, so other text can follow them.
    /// </summary>
    public const string NotActivated = "Lutheran Service Builder has not yet been activated. Until you have activated the Builder, some features will not be available. Click \"Activate Lutheran Service Builder...\" in the \"Tools\" menu to activate now.\r\n\r\n";
    public const string HymnLicenseExpired = "Your subscription to LANROTORHymnLicense.NET has expired. Either you have cancelled your subscription or Lutheran Service Builder has not yet verified your subscription's renewal. To continue using automatic copyright management, click \"Verify LANROTORHymnLicense.NET Subscription...\" in the \"Tools\" menu. or call RENVATRA Customer Support at (800)555-0100.\r\n\r\n";
    public const string LiturgyLicenseExpired = "Your subscription to the Annual Support and Liturgy License has expired. Either you have cancelled your subscription or Lutheran Service Builder has not yet verified your subscription's renewal. You will be unable to export services for use in your congregation until your subscription's renewal is verified. Click \"Verify Liturgy License Subscription...\" in the \"Tools\" Subscription...\" in the \"Tools\" menu. or call RENVATRA Customer Support at (800)555-0100.\r\n\r\n";
    public const string HymnLicenseAd = "Make your copyright management and reporting easier and more convenient by subscribing to LANROTORHymnLicense.NET.  For more information, contact RENVATRA Customer Support at (800)555-0100 or visit us on the Web at http://support.example.";
    public const string CheckUserResourceCopyrights = "Make sure that the copyright information is up-to-date.";

    /// <summary>
    /// Set when the App type's static fields are initialized; OnStartup subtracts it from the
    /// current time to log the total load time.
    /// </summary>
    private static readonly long startTime = DateTime.Now.Ticks;
    /// <summary>
    /// HomeTasks and PlanServiceTasks build these task sets on first access and reuse them
    /// afterwards.
    /// </summary>
    private static TaskSet homeTasks;
    private static TaskSet planServiceTasks;
    /// <summary>
    /// Set to true in OnStartup after the setup or activation wizard finishes with a true result.
    /// </summary>
    internal bool justActivated;
    /// <summary>
    /// Written only by the OpenService setter, which also moves the Reloaded and Deleted
    /// subscriptions between services.
    /// </summary>
    private Service openService;
    /// <summary>
    /// Backs OpenLocation. OnStartup sets it to the user's first location, and it stays null when
    /// the user has none.
    /// </summary>
    private Location location;
    /// <summary>
    /// Overwritten by every GetUpcomingServices call with the church year that contains today, or
    /// null.
    /// </summary>
    private ChurchYear churchYear;
    private AppWindow window;
    /// <summary>
    /// The OpenService setter clears it whenever a non-null service is opened.
    /// </summary>
    private ServiceElement selectedElement;
    /// <summary>
    /// Each icon is built by its matching static property on first access and cached for the rest
    /// of the process.
    /// </summary>
    private static TaskIcon _homeTask;
    private static TaskIcon _calendarTask;
    private static TaskIcon _searchTask;
    private static TaskIcon _statsTask;
    private static TaskIcon _editResourcesTask;
    private static TaskIcon _editServiceTask;
    private static TaskIcon _bulletinTask;
    private static TaskIcon _presentationTask;

    /// <summary>
    /// Adds one log line naming the licensed edition. The edition is read from preferences when the
    /// App is constructed, before any module is opened.
    /// </summary>
    public App() : base() {
      debugLogLines = new string[] {
        "Licenses: " + Globals.Preferences.Edition.ToString()
      };
    }

    /// <summary>
    /// WPF needs a single-threaded apartment on the UI thread. The arguments go to a launcher that
    /// is generic over this App type.
    /// </summary>
    [STAThread]
    private static void Main(string[] args) {
        var launcher = new SingleInstanceLauncher<App>();
        launcher.Run(args);
    }

    protected override void OnStartup(StartupEventArgs e) {
      base.OnStartup(e);
      Splash splash = null;
      try {
        // The window has to exist before the splash runs, because InitializeUI, reached from
        // Initialize, calls window.Initialize and window.ShowStartupTask.
        window = new AppWindow();
        MainWindow = window;
        // The splash runs Initialize and passes itself as the progress sink. Initialize stores any
        // exception in splash.Exception instead of letting it escape.
        splash = new Splash(Initialize);
        splash.ShowDialog();
        // Rethrows the stored failure on this thread, so the catch below logs it, shows the report
        // dialog and ends the process.
        if (splash.Exception != null) {
          throw new HandoffException(splash.Exception);
        }
        // Setup takes precedence over activation. If both are needed, only the setup wizard is
        // shown, and a true result from it skips the activation check entirely.
        if (RequiresSetup) {
          var dialog = new SetupWizard();
          bool result = dialog.ShowDialog().Value;
          if (!result) {
            // A false wizard result ends the process at once with the current exit code, and the
            // main window is never shown.
            Environment.Exit(Environment.ExitCode);
          }
          justActivated = true;
        } else if (RequiresActivation) {
          var dialog = new ActivationWizard(false);
          bool result = dialog.ShowDialog().Value;
          if (!result) {
            Environment.Exit(Environment.ExitCode);
          }
          justActivated = true;
        }
        // Without a location the field stays null. GetUpcomingServices needs an open location,
        // because it reads its id.
        if (Globals.User.Locations.Count > 0) {
          location = Globals.User.Locations[0];
        }
        window.Show();
      } catch (Exception ex) {
        AppLog.WriteLine("LANROTOR.App.OnStartup: " + ex.Message);
        AppLog.WriteLine(ex.GetCallStack().WithoutOverloads);
        ReportExceptionDialog ception = new ReportExceptionDialog(ex, false);
        ception.ShowDialog();
        Environment.Exit(-1);
      }
      // Formats seconds with two decimals and a literal s. For example, 3.456 seconds is logged as
      // "3.46s".
      AppLog.WriteLine("Total load time: " + new TimeSpan(DateTime.Now.Ticks - startTime).TotalSeconds.ToString("#0.00s"));
      // The files given at the first start are imported once the window is shown, as a further
      // start's are in OnStartupNextInstance.
      ExecuteArguments(CommandLine);
    }

    /// <summary>
    /// Sizes the progress bar before opening anything. Each non-null module counts 5 for its
    /// connection plus its Count, and 5 more are added for the UI. For example, modules with counts
    /// 100, 50 and 200 give 105 + 55 + 205 + 5 = 370.
    /// </summary>
    internal void Initialize(Splash splash) {
      try {
        splash.Label = "Initializing...";
        // InitDatabases and InitializeUI go through the application Dispatcher, while
        // OpenDatabases runs on whatever thread the splash calls Initialize from.
        Dispatcher.InvokeSafe(InitDatabases);
        // The list is read after InitDatabases has run, in the order system module, default Bible,
        // hymnals, lectionaries, user module, and OpenDatabases opens the modules in that order.
        List<IModule> modules = new List<IModule> { Globals.SystemModule, Globals.DefaultBible };
        modules.AddRange(Globals.Hymnals);
        modules.AddRange(Globals.Lectionaries);
        modules.Add(Globals.User);
        double maximum = 0;
        foreach (IModule m in modules) {
          if (m != null) {
            maximum += 5;
            maximum += m.Count;
          }
        }
        maximum += 5; // initializing gui elements
        splash.Maximum = maximum;

        OpenDatabases(modules, splash);

        splash.Label = "Initializing User Interface...";
        Dispatcher.InvokeSafe(InitializeUI);
        // Forces the bar to full in case the modules reported fewer steps than their Count.
        splash.Value = splash.Maximum;
      } catch (Exception ex) {
        splash.Exception = ex;
        // Only this assembly-load failure also logs the exception type and scans the registry. The
        // exception is still stored, so OnStartup reports it either way.
        if (ex.Message.StartsWith("Could not load file or assembly 'System.EnterpriseServices.Wrapper.dll'")) {
          AppLog.WriteLine("Program.Initialize: " + ex.Message);
          AppLog.WriteLine("type: " + ex.GetType().Name);
          DebugLogBadRegistryEntries();
        }
      }
    }

    /// <summary>
    /// Opens every module in editor mode through Globals, before OpenDatabases connects and loads
    /// each one.
    /// </summary>
    public static void InitDatabases() {
      Globals.OpenModules(ModuleOpenMode.Editor);
    }

    /// <summary>
    /// For each module in list order, opens the connection, advances progress by 5, then loads the
    /// module with a step of 1. This matches the 5-plus-Count budget that Initialize gives the
    /// splash, and the total elapsed time is logged at the end.
    /// </summary>
    public static void OpenDatabases(IList<IModule> modules, IProgress e) {
      long startTime = DateTime.Now.Ticks;
      for (int i = 0; i < modules.Count; i++) {
        IModule m = modules[i];
        e.Label = "Opening " + m.GetType().Name + "...";
        m.OpenConnection();
        e.Value += 5;
        e.Label = "Loading " + m.ToString() + "...";
        m.Open(e, 1);
      }
      string loadedIn = new TimeSpan(DateTime.Now.Ticks - startTime).TotalSeconds.ToString("#0.00s");
      AppLog.WriteLine("App.OpenDatabases: " + loadedIn);
    }

    /// <summary>
    /// Loads the App's own XAML resources and instantiates the liturgical colors before the window
    /// initializes and shows its startup task. The time these steps take is logged.
    /// </summary>
    public void InitializeUI() {
      long startTime = DateTime.Now.Ticks;
      InitializeComponent();
      LiturgicalColor.Instantiate();
      window.Initialize();
      window.ShowStartupTask();
      string loadedIn = new TimeSpan(DateTime.Now.Ticks - startTime).TotalSeconds.ToString("#0.00s");
      AppLog.WriteLine("App.InitializeUI: " + loadedIn);
    }

    /// <summary>
    /// Before the base class raises the Exit event, a progress dialog runs progress_DoDispose,
    /// which deletes temporary files when the preference asks for it and then closes all modules.
    /// </summary>
    protected override void OnExit(ExitEventArgs e) {
      ProgressDialog dlg = new ProgressDialog(true);
      dlg.Title = "Lutheran Service Builder";
      dlg.DoWork += new ProgressedMethod(this.progress_DoDispose);
      dlg.ShowDialog(false);
      base.OnExit(e);
    }
    private void progress_DoDispose(object sender, ProgressedMethodArgs e) {
      if (Globals.Preferences.CleanupOnExit) {
        Globals.DoCleanupTempFiles(sender, e);
      }
      Globals.CloseModules(e);
    }

    #region Events
    public event ServiceChangedEventHandler OpenServiceChanged;
    public event EventHandler OpenLocationChanged;
    #endregion
    #region Properties
    public static App Instance {
      get { return Application.Current as App; }
    }
    /// <summary>
    /// Assigning null is ignored, so the open location can't be cleared once it is set.
    /// OpenLocationChanged fires only when the new value differs from the current one.
    /// </summary>
    public Location OpenLocation {
      get { return location; }
      set {
        if (value == null) {
          return;
        }
        if (location != value) {
          location = value;
          OpenLocationChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }
    /// <summary>
    /// Does nothing when the value is unchanged. The event arguments capture the old and new
    /// services before the field changes.
    /// </summary>
    public Service OpenService {
      get { return openService; }
      set {
        if (openService != value) {
          ServiceChangedEventArgs arg = new ServiceChangedEventArgs(openService, value);
					
					// A service that isn't yet in the user's Services collection is added to it
					// before it becomes the open service.
					if (value != null && !value.IsAttached) {
						Globals.User.Services.Add(value);
					}
					
					// Unhooks the previous service first, so its later reloads or deletions no
					// longer reach this App.
					if (openService != null) {
						openService.Reloaded -= openService_Reloaded;
						openService.Deleted -= openService_Deleted;
					}

          openService = value;
					
					if (openService != null) {
						// For a non-null service, this raises OpenLocationChanged, when the
						// location differs, before OpenServiceChanged fires. Setting null leaves
						// the location and the selected element as they are.
						OpenLocation = value.Location;
						SelectedElement = null;
						
						openService.Reloaded += openService_Reloaded;
						openService.Deleted += openService_Deleted;
					}

					if (openService != null) {
            // The timestamp is what GetRecentServices sorts on.
            openService.LastOpened = DataUtilities.GetTimestamp();
          }
          
          // Listeners receive both the previous and the new service.
          OpenServiceChanged?.Invoke(this, arg);
        }
      }
    }
    public static Preferences Preferences {
      get { return Globals.Preferences; }
    }
    public ServiceElement SelectedElement {
      get { return selectedElement; }
      set { selectedElement = value; }
    }
    /// <summary>
    /// Reads the task from the window, so it is valid only after OnStartup has created the window.
    /// </summary>
    public LANROTOR.Tasks.TaskBase SelectedTask {
      get { 
        return window.SelectedTask; 
      }
    }
    public AppWindow Window {
      get { return window; }
    }
    #endregion
    #region Singletons
    /// <summary>
    /// Holds the four tasks that don't need an open service. The search task is not part of it.
    /// </summary>
    public static TaskSet HomeTasks {
      get {
        if (homeTasks == null) {
          homeTasks = new TaskSet("Actions");
          homeTasks.Add(App.HomeTask);
          homeTasks.Add(App.CalendarTask);
          homeTasks.Add(App.StatsTask);
          homeTasks.Add(App.EditResourcesTask);
        }
        return homeTasks;
      }
    }
    /// <summary>
    /// openService_Deleted checks membership in this set to decide whether the window has to leave
    /// the current task.
    /// </summary>
    public static TaskSet PlanServiceTasks {
      get {
        if (planServiceTasks == null) {
          planServiceTasks = new TaskSet("Open service actions");
          planServiceTasks.Add(App.PlanServiceTask);
          planServiceTasks.Add(App.BulletinTask);
          planServiceTasks.Add(App.PresentationTask);
        }
        return planServiceTasks;
      }
    }
    /// <summary>
    /// Loads a color and a grey resource dictionary from relative XAML URIs and takes each image by
    /// key. The as casts give null when a key is missing or isn't an ImageSource. The other task
    /// icon properties follow the same pattern with their own artwork.
    /// </summary>
    public static TaskIcon HomeTask {
      get {
        if (_homeTask == null) {
          ResourceDictionary colorDictionary = new ResourceDictionary();
          ResourceDictionary greyDictionary = new ResourceDictionary();
          colorDictionary.Source = new Uri("Artwork/Tasks/home.xaml", UriKind.Relative);
          greyDictionary.Source = new Uri("Artwork/Tasks/home.bw.xaml", UriKind.Relative);
          _homeTask = new TaskIcon(typeof(HomeTask), "Welcome to Lutheran Service Builder", 
            colorDictionary["home_design"] as ImageSource, 
            greyDictionary["home_bw_design"] as ImageSource);
        }
        return _homeTask;
      }
    }
    public static TaskIcon CalendarTask {
      get {
        if (_calendarTask == null) {
          ResourceDictionary colorDictionary = new ResourceDictionary();
          ResourceDictionary greyDictionary = new ResourceDictionary();
          colorDictionary.Source = new Uri("Artwork/Tasks/calendar2.xaml", UriKind.Relative);
          greyDictionary.Source = new Uri("Artwork/Tasks/calendar2.bw.xaml", UriKind.Relative);
          _calendarTask = new TaskIcon(typeof(CalendarTask), "View, plan, edit, and export services for your congregation.", 
            colorDictionary["calendar2_design"] as ImageSource, 
            greyDictionary["calendar2_bw_design"] as ImageSource);
        }
        return _calendarTask;
      }
    }
		/// <summary>
		/// The search icon gets null for both images, so no artwork is loaded.
		/// </summary>
		public static TaskIcon SearchTask {
			get {
				if (_searchTask == null) {
					ResourceDictionary colorDictionary = new ResourceDictionary();
					ResourceDictionary greyDictionary = new ResourceDictionary();
					_searchTask = new TaskIcon(typeof(SearchTask), "Find a worship resource", 
						null,
						null
						);
				}
				return _searchTask;
			}
		}
    public static TaskIcon StatsTask {
      get {
        if (_statsTask == null) {
          ResourceDictionary colorDictionary = new ResourceDictionary();
          ResourceDictionary greyDictionary = new ResourceDictionary();
          colorDictionary.Source = new Uri("Artwork/Tasks/stats7.xaml", UriKind.Relative);
          greyDictionary.Source = new Uri("Artwork/Tasks/stats7.bw.xaml", UriKind.Relative);
          _statsTask = new TaskIcon(typeof(StatsTask), "View data and charts of your worship resource usage.", 
            colorDictionary["stats7_design"] as ImageSource, 
            greyDictionary["stats7_bw_design"] as ImageSource);
        }
        return _statsTask;
      }
    }
    public static TaskIcon EditResourcesTask {
      get {
        if (_editResourcesTask == null) {
          ResourceDictionary colorDictionary = new ResourceDictionary();
          ResourceDictionary greyDictionary = new ResourceDictionary();
          colorDictionary.Source = new Uri("Artwork/Tasks/edit5.xaml", UriKind.Relative);
          greyDictionary.Source = new Uri("Artwork/Tasks/edit5.bw.xaml", UriKind.Relative);
          // The icon's task type is MyResourcesTask, even though the property is named
          // EditResourcesTask.
          _editResourcesTask = new TaskIcon(typeof(MyResourcesTask), "Create, edit, and organize hymns and that worship resources.", 
            colorDictionary["edit5_design"] as ImageSource, 
            greyDictionary["edit5_bw_design"] as ImageSource
            );
        }
        return _editResourcesTask;
      }
    }
    /// <summary>
    /// Cached in _editServiceTask.
    /// </summary>
    public static TaskIcon PlanServiceTask {
      get {
        if (_editServiceTask == null) {
          ResourceDictionary colorDictionary = new ResourceDictionary();
          ResourceDictionary greyDictionary = new ResourceDictionary();
          colorDictionary.Source = new Uri("Artwork/Tasks/blueprint2.xaml", UriKind.Relative);
          greyDictionary.Source = new Uri("Artwork/Tasks/blueprint2.bw.xaml", UriKind.Relative);
          _editServiceTask = new TaskIcon(typeof(PlanServiceTask), "Choose or create your order of service", 
            colorDictionary["blueprint2_design"] as ImageSource, 
            greyDictionary["blueprint2_bw_design"] as ImageSource);
        }
        return _editServiceTask;
      }
    }
    public static TaskIcon BulletinTask {
      get {
        if (_bulletinTask == null) {
          ResourceDictionary colorDictionary = new ResourceDictionary();
          ResourceDictionary greyDictionary = new ResourceDictionary();
          colorDictionary.Source = new Uri("Artwork/Tasks/bulletin2.xaml", UriKind.Relative);
          greyDictionary.Source = new Uri("Artwork/Tasks/bulletin2.bw.xaml", UriKind.Relative);
          _bulletinTask = new TaskIcon(typeof(BulletinTask), "Prepare a bulletin for your service", 
            colorDictionary["bulletin2_design"] as ImageSource, 
            greyDictionary["bulletin2_bw_design"] as ImageSource);
        }
        return _bulletinTask;
      }
    }
    public static TaskIcon PresentationTask {
      get {
        if (_presentationTask == null) {
          ResourceDictionary colorDictionary = new ResourceDictionary();
          ResourceDictionary greyDictionary = new ResourceDictionary();
          colorDictionary.Source = new Uri("Artwork/Tasks/projector5.xaml", UriKind.Relative);
          greyDictionary.Source = new Uri("Artwork/Tasks/projector5.bw.xaml", UriKind.Relative);
          _presentationTask = new TaskIcon(typeof(PresentationTask), "Prepare a presentation for your service", 
            colorDictionary["projector5_design"] as ImageSource, 
            greyDictionary["projector5_bw_design"] as ImageSource);
        }
        return _presentationTask;
      }
    }
    #endregion
    #region Static properties
    /// <summary>
    /// True when there is no location, or when any location has an empty name, no lectionary or an
    /// attendance bracket of 0. For example, two locations where the second has bracket 0 still
    /// require setup.
    /// </summary>
    public static bool RequiresSetup {
      get {
        if (Globals.User.Locations.Count == 0) {
          return true;
        }
        foreach (Location location in Globals.User.Locations) {
          if (location.Name.Length == 0) {
            return true;
          }
          if (location.Lectionary == null) {
            return true;
          }
          if (location.attendanceBracket == 0) {
            return true;
          }
        }
        return false;
      }
    }
    /// <summary>
    /// True when the edition is Unknown or when the stored customer number fails StringUtilities
    /// validation.
    /// </summary>
    public static bool RequiresActivation {
      get {
        return Preferences.Edition == LANROTOREdition2.Unknown || !StringUtilities.IsCustomerNumberValid(Preferences.CustomerNumber);
      }
    }
    /// <summary>
    /// Allows a one-month grace period after expiration. An expiration of the 15th allows use
    /// through the 14th of the next month. AddMonths clamps month ends, so the 31st of January
    /// becomes the last day of February.
    /// </summary>
    public bool UseLiturgyLicense {
      get {
        return Preferences.OwnsLiturgyLicense && DateTime.Today < Preferences.LiturgyLicenseExpiration.AddMonths(1);
      }
    }
    /// <summary>
    /// Works like UseLiturgyLicense, but the license agreement acceptance must also be exactly
    /// true.
    /// </summary>
    public bool UseHymnLicense {
      get {
        return Preferences.OwnsHymnLicense && Preferences.AcceptedHymnLicenseEula == true
          && DateTime.Today < Preferences.HymnLicenseExpiration.AddMonths(1);
      }
    }
    public bool IsPopupVisible {
      get {
        return window.IsPopupVisible;
      }
    }
    #endregion
    #region Tasks
    public void ChangeToTask(TaskIcon task) {
      window.ChangeToTask(task);
    }
    public void PlanServices() {
      window.ChangeToTask(App.CalendarTask);
    }
    /// <summary>
    /// Unlike EditOpenService, this switches to the calendar task and not to the plan-service task.
    /// </summary>
    public void PlanService(Service service) {
			// The service is added only when it is not yet attached; the OpenService setter on the
			// next line then finds it attached and does not add it again.
			if (service != null && !service.IsAttached) {
				Globals.User.Services.Add(service);
			}
      OpenService = service;
      window.ChangeToTask(App.CalendarTask);
    }

    public void EditOpenService() {
      ChangeToTask(PlanServiceTask);
    }
    public void PrepareBulletin() {
      ChangeToTask(BulletinTask);
    }
    public void PreparePresentation() {
      ChangeToTask(PresentationTask);
    }
    public void Search() {
      window.ChangeToTask(App.SearchTask);
    }
		/// <summary>
		/// Switches to the search task first, then hands the query to the SearchTask object behind
		/// the icon.
		/// </summary>
		public void Search(string searchText, SearchRecordsetFilter filter) {
			Search();
			(App.SearchTask.Task as SearchTask).Search(searchText, filter);
		}
    /// <summary>
    /// Copy, Print and Save bind to the IContent overload of AuthorizeExport, because the argument
    /// is typed IContent. That overload skips the title-only hymn check done by the Service
    /// overload, and each private worker runs only after authorization accepts.
    /// </summary>
    public void Copy(IContent content) {
      AuthorizeExport(_Copy, content);
    }
		public void Print(IContent content) {
      AuthorizeExport(_Print, content);
    }
		public void Save(IContent content) {
      AuthorizeExport(_Save, content);
    }
		/// <summary>
		/// Copies the content with the default UI stylesheet values, new paper settings and new
		/// document info.
		/// </summary>
		private void _Copy(IContent content) {
			XdmlPackage pkg = content.ToXamlPackage();
			pkg.CopyToClipboard(Stylesheet.UIDefault.Values, new PaperSettings(), new DocumentInfo());
		}
		/// <summary>
		/// The custom list-item style is added to the document before the package is loaded into
		/// it.
		/// </summary>
		private void _Print(IContent content) {
			XdmlPackage pkg = content.ToXamlPackage();
			var doc = new FlowDocument();
			doc.AddRenderCustomListItemWithIndentationStyle();
			doc.LoadXdmlPackage(pkg);
			doc.Print(true);
		}

		/// <summary>
		/// The document is built before the save dialog opens, so the conversion happens even if
		/// the user cancels. The lambda saves to whatever file name the dialog supplies.
		/// </summary>
		private void _Save(IContent content) {
			XdmlPackage pkg = content.ToXamlPackage();
			FlowDocument document = new FlowDocument();
			document.AddRenderCustomListItemWithIndentationStyle();
			document.LoadXdmlPackage(pkg);
      RENVATRA.Dialogs.CommonDialog dlg = new RENVATRA.Dialogs.CommonDialog();
      dlg.Filter = Filters.FlowDocumentFilter;
      dlg.ShowSave(window, (fileName) => document.Save(fileName, Stylesheet.UIDefault.Values, new PaperSettings(), new DocumentInfo()));
		}
    /// <summary>
    /// Returns the five most recently opened services.
    /// </summary>
    public List<Service> GetRecentServices() {
			return GetRecentServices(5);
		}
		/// <summary>
		/// Insertion sort that puts the newest first. Each service goes before the first entry
		/// whose LastOpened is not later than its own, so on a tie the newer arrival goes first.
		/// Timestamps 3, 7, 5 build [3], then [7,3], then [7,5,3]. Null entries are skipped, and
		/// the list is cut to count at the end; a count of zero or less returns an empty list
		/// whenever any service exists.
		/// </summary>
		public List<Service> GetRecentServices(int count) {
			int j;
			List<Service> list = new List<Service>();
			Service serv;
			Services services = Globals.User.Services;
			for (int i = 0; i < services.Count; i++) {
				serv = services[i];
				if (serv == null) {
					continue;
				}
				for (j = 0; j < list.Count; j++) {
					if (!(DataUtilities.ReadTimestamp(serv.LastOpened) < DataUtilities.ReadTimestamp(list[j].LastOpened))) {
						break;
					}
				}
				list.Insert(j, serv);
			}
			if (list.Count <= count) {
				return list;
			}
			List<Service> rval = new List<Service>();
			for (int i = 0; i < count; i++) {
				rval.Add(list[i]);
			}
			return rval;
		}
    /// <summary>
    /// Returns at most twelve upcoming services.
    /// </summary>
    public List<Service> GetUpcomingServices() {
			return GetUpcomingServices(12);
		}
		/// <summary>
		/// Steps through the days of the year from today and, for each day, merges the planned
		/// services at this location with generated services for the church-year holidays that have
		/// nothing planned. The result stops at count. Generated services come from Service.Create
		/// and are not added to the user's services here.
		/// </summary>
		public List<Service> GetUpcomingServices(int count) {
      var result = new List<Service>();
			Service service;
			int dayDifference;
			#region Get Calendar Services
      // Requires an open location, because its id is read with no null check.
      Location myLocation = OpenLocation;
      Guid myLocationID = myLocation.id;
      Lectionary lectionary = location == null ? null : myLocation.Lectionary;
			churchYear = lectionary == null ? null : lectionary.Holidays.GetChurchYear(DateTime.Today);
			var services = Globals.User.Services;
			// With no lectionary or church year, baseCount is -1 and only planned services are
			// returned.
			var baseCount = churchYear == null ? -1 : churchYear.Count;
			int date = DateTime.Today.Date.DayOfYear;
			int serviceIndex = services.Count - 1;
			int churchIndex = 0;
			var holidays = new List<Holiday>();
			// Walks day-of-year numbers, so services and holidays are matched by day number only,
			// up to the fixed bound.
			for (; date < 370; date++) {
				// Skip holidays where a service is already planned
				// Save this skipping until after inserting the planned service.
				holidays.Clear();
				// Walks Services from its last index downward, skipping services dated before the
				// current day and stopping at the first later one, which is revisited on later
				// days. This keeps pace with the dates only when the collection runs from the
				// latest date at index 0 to the earliest at the end.
				for (; serviceIndex >= 0; serviceIndex--) {
					// If the collection has fewer items than the index, the index is reset and the
					// event logged, instead of throwing.
					if (serviceIndex >= services.Count) {
						serviceIndex = services.Count - 1;
						AppLog.WriteLine("App.GetUpcomingServices: Unexpected: serviceIndex > services.Count");
					}
					service = services[serviceIndex];
					dayDifference = service.Date.DayOfYear - date;
					if (dayDifference == 0) {
						if (service.LocationID.Equals(myLocationID)) {
							// Records the holidays already planned on this day so the church-year
							// loop below skips them. Only services at the open location count.
							holidays.Add(service.Holiday);
							result.Add(service);
							if (result.Count >= count) {
								return result;
							}
						}
					} else if (dayDifference > 0) {
						break;
					}
				}
				// Example: today is day 100. A planned service for holiday H on day 100, plus
				// church instances H and K on day 100 and M on day 103, give the planned service
				// and K for day 100, then M when day 103 is reached.
				for (; churchIndex < baseCount; churchIndex++) {
					HolidayInstance churchInstance = churchYear[churchIndex];
					dayDifference = churchInstance.dayOfYear - date;
					if (dayDifference == 0) {
						if (!holidays.Contains(churchInstance.Holiday)) {
							// Builds a new service for the calendar date and holiday instance at
							// the open location.
							service = Service.Create(churchYear.FindDate(churchInstance.dayOfYear), churchInstance, myLocation);
							result.Add(service);
							if (result.Count >= count) {
								return result;
							}
						}
					} else if (dayDifference > 0) {
						break;
					}
				}
			}
			#endregion
			return result;
		}
		/// <summary>
		/// Index 0 opens the first property sheet, and EditPreferences_LocationsPage opens index 1.
		/// </summary>
		public void EditPreferences() {
			EditPreferences(0);
		}
		public void EditPreferences_LocationsPage() {
			EditPreferences(1);
		}
		public void EditPreferences(int selectedPropertySheet) {
			var dialog = new PreferencesDialog() {
        SelectedPropertySheetIndex = selectedPropertySheet
      };
      dialog.ShowDialog();
		}
		public void EditStylesheets() {
			var dialog = new EditStylesheetsDialog();
			dialog.ShowDialog();
		}
		public void EditSlideTemplates() {
			var dialog = new EditSlideTemplatesDialog();
			dialog.ShowDialog();
		}
    public void EditMyWorshipResources() {
      ChangeToTask(App.EditResourcesTask);
    }

    public void ViewStats() {
      ChangeToTask(App.StatsTask);
    }
    #endregion
    #region Persistent Data
    /// <summary>
    /// Returns true without asking when the warning is turned off. The forbid checkbox is saved
    /// even when the user cancels, and the method returns true only when the dialog result is true.
    /// </summary>
    public static bool WarnBeforeDeletingService() {
      if (!App.Preferences.WarnBeforeDeletingService) { return true; }
      ForbiddableMessageBox box = new ForbiddableMessageBox();
      box.Title = "Deleting Service";
      box.Message = "This Service will be deleted permanently.";
      bool? result = box.ShowDialog();
      if (box.Forbid) {
        Preferences.WarnBeforeDeletingService = false;
        Preferences.Save();
      }
      return result == true;
    }

    /// <summary>
    /// Works the same way as WarnBeforeDeletingService, but for the replace-liturgy warning.
    /// </summary>
    public static bool WarnBeforeReplacingLiturgy() {
      if (!Preferences.WarnBeforeReplacingLiturgy) { return true; }
      ForbiddableMessageBox box = new ForbiddableMessageBox();
      box.Title = "Changing Liturgy";
      box.Message = "Selecting a new liturgy for this service will\r\nreplace any changes you have made to this service.";
      bool? result = box.ShowDialog();
      if (box.Forbid) {
        Preferences.WarnBeforeReplacingLiturgy = false;
        Preferences.Save();
      }
      return result == true;
    }
    #endregion
    #region Import/Export
		/// <summary>
		/// FileMode.Create overwrites an existing file. Only associated records in the user module
		/// are exported with the service, and the package is flushed before it is disposed.
		/// </summary>
		public void Export(string filename, Service service) {
			using (Package package = Package.Open(filename, FileMode.Create, FileAccess.ReadWrite))
			{
        service.ExportAllTo(package, ar => ar.IsInUserModule() == true);
				package.Flush();
			}
		}
		/// <summary>
		/// Writes all the records into one package, with the same user-module filter as the service
		/// export.
		/// </summary>
		public void Export(string filename, List<IRecord> records) {
			using (Package package = Package.Open(filename, FileMode.Create, FileAccess.ReadWrite))
			{
				foreach (IRecord rec in records) {
          rec.ExportAllTo(package, ar => ar.IsInUserModule() == true);
				}
				package.Flush();
			}
		}
		/// <summary>
		/// Imported services get the open location while the handler is attached. It is removed
		/// once the import returns.
		/// </summary>
		public void Import(string filename) {
			using (Package package = Package.Open(filename, FileMode.Open, FileAccess.Read))
			{
				Globals.User.Services.RecordImporting += Services_RecordImporting;
				Globals.User.Import(package);
				Globals.User.Services.RecordImporting -= Services_RecordImporting;
			}
		}
    /// <summary>
    /// "/log" is skipped here. Any other argument that names an existing file is imported whatever
    /// its extension, unlike OnStartupNextInstance, which imports only ".lsbx" files.
    /// </summary>
    public void ExecuteArguments(ReadOnlyCollection<String> arguments) {
      for (int i = 0; i < arguments.Count; i++) {
        switch (arguments[i]) {
          case "/log":
            break;
          default:
            if (File.Exists(arguments[i])) {
              Import(arguments[i]);
            }
            break;
        }
      }
    }
		#endregion
		#region Copyrights/Licensing
		/// <summary>
		/// Shape shared by AuthorizeExportInternal and CallbackCancelInternal, so both can be
		/// wrapped in the AsyncResultCallback given to the buy popup.
		/// </summary>
		private delegate void AuthorizeExportDelegate(ICopyrightProvider cp, AsyncResultCallback callback);

		/// <summary>
    /// Verifies all necessary permissions are available for this service, 
    /// offers to buy builder elements if necessary, and allows the user to 
    /// print out a letter if necessary.
    /// </summary>
    public void AuthorizeExport(ExportDelegate acceptDelegate, Service service) {
			// Collects hymns whose element shows only a title. The hymn must come from the module
			// with the exact name in the string literal and have a number that parses above 966.
			// "970" qualifies, while "966" and "12a" do not.
			var hymnsWithTitleOnly = new List<Hymn>();
			service.Elements.DoRecursive(
				treeNode => {
					var se = treeNode; if (se == null) { return; }
					ContentName selectedName = se.SelectedContentName; if (selectedName == null) { return; }
					if (selectedName.Type != ContentType.Title) { return; }
          LiturgyElementPackage lep = se.ActualSelectedPackage; if (lep == null) { return; }
          HymnPackage contentPackage = lep.Package.ToContentPackage() as HymnPackage;
					if (contentPackage == null) { return; }
					Hymn hymn = contentPackage.Hymn;
					if (hymn.Module.Name.Equals("Lutheran Service Book") 
						&& int.TryParse(hymn.number, out int num) && num > 966) {
						hymnsWithTitleOnly.Add(hymn);
					}
				}
			);
			// Builds the warning text with singular or plural wording, then lists each hymn on its
			// own tab-indented line.
			if (hymnsWithTitleOnly.Count > 0) {
				TextBlock tb = new TextBlock();
				tb.Inlines.Add(new Run("You are electing to print only the title of"));
				if (hymnsWithTitleOnly.Count == 1) {
					tb.Inlines.Add(new Run(" a hymn"));
					tb.Inlines.Add(new LineBreak());
					tb.Inlines.Add(new Run(" that appears"));
				} else {
					tb.Inlines.Add(new Run(" several hymns"));
					tb.Inlines.Add(new LineBreak());
					tb.Inlines.Add(new Run(" that appear"));
				}
				tb.Inlines.Add(" in the Builder but not in the Pew Edition:");
				foreach (Hymn hymn in hymnsWithTitleOnly) {
					tb.Inlines.Add(new LineBreak());
					tb.Inlines.Add(new Run("\t"));
					tb.Inlines.Add(hymn.ToString());
				}
				// When the warning is off, the export continues without a prompt. When it is on,
				// any result other than true ends the method, and neither accept nor cancel is
				// invoked.
				if (Preferences.WarnBeforeExportingTitleOfElectronicOnlyHymns) {
					var box = new ForbiddableMessageBox();
          if (hymnsWithTitleOnly.Count == 1) {
					  box.Title = "Electronic Only Hymn";
          } else {
            box.Title = "Electronic Only Hymns";
          }
					box.Message = tb;
					bool? result = box.ShowDialog();
					if (box.Forbid) {
						Preferences.WarnBeforeExportingTitleOfElectronicOnlyHymns = false;
						Preferences.Save();
					}
					if (result != true) { return; }
				}
			}
			// Continues with the common authorization path shared with Copy, Print and Save.
			AuthorizeExport(acceptDelegate, (IContent)service);
		}
		/// <summary>
		/// Pairs the accept delegate with the content in a callback. The explicit cast throws
		/// InvalidCastException if the content is not also an ICopyrightProvider.
		/// </summary>
		public void AuthorizeExport(ExportDelegate acceptDelegate, IContent content) {
			AuthorizeExport((ICopyrightProvider)content, new AsyncResultCallback(acceptDelegate, content));
		}
    public void AuthorizeExport(ICopyrightProvider cp, AsyncResultCallback callback) {
      // The Unknown and Demo editions must get past the buy-the-Builder popup first. Its accept
      // path runs the same authorization as licensed editions, and its cancel path cancels the
      // caller's callback.
      switch (Preferences.Edition) {
        case LANROTOREdition2.Unknown:
        case LANROTOREdition2.Demo:
          // The popup's callback holds AuthorizeExportInternal for accept and
          // CallbackCancelInternal for cancel, together with the provider and the caller's
          // callback to pass along.
          window.ShowPopupBuyBuilder(new AsyncResultCallback(
            new AuthorizeExportDelegate(AuthorizeExportInternal)
            , new AuthorizeExportDelegate(CallbackCancelInternal)
            , cp, callback));
          break;
        default:
          AuthorizeExportInternal(cp, callback);
          break;
      }
    }
    /// <summary>
    /// When nothing still needs permission, the caller's callback is accepted at once. Otherwise
    /// the permission popup receives the remaining packages and decides through the same callback.
    /// </summary>
    private void AuthorizeExportInternal(ICopyrightProvider cp, AsyncResultCallback callback) {
				if (ProcessCopyrights(cp, out UsedContentPackageCollection ucpc)) {
					callback.Accept();
        } else {
          Window.ShowPopupCopyrightPermission(cp, ucpc, callback);
				}
		}
    private void CallbackCancelInternal(ICopyrightProvider cp, AsyncResultCallback callback) {
      callback.Cancel();
    }
    public IList<Copyright> RemoveCopyrightsAdministratedByOthers(IList<Copyright> copyrights) {
      var list = new List<Copyright>();
      for (int i = 0; i < copyrights.Count; i++) {
        Copyright c = copyrights[i];
        if (c.IsAdministrator) {
          list.Add(c);
          continue;
        }
        Copyright admin = c.FindAdministratorIn(copyrights);
        if (admin == null) {
          list.Add(c);
        }
      }
      return list;
    }
    public IList<Copyright> RemovePublicAndEmptyCopyrights(IList<Copyright> copyrights) {
      var list = new List<Copyright>();
      for (int i = 0; i < copyrights.Count; i++) {
        Copyright c = copyrights[i];
        if (!c.IsEmpty && !c.IsPublic) {
          list.Add(c);
        }
      }
      return list;
    }
    public IList<Copyright> RemoveCopyrightsCoveredByHymnLicense(UsedContentPackage usedPackage
      , IList<Copyright> copyrights, PermissionCollection permissions, bool recordUsage) {
      IList<Copyright> remainingCopyrights = new List<Copyright>();
      bool containsLicenseCopyright = false;
      var package = new PackageReference(usedPackage.Package);
      List<Guid> copyrightReferences = Globals.SystemModule.LanrotorHymnLicense[package];
      for (int i = 0; i < copyrights.Count; i++) {
        Copyright copyright = copyrights[i];
        if (copyrightReferences.Contains(copyright.CopyrightID)) {
          containsLicenseCopyright = true;
          if (!permissions.Contains(copyright)) {
            Permission p = new Permission(copyright);
            p.PermissionType = PermissionType.Auto;
            p.LicenseName = "LANROTOR Hymn License .NET";
            p.LicenseNumber = Preferences.HymnLicenseNumber;
            permissions.Add(p);
          }
        } else {
          remainingCopyrights.Add(copyrights[i]);
        }
      }
      if (containsLicenseCopyright) {
        if (recordUsage) {
          RecordUsage(usedPackage);
        }
      }
      return remainingCopyrights;
    }
    public IList<Copyright> RemoveCopyrightsCoveredByLiturgyLicense(UsedContentPackage usedPackage
      , IList<Copyright> copyrights, PermissionCollection permissions) {
      IList<Copyright> remainingCopyrights = new List<Copyright>();
      var package = usedPackage.Package;
      IModuleRecord rec = package.Record as IModuleRecord;
      IModule module = rec?.Module;
      if (module != null && module.ID.Equals(Globals.LutheranServiceBookId) && !(package is HymnPackage)) {
      } else {
        remainingCopyrights = copyrights;
      }
      return remainingCopyrights;
    }

    public bool ProcessCopyrights(ICopyrightProvider cp, out UsedContentPackageCollection remainingCopyrights) {
      remainingCopyrights = cp.GetUsedContentPackages();
      bool useLiturgyLicense = UseLiturgyLicense;
      bool useHymnLicense = UseHymnLicense;
      for (int i = 0; i < remainingCopyrights.Count; ) {
        UsedContentPackage package = remainingCopyrights[i];
        package.UsedCopyrights = RemovePublicAndEmptyCopyrights(package.UsedCopyrights);
          if (useLiturgyLicense) {
            package.UsedCopyrights = RemoveCopyrightsCoveredByLiturgyLicense(package, package.UsedCopyrights, cp.Permissions);
          }
          if (useHymnLicense) {
            package.UsedCopyrights = RemoveCopyrightsCoveredByHymnLicense(package, package.UsedCopyrights, cp.Permissions, true);
          }
        package.UsedCopyrights = RemoveCopyrightsAdministratedByOthers(package.UsedCopyrights);
        if (package.UsedCopyrights.Count == 0) {
          remainingCopyrights.RemoveAt(i);
          continue;
        }
        i++;
      }
      return remainingCopyrights.Count == 0;
    }

    /// <summary>
    /// Queues the package and saves the queue immediately, so the entry persists even if the
    /// program later fails. The method returns true in every case.
    /// </summary>
    public bool RecordUsage(UsedContentPackage usedPackage) {
      Globals.User.ReportQueue.Add(usedPackage);
      Globals.User.ReportQueue.Save();
      return true;
    }
    #endregion
    public void BackupDatabases() {
      Globals.User.SaveState();
    }
    /// <summary>
    /// The warning's default button is Cancel. The chosen state is loaded into the user module, and
    /// the message tells the user to restart.
    /// </summary>
    public void RestoreDatabases() {
      var dr = MessageBox.Show("Warning: any changes you've made since the last time you backed up your data will be lost.",
        AppTitle, MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel);
      if (dr == MessageBoxResult.Cancel) {
        return;
      }
      StateChooser dlg = new StateChooser(Globals.User.DatabaseName);
      bool? result = dlg.ShowDialog();
      if (result != true) {
        return;
      }
      Globals.User.LoadState(dlg.SelectedPath);
      MessageBox.Show("You must restart Lutheran Service Builder before you will see any changes.", AppTitle,
        MessageBoxButton.OK, MessageBoxImage.Information);
    }
    /// <summary>
    /// Does nothing when every queue entry has been reported. Otherwise it sends automatically when
    /// the preference allows, or shows a popup with no callback.
    /// </summary>
    public void ReportUsage() {
      if (Globals.User.ReportQueue.Unreported.Count > 0) {
        if (Globals.Preferences.AutoReports) {
          SendReport();
          
        } else {
          ReportUsagePopup pop = new ReportUsagePopup();
          ShowPopup(pop, null);
        }
      }
    }
    #region Activation/Licensing
    /// <summary>
    /// Prompts the user to enter their license number or renew their license.
    /// </summary>
    public bool Activate(bool renewOnly) {
      var dlg = new ActivationWizard(renewOnly);
      dlg.ShowDialog();
      LANROTOREdition2 edition = Preferences.Edition;
      return edition != LANROTOREdition2.Unknown && edition != LANROTOREdition2.Demo;
    }

    public void ShowPopupServiceName(ServiceNameEditorMode mode) {
      ShowPopupServiceName(OpenService, mode);
    }
    public void ShowPopupServiceName(Service service, ServiceNameEditorMode mode) {
        // The action runs when the popup completes. Setting OpenService to the service that is
        // already open does nothing, so the reload handler raises the change event itself.
        window.ShowPopupServiceName(service, mode, new AsyncResultCallback(new Action(()=> {
          // The open service is announced again, as on a reload, so its new name is shown.
          if (OpenService == service) openService_Reloaded(this, EventArgs.Empty);
          OpenService = service;
        })));
    }
    public void ShowPopupAdvancedSearch(SearchEventHandler searchInvoker) {
			window.ShowPopupAdvancedSearch(searchInvoker);
		}
		public void ShowPopupOrderOfService(AsyncResultCallback callback) {
			window.ShowPopupOrderOfService(callback);
		}
		public void ShowPopup(PopupFrame popup, AsyncResultCallback callback) { 
			window.ShowPopup(popup, callback);
		}

		public string GetSuggestedFilenameForOpenService() {
			return GetSuggestedFilename(OpenService);
		}
		/// <summary>
		/// Replaces characters that Windows forbids in file names with underscores and prefixes the
		/// date in yyyy-MM-dd form. A name "Easter: 8/9?" becomes "Easter_ 8_9_" after the date and
		/// a dot. No extension is added.
		/// </summary>
		public string GetSuggestedFilename(Service service) {
			char[] chars = service.Name.ToCharArray();
			for (int i = 0; i < chars.Length; i++) {
				switch (chars[i]) {
					case '"': case '*': case '/': case ':': case '<': case '>':
					case '?': case '\\': 	case '|':
						chars[i] = '_';
					 	break;
				}
			}
			return service.Date.ToString("yyyy-MM-dd") + "." + new string(chars);
		}

    /// <summary>
    /// The helper may change the auto-dial choice through the ref argument, and preferences are
    /// saved only when it did.
    /// </summary>
    private static bool AssertInternetConnection() {
      bool autoModem = Globals.Preferences.AutoDialModem;
      bool result = Internet.AssertInternetConnection(Globals.Preferences, true, ref autoModem);
      if (autoModem != Globals.Preferences.AutoDialModem) {
        Globals.Preferences.AutoDialModem = autoModem;
        Globals.Preferences.Save();
      }
      return result;
    }

    /// <summary>
    /// Runs the worker below under a waiting dialog with the unlockOnly flag as its argument, and
    /// casts the returned object to bool.
    /// </summary>
    public bool ActivateInternet(bool unlockOnly) {
      return (bool)WaitingDialog.Show("Activating Lutheran Service Builder...", ActivateInternet, false, unlockOnly);
    }
    /// <summary>
    /// Unless unlockOnly is set, repeats the edition check until the service returns no error. The
    /// edition is stored after every attempt, and the user is asked for a customer number again
    /// after each error. Cancelling that dialog returns false before preferences are saved.
    /// </summary>
    private object ActivateInternet(object argument) {
      bool unlockOnly = (bool)argument;
      string error;
      UnlockServices2 services = null;
      try {
        if (!AssertInternetConnection()) {
          MessageBox.Show("Lutheran Service Builder was unable to detect an internet connection and could not be activated.",
            "Lutheran Service Builder",
            MessageBoxButton.OK, MessageBoxImage.Information);
          return false;
        }
        services = new UnlockServices2();
        if (!unlockOnly) {
          LANROTOREdition2 edition2;
          string hymnLicenseNumber, liturgyLicenseNumber;
          while (true) {
            error = services.CheckEdition(Globals.Preferences.CustomerNumber, out edition2, out liturgyLicenseNumber, out hymnLicenseNumber);
            Globals.Preferences.Edition = edition2;
            if (error.Length <= 0) {
              break;
            }
            AppLog.WriteLine("UnlockServices2.CheckEdition2: " + error);
            var dlg = new CustomerNumberDialog(Globals.Preferences);
            try {
              if (dlg.ShowDialog() != Forms.DialogResult.OK) {
                return false;
              }
            }
            finally {
              if (dlg != null) {
                dlg.Dispose();
              }
            }
          }
          // With unlockOnly, these steps are skipped and the license numbers already stored are
          // used.
          Globals.Preferences.LiturgyLicenseNumber = liturgyLicenseNumber;
          Globals.Preferences.HymnLicenseNumber = hymnLicenseNumber;
        }
        if (Globals.Preferences.Edition == LANROTOREdition2.Congregation) {
          // The keys are cleared first, so if fetching either key throws, the catch returns with
          // empty keys in memory instead of the previous ones.
          Globals.Preferences.LiturgyLicenseKey = ""; 
          Globals.Preferences.HymnLicenseKey = "";
          Globals.Preferences.LiturgyLicenseKey = GetSubscriptionKey(services, Globals.Preferences.LiturgyLicenseNumber);
          Globals.Preferences.HymnLicenseKey = GetSubscriptionKey(services, Globals.Preferences.HymnLicenseNumber);
        }
      } catch (Exception ex) {
        AppLog.WriteLine("LANROTOR.App.ActivateInternet: " + ex.Message);
        AppLog.WriteLine(ex.GetCallStack().WithoutOverloads);
        MessageBox.Show("Lutheran Service Builder was unable to connect to the internet at this time.\r\nRefer to the file \"error.log\" for more information.\r\nPlease call RENVATRA's customer support or try again at another time.",
          "Lutheran Service Builder",
          MessageBoxButton.OK, MessageBoxImage.Error);
        return false;
      }
      // Preferences are saved only on the success path.
      Globals.Preferences.Save();
      return true;
    }
    /// <summary>
    /// An invalid license number returns an empty string without calling the service. A service
    /// error is only logged, and the method returns whatever key the call produced.
    /// </summary>
    private static string GetSubscriptionKey(UnlockServices2 services, string licenseNumber) {
      if (!Globals.IsLicenseNumberValid(licenseNumber)) { return ""; }
      string key;
      string error = services.GetProductKey(licenseNumber, out key);
      if (error.Length > 0) {
        AppLog.WriteLine("UnlockServices2.GetProductKey2: " + error);
      }
      return key;
    }
    public void NotifyLiturgySubscriptionRenewal() {
      MessageBox.Show("In one month your subscription to the Liturgy License will be automatically renewed.",
        "Lutheran Service Builder",
        MessageBoxButton.OK, MessageBoxImage.Information);
      // Stores whole days since DateTime.MinValue, taken by integer division of today's ticks. The
      // value is not saved here.
      Globals.Preferences.DayOfLastLiturgyNotification = (int)((DateTime.Today.Ticks) / TimeSpan.TicksPerDay);
    }
    public void NotifyHymnSubscriptionRenewal() {
      MessageBox.Show("In one month your subscription to the Hymn License will be automatically renewed.",
        "Lutheran Service Builder",
        MessageBoxButton.OK, MessageBoxImage.Information);
      Globals.Preferences.DayOfLastHymnNotification = (int)((DateTime.Today.Ticks) / TimeSpan.TicksPerDay);
    }
    #endregion
    #region Helper Methods
    /// <summary>
    /// Only hymn packages qualify, and only while the hymn license is active. In that case the
    /// permission is filled in as automatic and the method returns true. Otherwise the permission
    /// is left untouched and false is returned.
    /// </summary>
    public bool QueryLicensesForPermission(LiturgyElementPackage lep, Permission permission) {
      IPackage csu = lep.Package;
        if (UseHymnLicense) {
          if (csu is HymnPackage) {
            permission.PermissionType = PermissionType.Auto;
            permission.LicenseName = "LANROTOR Hymn License .NET";
            permission.LicenseNumber = Globals.Preferences.HymnLicenseNumber;
            return true;
          }
        }
      return false;
    }
    #endregion
    #region Reporting
    /// <summary>
    /// Prints the whole report queue, reported entries included, in a fixed-width font. A contact
    /// block comes first, then a table. Padding is in device-independent units, so 48 gives half an
    /// inch on three sides and 96 gives one inch at the top.
    /// </summary>
    public bool PrintReport() {
      FlowDocument document = new FlowDocument();
      document.FontFamily = new FontFamily("Courier New");
      document.FontSize = 11;
      document.PagePadding = new Thickness(48, 96, 48, 48);
      document.Blocks.Add(new Paragraph());
      var p = (Paragraph)document.Blocks.LastBlock;
      p.Inlines.Add("Fax:    \t555 010-0199");
      p.Inlines.Add(new LineBreak());
      p.Inlines.Add("Address:\tIxnenor Publishing House");
      p.Inlines.Add(new LineBreak());
      p.Inlines.Add("        \tAttn: Rights and Permissions");
      p.Inlines.Add(new LineBreak());
      p.Inlines.Add("        \t100 Example Ave.");
      p.Inlines.Add(new LineBreak());
      p.Inlines.Add("        \tSpringfield, ST 00000-0000");
      p.Inlines.Add(new LineBreak());
      document.Blocks.Add(new Table());
      var t = (Table)document.Blocks.LastBlock;
      t.Columns.Add(new TableColumn());
      t.Columns.Add(new TableColumn());
      t.Columns.Add(new TableColumn());
      t.Columns.Add(new TableColumn());
      t.Columns.Add(new TableColumn());
      t.Columns.Add(new TableColumn());
      t.Columns.Add(new TableColumn());
      t.Columns.Add(new TableColumn());
      t.RowGroups.Add(new TableRowGroup());
      var g = t.RowGroups[0];
      g.Rows.Add(new TableRow());
      var r = g.Rows[0];
      r.FontWeight = FontWeights.Bold;
      r.Cells.Add(new TableCell(new Paragraph(new Run("Date"))));
      r.Cells.Add(new TableCell(new Paragraph(new Run("Hymn"))));
      r.Cells.Add(new TableCell(new Paragraph(new Run("Content"))));
      r.Cells.Add(new TableCell(new Paragraph(new Run("Spanish"))));
      r.Cells.Add(new TableCell(new Paragraph(new Run("Format"))));
      r.Cells.Add(new TableCell(new Paragraph(new Run("Date"))));
      r.Cells.Add(new TableCell(new Paragraph(new Run("Hymn"))));
      r.Cells.Add(new TableCell(new Paragraph(new Run("Content"))));
      r.Cells.Add(new TableCell(new Paragraph(new Run("Spanish"))));
      r.Cells.Add(new TableCell(new Paragraph(new Run("Format"))));
      TableRow row = null;
      bool isEven = false;
      // Puts two queue entries on each row with five cells each. A new row sets isEven to true, so
      // that row survives the first entry and is closed after the second. Three entries give rows
      // [e1,e2] and [e3].
      foreach (ReportQueue.Entry item in Globals.User.ReportQueue) {
        if (row == null) {
          g.Rows.Add(row = new TableRow());
          isEven = true;
        }
        row.Cells.Add(new TableCell(new Paragraph(new Run(item.DateUsed.ToString("M/d/yy")))));
        row.Cells.Add(new TableCell(new Paragraph(new Run(item.Hymn.number))));
        row.Cells.Add(new TableCell(new Paragraph(new Run(item.ContentName))));
        row.Cells.Add(new TableCell(new Paragraph(new Run(item.UsedSpanishStanzas.ToString()))));
        row.Cells.Add(new TableCell(new Paragraph(new Run(item.ExportFormat.ToShortString()))));
        if (!isEven) {
          row = null;
        }
        isEven = false;
      }
      // The {p} and {pp} placeholders are handed to Print with the rest of the header text.
      string header = DateTime.Now.ToString("MMMM d, yyyy") + "\r\nCN: " + Preferences.CustomerNumber + "\r\nPage {p} of {pp}";
      // Every entry is marked reported only when printing succeeds.
      if (document.Print(false, header)) {
        Globals.User.ReportQueue.ReportedAll();
        return true;
      }
      return false;
    }
    /// <summary>
    /// Returns true only when the dialog returns true and the worker left Result true.
    /// </summary>
    public bool SendReport() {
      ProgressDialog dlg = new ProgressDialog(true);
      dlg.Title = "Lutheran Service Builder";
      dlg.DoWork += new ProgressedMethod(this.progress_DoSend);
      bool result = dlg.ShowDialog() == true && (bool)dlg.Result;
      return result;
    }
    /// <summary>
    /// Result starts false and becomes true only after the loop ends. The maximum is one connecting
    /// step plus the full queue Count, although only unreported entries are sent.
    /// </summary>
    private void progress_DoSend(object sender, ProgressedMethodArgs e) {
      e.Result = false;
      HymnLicenseServices service = null;
      try {
        e.Maximum = Globals.User.ReportQueue.Count + 1;
        e.Label = "Connecting to server...";
        if (!AssertInternetConnection()) {
          MessageBox.Show("Lutheran Service Builder was unable to detect an internet connection.",
            "Lutheran Service Builder",
            MessageBoxButton.OK, MessageBoxImage.Asterisk);
          return;
        }
        service = new HymnLicenseServices();
        e.Value += 1;
        e.Label = "Sending report...";
        string errorString;
        UsedPackage2 package;
        // Sends one entry per call and marks it reported right after, so entries sent before a
        // later failure stay marked. A user cancel breaks the loop but still reports success.
        foreach (var queueItem in Globals.User.ReportQueue.Unreported) {
          if (e.UserCancelled) { break; }
          package = new UsedPackage2();
          package.attendanceBracket = queueItem.AttendanceBracket;
          package.contentName = queueItem.ContentName;
          package.dateUsed = queueItem.DateUsed;
          package.format = queueItem.ExportFormat.ToString();
          package.hymnNumber = int.Parse(queueItem.Hymn.number);
          package.packageID = queueItem.Hymn.id;
          // A non-null error string, or a hymn number that int.Parse can't read, throws. The catch
          // then logs the failure, warns the user and leaves Result false.
          errorString = service.ReportUsage(Globals.Preferences.CustomerNumber, new UsedPackage2[] { package });
          if (errorString != null) {
            throw new Exception(errorString);
          }
          queueItem.Reported();
          e.Value += 1;
        }
        e.Result = true;
        e.Label = "Report succeeded!";
        // The pause keeps the success label visible before the dialog closes.
        Thread.Sleep(500);
      } catch (Exception ex) {
        AppLog.WriteLine("LANROTOR.App.SendReport: " + ex.Message);
        AppLog.WriteLine(ex.GetCallStack().WithoutOverloads);
        MessageBox.Show("Lutheran Service Builder was unable to send a report to RENVATRA at this time.\r\nFor more information see \"error.log\".",
          "Lutheran Service Builder",
          MessageBoxButton.OK, MessageBoxImage.Warning);
      }
    }
    #endregion
    #region Software Updates
		/// <summary>
		/// Runs cphupdate.exe, if it is installed.
		/// </summary>
		public void CheckForUpdates() {
			CheckForUpdates(false);
		}
		/// <summary>
		/// Runs cphupdate.exe, if it is installed; with underCover it runs at idle priority.
		/// </summary>
		public void CheckForUpdates(bool underCover) {
			string filename = @"C:\Program Files\Ixnenor Publishing House\RENVATRA Software Updater\cphupdate.exe";
			if (File.Exists(filename)) {
				try {
					ProcessStartInfo startInfo = new ProcessStartInfo();
					startInfo.FileName = filename;
					startInfo.UseShellExecute = true;
					if (underCover) {
						startInfo.Arguments = "underCover";
					}
					startInfo.WindowStyle = ProcessWindowStyle.Minimized;
					Process p = Process.Start(startInfo);
					if (underCover) {
						p.PriorityClass = ProcessPriorityClass.Idle;
					}
				} catch (Exception) {
					AppLog.WriteLine("LANROTOR.App.CheckForUpdates: User does not have permission to set PriorityClass of lsbupdate.exe");
				}
			} else {
				AppLog.WriteLine("LANROTOR.App.CheckForUpdates: '" + filename + "' does not exist.");
			}
		}
    #endregion
    #region Helper Methods SPECIAL
    /** Enumerates through every subkey of HKEY_LOCAL_MACHINE\Software\Classes\CLSID
      * and logs any subkey that cannot be read. 
      */
		static void DebugLogBadRegistryEntries() {
			// Open the registry key normally required
			RegistryKey clsidKey = Registry.LocalMachine.OpenSubKey(@"Software\Classes\CLSID");
			string[] clsidSubKeys = clsidKey.GetSubKeyNames();
			AppLog.WriteLine(string.Format("Program.DebugLogBadRegistryEnties: found {0} keys.", clsidSubKeys.Length));
			foreach (string subKeyName in clsidSubKeys) {
				try {
					RegistryKey subKey = clsidKey.OpenSubKey(subKeyName);
					try {
						RegistryKey categoriesKey = subKey.OpenSubKey(@"Implemented Categories");
						try {
						} finally {
							if (categoriesKey != null) {
								categoriesKey.Dispose();
							}
						}
					} finally {
						if (subKey != null) {
							subKey.Dispose();
						}
					}
				} catch (Exception ex) {
					AppLog.WriteLine(string.Format("Program.DebugLogBadRegistryEnties: error while reading key {0}: {1}", subKeyName, ex.Message));
				}
			}
		}
    #endregion
    #region Event Handling
    /// <summary>
    /// Passes the same service as both old and new, so listeners refresh without the service
    /// changing.
    /// </summary>
    private void openService_Reloaded(object sender, EventArgs e) {
			ServiceChangedEventArgs arg = new ServiceChangedEventArgs(openService, openService);
			OpenServiceChanged?.Invoke(this, arg);
    }
    /// <summary>
    /// Clears the open service once it has been marked deleted.
    /// </summary>
    private void Services_RecordsetUpdated(object sender, EventArgs e) {
      if (OpenService != null && OpenService.IsDeleted) {
        OpenService = null;
      }
    }
    /// <summary>
    /// Leaves a service task for the startup task before clearing the service, so
    /// OpenServiceChanged fires after the switch.
    /// </summary>
    private void openService_Deleted(object sender, EventArgs e) {
      if (PlanServiceTasks.Contains(SelectedTask)) {
        window.ShowStartupTask();
      }
      OpenService = null;
    }
		/// <summary>
		/// Every imported service takes the open location, which is null if none has been set.
		/// </summary>
		private void Services_RecordImporting(object sender, RecordCancelEventArgs e) {
      Service service = (Service)e.Record;
      service.Location = OpenLocation;
		}
		/// <summary>
		/// Each imported record becomes the open service and opens the name editor.
		/// </summary>
		private void Services_RecordImportedFromFile(object sender, RecordEventArgs e) {
			Service service = (Service)e.Record;
			OpenService = service;
      ShowPopupServiceName(ServiceNameEditorMode.Edit);
		}
    /// <summary>
    /// Imports only existing files whose extension is exactly ".lsbx". The comparison is
    /// case-sensitive, so ".LSBX" is skipped. The window is then brought forward and activated.
    /// </summary>
    protected override void OnStartupNextInstance(StartupNextInstanceEventArgs e) {
      base.OnStartupNextInstance(e);
			foreach (string arg in e.CommandLine) {
        if (File.Exists(arg) && Path.GetExtension(arg).Equals(".lsbx")) {
					Globals.User.Services.RecordImported += Services_RecordImportedFromFile;
					Import(arg);
					Globals.User.Services.RecordImported -= Services_RecordImportedFromFile;
				}
			}
      window.BringIntoView();
      window.Activate();
		}
    #endregion
  }
}
