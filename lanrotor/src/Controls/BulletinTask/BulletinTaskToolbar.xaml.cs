/*
 * Drives the bulletin formatting controls for one selected service element. Assigning
 * SelectedElement loads the element's package into the content tabs and shows or hides the format,
 * stanza and chant controls. After that, the tab, title, psalm tone and pointing controls write
 * the user's choices straight back onto that element. The stylesheet combo is rebuilt from the
 * user's stylesheets, with an edit entry at its end. The format dialogs raise FormatChanged on OK
 * so the bulletin can be drawn again.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RENVATRA.Controls;
using RENVATRA.Documents;
using LANROTOR.Data;
using LANROTOR.Data.Packages;
using LANROTOR.Dialogs;

#endregion

namespace LANROTOR.Controls.BulletinTask
{
	public partial class BulletinTaskToolbar : ToolbarBase
	{
		#region Public

		public BulletinTaskToolbar()
		{
			this.InitializeComponent();

			// The edit entry is built before RelistStylesheets runs, because that method appends
			// it after the stylesheets each time it rebuilds the combo.
			this.miEditStylesheets = new MenuItem();
			this.miEditStylesheets.Header = "Edit stylesheets...";
			this.miEditStylesheets.Click +=
				new RoutedEventHandler(this.miEditStylesheets_Click);

			this.RelistStylesheets();
			this.RelistPsalmTones();
		}

		/// <summary>
		/// Subscriptions go straight to the child control, so handlers receive that control, not
		/// the toolbar, as sender.
		/// </summary>
		public event RoutedEventHandler StylesheetChanged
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
		/// Raised after OK in the format dialog, so the bulletin is drawn again with its values.
		/// </summary>
		public event EventHandler FormatChanged;

		public Stylesheet SelectedStylesheet
		{
			get
			{
				return this.comboThemes.SelectedValue as Stylesheet;
			}
			set
			{
				this.comboThemes.SelectedValue = value;
			}
		}

		private ServiceElement selectedElement;

		public ServiceElement SelectedElement
		{
			get
			{
				return this.selectedElement;
			}
			set
			{
				// Both fields are set before any control is updated, because the change handlers
				// below read them.
				this.selectedElement = value;
				this.selectedPackage = selectedElement == null ? null :
					this.selectedElement.SelectedPackage;

				ContentName contentName = null;

				IPackage package = this.selectedPackage == null ? null :
					this.selectedPackage.Package;

				// A content name is looked up only when the package converts to a content package;
				// otherwise the tabs load with a null name.
				IContentPackage content = package.ToContentPackage();

				if (content != null)
					contentName = this.selectedElement.GetActualContentName();

				this.contentTabs.LoadPackage(
					package,
					contentName, true);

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

				if (content != null && content.AllowsEditingStanzas)
				{
					this.btnEditStanzas.Visibility = Visibility.Visible;
				}
				else
				{
					this.btnEditStanzas.Visibility = Visibility.Collapsed;
				}

				if (this.selectedElement != null &&
					this.selectedElement.IsChantable)
				{
					this.groupChant.Visibility = Visibility.Visible;
					this.btnChant.Visibility = Visibility.Visible;
				}
				else
				{
					this.groupChant.Visibility = Visibility.Collapsed;
					this.btnChant.Visibility = Visibility.Collapsed;
				}

				// With no element, the title, tone and pointing controls keep their previous
				// values. Otherwise HideCaption true leaves the title box unchecked.
				if (this.selectedElement != null)
				{
					this.checkTitle.IsChecked = !
						this.selectedElement.HideCaption;
					this.comboPsalmTone.SelectedItem = this.selectedElement.PsalmTone;
					this.checkPointing.IsChecked = this.selectedElement.IncludeChantPointing;
				}
			}
		}

		#endregion
		#region Private

		private MenuItem miEditStylesheets;

		private LiturgyElementPackage selectedPackage;

		/// <summary>
		/// Cancelling keeps the edit entry from becoming the selected stylesheet; its own Click
		/// handler opens the editor instead.
		/// </summary>
		private void comboThemes_BeforeItemSelected(
			object sender, BeforeItemSelectedEventArgs e)
		{
			if (e.NewItem == this.miEditStylesheets)
				e.Cancel = true;
		}

		private void miEditStylesheets_Click(object sender, RoutedEventArgs e)
		{
			EditStylesheets();
		}

		private void btnTheme_Click(object sender, RoutedEventArgs e)
		{
			EditStylesheets();
		}

		/// <summary>
		/// Opens the format dialog on its first sheet, preset to the current stylesheet. Nothing
		/// changes unless the user presses OK.
		/// </summary>
		private void EditStylesheets()
		{
			LANROTOR.Controls.BulletinTask.BulletinFormatDialog dlg =
				new LANROTOR.Controls.BulletinTask.BulletinFormatDialog(App.Instance.OpenService.Settings);

			dlg.SelectedPropertySheetIndex = 0;
			dlg.SelectedStylesheet = this.SelectedStylesheet;

			if (dlg.ShowDialog() == true)
			{
				// The combo is rebuilt first because relisting resets the selection to the
				// service's stylesheet. Setting the dialog's choice afterwards overrides that.
				this.RelistStylesheets();
				this.SelectedStylesheet = dlg.SelectedStylesheet;
				this.FormatChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The dialog's result is not checked, and FormatChanged is not raised here.
		/// </summary>
		private void btnPageSettings_Click(object sender, RoutedEventArgs e)
		{
			LANROTOR.Dialogs.BulletinSizeDialog dlg =
				new LANROTOR.Dialogs.BulletinSizeDialog(
					App.Instance.OpenService.Settings.PaperSettings);

			dlg.ShowDialog();
		}

		private void contentTabs_SelectedNameChanged(object sender, EventArgs e)
		{
			if (this.selectedElement == null)
				return;

			this.selectedElement.SelectedContentName = contentTabs.SelectedName;
		}

		private void btnEditStanzas_Click(object sender, RoutedEventArgs e)
		{
			EditStanzas(selectedPackage);
		}

		/// <summary>
		/// Uses its parameter rather than the field. It returns without a dialog for a null or
		/// non-content package, and writes stanzas back only on OK.
		/// </summary>
		public void EditStanzas(LiturgyElementPackage selectedPackage)
		{
			if (selectedPackage == null)
				return;

			IContentPackage content = selectedPackage.Package.ToContentPackage();

			if (content == null)
				return;

			LANROTOR.Dialogs.ChooseStanzasDialog dlg =
				new LANROTOR.Dialogs.ChooseStanzasDialog(content.Stanzas);

			dlg.Owner = Window.GetWindow(this);
			dlg.SelectedStanzas = selectedPackage.SelectedStanzas;

			if (dlg.ShowDialog().Value)
			{
				selectedPackage.SelectedStanzas = dlg.SelectedStanzas;
			}
		}

		/// <summary>
		/// A null, indeterminate state is ignored, so HideCaption keeps its value.
		/// </summary>
		private void checkTitle_CheckedChanged(object sender, RoutedEventArgs e)
		{
			if (this.selectedElement != null && this.checkTitle.IsChecked != null)
			{
				this.selectedElement.HideCaption = ! this.checkTitle.IsChecked.Value;
			}
		}

		private void checkPointing_CheckedChanged(object sender, RoutedEventArgs e)
		{
			if (this.selectedElement != null)
			{
				this.selectedElement.IncludeChantPointing = this.checkPointing.IsChecked;
			}
		}
		
		private void RelistStylesheets()
		{
			// Each stylesheet becomes an entry whose name is drawn in its own song-text font, with
			// the stylesheet kept in Tag.
			this.comboThemes.Items.Clear();

			foreach (ITreeNode node in
				Globals.User.Stylesheets.ToNodes(true, false))
			{
				Stylesheet ss = (Stylesheet) node.Tag;
				PrintTextStyle style = ss.Values[PrintStyleNames.SongText];

				MenuItem item = new MenuItem();
				TextBlock tb = new TextBlock();

				tb.Text = ss.Name;
				tb.FontFamily = style.FontFamily;
				tb.FontSize = style.FontSize;
				tb.FontWeight = style.FontWeight;
				tb.FontStyle = style.FontStyle;
				tb.Foreground = style.Foreground;

				item.Header = tb;
				item.Tag = ss;

				this.comboThemes.Items.Add(item);
			}

			this.comboThemes.Items.Add(new Separator());
			this.comboThemes.Items.Add(this.miEditStylesheets);

			// When no service is open, the null-conditional yields null, so nothing is selected.
			this.comboThemes.SelectedValue = App.Instance.OpenService?.Settings.Stylesheet;
		}

		private void RelistPsalmTones()
		{
			this.comboPsalmTone.Items.Clear();
			// PsalmTone.Empty leads the list, so choosing it stores that value on the element
			// rather than null.
			this.comboPsalmTone.Items.Add(PsalmTone.Empty);

			foreach (PsalmTone tone in Globals.SystemModule.PsalmTones)
			{
				this.comboPsalmTone.Items.Add(tone);
			}
		}

		private void comboPsalmTone_SelectionChanged(
			object sender, SelectionChangedEventArgs e)
		{
			if (this.selectedElement != null)
			{
				this.selectedElement.PsalmTone =
					this.comboPsalmTone.SelectedItem as PsalmTone;
			}
		}

		private void btnContent_Click(object sender, RoutedEventArgs e)
		{
			// Opens the same dialog on its second sheet without presetting a stylesheet or
			// relisting afterwards.
			if (new LANROTOR.Controls.BulletinTask.BulletinFormatDialog(App.Instance.OpenService.Settings)
			{
				SelectedPropertySheetIndex = 1
			}.ShowDialog() == true)
				this.FormatChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion
	}
}
