/*
 * Window code-behind that only loads its XAML layout in the constructor and adds no members of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;

namespace LANROTOR.Dialogs
{
    /// <summary>
    /// Interaction logic for EnterServiceTimeDialog.xaml
    /// </summary>
    public partial class EnterServiceTimeDialog : Window
    {
        public EnterServiceTimeDialog()
        {
            InitializeComponent();
        }
    }
}
