/*
 * Acts as the toolbar for the presentation view: it shows the selected service element's settings
 * and writes the user's changes back to that element. Setting SelectedElement moves the
 * PropertyChanged subscriptions from the old element and its selected package to the new ones. It
 * then loads the package into the content tabs and shows or hides the format, stanza and chant
 * groups. Control handlers copy choices into the element, and the element's PropertyChanged
 * handler copies changes made elsewhere back into the controls. Templates and psalm tones are
 * listed in the constructor, and the template list is rebuilt after the format dialog closes with
 * OK.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RENVATRA;
using RENVATRA.Controls;
using LANROTOR.Controls;
using LANROTOR.Data;
using LANROTOR.Data.Packages;
using LANROTOR.Dialogs;
using LANROTOR.Presentations;

namespace LANROTOR.Controls.PresentationTask
{
	public partial class PresentationTaskToolbar : ToolbarBase
	{
		/// <summary>
		/// Last entry of the template combo; it opens the format dialog rather than naming a
		/// template (see comboThemes_BeforeItemSelected).
		/// </summary>
		private MenuItem miEditSlideTemplates;

		private ServiceElement selectedElement;
		private LiturgyElementPackage selectedPackage;

		#region Constructors

		public PresentationTaskToolbar()
		{
			InitializeComponent();

			// Created before RelistSlideTemplates, which appends this item after the separator at
			// the end of the list.
			this.miEditSlideTemplates = new MenuItem();
			this.miEditSlideTemplates.Header = "Edit slide templates...";
			this.miEditSlideTemplates.Click += miEditSlideTemplates_Click;
			RelistSlideTemplates();
			RelistPsalmTones();
		}

		#endregion

		#region Methods

		public void EditStanzas(LiturgyElementPackage selectedPackage)
		{
			if (selectedPackage == null)
				return;

			// Only content packages have stanzas; for any other package there is nothing to
			// choose, and the method returns.
			var cp = selectedPackage.Package.ToContentPackage();
			if (cp == null)
				return;

			var dlg = new ChooseStanzasDialog(cp.Stanzas);
			dlg.Owner = Window.GetWindow(this);
			// The dialog starts from the package's current choice; only OK copies the edited set
			// back, and Cancel leaves the package untouched.
			dlg.SelectedStanzas = selectedPackage.SelectedStanzas;

			if (dlg.ShowDialog().Value)
			{
				selectedPackage.SelectedStanzas = dlg.SelectedStanzas;
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Forwards subscriptions straight to the template combo's ItemSelected event, so no
		/// separate event is raised here.
		/// </summary>
		public event RoutedEventHandler SlideTemplateChanged
		{
			add { this.comboThemes.ItemSelected += value; }
			remove { this.comboThemes.ItemSelected -= value; }
		}

		public event RoutedEventHandler SaveClicked
		{
			add { this.btnSave.Click += value; }
			remove { this.btnSave.Click -= value; }
		}

		/// <summary>
		/// Raised after OK in the format dialog, so the slides are drawn again with its values.
		/// </summary>
		public event EventHandler FormatChanged;


		#endregion

		#region Properties

		public SlideTemplate SelectedSlideTemplate
		{
			get { return this.comboThemes.SelectedValue as SlideTemplate; }
			set { this.comboThemes.SelectedValue = value; }
		}

		public ServiceElement SelectedElement
		{
			get
			{
				return this.selectedElement;
			}
			set
			{
				// Unhooks the old element before replacing it so that it no longer updates this
				// toolbar; its package is unhooked the same way below.
				if (selectedElement != null)
				{
					selectedElement.PropertyChanged -= selectedElement_PropertyChanged;
				}

				selectedElement = value;

				if (selectedElement != null)
				{
					selectedElement.PropertyChanged += selectedElement_PropertyChanged;
				}

				if (selectedPackage != null)
				{
					selectedPackage.PropertyChanged -= selectedPackage_PropertyChanged;
				}
				// The package is watched because its IncludeChantPointing change is what refreshes
				// the pointing check box (see selectedPackage_PropertyChanged).
				selectedPackage = selectedElement == null ? null : selectedElement.SelectedPackage;
				if (selectedPackage != null)
				{
					selectedPackage.PropertyChanged += selectedPackage_PropertyChanged;
				}

				// A content name is looked up only for content packages; other packages load with
				// no name selected.
				ContentName selectedContentName = null;
				
				IPackage package = selectedPackage == null ? null : selectedPackage.Package;
				var contentPackage = package.ToContentPackage();
				if (contentPackage != null)
				{       
					selectedContentName = selectedElement.GetActualContentName();

				}
				this.contentTabs.LoadPackage(package, selectedContentName, true);

				// The format group and content button appear only when the package produced at
				// least one content tab.
				if (this.contentTabs.IsEmpty)
				{
					this.groupFormat.Visibility = Visibility.Collapsed;
					this.btnContent.Visibility = Visibility.Collapsed;
				}
				else
				{
					this.groupFormat.Visibility = Visibility.Visible;
					this.btnContent.Visibility = Visibility.Visible;
				}

				if (contentPackage != null && contentPackage.AllowsEditingStanzas)
				{
					this.btnEditStanzas.Visibility = Visibility.Visible;
				}
				else
				{
					this.btnEditStanzas.Visibility = Visibility.Collapsed;
				}

				if (selectedElement != null && selectedElement.IsChantable)
				{
					this.groupChant.Visibility = Visibility.Visible;
					this.btnChant.Visibility = Visibility.Visible;
				}
				else
				{
					this.groupChant.Visibility = Visibility.Collapsed;
					this.btnChant.Visibility = Visibility.Collapsed;
				}

				if (selectedElement != null)
				{
					// The caption combo's item order must match the numeric values of
					// SlideCaptionStyle, because the enum is used directly as an index. Setting
					// these controls may raise their change handlers, which write the same values
					// back to the element.
					this.comboSlideCaptionStyle.SelectedIndex = (int)selectedElement.GetSlideCaptionStyle();
					this.comboPsalmTone.SelectedItem = selectedElement.PsalmTone;
					this.checkPointing.IsChecked = selectedElement.IncludeChantPointing;
				}
			}
		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// Picking the edit entry is cancelled so that it never becomes the selected template; its
		/// own Click handler opens the dialog instead.
		/// </summary>
		private void comboThemes_BeforeItemSelected(object sender, BeforeItemSelectedEventArgs e)
		{
			if (e.NewItem == this.miEditSlideTemplates)
			{
				e.Cancel = true;
			}
		}

		private void miEditSlideTemplates_Click(object sender, RoutedEventArgs e)
		{
			EditStylesheets();
		}

		private void btnTheme_Click(object sender, RoutedEventArgs e)
		{
			EditStylesheets();
		}

		/// <summary>
		/// Opens the format dialog on its first sheet with the current template preselected. On OK
		/// the list is rebuilt first, because relisting resets the selection to the service's
		/// master template. Only after that is the dialog's template selected and FormatChanged
		/// raised.
		/// </summary>
		private void EditStylesheets()
		{
			PresentationFormatDialog dlg = new PresentationFormatDialog(App.Instance.OpenService.Settings);
			dlg.SelectedPropertySheetIndex = 0;

			dlg.SelectedSlideTemplate = this.SelectedSlideTemplate;
			if (dlg.ShowDialog() == true)
			{
				RelistSlideTemplates();

				this.SelectedSlideTemplate = dlg.SelectedSlideTemplate;
				this.FormatChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		private void btnPageSettings_Click(object sender, RoutedEventArgs e)
		{
			// The dialog is handed the open service's slide settings; its result is ignored, so no
			// event is raised here.
			SlideSizeDialog dlg = new SlideSizeDialog(App.Instance.OpenService.Settings.SlideSettings);
			dlg.ShowDialog();
		}

		/// <summary>
		/// Tab changes are copied to the element. If the element reports SelectedContentName, the
		/// handler below sets the same name back on the tabs.
		/// </summary>
		private void contentTabs_SelectedNameChanged(object sender, EventArgs e)
		{
			if (this.selectedElement == null)
				return;

			this.selectedElement.SelectedContentName = this.contentTabs.SelectedName;
		}

		private void btnEditStanzas_Click(object sender, RoutedEventArgs e)
		{
			EditStanzas(this.selectedPackage);
		}

		private void checkPointing_CheckedChanged(object sender, RoutedEventArgs e)
		{
			if (selectedElement != null)
			{
				selectedElement.IncludeChantPointing = this.checkPointing.IsChecked;
			}
		}

		private void RelistSlideTemplates()
		{
			comboThemes.Items.Clear();

			// Each node's Tag is cast to SlideTemplate, and SlideTemplate.Empty is left out of the
			// list.
			var treeNodes = Globals.User.SlideTemplates.ToNodes(true, false);

			foreach (ITreeNode treeNode in treeNodes)
			{
				var st = (SlideTemplate)treeNode.Tag;

				if (st != SlideTemplate.Empty)
				{
					// Each entry previews its template: the name is drawn in the Body style's font
					// and colour over the template's background, and a Viewbox scales it to fit
					// the item.
					var tsb = st.Values[SlideStyleNames.Body];

					var mi = new MenuItem();
					TextBlock tb = new TextBlock();
					tb.Text = st.Name;
					tb.FontFamily = tsb.FontFamily;
					tb.FontSize = tsb.FontSize;
					tb.FontWeight = tsb.FontWeight;
					tb.FontStyle = tsb.FontStyle;
					tb.Foreground = tsb.Foreground;
					tb.Background = st.Values.BackgroundBrush;
					mi.Header = new Viewbox { Child = tb };
					mi.Tag = st;
					comboThemes.Items.Add(mi);
				}
			}

			comboThemes.Items.Add(new Separator());

			comboThemes.Items.Add(miEditSlideTemplates);

			// When no service is open, this selects null.
			comboThemes.SelectedValue = App.Instance.OpenService?.Settings.MasterSlideTemplate;
		}

		private void RelistPsalmTones()
		{
			comboPsalmTone.Items.Clear();

			// PsalmTone.Empty leads the list so that an element can be set back to having no tone.
			comboPsalmTone.Items.Add(PsalmTone.Empty);

			foreach (var tone in Globals.SystemModule.PsalmTones)
			{
				comboPsalmTone.Items.Add(tone);
			}
		}

		private void comboSlideCaptionStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (selectedElement != null)
			{
				selectedElement.SlideCaptionStyle = (SlideCaptionStyle)comboSlideCaptionStyle.SelectedIndex;
			}
		}

		private void comboPsalmTone_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (selectedElement != null)
			{
				selectedElement.PsalmTone = comboPsalmTone.SelectedItem as PsalmTone;
			}
		}

		/// <summary>
		/// Keeps the controls in step when the element is changed elsewhere; only these three
		/// property names are handled.
		/// </summary>
		private void selectedElement_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "SelectedContentName":
					if (this.selectedElement == null)
						break;

					this.contentTabs.SelectedName = this.selectedElement.SelectedContentName;
					break;

				case "SlideCaptionStyle":
					if (this.selectedElement == null)
						break;

					this.comboSlideCaptionStyle.SelectedIndex = (int)this.selectedElement.SlideCaptionStyle;
					break;

				case "PsalmTone":
					if (this.selectedElement != null)
					{
						this.comboPsalmTone.SelectedItem = this.selectedElement.PsalmTone;
					}
					break;
			}
		}

		/// <summary>
		/// Acts only on the package's IncludeChantPointing change, and refreshes the box from the
		/// element's value.
		/// </summary>
		private void selectedPackage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "IncludeChantPointing":
					if (this.selectedElement != null)
					{
						checkPointing.IsChecked = this.selectedElement.IncludeChantPointing;
					}
					break;
			}
		}

		/// <summary>
		/// Opens the same dialog as EditStylesheets but on its second sheet; the template list is
		/// not rebuilt here.
		/// </summary>
		private void btnContent_Click(object sender, RoutedEventArgs e)
		{
			PresentationFormatDialog dlg = new PresentationFormatDialog(App.Instance.OpenService.Settings);
			dlg.SelectedPropertySheetIndex = 1;
			
			if (dlg.ShowDialog() == true)
				this.FormatChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion
	}
}
