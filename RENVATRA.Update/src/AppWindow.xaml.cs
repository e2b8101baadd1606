using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using System.Windows.Annotations.Storage;
using RENVATRA.Controls;
using RENVATRA.Data;
using RENVATRA.Data.Migration;
using RENVATRA.Dialogs;
using RENVATRA.UpdateWebServices;
using RENVATRA.IO;

namespace RENVATRA.Update
{
	public partial class AppWindow : FlashWindowBase
	{
		// Private Constants (1) 
		
		private const int COMMANDS_PER_GROUP = 0x10;

		// Private Structs (2) 
		
		private struct ApplicationDescription
		{
			/// <summary>
			/// Describes a closed process so it can be offered for relaunch: name is the file
			/// description, product the product name, and path the executable that
			/// TryRunningApplication starts.
			/// </summary>
			public string name, product, path;
		}
		
		/// <summary>
		/// Passed through the migration progress dialog to dialog_RunMigration: the migration file
		/// path and the application whose server holds the target databases.
		/// </summary>
		private struct MigrationArgs
		{
			public string localPath;
			public string application;
		}

		// Private Fields (7) 
		
		private List<Update2> downloadedUpdates = new List<Update2>();
		/// <summary>
		/// Set only while CheckForUpdates(bool, out string) shows the interactive check, and reset
		/// to null in its finally block.
		/// </summary>
		private ProgressDialog progressCheckUpdates;
		/// <summary>
		/// The list handed to the download worker; its count is compared with downloadedUpdates to
		/// decide whether the bad-download warning shows.
		/// </summary>
		private List<Update2> toDownloadUpdates = new List<Update2>();
		/// <summary>
		/// Result of the last check; after Reset it is never null, because a failed check becomes
		/// an empty array.
		/// </summary>
		private Update2[] updatesAvailable;
		/// <summary>
		/// Created in the constructor and shared by every stage: application list, customer
		/// numbers, versions, server paths and proxy settings.
		/// </summary>
		private Ini ini;

		/// <summary>
		/// Set only when the check returns exactly one update and it is for this updater itself. It
		/// makes RunUpdate use the Self* launchers, which close this window instead of waiting, and
		/// makes btnInstall_Click return after the first install.
		/// </summary>
		private bool selfUpdateMode = false;
		/// <summary>
		/// Blocks a second download run while the reporter works; cleared on an empty selection or
		/// in progressReporter_WorkCompleted.
		/// </summary>
		private bool isDoingDownloads = false;

		/// <summary>
		/// Only wires events; no update check happens until a caller invokes CheckForUpdates().
		/// </summary>
		public AppWindow()
			: base()
		{
			ini = new Ini();

			// Set window properties
			this.Loaded += new RoutedEventHandler(AppWindow_Loaded);
			// Setup controls and event handlers
			this.InitializeComponent();

			// RunAsync(selectedUpdates) reaches progressReporter_DoWork as e.Argument;
			// WorkCompleted then switches the window to the downloaded stage.
			this.progressReporter.DoWork += new ProgressedMethod(progressReporter_DoWork);
			this.progressReporter.WorkCompleted += new EventHandler(progressReporter_WorkCompleted);
		}

