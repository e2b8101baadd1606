/*
 * Runs the calendar task. A month browser drives a calendar of services, and an expander holds
 * lists of recent and upcoming services. The constructor subscribes to changes in the user's
 * services and to the app's open service and open location, and refreshes the calendar and lists
 * when visible or in the task. If the open service changes while the task is not active, a flag is
 * set and the selection is redone on the next entry. A keyboard hook, installed on entry and
 * removed on exit, lets Delete remove the open service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Data;
using RENVATRA.Dialogs;
using LANROTOR.Controls;
using LANROTOR.Data;

namespace LANROTOR.Tasks {
	public sealed partial class CalendarTask : TaskBase {
		private Service						openService;
		private List<Service>			recentServices;
		private List<Service>			upcomingServices;
		/// <summary>
		/// Starts true, so the first entry into the task selects the open service.
		/// </summary>
		private bool						hasOpenServiceChangedOutOfTask = true;
		private KeyboardHook				keyboardHook;

		public CalendarTask() {
			this.InitializeComponent();
			// Clearing the widths and heights set in markup lets the browser and calendar size
			// with the layout.
			this.browser.ClearValue(FrameworkElement.WidthProperty);
			this.browser.ClearValue(FrameworkElement.HeightProperty);
			this.calendar.ClearValue(FrameworkElement.WidthProperty);
			this.calendar.ClearValue(FrameworkElement.HeightProperty);
			// RecordsetChanged is raised for records added and deleted, and for a reset, which Backup
			// and Restore run on a worker thread; RecordModified for a change of a field such as the
			// name or date. The lists are touched on the UI thread.
			Globals.User.Services.RecordsetChanged += (s, e) => this.Dispatcher.InvokeSafe(() => Services_RecordsChanged(s, null));
			Globals.User.Services.RecordModified += (s, e) => Services_RecordsChanged(s, null);
			Globals.User.Services.RecordImported += new RecordEventHandler(Services_RecordsChanged);
			App app = App.Instance;
			this.openService = app.OpenService;
			app.OpenServiceChanged += new ServiceChangedEventHandler(app_OpenServiceChanged);
			app.OpenLocationChanged += (s, e) => {
				this.runLocation.Text = App.Instance.OpenLocation.Name;
				if (this.IsInTask) this.calendar.RefreshCalendar();
				// The side lists follow the location as they do on entering the task.
				if (this.IsInTask && this.expander.IsExpanded) this.Dispatcher.BeginInvokeSafe(new Action(this.RelistRecentAndUpcomingServices));
			};
			this.keyboardHook = new KeyboardHook();
			this.keyboardHook.KeyDown += new KeyboardHookEventHandler(keyboardHook_KeyDown);		// detect certain key events anywhere else in the app
		}

		protected override void OnEnterTask() {
			base.OnEnterTask();
			// The hook is live only while the task is active; OnExitTask uninstalls it.
			this.keyboardHook.Install();
			Service service = App.Instance.OpenService;
			this.runLocation.Text = App.Instance.OpenLocation.Name;
			this.calendar.RefreshCalendar();
			if (this.expander.IsExpanded)
				this.Dispatcher.BeginInvokeSafe(new Action(this.RelistRecentAndUpcomingServices));
		}

		protected override void OnExitTask() {
			this.keyboardHook.Uninstall();
			Service service = App.Instance.OpenService;
			// An open service that is not yet in the user's services is added before saving, so it
			// is kept.
			if (service != null && service.IsAttached == false) Globals.User.Services.Add(service);
			Globals.User.Services.Save();
		}

		protected override void OnIsInTaskChanged(EventArgs e) {
			// Replays an open-service change that happened while the task was not active.
			if (this.IsInTask && this.hasOpenServiceChangedOutOfTask) {
				this.OnOpenServiceChanged();
				this.hasOpenServiceChangedOutOfTask = false;
			}
			base.OnIsInTaskChanged(e);
		}

		protected override void OnValidateControl(CancelEventArgs e) {
			base.OnValidateControl(e);
		}

		private void RelistRecentAndUpcomingServices() {
			// The lists are cleared on the UI thread before the two queries run, then the new
			// lists are assigned on the UI thread.
			this.Dispatcher.InvokeSafe(new Action(() => { this.recentServiceList.Services = null; this.upcomingServiceList.Services = null; }));
			this.recentServices = App.Instance.GetRecentServices();
			this.upcomingServices = App.Instance.GetUpcomingServices();
			this.Dispatcher.InvokeSafe(new Action(() => { this.recentServiceList.Services = this.recentServices; this.upcomingServiceList.Services = this.upcomingServices; }));
		}

		private void browser_CurrentStateChanged(object sender, EventArgs e) {
			DateTime date = this.browser.Date;
			// The calendar follows the browser only for years from 1753 on.
			if (date.Year >= 1753) this.calendar.SetMonth(date.Year, date.Month);
		}

		private void app_OpenServiceChanged(object sender, ServiceChangedEventArgs e) {
			this.openService = App.Instance.OpenService;
			this.OnOpenServiceChanged();
		}

		private void OnOpenServiceChanged() {
			// Outside the task only the flag is set, and OnIsInTaskChanged picks it up on entry.
			if (this.IsInTask == false) {
				this.hasOpenServiceChangedOutOfTask = true;
				return;
			}
			this.recentServices = App.Instance.GetRecentServices();
			this.recentServiceList.Services = this.recentServices;
			if (this.openService != null) {
				// When the browser is on another date, the selection waits for the month change
				// through a one-shot handler.
				if (this.browser.Date.Equals(this.openService.Date) == false) {
					this.browser.CurrentStateChanged += new EventHandler(SetOpenServiceOnMonthChanged);
					this.browser.SetMonth(this.openService.Date);
				}
			}
			this.calendar.SelectedService = this.openService;
		}

		private void SetOpenServiceOnMonthChanged(object sender, EventArgs e) {
			// Removing a new delegate for the same method and target detaches the one added
			// earlier, because delegates compare equal on those, so this runs once per month
			// change.
			this.browser.CurrentStateChanged -= new EventHandler(SetOpenServiceOnMonthChanged);
			this.calendar.SelectedService = this.openService;
		}

		private void calendar_ServiceChanged(object sender, ServiceListClickEventArgs e) {
		}

		private void expander_Expanded(object sender, RoutedEventArgs e) {
			this.Dispatcher.BeginInvokeSafe(new Action(this.RelistRecentAndUpcomingServices));
		}

		private void btnChangeLocation_Click(object sender, RoutedEventArgs e) {
			App.Instance.EditPreferences_LocationsPage();
			this.runLocation.Text = App.Instance.OpenLocation.Name;
		}

		private void ServiceList_Click(object sender, ServiceListClickEventArgs e) {
			// Control alone opens the service for editing; any other modifiers, such as
			// Ctrl+Shift, show the name popup.
			if (Keyboard.Modifiers == ModifierKeys.Control) {
				App.Instance.OpenService = e.Service;
				App.Instance.EditOpenService();
			} else
				App.Instance.ShowPopupServiceName(e.Service, ServiceNameEditorMode.Edit);
		}

		private void calendar_ServiceClicked(object sender, ServiceListClickEventArgs e) {
			if (Keyboard.Modifiers == ModifierKeys.Control) {
				App.Instance.OpenService = e.Service;
				App.Instance.EditOpenService();
			} else
				App.Instance.ShowPopupServiceName(e.Service, ServiceNameEditorMode.Edit);
		}

		private void calendar_ServiceCreated(object sender, ServiceListClickEventArgs e) {
			// Same as a click, except that the popup opens in Create mode for the new service.
			if (Keyboard.Modifiers == ModifierKeys.Control) {
				App.Instance.OpenService = e.Service;
				App.Instance.EditOpenService();
			} else
				App.Instance.ShowPopupServiceName(e.Service, ServiceNameEditorMode.Create);
		}

		private void Services_RecordsChanged(object sender, RecordEventArgs e) {
			// The days list their services; OnEnterTask refreshes them when the task is hidden.
			if (this.IsVisible) this.Dispatcher.BeginInvokeSafe(new Action(this.calendar.RefreshMonth));
			// The side lists are rebuilt only when the expander is open.
			if (this.IsVisible && this.expander.IsExpanded) {
				this.Dispatcher.BeginInvokeSafe(new Action(this.RelistRecentAndUpcomingServices));
			}
		}

		private void keyboardHook_KeyDown(KeyboardHookEventArgs e) {
			// Delete acts only with an open service and no popup showing, and only after the user
			// confirms the warning.
			if (e.Key == Key.Delete && this.openService != null && App.Instance.IsPopupVisible == false) {
				if (App.WarnBeforeDeletingService() == false) return;
				this.openService.Delete();
			}
		}
	}
}
