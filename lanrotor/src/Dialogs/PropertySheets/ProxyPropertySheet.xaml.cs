/*
 * Options page for proxy settings: whether to use a proxy, its host and port, and an optional
 * login. The properties read and write the text boxes and check boxes directly. DisplayProperties
 * fills them from application preferences, and SaveProperties writes them back in one
 * BeginChanges/CommitChanges block. The two check-box handlers enable or disable the settings
 * group and the login fields to match their box.
 */
using System.ComponentModel;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using LANROTOR.Data;
using RENVATRA.Controls;
using System;

namespace LANROTOR.Dialogs.PropertySheets
{
	/// <summary>
	/// Interaction logic for ProxyPropertySheet.xaml
	/// </summary>
	public partial class ProxyPropertySheet : FlashControlBase, IPropertySheet
	{
		#region Constructor (1)

		public ProxyPropertySheet()
		{
			this.InitializeComponent();
        }

        #endregion

        #region Properties (11)

        public string Header
        {
            get { return "Proxy"; }
        }

		public string Host
		{
			get { return textHost.Text; }
			set { textHost.Text = value; }
		}

		public string Username
		{
			get { return textUsername.Text; }
			set { textUsername.Text = value; }
		}

		public string Password
		{
			get { return textPassword.Text; }
			set { textPassword.Text = value; }
		}

		public int Port
		{
			// Throws when the port text is empty or not a valid integer.
			get { return Int32.Parse(textPort.Text); }
			set { textPort.Text = value.ToString(); }
		}

		public bool UseLogin
		{
			// IsChecked is a nullable bool, so an indeterminate (null) box reads as false.
			get { return checkUseLogin.IsChecked == true; }
			set { checkUseLogin.IsChecked = value; }
        }

        public bool UseProxySettings
        {
            get { return checkUseProxy.IsChecked == true; }
            set { checkUseProxy.IsChecked = value; }
        }

        public void DisplayProperties()
        {
            var preferences = LANROTOR.App.Preferences;
            this.UseProxySettings = preferences.ProxyUseProxy;
            this.Host = preferences.ProxyHost;
            // Goes through the Port setter, which writes the number as text, so 8080 becomes
            // "8080".
            this.Port = preferences.ProxyPort;
            this.UseLogin = preferences.ProxyLogin;
            this.Username = preferences.ProxyUsername;
            this.Password = preferences.ProxyPassword;
        }
        #endregion

        #region Methods (2)

        public void SaveProperties()
        {
            var preferences = LANROTOR.App.Preferences;

            // A port that does not parse keeps the stored port, as in the proxy settings dialog.
            int port;
            // Parses the text box directly rather than through the Port getter, so text such as
            // "80a" or an empty box never throws here.
            if (!int.TryParse(textPort.Text, out port))
                port = preferences.ProxyPort;

            // All six writes, including the parsed port, sit between BeginChanges and
            // CommitChanges; new proxy preferences belong inside the same pair.
            preferences.BeginChanges();

            preferences.ProxyUseProxy = this.UseProxySettings;
            preferences.ProxyHost = Host;
            preferences.ProxyPort = port;
            preferences.ProxyLogin = UseLogin;
            preferences.ProxyUsername = Username;
            preferences.ProxyPassword = Password;

            preferences.CommitChanges();
        }

        public void RevertProperties()
        { 
        }
        #endregion

        #region Property Change Methods (2)

        /// <summary>
        /// Validates the control.
        /// </summary>
        protected override void OnValidateControl(CancelEventArgs e)
        {
            base.OnValidateControl(e);
        }

        #endregion

        #region "Use Proxy" Check Box Event Handlers (1)

        private void checkUseProxy_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // An indeterminate box also disables the group, since only true enables it.
            this.groupProxySettings.IsEnabled = checkUseProxy.IsChecked == true;
        }

        #endregion

        #region "Use Login" Check Box Event Handlers (1)

        private void checkUseLogin_CheckedChanged(object sender, RoutedEventArgs e)
        {
            this.gridLogin.IsEnabled = checkUseLogin.IsChecked == true;
        }

        #endregion
    }
}
