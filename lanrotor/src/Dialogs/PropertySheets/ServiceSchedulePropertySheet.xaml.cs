/*
 * Lets the user choose the weekly, Advent and Lenten liturgies for the location that is open when
 * the sheet is displayed. DisplayProperties rebuilds each combo box from the loaded hymnals and
 * user liturgies, remembers App.Instance.OpenLocation, and selects that location's stored
 * liturgies. SaveProperties writes the three selections back to the remembered location and saves
 * the user's locations, so it does nothing until DisplayProperties has set a location.
 */
using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls;
using LANROTOR.Data;

namespace LANROTOR.Dialogs.PropertySheets
{
    /// <summary>
    /// Interaction logic for ServiceSchedulePropertySheet.xaml
    /// </summary>
    public partial class ServiceSchedulePropertySheet : FlashControlBase, IPropertySheet
    {
        /// <summary>
        /// This stays null until DisplayProperties assigns it, and SaveProperties tests for that.
        /// </summary>
        private Location location;

        // Constructors

        public ServiceSchedulePropertySheet()
        {
            this.InitializeComponent();
        }

        // IPropertySheet Interface

        public string Header
        {
            get
            {
                return "Service Schedule";
            }
        }

        public void DisplayProperties()
        {
            Hymnal[] hymnals = Globals.Hymnals.ToArray();

            // Reset Combo Boxes

            ResetLiturgies(this.comboWeeklyLiturgy.Items, hymnals);
            ResetLiturgies(this.comboAdventLiturgy.Items, hymnals);
            ResetLiturgies(this.comboLentLiturgy.Items, hymnals);

            // Show Selections

            // The location shown is the one saved, even if the Locations sheet opens another.
            var loc = this.location = App.Instance.OpenLocation;
            this.comboWeeklyLiturgy.SelectedValue = loc.WeeklyLiturgy;
            this.comboAdventLiturgy.SelectedValue = loc.AdventLiturgy;
            this.comboLentLiturgy.SelectedValue = loc.LentenLiturgy;
        }

        public void RevertProperties()
        {
            // Discards the edits by showing the stored selections again.
            DisplayProperties();
        }

        public void SaveProperties()
        {
            Location loc = this.location;
            if (loc != null)
            {
                loc.WeeklyLiturgy = (Liturgy)this.comboWeeklyLiturgy.SelectedValue;
                loc.AdventLiturgy = (Liturgy)this.comboAdventLiturgy.SelectedValue;
                loc.LentenLiturgy = (Liturgy)this.comboLentLiturgy.SelectedValue;
                // The user's Locations collection is saved only after all three values are set.
                Globals.User.Locations.Save();
            }
        }

        private void ResetLiturgies(ItemCollection collection, Hymnal[] hymnals)
        {
            // Clearing first keeps repeated DisplayProperties calls, including those made through
            // RevertProperties, from duplicating items.
            collection.Clear();
            MenuItem mi = new MenuItem();
            mi.Header = "None";
            mi.Tag = Liturgy.Empty;
            collection.Add(mi);

            ITreeNodeCollection nodes;
            // With exactly one hymnal and no user liturgies, that hymnal's liturgies go straight
            // after "None" with no group item. Otherwise, for example with two hymnals, each
            // hymnal gets its own group and user liturgies get a group of their own.
            if (Globals.Hymnals.Count == 1 && Globals.User.Liturgies.Count == 0)
            {
                nodes = Globals.Hymnals[0].Liturgies.ToNodes();
                Globals.CopyNodesToMenuItemsRecursive(nodes, collection);
            }
            else
            {
                foreach (Hymnal mod in Globals.Hymnals)
                {
                    mi = new MenuItem();
                    mi.Header = mod.Name;
                    mi.Tag = mod;
                    nodes = mod.Liturgies.ToNodes();
                    Globals.CopyNodesToMenuItemsRecursive(nodes, mi.Items);
                    // A hymnal with no liturgies adds no empty group item.
                    if (mi.Items.Count > 0) collection.Add(mi);
                }
                // Handle User Liturgies
                mi = new MenuItem();
                mi.Header = "My Orders of Service";
                mi.Tag = null; // indicates user files
                nodes = Globals.User.Liturgies.ToNodes();
                Globals.CopyNodesToMenuItemsRecursive(nodes, mi.Items);
                // The user group is likewise left out when the user has no liturgies.
                if (mi.Items.Count > 0) collection.Add(mi);
            }
        }
    }
}
