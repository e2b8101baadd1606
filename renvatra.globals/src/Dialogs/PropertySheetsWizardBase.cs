/*
 * Base for a wizard-style dialog that pages through a fixed array of property sheets one at a
 * time. The constructor takes the sheets. OnApplyTemplate finds the templated panel, title and
 * navigation buttons, adds every sheet collapsed to the panel, and shows the requested or first
 * sheet through ShowIndex. Next validates and saves the current sheet before moving on and becomes
 * Finish on the last sheet, while Previous moves back without validation. Accepting the dialog
 * saves all sheets and rejecting it reverts all of them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RENVATRA.Dialogs {

	public abstract class PropertySheetsWizardBase : FlashWindowBase {

		public static readonly DependencyProperty ImageSourceProperty;

		static PropertySheetsWizardBase() {
			// Overriding the default style key makes WPF look up a style keyed by this type;
			// ImageSource defaults to null.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertySheetsWizardBase), new FrameworkPropertyMetadata(typeof(PropertySheetsWizardBase)));
			ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(PropertySheetsWizardBase), new PropertyMetadata(null));
		}
		protected PropertySheetsWizardBase(RENVATRA.Controls.IPropertySheet[] sheets) {
			if (sheets == null)
				throw new ArgumentNullException("sheets");
			this.propertySheets = sheets;
		}

		public ImageSource ImageSource {
			get { return GetValue(ImageSourceProperty) as ImageSource; }
			set { SetValue(ImageSourceProperty, value); }
		}
		public RENVATRA.Controls.IPropertySheet[] PropertySheets { get { return this.propertySheets; } }
		public int SelectedPropertySheet {
			get { return this.selectedIndex; }
			// Before the template is applied this only records the index for OnApplyTemplate.
			// Afterwards it navigates, validating and saving the current sheet first, and a
			// rejected move leaves the index unchanged.
			set {
				if (this.isDuringInit) {
					this.selectedIndex = value;
				} else {
					ShowIndex(value, true);
				}
			}
		}

		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			this.panelSheets = (RENVATRA.Controls.TogglePanel)GetTemplateChild("PART_PropertySheetsPanel");
			this.textTitle = (TextBlock)GetTemplateChild("PART_Title");
			this.btnPrevious = (Button)GetTemplateChild("PART_Previous");
			this.btnNext = (Button)GetTemplateChild("PART_Next");
			btnPrevious.Click += new RoutedEventHandler(btnPrevious_Click);
			btnNext.Click += new RoutedEventHandler(btnNext_Click);

			// Setup the child sheets.
			foreach (RENVATRA.Controls.IPropertySheet ps in this.propertySheets) {
				UIElement elem = (UIElement)ps;
				elem.Visibility = Visibility.Collapsed;
				this.panelSheets.Children.Add(elem);
			}
			this.isDuringInit = false;

			// The index is reset to -1 so ShowIndex does not return early when the stored index
			// equals the requested one. With no current sheet yet, its validation step passes.
			int initialIndex = this.selectedIndex;
			this.selectedIndex = -1;
			if (initialIndex >= 0)
				ShowIndex(initialIndex, true);
			else
				ShowIndex(0, true);
		}
		protected override void OnValidateDialog(ValidateDialogEventArgs e) {
			base.OnValidateDialog(e);
			// Only a positive result is validated, and only against the sheet on screen; a failure
			// cancels closing.
			if (!e.DialogResult.HasValue || !e.DialogResult.Value)
				return;
			RENVATRA.Controls.IPropertySheet ps = this.propertySheets[this.selectedIndex];
			if (!ps.ValidateControl())
				e.Cancel = true;
		}
		protected override void OnAccept() {
			base.OnAccept();
			for (int loop = 0; loop < this.propertySheets.Length; loop++) {
				// Give each sheet the chance to save themselves.
				this.propertySheets[loop].SaveProperties();
			}
		}
		protected override void OnReject() {
			base.OnReject();
			foreach (RENVATRA.Controls.IPropertySheet ps in this.propertySheets) {
				ps.RevertProperties();
			}
		}

		/// <summary>
		/// Returns true if the current property sheet validates and 
		/// saves, and returns false otherwise.
		/// </summary>
		protected bool ValidateAndSave() {
			if (this.currentPropertySheet != null) {
				if (this.currentPropertySheet.ValidateControl())
					this.currentPropertySheet.SaveProperties();
				else
					return false;
			}
			return true;
		}
		/// <summary>
		/// Returns false for an out-of-range index or failed validation, and true when the sheet is
		/// shown or already current. The finally block re-enables the buttons and clears the wait
		/// cursor on every path past the range check, enabling Previous only beyond the first
		/// sheet.
		/// </summary>
		private bool ShowIndex(int index, bool validate) {
			if (this.selectedIndex == index)
				return true;
			if (index < 0 || index >= this.propertySheets.Length)
				return false;

			this.btnNext.IsEnabled = false;
			this.btnPrevious.IsEnabled = false;
			System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Wait);
			try {
				if (validate) {
					if (!ValidateAndSave())
						return false;
				}
				int oldIndex = this.selectedIndex;
				this.selectedIndex = index;
				this.currentPropertySheet = this.propertySheets[this.selectedIndex];
				// Subclasses get the new sheet and the previous index before it becomes visible.
				this.DisplayPropertySheetOverride(this.currentPropertySheet, this.selectedIndex, oldIndex);
				this.panelSheets.ShowElement((UIElement)currentPropertySheet);
				this.textTitle.Text = this.currentPropertySheet.Header;
				// On the last sheet Next turns into Finish, so the following click accepts the
				// dialog instead of navigating.
				if (this.selectedIndex == this.propertySheets.Length - 1) {
					btnNext.Content = "Finish";
					finishOnNext = true;
				} else {
					btnNext.Content = "Next >>";
					finishOnNext = false;
				}
				return true;
			} finally {
				this.btnPrevious.IsEnabled = this.selectedIndex > 0;
				btnNext.IsEnabled = true;
				System.Windows.Input.Mouse.SetCursor(null);
			}
		}
		protected virtual void DisplayPropertySheetOverride(RENVATRA.Controls.IPropertySheet propertySheet, int index, int oldIndex) {
			propertySheet.DisplayProperties();
		}
		private void btnNext_Click(object sender, RoutedEventArgs e) {
			if (this.finishOnNext) {
				Accept();
			} else {
				// The sheet is validated and saved here, and OnNext then calls ShowIndex with
				// validation off so it is not checked twice.
				if (ValidateAndSave())
					OnNext(this.selectedIndex + 1);
			}
		}
		private void btnPrevious_Click(object sender, RoutedEventArgs e) {
			// Moving back skips validation; from the first sheet the index -1 is rejected by
			// ShowIndex.
			OnPrevious(this.selectedIndex - 1);
		}
		protected virtual void OnNext(int currentIndex) {
			ShowIndex(currentIndex, false);
		}
		protected virtual void OnPrevious(int currentIndex) {
			ShowIndex(currentIndex, false);
		}

		#region Fields
		private RENVATRA.Controls.TogglePanel panelSheets;
		private readonly RENVATRA.Controls.IPropertySheet[] propertySheets;
		private RENVATRA.Controls.IPropertySheet currentPropertySheet;
		private TextBlock textTitle;
		private Button btnPrevious, btnNext;
		private bool finishOnNext;
		/// <summary>
		/// -1 means no sheet has been shown yet.
		/// </summary>
		private int selectedIndex = -1;
		/// <summary>
		/// Stays true until OnApplyTemplate has created the template parts that ShowIndex needs.
		/// </summary>
		private bool isDuringInit = true;
		#endregion
	}
}
