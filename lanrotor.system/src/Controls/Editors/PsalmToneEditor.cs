/*
 * Edits a psalm tone record's name and image. DisplayValue keeps Value as a PsalmTone and fills
 * the name box and image, or clears both when Value is something else. Typing in the box writes
 * the name to the record at once, and a change to the record's "name" field refreshes the box. A
 * newly loaded image stays only in the image control until _ApplyEdits copies it to the record.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LANROTOR.Data;
using RENVATRA.Data;
using RENVATRA;
using LANROTOR.Dialogs;
using RENVATRA.Dialogs;
using System.ComponentModel;
using RENVATRA.Controls;

namespace LANROTOR.Controls.Editors
{
	/// <summary>
	/// Interaction logic for PsalmToneEditor.xaml
	/// </summary>
	public partial class PsalmToneEditor : RecordEditorBase
	{
		public PsalmToneEditor()
		{
			InitializeComponent();
		}

		PsalmTone psalmTone;

		protected override void _ApplyEdits(bool duringDisplayValue)
		{
			if (psalmTone != null)
				psalmTone.image = (BitmapSource)image.Source;
		}

		protected override void OnValidateControl(CancelEventArgs e)
		{
			base.OnValidateControl(e);
		}

		protected override void FlashName()
		{
			FlashControl(textName);
		}

		protected override void DisplayValue()
		{
			psalmTone = Value as PsalmTone;
			if (psalmTone != null)
			{
				textName.SetText(psalmTone.Name);
				image.Source = psalmTone.image;
			}
			else
			{
				textName.SetText("");
				image.Source = null;
			}
		}

		protected override void OnRecordFieldChanged(RecordFieldChangedEventArgs e)
		{
			if (psalmTone == null)
				return;
			if (e.Field.Equals("name"))
				textName.Text = psalmTone.Name;
		}

		private void textName_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (psalmTone != null)
				psalmTone.Name = textName.Text;
		}

		/// <summary>
		/// The picked image goes through the ImageWizard first. Cancelling either the file prompt
		/// or the wizard leaves the current image as it was, and the record itself changes only
		/// when edits are applied.
		/// </summary>
		private void btnLoadImage_Click(object sender, RoutedEventArgs e)
		{
			BitmapSource image = CommonDialog.AskUserForImage();
			if (image == null) return;
			ImageWizard w = new ImageWizard(image);
			if (w.ShowDialog() != true) return;
			this.image.Source = w.Bitmap;
		}
	}
}
