/*
 * Loads proxy values from an IProxySettings into the dialog's controls, checks them when the user
 * accepts, and writes them back. The constructor copies each setting into a control through the
 * matching property. OnValidateDialog cancels acceptance while the proxy is enabled and the host
 * is empty or the port is not an integer. OnAccept then saves every value inside one
 * BeginChanges/CommitChanges pair. With null settings the controls keep their defaults and
 * accepting saves nothing.
 */
using RENVATRA.Controls;
namespace RENVATRA.Dialogs
{
    /// <summary>
    /// Interaction logic for ProxySettingsDialog.xaml
    /// </summary>
    public partial class ProxySettingsDialog
        : DialogBase
    {
        /// <summary>
        /// Both the source of the initial values and the target on accept; may be null.
        /// </summary>
        private IProxySettings settings;

        // --- construction ---

        public ProxySettingsDialog()
            : this(null)
        { }

        public ProxySettingsDialog(IProxySettings settings)
        {
            this.settings = settings;

            this.InitializeComponent();
            this.textMessage.Text = string.Format(
                "Please configure {0} for use with your proxy.", AppUtilities.AppTitle);

            // Without settings, the controls keep whatever InitializeComponent gave them.
            if (this.settings != null)
            {
                this.UseProxySettings = settings.ProxyUseProxy;
                this.Host = settings.ProxyHost;
                this.Port = settings.ProxyPort;
                this.UseLogin = settings.ProxyLogin;
                this.Username = settings.ProxyUsername;
                this.Password = settings.ProxyPassword;
            }
        }

        // --- properties ---

        public string Host
        {
            get { return this.textHost.Text; }
            set { this.textHost.Text = value; }
        }

        public string Username
        {
            get { return this.textUsername.Text; }
            set { this.textUsername.Text = value; }
        }

        public string Password
        {
            get { return this.textPassword.Text; }
            set { this.textPassword.Text = value; }
        }

        public int Port
        {
            // int.Parse throws on empty or non-numeric text, so OnAccept parses textPort itself
            // with TryParse rather than reading this property.
            get { return int.Parse(this.textPort.Text); }
            set { this.textPort.Text = value.ToString(); }
        }

        public bool UseLogin
        {
            // IsChecked is a nullable bool for three-state check boxes; null (indeterminate) and
            // false both give false here.
            get { return this.checkUseLogin.IsChecked.GetValueOrDefault() && this.checkUseLogin.IsChecked.HasValue; }
            set { this.checkUseLogin.IsChecked = value; }
        }

        public bool UseProxySettings
        {
            get { return this.checkUseProxy.IsChecked.GetValueOrDefault() && this.checkUseProxy.IsChecked.HasValue; }
            set { this.checkUseProxy.IsChecked = value; }
        }

        // --- event handlers ---

        protected override void OnValidateDialog(ValidateDialogEventArgs e)
        {
            int portNum;

            // Checks run only when the dialog closes with a true result, so cancelling always
            // succeeds whatever the fields contain.
            if (e.DialogResult.GetValueOrDefault() && e.DialogResult.HasValue)
            {
                // A disabled proxy needs no host or port, so empty or invalid fields pass.
                if (this.UseProxySettings)
                {
                    if (string.IsNullOrEmpty(this.textHost.Text))
                    {
                        this.Flash = "Please enter a value for the host.";
                        this.FlashControl(this.textHost);
                        e.Cancel = true;
                        return;
                    }
                    // For example "8080" passes, while "" or "80a" fails; the parsed number itself
                    // is discarded.
                    if (
                        string.IsNullOrEmpty(this.textPort.Text) ||
                        !int.TryParse(this.textPort.Text, out portNum))
                    {
                        this.Flash = "Please enter a number for the port.";
                        this.FlashControl(this.textPort);
                        e.Cancel = true;
                        return;
                    }
                }
            }

            // Reached only when no check cancelled; each failure returns before the base
            // validation runs.
            base.OnValidateDialog(e);
        }

        protected override void OnAccept()
        {
            base.OnAccept();

            if (this.settings == null)
            {
                return;
            }

            // All six values are written between BeginChanges and CommitChanges so they are
            // applied together.
            this.settings.BeginChanges();
            this.settings.ProxyUseProxy = this.UseProxySettings;
            this.settings.ProxyHost = this.Host;
            int port;
            // The port may be unparsable when the proxy is disabled, since validation skipped it;
            // for example, empty text keeps the previously stored port.
            this.settings.ProxyPort = int.TryParse(this.textPort.Text, out port) ? port : this.settings.ProxyPort;
            this.settings.ProxyLogin = this.UseLogin;
            this.settings.ProxyUsername = this.Username;
            this.settings.ProxyPassword = this.Password;
            this.settings.CommitChanges();
        }

        private void checkUseProxy_CheckedChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // Greys out the host and port fields unless the proxy box is checked.
            this.groupProxySettings.IsEnabled = this.checkUseProxy.IsChecked.GetValueOrDefault() && this.checkUseProxy.IsChecked.HasValue;
        }

        private void checkUseLogin_CheckedChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            this.gridLogin.IsEnabled = this.checkUseLogin.IsChecked.GetValueOrDefault() && this.checkUseLogin.IsChecked.HasValue;
        }
    }
}
