/*
 * Edits a ContentType record by keeping the name box and the record's Name in step in both
 * directions, and lets a browse button load an image file into the preview. DisplayValue takes the
 * current value from the base class. When it is a ContentType, its name is shown. Otherwise the
 * name, format selection and preview are cleared. Typing writes straight to the record, and
 * _ApplyEdits writes the same text again when the base class asks for it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Imaging;
using RENVATRA.Xml;
using LANROTOR.Data;
using Microsoft.Win32;

namespace LANROTOR.Controls.Editors {
	/// <summary>
	/// Interaction logic for ContentTypeEditor.xaml
	/// </summary>
	public partial class ContentTypeEditor : RecordEditorBase {
		private ContentType contentType = null;

		public ContentTypeEditor() {
			this.InitializeComponent();
			this.comboFormat.ItemsSource = Data.Formats.ContentFormats.GetFormats();
		}

		protected override void _ApplyEdits(bool duringDisplayValue) {
			if (this.contentType != null) {
				this.contentType.Name = this.textName.Text;
			}
		}

		protected override void OnValidateControl(System.ComponentModel.CancelEventArgs e) {
			base.OnValidateControl(e);
		}

		protected override void FlashName() {
			base.FlashControl(this.textName);
		}

		protected override void OnRecordFieldChanged(RENVATRA.Data.RecordFieldChangedEventArgs e) {
			// Field changes from the record are ignored until DisplayValue has found a
			// ContentType, and only the "name" field is copied back to the box.
			if (this.contentType == null) {
				return;
			}
			if (e.Field.Equals("name")) {
				this.textName.Text = this.contentType.Name;
			}
		}

		protected override void DisplayValue() {
			this.contentType = this.Value as ContentType;
			if (this.contentType != null) {
				this.textName.SetText(this.contentType.Name);
			} else {
				this.textName.SetText("");
				this.comboFormat.SelectedIndex = -1;
				this.image.Source = null;
			}
		}

		private void btnBrowse_Click(object sender, RoutedEventArgs e) {
			OpenFileDialog od = new OpenFileDialog();
			od.Filter = "Image Files (*. bmp; *.gif; *.jpeg; *.png; *.tiff)|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.tif;*.tiff|All Files (*.*)|*.*";
			// Each pass shows the dialog once. Choosing OK on an error message loops and shows the
			// dialog again. Cancel on either message, cancelling the dialog, or a successful load
			// ends the loop.
			while (true) {
				try {
					if (od.ShowDialog().Value) {
						// Opening and closing the file first lets a missing permission surface as
						// UnauthorizedAccessException, with its own message, before the wait
						// cursor is set.
						FileStream fs = File.OpenRead(od.FileName);
						fs.Close();
						Mouse.OverrideCursor = Cursors.Wait;
						try {
							BitmapSource b = ImageSerializationUtilities.LoadBitmap(od.FileName);
							this.image.Source = b;
						} finally {
							// Cleared whether or not LoadBitmap succeeds.
							Mouse.OverrideCursor = null;
						}
					}
					break;
				} catch (UnauthorizedAccessException) {
					if (
						MessageBox.Show(
							"You do not have permission to access this file.",
							"Insert Image",
							MessageBoxButton.OKCancel,
							MessageBoxImage.Error
						) == MessageBoxResult.Cancel
					) {
						break;
					}
				} catch (Exception exception) {
					if (
						MessageBox.Show(
							exception.Message,
							"Insert Image",
							MessageBoxButton.OKCancel,
							MessageBoxImage.Error
						) == MessageBoxResult.Cancel
					) {
						break;
					}
				}
			}
		}

		private void textName_TextChanged(object sender, TextChangedEventArgs e) {
			if (this.contentType != null) {
				this.contentType.Name = this.textName.Text;
			}
		}

		private void comboFormat_SelectionChanged(object sender, SelectionChangedEventArgs e) {

		}
	}
}
