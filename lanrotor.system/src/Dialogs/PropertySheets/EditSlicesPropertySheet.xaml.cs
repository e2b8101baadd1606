/*
 * Property sheet that hands its music slices and stanzas to an embedded editor and, on validation,
 * checks that every non-fixed slice has a stanza.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls;
using RENVATRA;
using LANROTOR.Data;

namespace LANROTOR.Dialogs.PropertySheets {
	/// <summary>
	/// Interaction logic for EditSlicesPropertySheet.xaml
	/// </summary>
	public partial class EditSlicesPropertySheet : FlashControlBase, IPropertySheet {
		public EditSlicesPropertySheet() {
			this.InitializeComponent();
		}

		public string Header { get { return "Associate Stanzas with Music"; } }

		public MusicSliceCollection MusicSlices { get { return this.editor.MusicSlices; } set { this.editor.MusicSlices = value; } }

		public StanzaCollection Stanzas { get { return this.editor.Stanzas; } set { this.editor.Stanzas = value; } }

		#region IPropertySheet Members

		public void DisplayProperties() {
		}

		public void RevertProperties() {
		}

		public void SaveProperties() {
		}

		protected override void OnValidateControl(System.ComponentModel.CancelEventArgs e) {
			// Any non-fixed slice whose StanzaID is Guid.Empty cancels validation and sets the
			// same message, while fixed slices never need a stanza.
			foreach (MusicSlice m in this.MusicSlices) {
				if (!m.IsFixed) {
					if (m.StanzaID.Equals(Guid.Empty)) {
						this.Flash = "Some music slices are not yet assigned stanzas.";
						this.editor.MarkUnassignedSlices();
						e.Cancel = true;
					}
				}
			}
			base.OnValidateControl(e);
		}

		bool IPropertySheet.ValidateControl() {
			return base.ValidateControl();
		}

		#endregion
	}
}
