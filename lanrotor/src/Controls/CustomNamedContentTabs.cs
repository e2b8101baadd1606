using System;
using System.Collections.Generic;
using System.Windows.Controls;
using LANROTOR.Data;
using LANROTOR.Data.Packages;

namespace LANROTOR.Controls
{
	/// <summary>
	/// Tabs naming the contents a package holds (its content names), one tab per name; the
	/// toolbars of the bulletin and presentation tasks show which content of the selected
	/// element is used and let the user pick another.
	/// </summary>
	public class CustomNamedContentTabs : TabControl
	{
		private bool loading;

		public event EventHandler SelectedNameChanged;

		/// <summary>
		/// True when the last package loaded had no content names to list.
		/// </summary>
		public bool IsEmpty
		{
			get { return this.Items.Count == 0; }
		}

		public ContentName SelectedName
		{
			get
			{
				TabItem item = this.SelectedItem as TabItem;
				return item == null ? null : (ContentName) item.Tag;
			}
			set
			{
				foreach (TabItem item in this.Items)
					if (object.Equals(item.Tag, value))
					{
						this.SelectedItem = item;
						return;
					}
			}
		}

		/// <summary>
		/// Lists the content names of the package (none for no package) and selects the given
		/// name; with includeDefault a Default tab comes first, which stands for the name the
		/// element would choose itself.
		/// </summary>
		public void LoadPackage(IPackage package, ContentName selectedName, bool includeDefault)
		{
			this.loading = true;
			try
			{
				this.Items.Clear();
				IList<ContentName> names = package == null ? null : package.QueryContentNames();
				if (names == null || names.Count == 0)
					return;
				if (includeDefault)
					this.Items.Add(new TabItem { Header = ContentName.Default.Name, Tag = ContentName.Default });
				foreach (ContentName name in names)
					this.Items.Add(new TabItem { Header = name.Name, Tag = name });
				this.SelectedName = selectedName ?? ContentName.Default;
			}
			finally
			{
				this.loading = false;
			}
		}

		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);
			if (!this.loading && this.SelectedNameChanged != null)
				this.SelectedNameChanged(this, EventArgs.Empty);
		}
	}
}
