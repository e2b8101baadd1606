/*
 * The home task shows the open location, the startup page preference, and lists of recent and
 * upcoming services, with buttons that hand off to other app tasks. Both lists are fetched again
 * on a BackgroundWorker when the task is entered, and also when the location or the services
 * recordset changes while the task is visible. The worker writes two shared fields, and the
 * completion handler, which runs back on the UI thread, hands them to the list controls. Changing
 * the open service refreshes only the recent list, without a worker.
 */
namespace LANROTOR.Tasks
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Threading;
	using RENVATRA.Data;
	using LANROTOR.Controls;
	using LANROTOR.Data;

	public sealed partial class HomeTask : TaskBase
	{
		private List<Service> recentServices;
		private List<Service> upcomingServices;

		public HomeTask()
		{
			this.InitializeComponent();

			// These handlers are never removed, so the services collection and the app keep this
			// task alive.
			// RecordsetChanged is raised for records added and deleted, and for a reset, which Backup
			// and Restore run on a worker thread; the lists are touched on the UI thread.
			LANROTOR.Globals.User.Services.RecordsetChanged += (s, e) => this.Dispatcher.InvokeSafe(() => this.Services_RecordsChanged(s, null));

			LANROTOR.App.Instance.OpenServiceChanged += Instance_OpenServiceChanged;
			// The location label is updated every time, but the lists are fetched again only while
			// the task is visible. A hidden task gets fresh lists on its next OnEnterTask.
			LANROTOR.App.Instance.OpenLocationChanged += (s, e) => { this.runLocation.Text = LANROTOR.App.Instance.OpenLocation.Name; if( this.IsVisible ) this.RelistRecentAndUpcomingServices(); };
		}

		protected override void OnEnterTask()
		{
			base.OnEnterTask();

			this.runStartup.Text = LANROTOR.App.Preferences.StartupPage;
			this.runLocation.Text = LANROTOR.App.Instance.OpenLocation.Name;

			this.RelistRecentAndUpcomingServices();
		}

		private void RelistRecentAndUpcomingServices()
		{
			// Clears both lists first, so they show empty rather than stale services while the
			// worker runs.
			this.recentServiceList.Services = null;
			this.upcomingServiceList.Services = null;

			// Each call starts its own worker. All workers share the two fields, so the lists show
			// whatever those fields hold when a worker completes.
			var worker = new BackgroundWorker();
			worker.DoWork += this.getRecentAndUpcomingServicesWorker_DoWork;
			worker.RunWorkerCompleted += this.getRecentAndUpcomingServicesWorker_RunWorkerCompleted;
			worker.RunWorkerAsync();
		}

		private void getRecentAndUpcomingServicesWorker_DoWork( object sender, DoWorkEventArgs e )
		{
			// Runs on a worker thread and only writes the two fields, leaving every control update
			// to the completion handler.
			this.recentServices = LANROTOR.App.Instance.GetRecentServices();
			this.upcomingServices = LANROTOR.App.Instance.GetUpcomingServices();
		}

		private void getRecentAndUpcomingServicesWorker_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
		{
			this.recentServiceList.Services = this.recentServices;
			this.upcomingServiceList.Services = this.upcomingServices;
		}

		private void Services_RecordsChanged( object sender, RecordEventArgs e )
		{
			if( this.IsVisible ) {
				this.RelistRecentAndUpcomingServices();
			}
		}

		private void Instance_OpenServiceChanged( object sender, ServiceChangedEventArgs e )
		{
			if( this.IsVisible ) {
				// Refreshes only the recent list, on the calling thread, and keeps the field in
				// step with the control.
				this.recentServiceList.Services = this.recentServices = LANROTOR.App.Instance.GetRecentServices();
			}
		}

		private void btnCalendarTask_Click(object sender, RoutedEventArgs e)
		{
			App.Instance.PlanServices();
		}

		private void btnStatsTask_Click(object sender, RoutedEventArgs e)
		{
			App.Instance.ViewStats();
		}

		private void btnMyResourcesTask_Click(object sender, RoutedEventArgs e)
		{
			App.Instance.EditMyWorshipResources();
		}

		private void btnPreferences_Click(object sender, RoutedEventArgs e)
		{
			App.Instance.EditPreferences();
		}

		private void ServiceList_Click(object sender, ServiceListClickEventArgs e)
		{
			// No modifier or Shift opens the service-name popup in edit mode. Control or Alt alone
			// makes the clicked service the open one and opens its editor. Other combinations,
			// such as Control+Shift, do nothing.
			if( Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift ) {
				App.Instance.ShowPopupServiceName( e.Service, ServiceNameEditorMode.Edit );
			} else if( Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Alt ) {
				App.Instance.OpenService = e.Service;
				App.Instance.EditOpenService();
			}
		}

		private void btnChangeLocation_Click( object sender, RoutedEventArgs e )
		{
			App.Instance.EditPreferences_LocationsPage();
			// Refreshes the label and the lists after the locations page call returns, whether or
			// not the location changed.
			this.runLocation.Text = App.Instance.OpenLocation.Name;
			RelistRecentAndUpcomingServices();
		}

		private void btnChangeStartupPage_Click( object sender, RoutedEventArgs e )
		{
			App.Instance.EditPreferences();
			// Reads the startup page label from preferences again once the preferences call
			// returns.
			this.runStartup.Text = App.Preferences.StartupPage;
		}
	}
}
