/*
 * Shows one PsalmTone as a control by copying its name into the name text block and its image into
 * the image element.
 */
using System.Windows;
using System.Windows.Controls;

using LANROTOR.Data;

namespace LANROTOR.Controls
{
    /// <summary>
    /// Interaction logic for PsalmToneTemplate.xaml
    /// </summary>
    public partial class PsalmToneTemplate : UserControl
    {
        public PsalmToneTemplate(PsalmTone psalmTone)
        {
            InitializeComponent();

            this.name.Text = psalmTone.Name;
            this.image.Source = psalmTone.image;
        }
    }
}
