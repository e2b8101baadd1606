/*
 * Property sheet for entering a customer number and license numbers with unlock codes for phone
 * activation. DisplayProperties fills the text boxes from App.Preferences and marks the sheet as
 * initialized. OnValidateControl checks the fields one at a time and stops at the first bad one.
 * SaveProperties writes the fields back only after DisplayProperties has run, and turns any
 * exception raised while setting preferences into a message box and a log entry.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RENVATRA;
using static RENVATRA.AppUtilities;
using RENVATRA.Controls;
using LANROTOR.UnlockWebServices;

namespace LANROTOR.Dialogs.PropertySheets
{
    /// <summary>
    /// Interaction logic for PhoneActivationPropertySheet.xaml
    /// </summary>
    public partial class PhoneActivationPropertySheet : FlashControlBase, IPropertySheet
    {
        /// <summary>
        /// Set only by DisplayProperties; until then SaveProperties returns at once, so a sheet
        /// that was never filled cannot overwrite stored preferences with empty boxes.
        /// </summary>
        private bool wasInitialized;

        #region Constructor
        public PhoneActivationPropertySheet()
        {
            InitializeComponent();
        }
        #endregion

        #region IPropertySheet Members
        public string Header
        {
            get
            {
                return "Activate by Phone";
            }
        }

        public void DisplayProperties()
        {
            this.ClearFlash();
            Preferences p = App.Preferences;
            this.textCustomerNumber.SetText(p.CustomerNumber);
            this.textLiturgyLicenseNumber.SetText(p.LiturgyLicenseNumber);
            this.textLiturgyLicenseUnlockCode.SetText(p.LiturgyLicenseKey);
            this.checkHaveHymnLicense.IsChecked = p.OwnsHymnLicense;
            this.textHymnLicenseNumber.SetText(p.HymnLicenseNumber);
            this.textHymnLicenseUnlockCode.SetText(p.HymnLicenseKey);

            wasInitialized = true;
        }

        /// <summary>
        /// The wizard reverts the preferences themselves on Cancel, so the sheet has nothing to undo.
        /// </summary>
        public void RevertProperties()
        {
        }

        public void SaveProperties()
        {
            if (!wasInitialized) return;

            Preferences p = App.Preferences;

            try
            {
                p.CustomerNumber = this.textCustomerNumber.Text;
                // The edition is always set to Congregation, whether or not the hymn license box
                // is checked.
                p.Edition = LANROTOREdition2.Congregation;
                p.LiturgyLicenseNumber = this.textLiturgyLicenseNumber.Text;
                p.LiturgyLicenseKey = this.textLiturgyLicenseUnlockCode.Text;
                // With the box unchecked, only HymnLicenseNumber is cleared; HymnLicenseKey keeps
                // whatever value it had before.
                if (this.checkHaveHymnLicense.IsChecked == true)
                {
                    p.HymnLicenseNumber = this.textHymnLicenseNumber.Text;
                    p.HymnLicenseKey = this.textHymnLicenseUnlockCode.Text;
                }
                else
                {
                    p.HymnLicenseNumber = "";
                }
            }
            catch (Exception x)
            {
                // Assignments made before the failing setter stay applied, and the method returns
                // normally, so the caller sees no failure.
                MessageBox.Show(
                    "Invalid key.",
                    "Lutheran Service Builder",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);

                AppLog.WriteLine("PageActivatePhone.Save: " + x.Message);
                // Only the lengths of the unlock codes are logged, never their text.
                AppLog.WriteLine("Liturgy License Code length: " + this.textLiturgyLicenseUnlockCode.Text.Length);
                AppLog.WriteLine("Hymn License Code length: " + this.textHymnLicenseUnlockCode.Text.Length);
            }
        }

        /// <summary>
        /// Fields are checked in order: customer number, Liturgy number and key, then the Hymn
        /// number and key only when the box is checked. The first failure sets Flash, flashes that
        /// box, cancels and returns before base.OnValidateControl runs.
        /// </summary>
        protected override void OnValidateControl(CancelEventArgs e)
        {
            if (!StringUtilities.IsCustomerNumberValid(this.textCustomerNumber.Text))
            {
                this.Flash = "Your customer number should be 8 digits long and all numbers.";
                this.FlashControl(this.textCustomerNumber);
                e.Cancel = true;
                return;
            }

            if (!Globals.IsLicenseNumberValid(this.textLiturgyLicenseNumber.Text))
            {
                this.Flash = "Your Liturgy License number should be 9 digits long and all numbers.";
                this.FlashControl(this.textLiturgyLicenseNumber);
                e.Cancel = true;
                return;
            }
            if (!Globals.IsKeyValid(this.textLiturgyLicenseUnlockCode.Text))
            {
                this.Flash = "Please enter the unlock key for the Liturgy License.";
                this.FlashControl(this.textLiturgyLicenseUnlockCode);
                e.Cancel = true;
                return;
            }

            if (this.checkHaveHymnLicense.IsChecked == true)
            {
                if (!Globals.IsLicenseNumberValid(this.textHymnLicenseNumber.Text))
                {
                    this.Flash = "Your Hymn License number should be 9 digits long and all numbers.";
                    this.FlashControl(this.textHymnLicenseNumber);
                    e.Cancel = true;
                    return;
                }
                if (!Globals.IsKeyValid(this.textHymnLicenseUnlockCode.Text))
                {
                    this.Flash = "Please enter the unlock key for the Hymn License.";
                    this.FlashControl(this.textHymnLicenseUnlockCode);
                    e.Cancel = true;
                    return;
                }
            }

            base.OnValidateControl(e);
        }

        /// <summary>
        /// Explicit implementation that sends IPropertySheet validation to the inherited
        /// FlashControlBase.ValidateControl.
        /// </summary>
        bool IPropertySheet.ValidateControl()
        {
            return base.ValidateControl();
        }
        #endregion
    }
}
