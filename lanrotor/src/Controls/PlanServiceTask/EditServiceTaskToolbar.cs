using System.Windows;
using System.Windows.Controls;

namespace LANROTOR.Controls.PlanServiceTask
{
	/// <summary>
	/// The toolbar of the Plan Service task: Add Element (enabled while an element is edited) turns
	/// the selector to add mode, Delete removes the selected element, and Select (enabled in add
	/// mode once something is chosen, like a double-click) puts what the selector chose into the
	/// service as a new element after the element selected last.
	/// </summary>
	public class EditServiceTaskToolbar : ToolbarBase
	{
		private readonly Button btnAddElement = new Button { Content = "Add Element" };
		private readonly Button btnDeleteElement = new Button { Content = "Delete" };
		private readonly Button btnSelectPackage = new Button { Content = "Select" };

		public EditServiceTaskToolbar()
		{
			var panel = new StackPanel { Orientation = Orientation.Horizontal };
			panel.Children.Add(btnAddElement);
			panel.Children.Add(btnDeleteElement);
			panel.Children.Add(btnSelectPackage);
			this.Content = panel;
		}

		public event RoutedEventHandler AddElementClicked { add { btnAddElement.Click += value; } remove { btnAddElement.Click -= value; } }
		public event RoutedEventHandler DeleteElementClicked { add { btnDeleteElement.Click += value; } remove { btnDeleteElement.Click -= value; } }
		public event RoutedEventHandler SelectPackageClicked { add { btnSelectPackage.Click += value; } remove { btnSelectPackage.Click -= value; } }

		public bool IsAddElementEnabled
		{
			get { return btnAddElement.IsEnabled; }
			set { btnAddElement.IsEnabled = value; }
		}

		public bool IsDeleteElementEnabled
		{
			get { return btnDeleteElement.IsEnabled; }
			set { btnDeleteElement.IsEnabled = value; }
		}

		public bool IsSelectPackageEnabled
		{
			get { return btnSelectPackage.IsEnabled; }
			set { btnSelectPackage.IsEnabled = value; }
		}
	}
}
