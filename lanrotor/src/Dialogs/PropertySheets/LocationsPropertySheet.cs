/*
 * Edits the user's Locations recordset in place: a list on the left, and on the right the name,
 * lectionary and attendance of the location held in shownLocation. Typed values reach that
 * location only through StoreLocation. It runs before the selection moves, before an add, on
 * validation and on save, so switching between locations keeps what was typed. The duringDisplay
 * flag stops the control changes made by ShowLocation and by removal from storing fields into the
 * wrong location.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls;
using LANROTOR.Data;

namespace LANROTOR.Dialogs.PropertySheets
{
	/// <summary>
	/// Page of the setup wizard and of the preferences that lists the user's locations and edits
	/// the one selected: its name, its lectionary and its attendance bracket. It passes validation
	/// only when every location has all three, which is what App.RequiresSetup asks.
	/// </summary>
	public class LocationsPropertySheet : FlashControlBase, IPropertySheet
	{
		/// <summary>
		/// Average weekly attendance; the index is the stored bracket, so 0 stays "not chosen".
		/// </summary>
		private static readonly string[] AttendanceBrackets = new string[] {
			"(Choose the average weekly attendance.)", "Fewer than 100", "100 to 199", "200 to 499", "500 to 999", "1000 or more"
		};

		private readonly ListBox listLocations;
		private readonly TextBox textName;
		private readonly ComboBox comboLectionary;
		private readonly ComboBox comboAttendance;
		private readonly Button btnAdd;
		private readonly Button btnRemove;
		/// <summary>
		/// The location the fields show and the one StoreLocation writes to; null when nothing is
		/// selected, which also disables the fields.
		/// </summary>
		private Location shownLocation;
		/// <summary>
		/// True while ShowLocation or btnRemove_Click change the controls, so StoreLocation and the
		/// selection handler ignore the events those changes raise.
		/// </summary>
		private bool duringDisplay;

		public LocationsPropertySheet()
		{
			DockPanel dock = new DockPanel() { Margin = new Thickness(8) };

			StackPanel left = new StackPanel() { Width = 200, Margin = new Thickness(0, 0, 8, 0) };
			DockPanel.SetDock(left, Dock.Left);
			// Shows each location's Name; StoreLocation calls Items.Refresh so a renamed
			// location's entry is redrawn.
			this.listLocations = new ListBox() { Height = 240, DisplayMemberPath = "Name" };
			this.listLocations.SelectionChanged += listLocations_SelectionChanged;
			left.Children.Add(this.listLocations);
			StackPanel buttons = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
			this.btnAdd = new Button() { Content = "Add", MinWidth = 75, Margin = new Thickness(0, 0, 4, 0) };
			this.btnAdd.Click += btnAdd_Click;
			this.btnRemove = new Button() { Content = "Remove", MinWidth = 75 };
			this.btnRemove.Click += btnRemove_Click;
			buttons.Children.Add(this.btnAdd);
			buttons.Children.Add(this.btnRemove);
			left.Children.Add(buttons);
			dock.Children.Add(left);

			StackPanel right = new StackPanel();
			right.Children.Add(new TextBlock() { Text = "Name of the location:", Margin = new Thickness(0, 0, 0, 2) });
			this.textName = new TextBox() { Margin = new Thickness(0, 0, 0, 8) };
			right.Children.Add(this.textName);
			right.Children.Add(new TextBlock() { Text = "Lectionary:", Margin = new Thickness(0, 0, 0, 2) });
			this.comboLectionary = new ComboBox() { DisplayMemberPath = "Name", Margin = new Thickness(0, 0, 0, 8) };
			right.Children.Add(this.comboLectionary);
			right.Children.Add(new TextBlock() { Text = "Attendance:", Margin = new Thickness(0, 0, 0, 2) });
			// Bound to AttendanceBrackets so that SelectedIndex equals the stored
			// attendanceBracket.
			this.comboAttendance = new ComboBox() { ItemsSource = AttendanceBrackets };
			right.Children.Add(this.comboAttendance);
			dock.Children.Add(right);

			this.Content = dock;
		}

		public string Header
		{
			get { return "Locations"; }
		}

		public void DisplayProperties()
		{
			this.ClearFlash();
			// Rebuilt on each display, because SelectedItem can show a location's lectionary only
			// when that object is in this list.
			this.comboLectionary.Items.Clear();
			foreach (Lectionary lectionary in Globals.Lectionaries)
				this.comboLectionary.Items.Add(lectionary);

			// Cleared before the list, so the SelectionChanged raised by Items.Clear finds no
			// location and stores nothing.
			this.shownLocation = null;
			this.listLocations.Items.Clear();
			foreach (Location location in Globals.User.Locations)
				this.listLocations.Items.Add(location);

			// Selects the open location if it is among the user's locations, else the first
			// location, else nothing when the list is empty.
			Location open = App.Instance.OpenLocation;
			this.listLocations.SelectedItem = open != null && this.listLocations.Items.Contains(open)
				? open : (this.listLocations.Items.Count > 0 ? this.listLocations.Items[0] : null);
			// Called directly because setting a null selection on an already empty selection
			// raises no SelectionChanged.
			ShowLocation(this.listLocations.SelectedItem as Location);
		}

		/// <summary>
		/// Saves the locations, and the one selected becomes the open location.
		/// </summary>
		public void SaveProperties()
		{
			// Stores the pending field edits first, or the values last typed would not be saved.
			StoreLocation();
			Globals.User.Locations.Save();
			// Null when there are no locations.
			App.Instance.OpenLocation = this.listLocations.SelectedItem as Location;
		}

		/// <summary>
		/// Drops the edits: appended locations go, deleted ones come back.
		/// </summary>
		public void RevertProperties()
		{
			Globals.User.Locations.Revert();
		}

		protected override void OnValidateControl(CancelEventArgs e)
		{
			// Stores first so the checks below see the typed values, not the ones last stored.
			StoreLocation();
			if (this.listLocations.Items.Count == 0)
			{
				this.Flash = "Add the location where your congregation worships.";
				this.FlashControl(this.btnAdd);
				e.Cancel = true;
				return;
			}
			foreach (Location location in this.listLocations.Items)
			{
				// Checks the name, then the lectionary, then the attendance, and stops at the
				// first gap of the first incomplete location. For example, a named location
				// without a lectionary gives "Choose a lectionary for each location."
				string missing = location.Name.Trim().Length == 0 ? "a name"
					: location.Lectionary == null ? "a lectionary"
					: location.attendanceBracket <= 0 ? "the attendance" : null;
				if (missing != null)
				{
					// Selecting it shows its fields through listLocations_SelectionChanged, so the
					// flashed control shows that location.
					this.listLocations.SelectedItem = location;
					this.Flash = "Choose " + missing + " for each location.";
					this.FlashControl(missing == "a name" ? (UIElement)this.textName
						: missing == "a lectionary" ? (UIElement)this.comboLectionary : this.comboAttendance);
					e.Cancel = true;
					return;
				}
			}
			base.OnValidateControl(e);
		}

		/// <summary>
		/// Writes the fields into the location they show.
		/// </summary>
		private void StoreLocation()
		{
			Location location = this.shownLocation;
			if (location == null || this.duringDisplay)
				return;
			location.Name = this.textName.Text.Trim();
			location.Lectionary = this.comboLectionary.SelectedItem as Lectionary;
			// No selection (-1) is stored as 0, the "not chosen" bracket.
			location.attendanceBracket = this.comboAttendance.SelectedIndex < 0 ? 0 : this.comboAttendance.SelectedIndex;
			this.listLocations.Items.Refresh();
		}

		private void ShowLocation(Location location)
		{
			this.duringDisplay = true;
			this.shownLocation = location;
			this.textName.Text = location == null ? "" : location.Name;
			this.comboLectionary.SelectedItem = location == null ? null : location.Lectionary;
			// -1 clears the attendance selection when no location is shown.
			this.comboAttendance.SelectedIndex = location == null ? -1 : location.attendanceBracket;
			bool enabled = location != null;
			this.textName.IsEnabled = this.comboLectionary.IsEnabled = this.comboAttendance.IsEnabled = this.btnRemove.IsEnabled = enabled;
			this.duringDisplay = false;
		}

		private void listLocations_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.duringDisplay)
				return;
			// Stores into the location being left before shownLocation moves to the new selection.
			StoreLocation();
			ShowLocation(this.listLocations.SelectedItem as Location);
		}

		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			// Stores the current location first, because selecting the new one moves
			// shownLocation.
			StoreLocation();
			Location location = Globals.User.Locations.Append();
			location.Name = "New Location";
			this.listLocations.Items.Add(location);
			// Selecting it shows the new location through the selection handler, and its name is
			// then selected so typing replaces it.
			this.listLocations.SelectedItem = location;
			this.textName.Focus();
			this.textName.SelectAll();
		}

		/// <summary>
		/// The first remaining location is selected, so it becomes the open one on accept.
		/// </summary>
		private void btnRemove_Click(object sender, RoutedEventArgs e)
		{
			Location location = this.shownLocation;
			if (location == null)
				return;
			// The flag and the cleared shownLocation keep the SelectionChanged raised by Remove
			// from storing the fields into the location being deleted.
			this.duringDisplay = true;
			this.listLocations.Items.Remove(location);
			this.shownLocation = null;
			this.duringDisplay = false;
			location.Delete();
			Location next = this.listLocations.Items.Count > 0 ? (Location)this.listLocations.Items[0] : null;
			this.listLocations.SelectedItem = next;
			// Called directly because a null next leaves the selection unchanged and raises no
			// SelectionChanged.
			ShowLocation(next);
		}
	}
}
