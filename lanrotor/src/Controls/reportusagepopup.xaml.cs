/*
 * Shows a popup for sending or printing a usage report and for choosing automatic reports. The
 * checkbox starts from App.Preferences.AutoReports and is written back only in Accept. Each button
 * calls Accept only when its report call returns true, so a false result leaves the preference
 * unsaved.
 */
using System.Windows;
using System.Windows.Controls;

using RENVATRA.Controls;

namespace LANROTOR.Controls
{
    /// <summary>
    /// Interaction logic for ReportUsagePopup.xaml
    /// </summary>
    public partial class ReportUsagePopup : PopupFrame
    {
        public ReportUsagePopup()
        {
            InitializeComponent();
            this.checkAutoReports.IsChecked = App.Preferences.AutoReports;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            btnOne.Visibility = Visibility.Collapsed;
            btnSendReport.IsDefault = true;
        }

        protected override void Accept()
        {
            base.Accept();

            App.Preferences.AutoReports = checkAutoReports.IsChecked.Value;
        }

        private void btnSendReport_Click(object sender, RoutedEventArgs e)
        {
            if (App.Instance.SendReport())
            {
                Accept();
            }
        }

        private void btnPrintReport_Click(object sender, RoutedEventArgs e)
        {
            if (App.Instance.PrintReport())
            {
                Accept();
            }
        }
    }
}
