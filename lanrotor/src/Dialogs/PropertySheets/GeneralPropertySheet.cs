/*
 * Shows the stored general preferences in the sheet's controls and writes the controls back to the
 * preferences on save. Validation adds no checks of its own and is given to the property-sheet
 * host through the explicit IPropertySheet.ValidateControl.
 */
using System;
using RENVATRA;
using RENVATRA.Controls;
using System.Windows.Controls;

namespace LANROTOR.Dialogs.PropertySheets {
    public partial class GeneralPropertySheet : FlashControlBase, IPropertySheet {
        // The statistics combo's items, in order; a stored range not among them selects none.
        private static readonly StatisticsRange[] StatisticsRanges = { StatisticsRange.OneYear, StatisticsRange.TwoYears, StatisticsRange.Forever };
        public GeneralPropertySheet() {
            InitializeComponent();
        }

        public string Header {
            get {
                return "General";
            }
        }
        public void DisplayProperties() {
            Preferences preferences = App.Preferences;
            this.checkAutoDial.IsChecked = preferences.AutoDialModem;
            this.checkAutoUpdate.IsChecked = preferences.AutoUpdates;
            // IndexOf returns -1 for a range not in the list, which leaves the combo with no
            // selection.
            this.comboStatistics.SelectedIndex = Array.IndexOf(StatisticsRanges, preferences.StatisticsRange);
            // Any startup page other than "Calendar" or "Search", null included, shows the first
            // entry.
            switch (preferences.StartupPage) {
                case "Calendar":
                    this.comboStartup.SelectedIndex = 1;
                    break;

                case "Search":
                    this.comboStartup.SelectedIndex = 2;
                    break;

                default:
                    this.comboStartup.SelectedIndex = 0;
                    break;
            }
            this.checkBetaUpdates.IsChecked = preferences.GimmeBetas;
            if (preferences.AutoRemoveElements) {
                this.radioAutoRemoveElements.IsChecked = true;
            } else {
                this.radioPromptToRemoveElements.IsChecked = true;
            }
        }
        public void RevertProperties() {
            // Discards the edits by showing the stored preferences again.
            DisplayProperties();
        }
        public void SaveProperties() {
            Preferences preferences = App.Preferences;
            // Comparing with true turns an indeterminate (null) check state into false.
            preferences.AutoDialModem   = this.checkAutoDial.IsChecked == true;
            preferences.AutoUpdates     = this.checkAutoUpdate.IsChecked == true;
            // With no selection the stored range is kept, rather than indexing the array with -1.
            if (this.comboStatistics.SelectedIndex >= 0)
                preferences.StatisticsRange = StatisticsRanges[this.comboStatistics.SelectedIndex];
            // The shown text of the selected item is stored, so DisplayProperties selects this
            // page again only if that text is "Calendar" or "Search"; any other text maps back to
            // the first entry.
            preferences.StartupPage     = (string)this.comboStartup.SelectionBoxItem;
            preferences.GimmeBetas      = this.checkBetaUpdates.IsChecked == true;
            preferences.AutoRemoveElements = this.radioAutoRemoveElements.IsChecked == true;
        }

        protected override void OnValidateControl(System.ComponentModel.CancelEventArgs e) {
            base.OnValidateControl(e);
        }

        #region IPropertySheet Members

        bool IPropertySheet.ValidateControl() {
            return base.ValidateControl();
        }

        #endregion
    }
}
