using System.Linq;
using System.Windows.Media.Imaging;
using RENVATRA.Controls;
using RENVATRA.Dialogs;
using LANROTOR.Data;
using LANROTOR.Dialogs.PropertySheets;

namespace LANROTOR.Dialogs
{
	/// <summary>
	/// Prepares an image like the image wizard (resolution, threshold, crop) and then slices it;
	/// the text under each staff stays with its music, since no stanzas are assigned. The slicer
	/// must stay the last sheet, because MusicSlices reads it.
	/// </summary>
	public sealed class SliceImageWizard : PropertySheetsWizardBase
	{
		private BitmapSource image;

		public SliceImageWizard(BitmapSource image)
			: base(new IPropertySheet[] {
				new ImageDpiPropertySheet(),
				new ImageThresholdPropertySheet(),
				new CropImagePropertySheet(),
				new SliceImagePropertySheet(false)
			})
		{
			this.image = image;
			this.Width = 720;
			this.Height = 540;
			this.Title = "Image Wizard";
		}

		public MusicSliceCollection MusicSlices
		{
			get { return ((SliceImagePropertySheet)this.PropertySheets.Last()).MusicSlices; }
		}

		/// <summary>
		/// Moving forward, each sheet starts from the image of the sheet before it (the first from
		/// the original image); going back keeps what each sheet has.
		/// </summary>
		protected override void DisplayPropertySheetOverride(IPropertySheet propertySheet, int index, int oldIndex)
		{
			if (index < oldIndex)
				return;

			BitmapSource previous = index == 0 ? image : ((IImagePropertySheet)this.PropertySheets[index - 1]).Image;
			if (propertySheet is IImagePropertySheet)
				((IImagePropertySheet)propertySheet).Image = previous;
			else if (propertySheet is SliceImagePropertySheet)
				((SliceImagePropertySheet)propertySheet).Image = previous;

			base.DisplayPropertySheetOverride(propertySheet, index, -1);
		}
	}
}
