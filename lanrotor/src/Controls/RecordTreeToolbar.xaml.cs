/*
 * Code-behind for a toolbar above a record tree, with new-object, new-category and delete buttons
 * plus a label showing the recordset name. Its events hand subscriptions straight to the buttons'
 * Click events, so handlers receive the button as sender. The delete button switches between two
 * prebuilt contents depending on whether a category is selected. Owners toggle which buttons are
 * enabled through plain properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LANROTOR.Controls
{
    /// <summary>
    /// Interaction logic for RecordTreeToolbar.xaml
    /// </summary>
    public partial class RecordTreeToolbar : ToolbarBase
    {
        private bool categoryIsSelected = false;
        private object btnDeleteObjectContent;
        private object btnDeleteCategoryContent;

        public event RoutedEventHandler DeleteClicked
        {
            add { btnDelete.Click += value; }
            remove { btnDelete.Click -= value; }
        }

        public event RoutedEventHandler NewCategoryClicked
        {
            add { btnNewCategory.Click += value; }
            remove { btnNewCategory.Click -= value; }
        }

        public event RoutedEventHandler NewObjectClicked
        {
            add { btnNewObject.Click += value; }
            remove { btnNewObject.Click -= value; }
        }

        static RecordTreeToolbar()
        {
        }

        public RecordTreeToolbar()
        {
            this.InitializeComponent();
            
            // Saved after InitializeComponent, since the delete button's markup content exists
            // only then; it is put back when the selection returns to an object.
            btnDeleteObjectContent = btnDelete.Content;

            ResourceDictionary resourceDictionary = new ResourceDictionary();
            resourceDictionary.Source =
                new System.Uri("pack://application:,,,/lanrotor;component/Artwork/delete_category8.xaml", System.UriKind.Absolute);
            // Built once here from the pack resource, so switching the delete button's look never
            // reloads the dictionary.
            btnDeleteCategoryContent = new ImageTextContent("Delete", (DrawingImage)resourceDictionary["delete_category8_design"]);
        }

        public bool CategoryIsSelected
        {
            get 
            { 
                return categoryIsSelected; 
            }
            set
            {
                // An unchanged value returns early and leaves the current content in place.
                if (categoryIsSelected == value)
                    return;

                categoryIsSelected = value;
                if (categoryIsSelected)
                    btnDelete.Content = btnDeleteCategoryContent;
                else
                    btnDelete.Content = btnDeleteObjectContent;
            }
        }

        public bool IsDeleteEnabled
        {
            get { return btnDelete.IsEnabled; }
            set { btnDelete.IsEnabled = value; }
        }

        public string RecordsetName
        {
            get { return label.Text; }
            set { label.Text = value; }
        }

        public bool SupportsNewCategory
        {
            get { return btnNewCategory.IsEnabled; }
            set { btnNewCategory.IsEnabled = value; }
        }
    }
}
