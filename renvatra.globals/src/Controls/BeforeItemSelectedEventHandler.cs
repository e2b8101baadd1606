/*
 * Carries the old and new menu items of a pending selection change in a cancelable event, so a
 * handler can veto the change by setting Cancel before the drop-down button applies it.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENVATRA.Controls
{
	public delegate void BeforeItemSelectedEventHandler(object sender, BeforeItemSelectedEventArgs e);

	public class BeforeItemSelectedEventArgs : System.ComponentModel.CancelEventArgs
	{
		private MenuItem oldItem;
		private MenuItem newItem;

		public BeforeItemSelectedEventArgs(MenuItem oldItem, MenuItem newItem)
		{
			this.oldItem = oldItem;
			this.newItem = newItem;
		}

		public MenuItem OldItem
		{
			get { return oldItem; }
			set { oldItem = value; }
		}

		public MenuItem NewItem
		{
			get { return newItem; }
			set { newItem = value; }
		}
	}
}
