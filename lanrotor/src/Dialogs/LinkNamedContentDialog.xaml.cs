/*
 * Dialog window for a service element: its constructor builds the XAML-defined content and does
 * nothing else with the element.
 */
namespace LANROTOR.Dialogs
{
    using System.Windows;
    using System.Windows.Controls;
    using LANROTOR.Data;
    using LANROTOR.Data.Packages;

    /// <summary>
    /// Interaction logic for LinkNamedContentDialog.xaml
    /// </summary>
    public partial class LinkNamedContentDialog : Window
    {
        public LinkNamedContentDialog(ServiceElement element) {
            InitializeComponent();
        }
    }
}
