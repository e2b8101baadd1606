/*
 * A wizard page that asks how the product should be activated, or renewed, and collects a customer
 * number when the chosen method needs one. The ActivationOption property reads and writes the
 * choice as four radio buttons, and the constructor preselects one from the edition stored in
 * App.Preferences. ActivationRadioChecked shows the customer-number group only for the Internet or
 * phone choices. That group's visibility then decides whether OnValidateControl checks the number
 * and whether SaveProperties writes it back. Setting RenewOnly swaps in the renewal text and hides
 * the Later and don't-activate choices.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.IO;
using LANROTOR.Dialogs.PropertySheets;
using Microsoft.Win32;

namespace LANROTOR.Dialogs.PropertySheets
{
    public partial class ActivationOptionsPropertySheet : FlashControlBase, IPropertySheet
    {
        //
        // VARIABLES
        //
        private const string ACTIVATION_INSTRUCTIONS = "If you purchased the Congregational Edition, you will need to activate " +
            "Lutheran Service Builder.  You can activate The Builder one of two ways: the Builder can activate itself using your " +
            "internet connection or you can call RENVATRA's Customer Support.  If you purchased the Home Edition, you do not need to " +
            "activate it.";
        private const string RENEWAL_INSTRUCTIONS = "This wizard will help you to renew your annual subscription(s) to the " +
            "RENVATRA Liturgy License and (if you own it) LANROTOR Hymn License .NET. There are two ways you can renew these subscriptions: " +
            "the Builder can do so automatically using your internet connection or you can call RENVATRA's Customer Support.";

        //
        // CONSTRUCTOR
        //
        public ActivationOptionsPropertySheet()
        {
            InitializeComponent();

            this.textInstructions.Text = ACTIVATION_INSTRUCTIONS;
            // For the Congregation edition, Unknown clears all four buttons so the user must pick
            // one. Any other edition starts with the don't-activate button checked.
            this.ActivationOption = (App.Preferences.Edition == UnlockWebServices.LANROTOREdition2.Congregation)
                ? ActivationOption.Unknown : ActivationOption.Unneccessary;
        }

        //
        // PROPERTIES
        //
        public ActivationOption ActivationOption
        {
            get
            {
                // The buttons are checked in a fixed order and the first checked one wins. If none
                // is checked, the result is Unknown.
                if (radioActivateInternet.IsChecked == true)
                    return ActivationOption.Internet;
                else if (radioActivatePhone.IsChecked == true)
                    return ActivationOption.Phone;
                else if (radioActivateLater.IsChecked == true)
                    return ActivationOption.Later;
                else if (radioDontActivate.IsChecked == true)
                    return ActivationOption.Unneccessary;
                else return ActivationOption.Unknown;
            }
            set
            {
                switch (value)
                {
                    case ActivationOption.Internet:
                        radioActivateInternet.IsChecked = true;
                        break;
                    case ActivationOption.Phone:
                        radioActivatePhone.IsChecked = true;
                        break;
                    case ActivationOption.Later:
                        radioActivateLater.IsChecked = true;
                        break;
                    case ActivationOption.Unneccessary:
                        radioDontActivate.IsChecked = true;
                        break;
                    // Unknown, or any value not listed, unchecks every button, so the getter
                    // reports Unknown afterwards.
                    default:
                        radioActivateInternet.IsChecked = false;
                        radioActivatePhone.IsChecked = false;
                        radioActivateLater.IsChecked = false;
                        radioDontActivate.IsChecked = false;
                        break;
                }
            }
        }
        public string Header { get { return "Activate Lutheran Service Builder"; } }
        
        bool renewOnly;
        public bool RenewOnly
        {
            get { return renewOnly; }
            // Each assignment rewrites the instructions and visibility, so setting false restores
            // the activation layout after an earlier true. In renew mode only the Internet and
            // phone choices stay visible.
            set
            {
                renewOnly = value;
                if (value == true)
                {
                    textInstructions.Text = RENEWAL_INSTRUCTIONS;
                    radioActivateLater.Visibility = Visibility.Collapsed;
                    radioDontActivate.Visibility = Visibility.Collapsed;
                }
                else
                {
                    textInstructions.Text = ACTIVATION_INSTRUCTIONS;
                    radioActivateLater.Visibility = Visibility.Visible;
                    radioDontActivate.Visibility = Visibility.Visible;
                }
            }
        }

        public void DisplayProperties()
        {
            // Only fills the text box; the number reaches preferences again only through
            // SaveProperties.
            this.textCustomerNumber.SetText(App.Preferences.CustomerNumber);
        }

        /// <summary>
        /// The wizard reverts the preferences themselves on Cancel, so the sheet has nothing to undo.
        /// </summary>
        public void RevertProperties()
        {
        }

        public void SaveProperties()
        {
            // The number is stored only while the group is visible, that is, when Internet or
            // phone is chosen. For example, with Later checked the preference is left unchanged.
            if (groupCustomerNumber.Visibility == Visibility.Visible)
                App.Preferences.CustomerNumber = this.textCustomerNumber.Text;
        }

        protected override void OnValidateControl(System.ComponentModel.CancelEventArgs e)
        {
            // The check is skipped while the group is collapsed, so an empty or malformed number
            // never blocks the choices that don't use it.
            if (
                (groupCustomerNumber.Visibility == Visibility.Visible) &&
                (!StringUtilities.IsCustomerNumberValid(this.textCustomerNumber.Text))
                )
            {
                base.Flash = "Your customer number should be 8 digits long and all numbers.";
                base.FlashControl(this.textCustomerNumber);
                // Cancelling stops the wizard from leaving this page; the flash message points the
                // user at the text box.
                e.Cancel = true;
            }
            else
            {
                base.OnValidateControl(e);
            }
        }

        private void ActivationRadioChecked(object sender, RoutedEventArgs e)
        {
            // Checked events can be raised while the XAML is still being loaded. This guard skips
            // them until the control reports itself initialized.
            if (!this.IsInitialized) return;

            // Each of the four buttons routes here, so the group follows whichever one is
            // currently checked.
            if ((radioActivateInternet.IsChecked == true) || (radioActivatePhone.IsChecked == true))
                groupCustomerNumber.Visibility = Visibility.Visible;
            else
                groupCustomerNumber.Visibility = Visibility.Collapsed;
        }
    }
}
