/*
 * Builds the About panel when it is constructed. It fills text blocks with the version, edition,
 * customer number and SQL Server version. It shows the status of two licenses and adds one grid
 * row per loaded module. Each license reads "Not installed", "Expires" with a date, or an
 * underlined "Expired". Each module row holds its lower-cased name and its stored state read as a
 * local date and time.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;

using RENVATRA;
using RENVATRA.Data;

#endregion

namespace LANROTOR.Controls
{
    public partial class About : UserControl
    {
        #region Constructors

        public About()
        {
            InitializeComponent();

            textVersion.Text = AppUtilities.AppVersionString;
            textEdition.Text = Globals.Preferences.Edition.ToString();
            textCustomerNumber.Text = Globals.Preferences.CustomerNumber;
            textSqlServer.Text = Globals.SystemModule.Connection.GetServerVersion();

            if (Globals.Preferences.OwnsLiturgyLicense)
            {
                DateTime expiration = Globals.Preferences.LiturgyLicenseExpiration;

                // The comparison is strict, so a license expiring today already shows as Expired.
                // For example, an expiration equal to DateTime.Today takes the else branch.
                if (expiration > DateTime.Today)
                    textSubscription.Text = "Expires " + expiration.ToString("MMM d, yyyy");
                else
                    {
                        textSubscription.Text = "Expired";
                        textSubscription.TextDecorations = TextDecorations.Underline;
                    }
            }
            else textSubscription.Text = "Not installed";

            if (Globals.Preferences.OwnsHymnLicense)
            {
                DateTime expiration = Globals.Preferences.HymnLicenseExpiration;

                if (expiration > DateTime.Today)
                    textHymnLicense.Text = "Expires " + expiration.ToString("MMM d, yyyy");
                else
                    {
                        textHymnLicense.Text = "Expired";
                        textHymnLicense.TextDecorations = TextDecorations.Underline;
                    }
            }
            else textHymnLicense.Text = "Not installed";


            // The two styles are fetched once and shared by every module row built below.
            Style
                style1 = (Style)Resources["Title"],
                style2 = (Style)Resources["Name"];

            TextBlock block;

            foreach (Data.IModule module in Globals.Modules)
            {
                // The row is added first, so Count - 1 is the index of the new row. The first
                // module lands in row 0 when the grid starts with no rows.
                gridData.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                block = new TextBlock();
                block.Text = module.Name.ToLower();
                block.Style = style1;
                block.SetValue(Grid.RowProperty, gridData.RowDefinitions.Count - 1);
                block.SetValue(Grid.ColumnProperty, 0);
                gridData.Children.Add(block);

                block = new TextBlock();
                // The module's State goes through DataUtilities.ReadState, is converted to local
                // time and is formatted as, e.g., "Mar 5, 2021 3:07 PM".
                block.Text = DataUtilities.ReadState(module.State).ToLocalTime().ToString("MMM d, yyyy h:mm tt");
                block.Style = style2;
                block.SetValue(Grid.RowProperty, gridData.RowDefinitions.Count - 1);
                block.SetValue(Grid.ColumnProperty, 1);
                gridData.Children.Add(block);
            }
        }

        #endregion
    }
}
