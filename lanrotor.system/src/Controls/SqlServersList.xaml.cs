/*
 * A WPF user control that shows SQL Server instances as icon tiles in a list view and reports the
 * user's choice. Assigning Servers rebuilds every tile. When no server's name matches the local
 * machine name, it can also put a "My Computer" placeholder tile first. Each server tile keeps its
 * server in Tag so a selection can be mapped back to it. Selection flows both ways: the list's
 * SelectionChanged handler sets SelectedServer and raises ServerSelected, while setting
 * SelectedServer or SelectedServerName from code finds the matching tile and selects it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;

namespace LANROTOR.Controls
{
    /// <summary>
    /// Interaction logic for SqlServersList.xaml
    /// </summary>
    public partial class SqlServersList : System.Windows.Controls.UserControl
    {
        private List<RENVATRA.Data.SqlServer> servers;
        /// <summary>
        /// Set by the Servers setter when any server name equals the machine name;
        /// ShowLocalMachineAlways uses it to know whether a placeholder tile sits at index 0.
        /// </summary>
        private bool containsLocalServer;
        /// <summary>
        /// Starts true, so the placeholder appears unless a listed server matches this machine.
        /// </summary>
        private bool showLocalMachineAlways = true;

        private BitmapImage local_computer_icon;
        private BitmapImage local_computer_with_lanrotor_icon;
        private BitmapImage remote_computer_icon;
        private BitmapImage remote_computer_with_lanrotor_icon;
        private readonly string machineName;

        private RENVATRA.Data.SqlServer selectedServer;

        public SqlServersList()
        {
            this.InitializeComponent();

            // Server names are compared to this with string.Equals, which is ordinal and
            // case-sensitive, so "HOST" and "host" do not match.
            machineName = Environment.MachineName;
            // The four icons are read once from manifest resources in this control's own assembly,
            // and each is cast to BitmapImage.
            Assembly assemb = Assembly.GetAssembly(typeof(SqlServersList));
            local_computer_icon = (BitmapImage)RENVATRA.Imaging.ImageSerializationUtilities.LoadBitmap(assemb.GetManifestResourceStream("LANROTOR.Resources.local_computer.png"));
            local_computer_with_lanrotor_icon = (BitmapImage)RENVATRA.Imaging.ImageSerializationUtilities.LoadBitmap(assemb.GetManifestResourceStream("LANROTOR.Resources.local_computer_with_lanrotor.png"));
            remote_computer_icon = (BitmapImage)RENVATRA.Imaging.ImageSerializationUtilities.LoadBitmap(assemb.GetManifestResourceStream("LANROTOR.Resources.remote_computer.png"));
            remote_computer_with_lanrotor_icon = (BitmapImage)RENVATRA.Imaging.ImageSerializationUtilities.LoadBitmap(assemb.GetManifestResourceStream("LANROTOR.Resources.remote_computer_with_lanrotor.png"));
        }

        #region Events

        public event EventHandler ServerSelected;

        #endregion

        #region Public Properties

        public List<RENVATRA.Data.SqlServer> Servers
        {
            get { return servers; }
            set
            {
                this.servers = value;

                this.containsLocalServer = false;
                // Value must not be null: the field is replaced first, and iterating a null list
                // then throws.
                foreach (RENVATRA.Data.SqlServer server in servers)
                {
                    if (server.ServerName.Equals(machineName))
                    {
                        this.containsLocalServer = true;
                    }
                }

                // Every tile is rebuilt, so tiles from an earlier list are discarded.
                list.Items.Clear();
                // The placeholder is added before any server tile, which keeps it at index 0
                // whenever it is present.
                if (!this.containsLocalServer && showLocalMachineAlways)
                {
                    list.Items.Add(CreateMyComputerListViewItem());
                }
                foreach (RENVATRA.Data.SqlServer server in servers)
                {
                    list.Items.Add(CreateListViewItem(server));
                }
            }
        }

        public RENVATRA.Data.SqlServer SelectedServer
        {
            get { return selectedServer; }
            set
            {
                // Reference comparison: assigning the instance already held does nothing, so a
                // value fed back from list_SelectionChanged does not re-select the list.
                if (!object.ReferenceEquals(this.selectedServer, value))
                {
                    this.selectedServer = value;

                    ListViewItem selected = null;
                    foreach (ListViewItem item in list.Items)
                    {
                        // Tags are compared by reference. The placeholder tile has a null Tag, so
                        // setting a null server selects the placeholder when it is present.
                        if (item.Tag == value)
                        {
                            selected = item;
                            break;
                        }
                    }
                    // If no tile matches, selected is still null and the list selection is
                    // cleared.
                    list.SelectedItem = selected;
                }
            }
        }

        public string SelectedServerName
        {
            // Returns the same ToString text that the setter matches against, or an empty string
            // when nothing is selected.
            get { return (this.selectedServer == null ? "" : this.selectedServer.ToString()); }
            set
            {
                RENVATRA.Data.SqlServer selected = null;

                string name = "";
                // The loop never breaks, so if two servers give the same text the last one wins.
                // No match yields null, which clears the selection. Servers must have been
                // assigned first.
                foreach (RENVATRA.Data.SqlServer server in this.servers)
                {
                    name = server.ToString();
                    if (name.Equals(value))
                        selected = server;
                }

                this.SelectedServer = selected;
            }
        }

        public bool ShowLocalMachineAlways
        {
            get { return showLocalMachineAlways; }
            set
            {
                if (showLocalMachineAlways != value)
                {
                    showLocalMachineAlways = value;

                    // The placeholder exists only when no real local server is listed, so toggling
                    // the flag inserts or removes index 0. For example, two remote servers show
                    // three tiles; turning the flag off removes the first tile and leaves two.
                    if (!this.containsLocalServer)
                    {
                        if (showLocalMachineAlways)
                        {
                            list.Items.Insert(0, CreateMyComputerListViewItem());
                        }
                        else
                        {
                            // The count check keeps RemoveAt from throwing on an empty list.
                            if (list.Items.Count > 0)
                            {
                                list.Items.RemoveAt(0);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region ListViewItem Creation Logic

        private ListViewItem CreateMyComputerListViewItem()
        {
            // The placeholder uses the plain local icon, is never dimmed and gets no Tag. Its
            // instance label is fixed text, and its tooltip line says SQL Server is not installed.
            return CreateListViewItem(true, machineName, "SQLEXPRESS", local_computer_icon, false, "SQL Server is not installed on my computer.");
        }

        /// <summary>
        /// A Tag holding true picks the "with lanrotor" icon. Only remote servers can be disabled, which
        /// happens when CanLogin is false.
        /// </summary>
        private ListViewItem CreateListViewItem(RENVATRA.Data.SqlServer server)
        {
            // The local machine's tile is never dimmed and gets no extra tooltip line. Remote
            // tiles are dimmed when CanLogin is false and carry the authentication text in their
            // tooltip whether or not CanLogin is set.
            bool isMachine = server.ServerName.Equals(machineName);
            bool isDisabled = false;
            BitmapImage bmpi = null;
            string tooltip = "";

            if (isMachine)
            {
                // Only a Tag that is a boolean true picks the "with lanrotor" icon; any other Tag,
                // including null, gives the plain icon.
                if (server.Tag is bool && (bool)server.Tag)
                {
                    bmpi = local_computer_with_lanrotor_icon;
                }
                else
                {
                    bmpi = local_computer_icon;
                }

            }
            else
            {
                if (server.Tag is bool && (bool)server.Tag)
                {
                    bmpi = remote_computer_with_lanrotor_icon;
                }
                else
                {
                    bmpi = remote_computer_icon;
                }
                isDisabled = !server.CanLogin;
                tooltip = "Could not log on to " + server.ServerName + " using Windows Authentication.";
            }

            ListViewItem item = CreateListViewItem(isMachine, server.ServerName, server.InstanceName, bmpi, isDisabled, tooltip);
            item.Tag = server;
            return item;
        }

        /// <summary>
        /// Builds a tile 84 pixels wide with a 48 by 48 icon above a trimmed name, plus a tooltip
        /// panel. The machineName parameter hides the field, so inside this method it is the name
        /// passed in.
        /// </summary>
        private ListViewItem CreateListViewItem(bool isMyComputer, string machineName, string instanceName, BitmapImage bmpi, bool isDisabled, string tooltip)
        {
            ListViewItem item = new ListViewItem();

            StackPanel stack1 = new StackPanel();
            stack1.Width = 84;
            stack1.MinWidth = 84;
            stack1.MaxWidth = 84;
            stack1.Margin = new Thickness(2, 2, 2, 2);

            Image image = new Image();
            image.Width = 48;
            image.Height = 48;
            image.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            image.Source = bmpi;
            // Disabled tiles are only drawn at half opacity; the item itself is not disabled.
            image.Opacity = (isDisabled ? 0.5 : 1);

            stack1.Children.Add(image);

            TextBlock block1 = new TextBlock();
            block1.TextTrimming = TextTrimming.CharacterEllipsis;
            block1.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            if (isMyComputer)
            {
                block1.Text = "My Computer";
                block1.FontWeight = FontWeights.Bold;
            }
            else
            {
                block1.Text = machineName;
            }

            stack1.Children.Add(block1);
            item.Content = stack1;

            StackPanel stack2 = new StackPanel();
            block1 = new TextBlock();
            if (isMyComputer)
            {
                block1.Inlines.Add(new Bold(new Run("My Computer")));
                // Example: machine "HOST" with instance "SQLEXPRESS" gives a bold "My Computer"
                // followed by " (HOST\SQLEXPRESS)".
                block1.Inlines.Add(new Run(" (" + machineName + "\\" + instanceName + ")"));
            }
            else
            {
                block1.Inlines.Add(new Bold(new Run(machineName + "\\" + instanceName)));
            }
            // An empty tooltip string adds no second line.
            if (tooltip.Length > 0)
            {
                block1.Inlines.Add(new LineBreak());
                block1.Inlines.Add(new Run(tooltip));
            }
            stack2.Children.Add(block1);

            item.ToolTip = stack2;

            return item;
        }
        #endregion

        #region List View Event Handlers

        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListViewItem item = list.SelectedItem as ListViewItem;
            // Tiles without a server in Tag, such as the placeholder, give null. The event is
            // raised each time this handler runs, including when the selection is cleared.
            this.SelectedServer = (item == null ? null : item.Tag as RENVATRA.Data.SqlServer);
            OnServerSelected(EventArgs.Empty);
        }

        #endregion

        private void OnServerSelected(EventArgs e)
        {
            // With no subscribers, nothing is raised.
            if (ServerSelected != null)
            {
                ServerSelected(this, e);
            }
        }
    }
}
