/*
 * Toolbar for the resources task that exposes its new-object, new-category and delete buttons as
 * events and enabling flags, and shows the recordset name in its label. The delete button switches
 * between two contents, both prepared once in the constructor, depending on whether a category or
 * an object is selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RENVATRA.Controls;

namespace LANROTOR.Controls.MyResourcesTask {
	public partial class MyResourcesTaskToolbar: ToolbarBase {
		#region Private fields
		private bool categoryIsSelected;
		/// <summary>
		/// Object content is the content the layout assigned to the delete button; category content
		/// is built from the delete-category artwork.
		/// </summary>
		private object btnDeleteObjectContent, btnDeleteCategoryContent;
		#endregion
		#region Constructors
		static MyResourcesTaskToolbar() {
		}
		public MyResourcesTaskToolbar() {
			InitializeComponent();
			//
			//	This toolbar supports two contents for the delete button: the content
			//	assigned in the layout is shown while an object is selected.  When a
			//	category is selected, the delete button shows the delete-category
			//	artwork instead
			//
			btnDeleteObjectContent=btnDelete.Content;
			// Loading the dictionary from the pack URI throws at construction if the artwork
			// resource is absent; the keyed entry must be a DrawingImage for the cast to succeed.
			ResourceDictionary res=new ResourceDictionary();
			res.Source=new Uri("pack://application:,,,/lanrotor;component/Artwork/delete_category8.xaml", UriKind.Absolute);
			btnDeleteCategoryContent=new ImageTextContent(
				"Delete",
				(DrawingImage)res["delete_category8_design"]
			);
		}
		#endregion
		#region Public methods
		/// <summary>
		/// Handlers attach straight to the button's Click, so the sender they receive is the
		/// button, not the toolbar.
		/// </summary>
		public event RoutedEventHandler NewObjectClicked { add { btnNewObject.Click+=value; } remove { btnNewObject.Click-=value; } }
		public event RoutedEventHandler NewCategoryClicked { add { btnNewCategory.Click+=value; } remove { btnNewCategory.Click-=value; } }
		public event RoutedEventHandler DeleteClicked { add { btnDelete.Click+=value; } remove { btnDelete.Click-=value; } }
		public bool SupportsNewCategory {
			get { return btnNewCategory.IsEnabled; }
			set { btnNewCategory.IsEnabled=value; }
		}
		public bool IsDeleteEnabled {
			get { return btnDelete.IsEnabled; }
			set { btnDelete.IsEnabled=value; }
		}
		public bool CategoryIsSelected {
			get { return categoryIsSelected; }
			set {
				// The content is swapped only on an actual change, so setting the same value twice
				// leaves the button untouched.
				if(categoryIsSelected!=value) {
					categoryIsSelected=value;
					if(categoryIsSelected) btnDelete.Content=btnDeleteCategoryContent;
					else btnDelete.Content=btnDeleteObjectContent;
				}
			}
		}
		public string RecordsetName {
			get { return label.Text; }
			set { label.Text=value; }
		}
		#endregion
	}
}
