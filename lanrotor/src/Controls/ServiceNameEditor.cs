/*
 * Edits a service's name, feast or occasion, and service times in a popup, and writes them back to
 * the service only on Accept. Initialize must be called with a service before display: it sets the
 * mode, rebuilds the Occasions submenu and fills the holiday combo and time checklist from the
 * service. Choosing a holiday in the combo overwrites the typed name and the color swatch, except
 * while Initialize is filling the controls. In Create mode cancelling deletes the service, and
 * each action button validates, accepts and then hands off to the application.
 */
using RENVATRA;
using RENVATRA.Controls;
using LANROTOR.Data;
using LANROTOR.Dialogs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LANROTOR.Controls {
    public partial class ServiceNameEditor : PopupFrame {
        private Service service;
        private ServiceNameEditorMode _mode;
        private MenuItem miOccasions;
        private MenuItem miNone;
        private Separator miSeparator;
        private MenuItem miSelect;
        /// <summary>
        /// True only while Initialize fills the controls, so selection changes caused by the fill
        /// do not replace the service's stored name with a holiday name.
        /// </summary>
        private bool duringInit;
        /// <summary>
        /// Set by ApplyMode from the mode, and forced to true by the delete button.
        /// </summary>
        private bool deleteServiceOnReject;

        public ServiceNameEditor() {
            InitializeComponent();
            this.miSelect    = new MenuItem() { Header = "(Select a feast, festival, or occasion.)" };
            this.miSeparator = new Separator();
            this.miOccasions = new MenuItem() { Header = "Occasions" };
            // Built from the empty holiday, so it carries a HolidayInstance tag like the other
            // holiday items, and choosing it gives the service the empty holiday.
            this.miNone      = this.MenuItemFromHolidayInstance(Holiday.Empty.GetInstance(null));

            Loaded += ServiceNameEditor_Loaded;
        }
        public void Initialize(Service service, ServiceNameEditorMode mode) {
            if (service == null) {
                throw new System.ArgumentNullException("service");
            }
            this.service = service;
            this.mode    = mode;

            // Cleared first because Initialize may run again on the same editor; each call
            // rebuilds the submenu from the open lectionary's occasions.
            this.miOccasions.Items.Clear();
            MenuItem item;
            HolidayInstance[] holidaysArray = App.Instance.OpenLocation.Lectionary.Holidays.GetOccasions();
            for (int i = 0; i < holidaysArray.Length; i++) {
                item = this.MenuItemFromHolidayInstance(holidaysArray[i]);
                this.miOccasions.Items.Add(item);
            }

            duringInit = true;
            if (this.service == null) {
                this.textServiceName.SetText("");
                this.textDate.Text = "";
                this.rectImage.Fill = Brushes.Transparent;
            }
            else {
                this.textServiceName.SetText(this.service.Name);
                this.textDate.Text = this.service.Date.ToString("dddd, MMMM dd");
                LiturgicalColor color = this.service.HolidayInstance.Color;
                // A holiday with no liturgical color shows a transparent swatch instead of reading
                // a brush from null.
                this.rectImage.Fill = (color == null) ? (Brush)Brushes.Transparent : color.Brush;
                this.RelistHolidays();
                this.RelistTimes();
            }
            this.duringInit = false;
        }
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // The mode may be set before the template is applied, and ApplyMode does nothing until
            // btnTwo exists, so it runs again here to set the title and the cancel behavior.
            this.ApplyMode();
        }
        private void ServiceNameEditor_Loaded(object sender, RoutedEventArgs e) {
            this.textServiceName.Focus();
            this.textServiceName.SelectAll();
        }

        /// <summary>
        /// Fills the combo in a fixed order: the placeholder, the service's current holiday, the
        /// holidays from GetHolidaysInRange(6), the empty holiday, a separator and the Occasions
        /// submenu. The current holiday's item is selected, unless an Occasions entry equals it;
        /// then that submenu entry is selected instead, and among several equal entries the last
        /// one wins.
        /// </summary>
        private void RelistHolidays() {
            MenuItem selectedItem;
            HolidayInstance holidayInstance = HolidayInstance.Empty;
            if (this.service != null) {
                // Clearing first keeps the shared placeholder, empty, separator and Occasions
                // items from being added a second time on a repeated Initialize.
                this.comboServiceHoliday.Items.Clear();
            }
            this.comboServiceHoliday.Items.Add(this.miSelect);
            selectedItem = this.miSelect;
            MenuItem item;
            if (this.service != null) {
                selectedItem = this.MenuItemFromHolidayInstance(this.service.HolidayInstance);
                this.comboServiceHoliday.Items.Add(selectedItem);
                holidayInstance = this.service.HolidayInstance;
                HolidayInstanceCollection holidaysInRange = this.service.GetHolidaysInRange(6);
                for (int i = 0; i < holidaysInRange.Count; i++) {
                    item = this.MenuItemFromHolidayInstance(holidaysInRange[i]);
                    this.comboServiceHoliday.Items.Add(item);
                }
            }
            this.comboServiceHoliday.Items.Add(this.miNone);
            this.comboServiceHoliday.Items.Add(this.miSeparator);
            this.comboServiceHoliday.Items.Add(this.miOccasions);
            for (int j = 0; j < this.miOccasions.Items.Count; j++) {
                item = this.miOccasions.Items[j] as MenuItem;
                if (((item != null) && ((item.Tag is HolidayInstance))) && holidayInstance.Equals((HolidayInstance)item.Tag)) {
                    selectedItem = item;
                }
            }
            this.comboServiceHoliday.SelectedItem = selectedItem;
        }
        private MenuItem MenuItemFromHolidayInstance(HolidayInstance holiday) {
            return new MenuItem() {
                Tag    = holiday,
                Header = holiday.ToString()
            };
        }
        private ServiceNameEditorMode mode {
            get {
                return this._mode;
            }
            set {
                // ApplyMode runs only on a real change; the first mode is also covered by
                // OnApplyTemplate.
                if (this._mode != value) {
                    this._mode = value;
                    this.ApplyMode();
                }
            }
        }
        private void ApplyMode() {
            if (this.btnTwo != null) {
                // Any mode other than Edit counts as creating, and cancelling then deletes the
                // service.
                if (this.mode == ServiceNameEditorMode.Edit) {
                    this.deleteServiceOnReject = false;
                    this.textTitle.Text = "Edit Service";
                } else {
                    this.deleteServiceOnReject = true;
                    this.textTitle.Text = "Create Service";
                }
            }
        }

        private void comboServiceHoliday_ItemSelected(object sender, RoutedEventArgs e) {
            if (!this.duringInit) {
                MenuItem selectedItem = this.comboServiceHoliday.SelectedItem;
                // Items without a holiday tag, such as the placeholder or the Occasions parent,
                // fall back to the empty holiday, so the name box takes the empty holiday's name.
                HolidayInstance instance = ((selectedItem != null) && (selectedItem.Tag is HolidayInstance)) ? ((HolidayInstance)selectedItem.Tag) : HolidayInstance.Empty;
                this.textServiceName.Text = instance.Name;
                LiturgicalColor color = instance.Color;
                this.rectImage.Fill = (color == null) ? (Brush)Brushes.Transparent : color.Brush;
            }
        }
        private void btnOtherServiceTime_Click(object sender, RoutedEventArgs e) {
            using (ServiceTimeDialog dlg = new ServiceTimeDialog()) {
                // A time from the dialog is added checked, and only on OK; it reaches the service
                // only when Accept runs.
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    this.AddTime(dlg.Value, true);
                }
            }
        }

        private void RelistTimes() {
            this.listTimes.Items.Clear();

            bool isChecked;
            string[] potentialTimes = this.service.PotentialTimes;
            string[] serviceTimes   = this.service.ServiceTimes;
            // Each potential time becomes one checkbox, checked when the same string occurs in
            // ServiceTimes; a service time missing from PotentialTimes gets no box. Example:
            // potential {"8:00", "10:30"} and service {"10:30"} give two boxes, with only the
            // second checked.
            for (int i = 0; i < potentialTimes.Length; i++) {
                isChecked = false;
                for (int j = 0; j < serviceTimes.Length; j++) {
                    if (potentialTimes[i].Equals(serviceTimes[j])) {
                        isChecked = true;
                    }
                }
                this.AddTime(potentialTimes[i], isChecked);
            }
        }
        private void AddTime(string time, bool isChecked) {
            CheckBox item = new CheckBox();
            item.Content   = time;
            item.IsChecked = isChecked;
            this.listTimes.Items.Add(item);
        }
        /// <summary>
        /// Returns the text of every checkbox in list order, checked or not, so PotentialTimes
        /// keeps the full list, including times added through the dialog; an item that is not a
        /// CheckBox leaves a null slot.
        /// </summary>
        private string[] GetUncheckedTimes() {
            int length = this.listTimes.Items.Count;
            string[] uncheckedTimes = new string[length];
            for (int i = 0; i < length; i++) {
                CheckBox item = this.listTimes.Items[i] as CheckBox;
                if (item != null) {
                    uncheckedTimes[i] = item.Content.ToString();
                }
            }
            return uncheckedTimes;
        }
        private string[] GetCheckedTimes() {
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            for (int i = 0; i < this.listTimes.Items.Count; i++) {
                CheckBox item = this.listTimes.Items[i] as CheckBox;
                // An indeterminate (null) state counts as unchecked.
                if (((item != null) && (item.IsChecked != null)) && item.IsChecked.GetValueOrDefault()) {
                    list.Add(item.Content.ToString());
                }
            }
            string[] checkedTimes = new string[list.Count];
            for (int j = 0; j < list.Count; j++) {
                checkedTimes[j] = list[j];
            }
            return checkedTimes;
        }

        protected override void OnValidateControl(System.ComponentModel.CancelEventArgs e) {
            base.OnValidateControl(e);
            // Only the placeholder fails validation; the empty holiday and any occasion pass.
            if (this.comboServiceHoliday.SelectedItem == this.miSelect) {
                base.Flash = "Choose a holiday or occasion for your service.";
                base.FlashControl(this.comboServiceHoliday);
                e.Cancel = true;
            }
        }
        protected override void Accept() {
            MenuItem selectedItem = this.comboServiceHoliday.SelectedItem;
            // Uses the same fallback to the empty holiday as the selection handler.
            HolidayInstance instance = ((selectedItem != null) && (selectedItem.Tag is HolidayInstance)) ? ((HolidayInstance)selectedItem.Tag) : HolidayInstance.Empty;
            this.service.HolidayInstance = instance;
            // The name is whatever the text box holds, which a later holiday choice may have
            // replaced with that holiday's name.
            this.service.Name            = this.textServiceName.Text;
            this.service.PotentialTimes  = this.GetUncheckedTimes();
            this.service.ServiceTimes    = this.GetCheckedTimes();
            base.Accept();
        }
        protected override void Reject() {
            base.Reject();
            if (this.deleteServiceOnReject) {
                this.DeleteOpenService();
            }
        }
        private void DeleteOpenService() {
            if (this.service != null) {
                // In Edit mode the user is warned first, and declining keeps the service; in
                // Create mode it is deleted without asking.
                if ((this.mode == ServiceNameEditorMode.Edit) && !App.WarnBeforeDeletingService()) {
                    return;
                }
                this.service.Delete();
            }
        }

        private void btnEditService_Click(object sender, RoutedEventArgs e) {
            // The service is updated only when validation passes, and before the application opens
            // it for editing.
            if (base.ValidateControl()) {
                this.Accept();
                App.Instance.EditOpenService();
            }
        }
        private void btnCreateBulletin_Click(object sender, RoutedEventArgs e) {
            if (base.ValidateControl()) {
                this.Accept();
                App.Instance.PrepareBulletin();
            }
        }
        private void btnCreatePresentation_Click(object sender, RoutedEventArgs e) {
            if (base.ValidateControl()) {
                this.Accept();
                App.Instance.PreparePresentation();
            }
        }
        private void btnDeleteService_Click(object sender, RoutedEventArgs e) {
            // Forces deletion even in Edit mode, where DeleteOpenService still asks for
            // confirmation.
            this.deleteServiceOnReject = true;
            this.Reject();
        }
    }
}
