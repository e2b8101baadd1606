/*
 * A wizard page that hands an image to its slicer control and exposes the music slices the slicer
 * produces. Whether the slicer also parses stanzas is fixed at construction. Display, revert and
 * save do nothing, so callers pass the image in and read the slices out through the properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using LANROTOR.Controls;
using RENVATRA.Controls;
using RENVATRA.Imaging;
using LANROTOR.Data;
using System.ComponentModel;

namespace LANROTOR.Dialogs.PropertySheets
{
	/// <summary>
	/// Interaction logic for SliceImagePropertySheet.xaml
	/// </summary>
	public partial class SliceImagePropertySheet : FlashControlBase,  IPropertySheet {

		public SliceImagePropertySheet(bool parseStanzas)
		{
            InitializeComponent();

            this.slicer.ParseStanzas = parseStanzas;
        }

        #region IPropertySheet Members

        public string Header
        {
            get { return "Slice Music"; }
        }

        public BitmapSource Image
        {
            // Reads and writes pass straight through to the slicer; nothing is stored on the page
            // itself.
            get { return this.slicer.Image; }
            set { this.slicer.Image = value; }
        }

        public MusicSliceCollection MusicSlices
        {
            get { return this.slicer.MusicSlices; }
        }

        public void DisplayProperties()
        {
        }

        public void RevertProperties()
        {
        }

        public void SaveProperties()
        {
        }

        #endregion //IPropertySheet Members

        protected override void OnValidateControl(CancelEventArgs e)
        {
            base.OnValidateControl(e);
        }

        private void checkViewAnalysis_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so an indeterminate box counts as unchecked and the analysis
            // view is hidden.
            this.slicer.ShowAnalysis = this.checkViewAnalysis.IsChecked ?? false;
        }

        #region IPropertySheet

        bool IPropertySheet.ValidateControl()
        {
            // Interface validation is routed to the base class.
            return base.ValidateControl();
        }

        #endregion
    }
}
