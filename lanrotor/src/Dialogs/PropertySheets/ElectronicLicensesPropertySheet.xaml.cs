/*
 * Property sheet that edits the automatic-report preference and a list of music licenses held in
 * App.Preferences. DisplayProperties copies the preference values into the controls, and the user
 * then edits a working collection bound to the list. SaveProperties writes the checkbox state and
 * the collection back. Selecting a license fills two text boxes, and their changes write straight
 * into that license object. The report buttons hand off to the application instance.
 */
using RENVATRA;
using RENVATRA.Controls;
using LANROTOR;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LANROTOR.Dialogs.PropertySheets
{
    /// <summary>
    /// Interaction logic for ElectronicLicensesPropertySheet.xaml
    /// </summary>
    public partial class ElectronicLicensesPropertySheet : RENVATRA.Controls.FlashControlBase, RENVATRA.Controls.IPropertySheet
    {
        /// <summary>
        /// Working list bound to listLicenses; it stays empty and unbound until DisplayProperties
        /// replaces it.
        /// </summary>
        private SafeObservableCollection<MusicLicense> licenses = new SafeObservableCollection<MusicLicense>();
        /// <summary>
        /// License whose fields the two text boxes edit; when it is null, the boxes are disabled.
        /// </summary>
        private MusicLicense selectedLicense;

        public ElectronicLicensesPropertySheet()
        {
            InitializeComponent();
        }

        #region IPropertySheet Members

        public string Header 
        {
            get { return "Electronic Licenses"; }
        }

        public void DisplayProperties()
        {
            checkAutoReports.IsChecked = LANROTOR.App.Preferences.AutoReports;
            licenses = new SafeObservableCollection<MusicLicense>(LANROTOR.App.Preferences.MusicLicenses);
            listLicenses.ItemsSource = licenses;
        }

        public void RevertProperties()
        {
        }

        protected override void OnValidateControl(System.ComponentModel.CancelEventArgs e)
        {

            base.OnValidateControl(e);
        }

        public void SaveProperties()
        {
            // An indeterminate (null) checkbox state is saved as false.
            LANROTOR.App.Preferences.AutoReports = checkAutoReports.IsChecked.GetValueOrDefault() == true;
            LANROTOR.App.Preferences.MusicLicenses = licenses.ToArray();
        }

        bool RENVATRA.Controls.IPropertySheet.ValidateControl()
        {
            return base.ValidateControl();
        }
        #endregion

        private void btnSendReport_Click(object sender, RoutedEventArgs e)
        {
            LANROTOR.App.Instance.SendReport();
        }

        private void btnPrintReport_Click(object sender, RoutedEventArgs e)
        {
            LANROTOR.App.Instance.PrintReport();
        }

        private void btnNewLicense_Click(object sender, RoutedEventArgs e)
        {
            // A new blank license is appended but not selected, so the editors stay on the current
            // selection.
            licenses.Add(new MusicLicense());
        }

        private void btnDeleteLicense_Click(object sender, RoutedEventArgs e)
        {
            int index = listLicenses.SelectedIndex;
            // SelectedIndex is -1 when nothing is selected, so the click then does nothing; if the
            // removal clears the selection, the SelectionChanged handler disables the editors.
            if (index >= 0)
                licenses.RemoveAt(index);
        }

        private void textLicense_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (selectedLicense != null)
                selectedLicense.Name = textLicense.Text;
        }

        private void textLicenseNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (selectedLicense != null)
                selectedLicense.Number = textLicenseNumber.Text;
        }

        private void listLicenses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Assigned before the text boxes are filled, so their TextChanged handlers act on the
            // new license and write back its own values; when it is null they write nothing.
            selectedLicense = listLicenses.SelectedItem as MusicLicense;
            if (selectedLicense == null)
            {
                textLicense.Text = "";
                textLicenseNumber.Text = "";
                textLicense.IsEnabled = false;
                textLicenseNumber.IsEnabled = false;
                btnDeleteLicense.IsEnabled = false;
            }
            else
            {
                textLicense.Text = selectedLicense.Name;
                textLicenseNumber.Text = selectedLicense.Number;
                textLicense.IsEnabled = true;
                textLicenseNumber.IsEnabled = true;
                btnDeleteLicense.IsEnabled = true;
            }
        }
    }
}
