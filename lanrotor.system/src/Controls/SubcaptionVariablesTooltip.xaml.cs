using System.Windows.Controls;

namespace LANROTOR.Controls
{
    /// <summary>
    /// Interaction logic for SubcaptionVariablesTooltip.xaml
    /// </summary>
    public partial class SubcaptionVariablesTooltip : Grid
    {
        /// <summary>
        /// The XAML declares an empty Grid, so this control has no content of its own.
        /// </summary>
        public SubcaptionVariablesTooltip()
        {
            InitializeComponent();
        }
    }
}
