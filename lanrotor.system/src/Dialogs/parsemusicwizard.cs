/*
 * Walks the user through five property sheets that turn an image into music slices. The DPI,
 * threshold and crop pages pass the image along, the slicer cuts it into slices, and the last page
 * edits those slices against the given stanzas. On each forward step the new page is loaded from
 * the page before it, and the final slices are read from the last page.
 */
using System.Linq;
using RENVATRA.Dialogs;
using System.Windows.Media.Imaging;
using RENVATRA.Controls;
using LANROTOR.Dialogs.PropertySheets;
using LANROTOR.Data;

namespace LANROTOR.Dialogs
{
    public class ParseMusicWizard : PropertySheetsWizardBase
    {
        #region Constructor

        private BitmapSource image;

        /// <summary>
        /// The order matters: DisplayPropertySheetOverride casts the page before the slicer to
        /// IImagePropertySheet and the page before the editor to SliceImagePropertySheet, both by
        /// index.
        /// </summary>
        public ParseMusicWizard(BitmapSource image, StanzaCollection stanzas)
            : base(new IPropertySheet[] {
                new ImageDpiPropertySheet(),
                new ImageThresholdPropertySheet(),
                new CropImagePropertySheet(),
                new SliceImagePropertySheet(true),
                new EditSlicesPropertySheet() { Stanzas = stanzas }
            })
        {
            this.image = image;
            this.Width = 720;
            this.Height = 540;
            this.Title = "Image Wizard";
        }

        #endregion //Constructor

        #region Properties

        public MusicSliceCollection MusicSlices
        {
            get { return ((EditSlicesPropertySheet)this.PropertySheets.Last()).MusicSlices; }
        }

        #endregion //Properties

        #region Dialog Base

        protected override void DisplayPropertySheetOverride(IPropertySheet propertySheet, int index, int oldIndex)
        {
            //Moving backwards
            if (index < oldIndex) {
                return;
            }

            //Determine what will appear
            if (propertySheet is IImagePropertySheet) {
                IImagePropertySheet imagePropertySheet = (IImagePropertySheet)propertySheet;
                // The first page gets the original image. Each later image page starts from the
                // previous page's output, so the crop page at index 2 starts from the threshold
                // page's image.
                if (index == 0) {
                    imagePropertySheet.Image = this.image;
                }
                else {
                    IImagePropertySheet prevPropertySheet = (IImagePropertySheet)this.PropertySheets[index - 1];
                    imagePropertySheet.Image = prevPropertySheet.Image;
                }
            }
            else if (propertySheet is SliceImagePropertySheet) {
                IImagePropertySheet imagePropertySheet = (IImagePropertySheet)this.PropertySheets[index - 1];
                ((SliceImagePropertySheet)propertySheet).Image = imagePropertySheet.Image;
            }
            else if (propertySheet is EditSlicesPropertySheet) {
                SliceImagePropertySheet sliceImagePropertySheet = (SliceImagePropertySheet)this.PropertySheets[index - 1];
                ((EditSlicesPropertySheet)propertySheet).MusicSlices = sliceImagePropertySheet.MusicSlices;
            }

            base.DisplayPropertySheetOverride(propertySheet, index, -1);
        }

        #endregion
    }
}
