/*
 * Each property reads and writes one of the dialog's controls directly. OnValidateDialog keeps OK
 * from closing the dialog while the server name is blank, or while SQL Server login is chosen with
 * no username. The server list is filled from a network scan the first time the drop-down opens,
 * and the authentication radio buttons turn the login fields on or off.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Windows;
using RENVATRA.Dialogs;

namespace RENVATRA.Data
{
	/// <summary>
	/// Lets the user choose the SQL Server instance and the way to log onto it, when the one in
	/// use cannot be reached.
	/// </summary>
	public partial class SqlServerChooserDialog : DialogBase
	{
		/// <summary>
		/// Set before the scan runs, so a scan that fails or finds nothing is not tried again.
		/// </summary>
		private bool serversListed;

		public SqlServerChooserDialog()
		{
			this.InitializeComponent();
		}

		#region Properties

		public string SelectedServer
		{
			get { return this.comboServer.Text; }
			// Null becomes "", so the getter never returns null, which the Trim in
			// OnValidateDialog relies on.
			set { this.comboServer.Text = value ?? ""; }
		}

		public Authentication Authentication
		{
			// A null or false IsChecked counts as Windows authentication.
			get { return this.radioSqlServer.IsChecked == true ? Authentication.SQLServer : Authentication.Windows; }
			set
			{
				this.radioWindows.IsChecked = value == Authentication.Windows;
				this.radioSqlServer.IsChecked = value == Authentication.SQLServer;
			}
		}

		public string Username
		{
			get { return this.textUsername.Text; }
			set { this.textUsername.Text = value ?? ""; }
		}

		public string Password
		{
			get { return this.textPassword.Password; }
			set { this.textPassword.Password = value ?? ""; }
		}

		#endregion

		#region Event Handlers

		protected override void OnValidateDialog(ValidateDialogEventArgs e)
		{
			if (e.DialogResult == true)
			{
				// Trimming means a name made only of spaces counts as blank.
				if (this.SelectedServer.Trim().Length == 0)
				{
					this.Flash = "Please enter the name of the server.";
					this.FlashControl(this.comboServer);
					e.Cancel = true;
					return;
				}
				// Only the username is required; an empty password passes.
				if (this.Authentication == Authentication.SQLServer && this.Username.Length == 0)
				{
					this.Flash = "Please enter the username for SQL Server authentication.";
					this.FlashControl(this.textUsername);
					e.Cancel = true;
					return;
				}
			}

			base.OnValidateDialog(e);
		}

		/// <summary>
		/// The servers on the network are listed once, the first time the list is opened.
		/// </summary>
		private void comboServer_DropDownOpened(object sender, EventArgs e)
		{
			if (this.serversListed)
				return;
			this.serversListed = true;

			// The typed text is saved here and put back after ItemsSource is replaced, so filling
			// the list does not change what the user typed.
			string text = this.comboServer.Text;
			var servers = new List<string>();
			try
			{
				DataTable sources = SqlDataSourceEnumerator.Instance.GetDataSources();
				foreach (DataRow row in sources.Rows)
				{
					string server = row["ServerName"] as string;
					string instance = row["InstanceName"] as string;
					if (string.IsNullOrEmpty(server))
						continue;
					// For example, server "DB1" with instance "SQLEXPRESS" gives "DB1\SQLEXPRESS";
					// with no instance it gives "DB1".
					servers.Add(string.IsNullOrEmpty(instance) ? server : server + "\\" + instance);
				}
			}
			catch (Exception ex)
			{
				// After a failure, the list keeps only the rows read before the error.
				AppUtilities.AppLog.WriteLine("SqlServerChooserDialog: " + ex.Message);
			}
			servers.Sort(StringComparer.OrdinalIgnoreCase);
			this.comboServer.ItemsSource = servers;
			this.comboServer.Text = text;
		}

		private void radioAuthentication_Checked(object sender, RoutedEventArgs e)
		{
			// This handler can run during InitializeComponent, before gridLogin has been assigned.
			if (this.gridLogin != null)
				this.gridLogin.IsEnabled = this.radioSqlServer.IsChecked == true;
		}

		#endregion
	}
}
