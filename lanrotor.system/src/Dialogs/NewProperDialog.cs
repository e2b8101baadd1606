/*
 * Dialog that collects the name, type, Bible reference and year for a new proper. The constructor
 * offers one year entry per year, or hides the year choice when there are none. Picking a name
 * presets the type, and the type's index decides whether the reference field is shown. On accept,
 * validation requires a name and, while the reference is visible, a reference that parses as a
 * valid pericope. The public properties read straight from the controls.
 */
using System.Windows;
using System.Windows.Controls;
using static RENVATRA.AppUtilities;
using RENVATRA.Data;
using LANROTOR;
using LANROTOR.Data;
using LANROTOR.Data.Packages;
using LANROTOR.Tasks;
using RENVATRA;
using System.Windows.Threading;
using LANROTOR.Dialogs;
using RENVATRA.Dialogs;
using RENVATRA.ApplicationServices;

namespace LANROTOR.Dialogs
{
    public partial class NewProperDialog : DialogBase
    {
        public NewProperDialog(int years)
        {
            InitializeComponent();

            // With zero years there is nothing to choose, so both the year label and its combo are
            // collapsed.
            if (years == 0)
            {
                labelYear.Visibility = Visibility.Collapsed;
                comboYear.Visibility = Visibility.Collapsed;
            }
            else
            {
                // For example, years = 3 gives "Year 1", "Year 2", "Year 3". The index is
                // zero-based, so choosing "Year 1" makes ProperYear 0.
                var items = new string[years];

                for (int i = 0; i < years; i++)
                {
                    items[i] = "Year " + (i + 1).ToString();
                }

                comboYear.ItemsSource = items;
            }
        }

        public string ProperName
        {
            get
            {
                return this.comboName.Text;
            }
        }

        public string ProperReference
        {
            get
            {
                return this.textReference.Text;
            }
        }

        public ProperType ProperType
        {
            get
            {
                // The selected index is cast straight to the enum, so the order of comboType's
                // items must match the ProperType values.
                return (ProperType)this.comboType.SelectedIndex;
            }
        }

        public int ProperYear
        {
            get
            {
                return this.comboYear.SelectedIndex;
            }

            set
            {
                this.comboYear.SelectedIndex = value;
            }
        }
        
        #region Validation

        private void comboName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = comboName.SelectedItem as ComboBoxItem;
            // Content that is missing or not a string becomes "" or null, and both fall to the
            // default case.
            string content = item == null ? "" : item.Content as string;

            // "Psalm" selects type index 2 and the readings select index 1. Anything else selects
            // 0, which hides the reference field.
            switch (content)
            {
                case "Psalm":
                    comboType.SelectedIndex = 2;
                    break;
                case "Old Testament":
                case "Epistle":
                case "Gospel":
                    comboType.SelectedIndex = 1;
                    break;
                default:
                    comboType.SelectedIndex = 0;
                    break;
            }
        }

        protected override void OnAccept()
        {
            base.OnAccept();
        }

        protected override void OnValidateDialog(ValidateDialogEventArgs e)
        {
            base.OnValidateDialog(e);

            // Only an accepting result is checked; a cancelled dialog closes without validation.
            if (e.DialogResult != true)
            {
                return;
            }

            // Text is tested rather than SelectedItem, so a typed name passes as well as a picked
            // one.
            if (this.comboName.Text.Length == 0)
            {
                this.Flash = "You have not selected the type of proper you would like to add";
                this.comboName.Focus();
                this.comboName.IsDropDownOpen = true;
                e.Cancel = true;
                return;
            }

            // The reference is checked only while visible, which happens only when comboType's
            // index is above 0.
            if (this.textReference.Visibility == Visibility.Visible)
            {
                // Validate the reference
                if (!Pericope.Parse(this.textReference.Text).IsValid)
                {
                    this.Flash = "Please enter a valid Bible verse";
                    this.textReference.Focus();
                    this.FlashControl(this.textReference);
                    e.Cancel = true;
                }
            }
        }

        #endregion

        private void comboType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early while the reference controls are still null, such as when the event
            // fires before they are assigned.
            if (this.labelReference == null || this.textReference == null) return;

            
            if (comboType.SelectedIndex <= 0)
            {
                this.labelReference.Visibility = Visibility.Collapsed;
                this.textReference.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.labelReference.Visibility = Visibility.Visible;
                this.textReference.Visibility = Visibility.Visible;
            }
        }
    }
}
