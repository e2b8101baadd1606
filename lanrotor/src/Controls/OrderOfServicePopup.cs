/*
 * Builds a drop-down of liturgies: one group per hymnal, then a group for the user's own, each
 * filled from its liturgy nodes. Initialize must run before the popup is shown; it stores the
 * service's current liturgy and preselects the first menu item that holds it. Validation needs a
 * selected item carrying a Liturgy, and Accept applies that liturgy to the open service only when
 * it differs from the stored one.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls;
using LANROTOR.Data;

namespace LANROTOR.Controls
{
	/// <summary>
	/// Chooses the order of service (liturgy) of the open service, from the hymnals' liturgies and
	/// the user's own. Accepting a different liturgy replaces the service's elements, so the user
	/// is warned first (App.WarnBeforeReplacingLiturgy); declining the warning keeps the popup open.
	/// </summary>
	public class OrderOfServicePopup : PopupFrame
	{
		private readonly DropDownButton comboLiturgy;
		/// <summary>
		/// The liturgy passed to Initialize, compared in Accept to decide whether the service
		/// changes.
		/// </summary>
		private Liturgy current;

		public OrderOfServicePopup()
		{
			StackPanel panel = new StackPanel() { Margin = new Thickness(8) };
			panel.Children.Add(new TextBlock() { Text = "Order of Service", FontSize = 14, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 8) });
			panel.Children.Add(new TextBlock() { Text = "Choose the order of service for this service:", Margin = new Thickness(0, 0, 0, 2) });
			this.comboLiturgy = new DropDownButton();
			panel.Children.Add(this.comboLiturgy);
			this.Content = panel;
		}

		public void Initialize(Liturgy liturgy)
		{
			this.current = liturgy;
			ItemCollection items = this.comboLiturgy.Items;
			items.Clear();
			MenuItem selected = null;
			foreach (Hymnal hymnal in Globals.Hymnals)
			{
				MenuItem mi = new MenuItem() { Header = hymnal.Name, Tag = hymnal };
				Globals.CopyNodesToMenuItemsRecursive(hymnal.Liturgies.ToNodes(), mi.Items);
				// A group with no liturgies is left out of the list, and searching it finds
				// nothing.
				if (mi.Items.Count > 0) items.Add(mi);
				// The ?? keeps the first match, so once found, later groups are not searched.
				selected = selected ?? FindItem(mi.Items, liturgy);
			}
			MenuItem mine = new MenuItem() { Header = "My Orders of Service", Tag = null };
			Globals.CopyNodesToMenuItemsRecursive(Globals.User.Liturgies.ToNodes(), mine.Items);
			if (mine.Items.Count > 0) items.Add(mine);
			selected = selected ?? FindItem(mine.Items, liturgy);
			this.comboLiturgy.SelectedItem = selected;
		}

		public Liturgy SelectedLiturgy
		{
			get
			{
				MenuItem item = this.comboLiturgy.SelectedItem;
				// Group items carry a Hymnal or null in Tag, so selecting one yields null and
				// fails validation.
				return item == null ? null : item.Tag as Liturgy;
			}
		}

		protected override void OnValidateControl(CancelEventArgs e)
		{
			if (this.SelectedLiturgy == null)
			{
				this.Flash = "Choose an order of service.";
				this.FlashControl(this.comboLiturgy);
				e.Cancel = true;
				return;
			}
			base.OnValidateControl(e);
		}

		protected override void Accept()
		{
			Liturgy liturgy = this.SelectedLiturgy;
			Service service = App.Instance.OpenService;
			// With no open service the popup simply closes as accepted, changing nothing.
			if (service != null && liturgy != this.current)
			{
				// A service that has no liturgy yet loses nothing, so it is not warned about.
				if (this.current != null && !App.WarnBeforeReplacingLiturgy())
					return;
				service.SetLiturgy(liturgy);
			}
			base.Accept();
		}

		private static MenuItem FindItem(ItemCollection items, Liturgy liturgy)
		{
			if (liturgy == null)
				return null;
			foreach (object o in items)
			{
				MenuItem item = o as MenuItem;
				if (item == null)
					continue;
				// Depth-first: an item is checked before its children, and the first match wins.
				if (liturgy.Equals(item.Tag))
					return item;
				MenuItem found = FindItem(item.Items, liturgy);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