		/// <summary>
		/// Returns false when the caller should not keep the window: after an accepted command-line
		/// migration, or in underCover mode when no updates came back. Returns true otherwise,
		/// including when no applications are configured or an exception was shown in Flash.
		/// </summary>
		public bool CheckForUpdates()
		{
			try
			{
				if (ini.UpdatableApps.Count == 0)
					Flash = "Unable to find any updatable applications.";
				else
				{
					// Index 0 is the program path, so scanning starts at 1. An argument
					// "underCover" turns on silent checking; the last argument naming an existing
					// .lsbm file, compared in lowercase, becomes the migration path.
					string[] args = Environment.GetCommandLineArgs();

					bool underCover = false;
					string migrationPath = null;

					for (int i = 1; i < args.Length; i++)
					{
						string arg = args[i];

						if (arg.Equals("underCover"))
							underCover = true;

						if (File.Exists(arg) && Path.GetExtension(arg).ToLower().Equals(".lsbm"))
							migrationPath = arg;
					}

					if (migrationPath != null)
					{
						// Declining the prompt falls through to the normal update check.
						if (MessageBox.Show(
							"Would you like RENVATRA Software Updater to apply this data migration?\r\n\"" + migrationPath + "\"",
							AppUtilities.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
						{
							// The databases are found through this application's entry in ini via
							// FindApp.
							bool success = RunMigration("Lutheran Service Builder 2", migrationPath);

							if (success)
								MessageBox.Show("The migration was successfully applied.", AppUtilities.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
							else
								MessageBox.Show("RENVATRA Software Updater was unable to apply the migration.", AppUtilities.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);

							// Once the prompt is accepted, the update check is skipped whatever
							// the migration's outcome.
							return false;
						}
					}

					// Populate list of updatable applications and check for updates
					if (Reset(underCover) == false)
						return !underCover;
				}
			}
			catch (Exception ex)
			{
				// Errors go to the window's flash text and the method still returns true.
				Flash = ex.Message;
			}

			return true;
		}

		/// <summary>
		/// Runs the check and resets the window to the list stage. With no updates it disables
		/// Download, turns Cancel into Close and returns false. Otherwise it fills the tree with
		/// one checked node per update, selects the first and shows its notes.
		/// </summary>
		private bool Reset(bool underCover)
		{
			string message;
			updatesAvailable = CheckForUpdates(underCover, out message);

			textTitle.Text = message;
			togglePanel.ShowElement(0);

			btnDownload.Visibility = Visibility.Visible;
			btnInstall.Visibility = Visibility.Hidden;

			if (updatesAvailable == null)
			{
				treeUpdates.Visibility = Visibility.Collapsed;
				xamlNotes.Visibility = Visibility.Collapsed;

				btnDownload.IsEnabled = false;
				btnDownload.IsDefault = false;
				btnCancel.Content = "Close";
				btnCancel.IsDefault = true;

				return false;
			}
			// An empty array covers both a failed check and no updates; the title text set above
			// tells which.
			if (updatesAvailable.Length == 0)
			{
				treeUpdates.Visibility = Visibility.Collapsed;
				xamlNotes.Visibility = Visibility.Collapsed;

				btnDownload.IsEnabled = false;
				btnDownload.IsDefault = false;
				btnCancel.Content = "Close";
				btnCancel.IsDefault = true;

				return false;
			}

			ITreeNodeCollection nodes = new TreeNodeCollection();

			for (int i = 0; i < updatesAvailable.Length; i++)
			{
				Update2 update = updatesAvailable[i];
				
				ITreeNode node = new TreeNode();
				// Every update starts checked, so Download without changes fetches all of them.
				node.ShowCheckBox = true;
				node.IsChecked = true;
				node.Text = Update2ToString(update);
				node.Tag = update;

				// Update2ToString returns null for types other than application updates and data
				// migrations, so such updates are left out of the tree.
				if (node.Text != null)
					nodes.Add(node);
			}

			this.treeUpdates.Nodes = nodes;
			this.treeUpdates.SelectedNode = nodes[0];
			
			ShowUpdate(nodes[0].Tag as Update2);

			// A single update is shown by its notes alone; the tree appears only when there is
			// more than one to choose from.
			if (nodes.Count > 1)
				this.treeUpdates.Visibility = Visibility.Visible;
			else
				this.treeUpdates.Visibility = Visibility.Collapsed;

			this.xamlNotes.Visibility = Visibility.Visible;
			this.btnDownload.IsEnabled = true;
			this.btnDownload.IsDefault = true;
			this.btnCancel.Content = "Cancel";
			this.btnCancel.IsDefault = false;

			return true;
		}
		
		private void AppWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Restores a minimized or maximized window to normal size once it has loaded.
			WindowState = WindowState.Normal;
			BringIntoView();
		}

		/// <summary>
		/// In underCover mode the three-step check runs with no UI on the calling thread. Otherwise
		/// a cancellable ProgressDialog runs it, and a false or null dialog result exits the
		/// process. Exceptions are logged and flashed, and a null result becomes an empty array. It
		/// also picks the title message and sets selfUpdateMode.
		/// </summary>
		private Update2[] CheckForUpdates(bool underCover, out string message)
		{
			Update2[] updates = null;

			// Check for updates without any user interface.
			if (underCover)
			{
				try
				{
					updates = CheckForUpdates(null);
				}
				catch (Exception ex)
				{
					AppUtilities.AppLog.WriteLine("RENVATRA.Update.AppWindow.CheckForUpdates: " + ex.Message);
					AppUtilities.AppLog.WriteLine(ex.GetCallStack().WithoutOverloads);

					Flash = ex.Message;
				}
			}
			else
			{
				// Check for updates with progress reporting.
				try
				{
					progressCheckUpdates = new ProgressDialog(true);
					progressCheckUpdates.DoWork += new ProgressedMethod(delegate(object sender, ProgressedMethodArgs e)
					{
						e.Result = CheckForUpdates(e);
					});

					bool? result = progressCheckUpdates.ShowDialog();

					// Exit code 0 ends the whole process here instead of showing an empty window.
					if (result == null || result == false)
						Environment.Exit(0);

					// Reads the array the delegate stored as e.Result; anything else yields null
					// and the problem message below.
					updates = progressCheckUpdates.Result as Update2[];
				}
				catch (Exception ex)
				{
					AppUtilities.AppLog.WriteLine("RENVATRA.Update.AppWindow.CheckForUpdates: " + ex.Message);
					AppUtilities.AppLog.WriteLine(ex.GetCallStack().WithoutOverloads);

					Flash = ex.Message;
				}
				finally
				{
					progressCheckUpdates = null;
				}
			}

			// Finished checking for updates; return the results to the calling method.

			if (updates == null)
			{
				message = AppUtilities.AppTitle + " encountered a problem while checking for updates.";
				updates = new Update2[0];
			}
			else if (updates.Length == 0)
			{
				message = "There are no updates at this time.";
			}
			else if (updates.Length == 1)
			{
				// The service-query step returns a single-element array whenever an application
				// update for this updater is among the results, so this branch is where
				// self-update mode starts.
				if (updates[0].request.application.Equals(AppUtilities.AppTitle))
				{
					selfUpdateMode = true;
					message = "There is a new update for this utility:";
				}
				else
				{
					selfUpdateMode = false;
					message = "There is an update available:";
				}
			}
			else
			{
				message = "There are updates available:";
			}

			return updates;
		}
		
		/// <summary>
		/// e is null in underCover mode, so every progress access is guarded. With a dialog,
		/// Maximum is 3 and Value rises by one per step: connect, build requests, query. A cancel
		/// seen after either of the first two steps returns an empty array.
		/// </summary>
		private Update2[] CheckForUpdates(ProgressedMethodArgs e)
		{
			Update2[] updates = new Update2[0];

			UpdateRequest2[] requests;

			UpdateServices2 updateServices2 = null;

			if (e != null)
				e.Maximum = 3;

			// 1. Connect to the update web service.

			if (e != null)
				e.Label = "Connecting to the server...";
			updateServices2 = ConnectToUpdateService();
			if (e != null)
			{
				e.Value += 1;

				if (e.UserCancelled)
					return updates;
			}

			// 2. Create initial requests based on INi.ini.

			if (e != null)
				e.Label = "Getting information about RENVATRA software...";
			// Building requests can open SQL Server connections to list databases for migration
			// requests.
			requests = CreateUpdateRequests();
			if (e != null)
			{
				e.Value += 1;

				if (e.UserCancelled)
					return updates;
			}

			// 3. Check for updates
			
			if (e != null)
				e.Label = "Checking for updates...";
			updates = CheckForUpdates(updateServices2, requests);
			if (e != null)
			{
				e.Value += 1;

				if (e.UserCancelled)
					return updates;
			}

			return updates;
		}

		private UpdateServices2 ConnectToUpdateService()
		{
			return new UpdateServices2();
		}

		/// <summary>
		/// Adds one ApplicationUpdate request per updatable application in ini order. Each database
		/// application is followed by one DataMigration request per database found on its server.
		/// </summary>
		private UpdateRequest2[] CreateUpdateRequests()
		{
			List <UpdateRequest2> requests = new List<UpdateRequest2>();

			foreach (IO.RenvatraApplicationUpdatePreferences updatableApp in ini.UpdatableApps)
			{
				requests.Add(CreateNewRequest(updatableApp, UpdateType2.ApplicationUpdate));
				
				if(updatableApp.IsRenvatraDatabaseApplication)
					AddMigrationRequests(requests, updatableApp);
			}

			UpdateRequest2[] ret = new UpdateRequest2[requests.Count];
			
			for (int i = 0; i < requests.Count; i++)
				ret[i] = requests[i];

			return ret;
		}

		/// <summary>
		/// Copies the name, customer number and installed version into a new request. path is 0 for
		/// one fixed customer number; otherwise it is 1 when the application asks for betas and 2
		/// when not.
		/// </summary>
		private UpdateRequest2 CreateNewRequest(IO.RenvatraApplicationUpdatePreferences updatableApp, UpdateType2 type)
		{
			UpdateRequest2 request = new UpdateRequest2();

			request.type = type;
			request.application = updatableApp.ApplicationName;
			request.customerNumber = updatableApp.CustomerNumber;
			
			if (request.customerNumber.Equals("70000001"))
				request.path = 0;
			else
				request.path = (updatableApp.GimmeBetas ? 1 : 2);

			request.version = updatableApp.GetAppVersion();

			return request;
		}

		/// <summary>
		/// Opens one connection to the application's SQL server to list its databases, then opens
		/// each database to read its State into a DataMigration request. Any failure is logged and
		/// returns false. Requests added before the failure stay in the list, and the connection is
		/// closed in every case.
		/// </summary>
		private bool AddMigrationRequests(List<UpdateRequest2> requests, IO.RenvatraApplicationUpdatePreferences updatableApp)
		{
			string serverPath = updatableApp.GetServerPath();
			SqlConnection connection = null;
			UpdateRequest2 request;

			try
			{
				connection = DataUtilities.GetConnectionToSqlServer(serverPath);
				List<string> availableDbs = connection.GetRenvatraDatabases();
				
				for(int i=0; i<availableDbs.Count; i++)
				{
					string databaseName = availableDbs[i];
					Database current = new Database(databaseName, serverPath);

					request = CreateNewRequest(updatableApp, UpdateType2.DataMigration);
					request.database = databaseName;
					request.state = current.State;

					requests.Add(request);
					// Each Database is closed as soon as its state has been read.
					current.Close();
				}

				return true;
			}
			catch (Exception ex)
			{
				AppUtilities.AppLog.WriteLine("RENVATRA.Update.AppWindow.CreateMigrationRequests: " + ex.Message);
			}
			finally
			{
				if (connection != null)
					connection.Close();
			}

			return false;
		}
		
		/// <summary>
		/// Without an internet connection it returns an empty array and never contacts the service.
		/// A service failure or any other exception is logged and rethrown as a generic exception,
		/// which the caller shows as Flash text. If the results hold an application update for this
		/// updater, only that one is returned, and the other updates are not offered in this run.
		/// </summary>
		private Update2[] CheckForUpdates(UpdateServices2 updateServices2, UpdateRequest2[] requests)
		{
			Update2[] updates = new Update2[0];
			string errorMessage = "";
			
			try
			{
				if (!this.AssertInternetConnection())
					return updates;

				if (!updateServices2.TryRequestingUpdates2(requests, ref errorMessage, ref updates))
				{
					AppUtilities.AppLog.WriteLine("UpdateServices2.TryRequestingUpdates2: " + errorMessage);
					throw new Exception("Lutheran Service Builder cannot check for updates at this time.");
				}

				for(int i=0; i<updates.Length; i++)
				{
					Update2 update = updates[i];
					
					if (update.request.application.Equals(AppUtilities.AppTitle) && update.request.type == UpdateType2.ApplicationUpdate)
						return new Update2[] {update};
				}

				return updates;
			}
			catch (Exception ex)
			{
				AppUtilities.AppLog.WriteLine("RENVATRA.Update.AppWindow.CheckForUpdates: " + ex.Message);
				throw new Exception("Lutheran Service Builder cannot check for updates at this time.");
			}
		}
		
		private bool AssertInternetConnection()
		{
			bool timedOut = false;
			return Internet.AssertInternetConnection(this.ini, false, ref timedOut);
		}

		/// <summary>
		/// Shows the notes for the newly selected node; no selection clears the notes box.
		/// </summary>
		private void treeUpdates_AfterSelect(object sender, ITreeNodeChangedEventArgs e)
		{
			ITreeNode node = this.treeUpdates.SelectedNode;
			object tag = (node == null ? null : node.Tag);
			ShowUpdate(tag as Update2);
		}

		/// <summary>
		/// Builds XAML paragraphs: a bold title from Update2ToString, the size, a blank paragraph
		/// and a "&lt;type&gt; notes:" heading. update.notes is appended unchanged, so it lands in
		/// xamlNotes.Xaml as markup.
		/// </summary>
		private void ShowUpdate(Update2 update)
		{
			if (update == null)
			{
				this.xamlNotes.Clear();
				return;
			}

			StringBuilder sb = new StringBuilder();

			sb.Append("<Paragraph>");
			sb.Append("<Span FontSize=\"14\" FontWeight=\"Bold\">");
			sb.Append(Update2ToString(update));
			sb.Append("</Span>");
			sb.Append("</Paragraph>");
			
			sb.Append("<Paragraph>");
			sb.Append("<Span FontSize=\"10\">");
			sb.Append("Size: ");
			sb.Append(StringUtilities.SizeInBytesToString(update.size, SizeInBytesUnits.Bytes, DisplayUnits.Abbreviation));
			sb.Append("</Span>");
			sb.Append("</Paragraph>");

			sb.Append("<Paragraph></Paragraph>");

			sb.Append("<Paragraph>");
			sb.Append("<Span FontWeight=\"Bold\">");
			sb.Append(update.request.type.ToString());
			sb.Append(" notes:");
			sb.Append("</Span>");
			sb.Append("</Paragraph>");
			sb.Append(update.notes);

			this.xamlNotes.Xaml = sb.ToString();
		}

		/// <summary>
		/// When the install stage listed closed applications, each one still checked is relaunched
		/// before the window closes; in the other stages Cancel only closes the window.
		/// </summary>
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			if (this.groupClosedApps.Visibility == Visibility.Visible)
			{
				foreach (CheckBox cb in this.panelClosedApps.Children)
				{
					if (cb.IsChecked ?? false)
						TryRunningApplication((ApplicationDescription)cb.Tag);
				}
			}

			this.Close();
		}
		
		/// <summary>
		/// The flag blocks re-entry until the worker finishes. An empty selection flashes the tree
		/// and clears the flag. The Install button appears disabled until downloads complete.
		/// </summary>
		private void btnDownload_Click(object sender, RoutedEventArgs e)
		{
			if (isDoingDownloads)
				return;
			else
				isDoingDownloads = true;

			this.ClearFlash();
			List<Update2> selectedUpdates = GetSelectedUpdates();

			if (selectedUpdates.Count == 0)
			{
				Flash = "You haven't selected any updates.";
				FlashControl(this.treeUpdates);
				isDoingDownloads = false;
				return;
			}

			// Get ready to animate the progress.
			this.btnDownload.Visibility = Visibility.Hidden;
			this.btnInstall.IsEnabled = false;
			this.btnInstall.Visibility = Visibility.Visible;
			this.textTitle.Text = "Downloading updates.";
			this.togglePanel.ShowElement(1);

			// Run the download process in a delegate.
			this.progressReporter.RunAsync(selectedUpdates);
		}

		private void progressReporter_DoWork(object sender, ProgressedMethodArgs e)
		{
			DownloadUpdates((List<Update2>)e.Argument, e);
		}
		
		/// <summary>
		/// Runs as the reporter's work. A file already at the local path with exactly update.size
		/// bytes is reused; one with another length is deleted and fetched again. Success is judged
		/// by the file existing after the download, because Downloader deletes the file when a
		/// download fails or is cancelled.
		/// </summary>
		private void DownloadUpdates(List<Update2> updates, IProgress e)
		{
			// Kept in fields so progressReporter_WorkCompleted can compare requested and obtained
			// counts.
			this.toDownloadUpdates = updates;
			this.downloadedUpdates.Clear();

			for (int i = 0; i < updates.Count; i++)
			{
				Update2 update = updates[i];
				string localPath = GetLocalPath(update);

				if (File.Exists(localPath))
				{
					// OK, its already been downloaded...
					if (new FileInfo(localPath).Length == update.size)
					{
						downloadedUpdates.Add(update);
						continue;
					}
					// we'll download it ourselves, just in case.
					else
					{
						File.Delete(localPath);
					}
				}

				// For example, the second of three items, an application update, reads
				// "Downloading 2 of 3: applicationupdate for " plus the application name.
				// Migrations show the database name instead, which is empty if the database can't
				// be opened.
				StringBuilder label = new StringBuilder();
				label.Append("Downloading ");
				label.Append(i + 1);
				label.Append(" of ");
				label.Append(updates.Count);
				label.Append(": ");
				label.Append(update.request.type.ToString().ToLower());
				label.Append(" for ");
				
				if (update.request.type == UpdateType2.ApplicationUpdate)
					label.Append(update.request.application);
				else
					label.Append(GetDatabaseName(update.request));

				e.Label = label.ToString();

				Downloader.DownloadUri(new Uri(update.url), localPath, e);

				if (File.Exists(localPath))
				{
					downloadedUpdates.Add(update);
				}
				// log an error (no internet?)
				else
				{
					AppUtilities.AppLog.WriteLine("AppWindow.DownloadUpdates: update missing");
				}
			}
		}

		/// <summary>
		/// Moves to stage 2. The warning shows when fewer files arrived than were requested, and
		/// Install is enabled only if at least one file arrived. The finally block clears the
		/// re-entry flag even if a UI update throws.
		/// </summary>
		private void progressReporter_WorkCompleted(object sender, EventArgs e)
		{
			try
			{
				this.togglePanel.ShowElement(2);

				this.textTitle.Text = "Download complete!";
				this.textBadDownloadMessage.Visibility = this.toDownloadUpdates.Count == this.downloadedUpdates.Count ? Visibility.Collapsed : Visibility.Visible;

				if (downloadedUpdates.Count > 0)
				{
					this.textInstallMessage.Text = "Click \"Install\" to install " + downloadedUpdates.Count + " updates.";
					this.textInstallMessage.Visibility = Visibility.Visible;
					this.btnInstall.IsEnabled = true;
				}
				else
				{
					this.textInstallMessage.Visibility = Visibility.Collapsed;
				}
			}
			finally
			{
				isDoingDownloads = false;
			}
		}

		/// <summary>
		/// Installs downloaded updates in list order. A failing RunUpdate stops the loop, and in
		/// self-update mode the method returns right after the launcher has closed the window.
		/// Otherwise it ends at stage 3 with a count such as "2 of 3 Updates Successfully Applied!"
		/// and one checked relaunch box per closed process.
		/// </summary>
		private void btnInstall_Click(object sender, RoutedEventArgs e)
		{
			// Loop through any downloaded updates and execute them.
			// Track the progress while we're at it.

			Update2 update;
			string localPath;
			
			List<ApplicationDescription> closedApplications = new List<ApplicationDescription>();
			int dblUpdatesInstalled = 0;

			btnInstall.IsEnabled = false;

			for (int i = 0; i < downloadedUpdates.Count; i++)
			{
				update = downloadedUpdates[i];
				localPath = GetLocalPath(update);

				// Close any applications we need to, keeping track
				// or what was closed so we can re-open them later.

				if (update.request.type == UpdateType2.ApplicationUpdate)
				{
					IO.RenvatraApplicationUpdatePreferences updatableApp = FindApp(update.request.application);

					// Before an application update, running processes of that product are closed.
					// If that fails, this update is skipped with a message and the loop goes on to
					// the next. closedApplications collects every process closed across all
					// updates.
					if (!CloseProductApplications(updatableApp.ApplicationProduct, ref closedApplications))
					{
						MessageBox.Show("Failed to close \"" + update.request.application + "\". Unable to run update.");
						continue;
					}
				}

				// Run the update

				if (!RunUpdate(update, localPath))
					break;

				dblUpdatesInstalled++;

				if (selfUpdateMode)
					return;

			}

			this.togglePanel.ShowElement(3);

			StringBuilder sb = new StringBuilder();
			sb.Append(dblUpdatesInstalled);
			sb.Append(" of ");
			sb.Append(downloadedUpdates.Count);
			sb.Append(" Updates");
			sb.Append(" Successfully Applied!");
			this.textTitle.Text = sb.ToString();

			this.btnInstall.Visibility = Visibility.Hidden;
			this.btnCancel.Content = "Close";
			this.btnCancel.IsDefault = true;

			this.panelClosedApps.Children.Clear();
			
			for (int i = 0; i < closedApplications.Count; i++)
			{
				CheckBox cb = new CheckBox();
				cb.Content = "Run " + closedApplications[i].name;
				cb.Tag = closedApplications[i];
				cb.IsChecked = true;

				this.panelClosedApps.Children.Add(cb);
			}

			this.groupClosedApps.Visibility = closedApplications.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Scans every running process and closes each one whose .exe main module carries the
		/// expected company name and a product name equal to applicationProduct, skipping this
		/// process. Each close needs the user's OK. Cancel, or a failed close the user won't
		/// resolve, returns false at once, and processes already closed stay closed. Processes
		/// whose module can't be read are skipped, and other per-process errors are logged and
		/// skipped.
		/// </summary>
		private bool CloseProductApplications(string applicationProduct, ref List<ApplicationDescription> closedApplications)
		{
			foreach (Process process in Process.GetProcesses())
			{
				try
				{
					if (process == null || process.HasExited)
						continue;

					ProcessModule module;
					FileVersionInfo version;

					try
					{
						module = process.MainModule;
						version = module.FileVersionInfo;
					}
					catch (Exception)
					{
						continue;
					}

					if (module == null || version == null)
						continue;

					ApplicationDescription ad = new ApplicationDescription();

					ad.path = module.FileName;

					// Protect us from Word macros
					if (!Path.GetExtension(ad.path).Equals(".exe"))
						continue;

					// A fixed company name in the file version info limits closing to one
					// publisher's programs.
					if (version.CompanyName == null || !version.CompanyName.Equals("Ixnenor Publishing House"))
						continue;

					if (process.Id == Process.GetCurrentProcess().Id)
						continue;

					ad.product = version.ProductName;

					if (ad.product.Equals(applicationProduct))
					{
						ad.name = version.FileDescription;

						if (MessageBox.Show(
							"RENVATRA Software Updater needs to close \"" + ad.name + "\" to apply an update.",
							AppUtilities.AppTitle,
							MessageBoxButton.OKCancel,
							MessageBoxImage.Asterisk, MessageBoxResult.OK)
							== MessageBoxResult.Cancel)
						{
							return false;
						}

						if (!CloseApplication(process, ad.name))
							return false;

						closedApplications.Add(ad);
					}
				}
				catch (Exception ex)
				{
					AppUtilities.AppLog.WriteLine("RENVATRA.Update.AppWindow.CloseProductApplications: " + ex.Message);
				}
			}

			return true;
		}
		
		/// <summary>
		/// Asks the main window to close and waits. If that fails or throws, the user is asked to
		/// close the program manually: OK is taken as closed and returns true, while Cancel returns
		/// false.
		/// </summary>
		private bool CloseApplication(Process process, string name)
		{
			try
			{
				// A program that does not exit within a minute is left to the user below.
				if (process.CloseMainWindow() && process.WaitForExit(60000))
					return true;
			}
			catch (Exception ex)
			{
				AppUtilities.AppLog.WriteLine("RENVATRA.Update.AppWindow.CloseApplication: " + ex.Message);
			}

			if (MessageBox.Show(
				AppUtilities.AppTitle + " was unable to close the program \"" + name + "\". Please close it manually and click OK or click Cancel to stop the udpate process.",
				AppUtilities.AppTitle,
				MessageBoxButton.OKCancel,
				MessageBoxImage.Hand)
				== MessageBoxResult.OK)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Relaunches through the shell only if the executable still exists; errors are logged and
		/// swallowed, so the remaining relaunches still run.
		/// </summary>
		private void TryRunningApplication(ApplicationDescription ad)
		{
			try
			{
				if (File.Exists(ad.path))
				{
					ProcessStartInfo psi = new ProcessStartInfo();
					psi.FileName = ad.path;
					psi.UseShellExecute = true;

					Process p = Process.Start(psi);
				}
			}
			catch (Exception ex)
			{
				AppUtilities.AppLog.WriteEx(ex, false);
			}
		}
		
		/// <summary>
		/// Picks the runner by exact, case-sensitive file extension. .lsbm goes to the migration
		/// runner; .msp, .msi and .exe use the Self* launchers in self-update mode and the waiting
		/// runners otherwise. A missing file is logged and returns false, and any other extension
		/// shows a message and returns false.
		/// </summary>
		private bool RunUpdate(Update2 update, string updatePath)
		{
			if (!File.Exists(updatePath))
			{
				AppUtilities.AppLog.WriteLine("AppWindow.RunUpdate: \"" + updatePath + "\" does not exist.");
				return false;
			}

			switch (Path.GetExtension(updatePath))
			{
				case ".lsbm":
					return RunMigration(update.request.application, updatePath);
				case ".msp":
					return this.selfUpdateMode ? RunSelfPatch(updatePath) : RunPatch(updatePath);
				case ".msi":
					return this.selfUpdateMode ? RunSelfMsi(updatePath) : RunMsi(updatePath);
				case ".exe":
					return this.selfUpdateMode ? RunSelfInstaller(updatePath) : RunInstaller(updatePath);
				default:
					break;
			}
			
			MessageBox.Show("The updatePath was an unrecognized file format.",
				AppUtilities.AppTitle,
				MessageBoxButton.OK,
				MessageBoxImage.Asterisk);

			return false;
		}

		/// <summary>
		/// Self* launchers start the process, close this window without waiting and always return
		/// true.
		/// </summary>
		private bool RunSelfMsi(string updatePath)
		{
			ProcessStartInfo psi = new ProcessStartInfo();

			psi.FileName = "msiexec";
			psi.Arguments = string.Format("/passive /i \"{0}\"", updatePath);
			psi.UseShellExecute = true;

			Process process = Process.Start(psi);

			this.Close();

			return true;
		}
		
		private bool RunSelfPatch(string updatePath)
		{
			ProcessStartInfo psi = new ProcessStartInfo();
			
			psi.FileName = "msiexec";
			// /qb shows basic UI; REINSTALL=ALL with REINSTALLMODE=omus are Windows Installer
			// properties that reinstall every feature while the patch is applied.
			psi.Arguments = string.Format("/p \"{0}\" /qb REINSTALL=ALL REINSTALLMODE=omus", updatePath);
			psi.UseShellExecute = true;
			
			Process process = Process.Start(psi);
			
			this.Close();

			return true;
		}

		private bool RunSelfInstaller(string updatePath)
		{
			ProcessStartInfo psi = new ProcessStartInfo();

			psi.FileName = updatePath;
			psi.UseShellExecute = true;

			Process process = Process.Start(psi);

			this.Close();

			return true;
		}
		
		/// <summary>
		/// Waits for msiexec to finish. Exit code 0, or 3010 (success with a restart required),
		/// counts as success.
		/// </summary>
		private bool RunMsi(string updatePath)
		{
			ProcessStartInfo psi = new ProcessStartInfo();

			psi.FileName = "msiexec";
			psi.Arguments = string.Format("/passive /i \"{0}\"", updatePath);
			psi.UseShellExecute = true;

			Process process = Process.Start(psi);
			process.WaitForExit();

			return process.ExitCode == 0 || process.ExitCode == 3010;
		}
		
		private bool RunPatch(string updatePath)
		{
			ProcessStartInfo psi = new ProcessStartInfo();

			psi.FileName = "msiexec";
			psi.Arguments = string.Format("/p \"{0}\" /passive", updatePath);
			psi.UseShellExecute = true;

			Process process = Process.Start(psi);
			process.WaitForExit();

			return process.ExitCode == 0 || process.ExitCode == 3010;
		}

		/// <summary>
		/// Runs the installer through the shell and waits; its exit code is judged by the same 0 or
		/// 3010 rule.
		/// </summary>
		private bool RunInstaller(string updatePath)
		{
			ProcessStartInfo psi = new ProcessStartInfo();

			psi.FileName = updatePath;
			psi.UseShellExecute = true;

			Process process = Process.Start(psi);
			process.WaitForExit();

			return process.ExitCode == 0 || process.ExitCode == 3010;
		}

		/// <summary>
		/// Shows a modal progress dialog that runs dialog_RunMigration with a MigrationArgs; a null
		/// dialog result counts as failure.
		/// </summary>
		private bool RunMigration(string application, string path)
		{
			ProgressDialog dialog = new ProgressDialog(false);
			dialog.Label = "Running migration...";
			dialog.DoWork += new ProgressedMethod(dialog_RunMigration);

			MigrationArgs ma;
			ma.localPath = path;
			ma.application = application;

			bool? result = dialog.ShowDialog(ma);
			return (result ?? false);
		}
		
		/// <summary>
		/// Reads module diffs from the file and binds each one to its database. It then adds the
		/// total command count to the progress maximum and applies the modules one at a time. Any
		/// failing stage sets e.Result to false and stops. Each module commits in its own
		/// transaction, so modules applied before a failure stay applied.
		/// </summary>
		private void dialog_RunMigration(object sender, ProgressedMethodArgs e)
		{
			MigrationArgs ma = (MigrationArgs)e.Argument;

			e.Label = "Loading migration...";
			e.IsIndeterminate = true;

			// Read difference description from file.
			List<dModule> moduleDiffs;

			if (!MigrationUtilities.ReadDiffs(ma.localPath, out moduleDiffs, e))
			{
				e.Result = false;
				return;
			}
			
			// Setup connections & find matches for databases & fields...
			e.Label = "Preparing migration...";
			if (!PrepareMigration(ma.application, moduleDiffs, e))
			{
				e.Result = false;
				return;
			}

			// Set progress bar values based on commands we're going to execute...
			e.Value = 0;

			// Example: two modules whose tables hold 10, 5 and 20 commands add 35 to Maximum, and
			// ApplyMigration raises Value once per command.
			foreach (dModule moduleDiff in moduleDiffs)
			{
				foreach (dTable tableDiff in moduleDiff.TableDiffs)
				{
					e.Maximum += tableDiff.Commands.Count;
				}
			}

			e.IsIndeterminate = false;
			e.Label = "Applying migration...";

			// Run the migration.
			foreach (dModule moduleDiff in moduleDiffs)
			{
				if (!ApplyMigration(moduleDiff, e))
				{
					e.Result = false;
					return;
				}
			}
		}
		
		/// <summary>
		/// Attaches an opened Database to every module by name on the application's server. The
		/// first name that can't be opened is logged and returns false; modules bound earlier keep
		/// their databases.
		/// </summary>
		public bool PrepareMigration(string application, List<dModule> dms, IProgress e)
		{
			foreach (dModule moduleDiff in dms)
			{
				moduleDiff.Database = GetDatabase(application, moduleDiff.DatabaseName);

				if (moduleDiff.Database == null)
				{
					AppUtilities.AppLog.WriteLine("RENVATRA.Update.AppWindow.ApplyMigration: couldn't find the database called '" + moduleDiff.DatabaseName + "'.");

					// Wasn't able to open database
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Applies one module inside a single transaction on its database's connection. For each
		/// table it turns identity insert on, runs the commands in batches, then turns it off. A
		/// batch failing on a handled exception is dropped and the loop continues. Any other error
		/// rolls back the whole module and returns false, and a failed rollback is only logged.
		/// </summary>
		public bool ApplyMigration(dModule moduleDiff, IProgress e)
		{
			Database database = moduleDiff.Database;
			SqlConnectionEx connection = null;

			try
			{
				connection = (SqlConnectionEx)database.Connection;
				// Registered before any batch runs, so primary-key violations from every batch
				// reach connection_ExceptionHandlers.
				connection.ExceptionHandlers += connection_ExceptionHandlers;
				connection.BeginTransaction();

				try
				{
					foreach (dTable tableDiff in moduleDiff.TableDiffs)
					{
						List<string> commands = tableDiff.Commands;

						new Func<string, int>(connection.ExecuteNonQuery).Try(SqlHelper.GetIdentityInsertCommandText(tableDiff.TableName, true));

						StringBuilder batch = new StringBuilder();

						for (int i = 0; i < commands.Count; i++)
						{
							batch.Append(commands[i]);

							// Commands are concatenated and sent when i is a positive multiple of
							// COMMANDS_PER_GROUP (16) or is the last index. With 40 commands,
							// batches go out at i = 16, 32 and 39, holding 17, 16 and 7 commands;
							// the first batch holds one extra because i = 0 never sends. Each
							// batch gets a 600-second timeout.
							if (i > 0 && i % COMMANDS_PER_GROUP == 0 || i == commands.Count - 1)
							{
								try
								{
									connection.ExecuteNonQuery(batch.ToString(), 600);
									batch = new StringBuilder();
								}
								catch (HandoffException ex)
								{
									// Only handled exceptions are absorbed; any other is wrapped
									// and rethrown into the rollback path.
									if (!ex.Handled)
										throw new HandoffException(ex);

									batch = new StringBuilder();
								}
							}
							
							// Counts every command, not every batch, to match the Maximum set in
							// dialog_RunMigration.
							e.Value += 1;
						}

						new Func<string, int>(connection.ExecuteNonQuery).Try(SqlHelper.GetIdentityInsertCommandText(tableDiff.TableName, false));
					}

					connection.CommitTransaction();
					return true;
				}
				catch (Exception ex)
				{
					AppUtilities.AppLog.WriteLine("RENVATRA.Update.AppWindow.ApplyMigration: " + ex.Message);
					AppUtilities.AppLog.WriteLine("\trolling back transaction");

					try
					{
						connection.RollbackTransaction();
					}
					catch (Exception ex2)
					{
						AppUtilities.AppLog.WriteLine("\tfailed to rollback transaction (" + ex2.Message + ")");
					}
				}
			}
			catch (Exception ex)
			{
				AppUtilities.AppLog.WriteLine("RENVATRA.Update.AppWindow.ApplyMigration: " + ex.Message);
			}
			
			return false;
		}

		/// <summary>
		/// Only primary-key violations are marked handled, so a row whose key already exists
		/// doesn't abort the migration.
		/// </summary>
		private void connection_ExceptionHandlers(object sender, DataExceptionEventArgs e)
		{
			if (e.DataExceptionSpecific == DataExceptionSpecific.PrimaryKeyViolated)
				e.Handled = true;
		}

		/// <summary>
		/// Collects the tags of checked top-level nodes, in tree order.
		/// </summary>
		private List<Update2> GetSelectedUpdates()
		{
			List<Update2> list = new List<Update2>();

			ITreeNodeCollection nodeCollection = this.treeUpdates.Nodes;

			for (int i = 0; i < nodeCollection.Count; i++)
			{
				ITreeNode node = nodeCollection[i];

				if (node.IsChecked)
					list.Add((Update2)node.Tag);
			}

			return list;
		}

		/// <summary>
		/// Application updates show the application name and the version, formatted by
		/// TryParsingVersion when it succeeds and raw otherwise. Migrations show the database's
		/// name if it opens, else the requested name, plus the date read from update.state in "MMMM
		/// d, yyyy" form. Other types return null.
		/// </summary>
		private string Update2ToString(Update2 update)
		{
			if (update.request.type == UpdateType2.ApplicationUpdate)
			{
				string version = null;

				if (AppUtilities.TryParsingVersion(update.version, ref version))
					return update.request.application + " version " + version;
				else
					return update.request.application + " version " + update.version;
			}
			else if (update.request.type == UpdateType2.DataMigration)
			{
				string databaseName = update.request.database;
				Database current = GetDatabase(update.request);

				if (current != null)
				{
					databaseName = current.Name;
					current.Close();
				}

				DateTime versionDate = DataUtilities.ReadState(update.state);

				return databaseName + " data update " + versionDate.ToString("MMMM d, yyyy");
			}

			return null;
		}

		/// <summary>
		/// Builds the cache path under the application's data folder, creating folders as needed.
		/// An application update goes to Patches\&lt;installed version&gt;\&lt;new
		/// version&gt;&lt;url extension&gt;. A migration goes to
		/// Migrations\&lt;database&gt;\&lt;current state&gt;\&lt;target state&gt;&lt;url
		/// extension&gt;, with both states passed through PreSaveState. Stable paths let
		/// DownloadUpdates reuse files already fetched.
		/// </summary>
		private string GetLocalPath(Update2 update)
		{
			string path, dataPath = AppUtilities.GetAppDataPath(update.request.application);
			
			if (update.request.type == UpdateType2.ApplicationUpdate)
			{
				path = dataPath + "Patches\\" + update.request.version;
				
				if(!Directory.Exists(path))
					Directory.CreateDirectory(path);

				return path + "\\" + update.version + Path.GetExtension(update.url);
			}
			else
			{
				path = dataPath + "Migrations\\" + update.request.database + "\\" + DataUtilities.PreSaveState(update.request.state);

				if (!Directory.Exists(path))
					Directory.CreateDirectory(path);

				return path + "\\" + DataUtilities.PreSaveState(update.state) + Path.GetExtension(update.url);
			}
		}

		private Database GetDatabase(UpdateRequest2 request)
		{
			return GetDatabase(request.application, request.database);
		}

		/// <summary>
		/// Returns null, after logging, when the application isn't in ini or the database can't be
		/// opened; callers close the returned Database.
		/// </summary>
		private Database GetDatabase(string application, string databaseName)
		{
			IO.RenvatraApplicationUpdatePreferences updatableApp = FindApp(application);

			if (updatableApp == null)
				return null;

			try
			{
				return new Database(databaseName, updatableApp.GetServerPath());
			}
			catch (Exception ex)
			{
				AppUtilities.AppLog.WriteLine("RENVATRA.Update.AppWindow.GetDatabase: " + ex.Message);
				// The database wasn't installed on this computer?!
				return null;
			}
		}

		/// <summary>
		/// Returns an empty string when the database can't be opened; the Database is closed after
		/// its name is read.
		/// </summary>
		private string GetDatabaseName(UpdateRequest2 request)
		{
			string databaseName = "";
			Database current = GetDatabase(request);

			if (current != null)
			{
				databaseName = current.Name;
				current.Close();
			}

			return databaseName;
		}
		
		/// <summary>
		/// Exact, case-sensitive match on ApplicationName; the first match wins, and null means
		/// none.
		/// </summary>
		private IO.RenvatraApplicationUpdatePreferences FindApp(string applicationName)
		{
			foreach (IO.RenvatraApplicationUpdatePreferences updatableApp in ini.UpdatableApps)
			{
				if (updatableApp.ApplicationName.Equals(applicationName))
					return updatableApp;
			}

			return null;
		}
		
		/// <summary>
		/// While SetWebProxy returns an exception, the dialog reopens with that exception's message
		/// flashed; cancelling returns at once.
		/// </summary>
		private void btnProxy_Click(object sender, RoutedEventArgs e)
		{
			Exception ex = null;

			// Just show the dialog if the dialog is initially opened.
			// Actually do the proxy test only if the dialog is accepted.
			do
			{
				ProxySettingsDialog psd = new ProxySettingsDialog(this.ini);
				psd.Flash = ex == null ? null : ex.Message;

				bool? result = psd.ShowDialog();

				// Canceled.. returned false...
				if (result == null || result == false)
					return;

				ex = Internet.SetWebProxy(this.ini);
			} while (ex != null);
		}
	}
}
