using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RENVATRA.Data;
using LANROTOR.Data;
using LANROTOR.Data.Packages;
using LANROTOR.Dialogs;

namespace LANROTOR.Controls.Editors
{
	/// <summary>
	/// Edits a holiday of a lectionary: its names, type, date formula, season, liturgy and the
	/// propers of each year of the lectionary's series.
	/// </summary>
	public partial class HolidayEditor : RecordEditorBase
	{
		private Holiday holiday;
		private Lectionary lectionary;

		public HolidayEditor()
		{
			InitializeComponent();
			comboType.ItemsSource = Enum.GetValues(typeof(HolidayType));
			comboSeason.ItemsSource = Season.GetSeasons(true);
		}

		/// <summary>
		/// The lectionary whose series length gives the number of years of propers.
		/// </summary>
		public Lectionary Lectionary
		{
			get { return lectionary; }
			set { lectionary = value; }
		}

		/// <summary>
		/// Zero when the propers are the same every year or the series has one year, which hides
		/// the year picker.
		/// </summary>
		private int Years
		{
			get
			{
				if (holiday == null || holiday.constantPropers || lectionary == null || lectionary.SeriesLength <= 1)
					return 0;
				return lectionary.SeriesLength;
			}
		}

		/// <summary>
		/// Fields are written back only outside DisplayValue, so a display pass never copies the
		/// previous holiday's fields onto the new one.
		/// </summary>
		protected override void _ApplyEdits(bool duringDisplayValue)
		{
			if (holiday == null || duringDisplayValue)
				return;
			holiday.Name = textName.Text;
			holiday.fullName = textFullName.Text;
			holiday.dynamicName = textDynamicName.Text;
			holiday.alternateName = textAlternateName.Text;
			if (comboType.SelectedItem is HolidayType)
				holiday.type = (HolidayType)comboType.SelectedItem;
			holiday.formula = textFormula.Text;
			holiday.season = comboSeason.SelectedItem as Season;
			holiday.Liturgy = comboLiturgy.SelectedItem as Liturgy;
			holiday.constantPropers = checkConstantPropers.IsChecked == true;
			holiday.dontAutoPlan = checkDontAutoPlan.IsChecked == true;
		}

		/// <summary>
		/// The date formula and the name formula must evaluate when given; the name is checked by
		/// the base.
		/// </summary>
		protected override void OnValidateControl(CancelEventArgs e)
		{
			if (holiday == null)
				return;

			if (textFormula.Text.Length > 0)
			{
				Exception error = Holiday.AssertDateFormulaIsValid(textFormula.Text);
				if (error != null)
				{
					Flash = "The date formula is not valid: " + error.Message;
					FlashControl(textFormula);
					e.Cancel = true;
					return;
				}
			}

			if (textDynamicName.Text.Length > 0)
			{
				Exception error = Holiday.AssertNameFormulaIsValid(textDynamicName.Text, DateTime.Today);
				if (error != null)
				{
					Flash = "The name formula is not valid: " + error.Message;
					FlashControl(textDynamicName);
					e.Cancel = true;
					return;
				}
			}

			base.OnValidateControl(e);
		}

		protected override void FlashName()
		{
			FlashControl(textName);
		}

		protected override void OnRecordFieldChanged(RecordFieldChangedEventArgs e)
		{
			if (holiday == null)
				return;
			if (e.Field.Equals("name"))
				textName.Text = holiday.Name;
		}

		protected override void DisplayValue()
		{
			holiday = Value as Holiday;

			if (holiday != null)
			{
				textName.SetText(holiday.Name);
				textFullName.SetText(holiday.fullName);
				textDynamicName.SetText(holiday.dynamicName);
				textAlternateName.SetText(holiday.alternateName);
				comboType.SelectedItem = holiday.type;
				textFormula.SetText(holiday.formula);
				comboSeason.SelectedItem = holiday.season;
				comboLiturgy.ItemsSource = Globals.Modules
					.Where(module => module.ContainsTable<Liturgies>())
					.SelectMany(module => module.GetTable<Liturgies>())
					.ToArray();
				comboLiturgy.SelectedItem = holiday.Liturgy;
				checkConstantPropers.IsChecked = holiday.constantPropers;
				checkDontAutoPlan.IsChecked = holiday.dontAutoPlan;
			}
			else
			{
				textName.SetText("");
				textFullName.SetText("");
				textDynamicName.SetText("");
				textAlternateName.SetText("");
				comboType.SelectedIndex = -1;
				textFormula.SetText("");
				comboSeason.SelectedIndex = -1;
				comboLiturgy.SelectedIndex = -1;
				checkConstantPropers.IsChecked = false;
				checkDontAutoPlan.IsChecked = false;
			}
			ListYears();
		}

		/// <summary>
		/// Offers "Year 1" to "Year n" for a series of n years and shows the first year's propers.
		/// </summary>
		private void ListYears()
		{
			int years = Years;
			var items = new string[years];
			for (int i = 0; i < years; i++)
				items[i] = "Year " + (i + 1).ToString();
			comboYear.ItemsSource = items;
			comboYear.Visibility = years == 0 ? Visibility.Collapsed : Visibility.Visible;
			if (years > 0)
				comboYear.SelectedIndex = 0;
			ListPropers();
		}

		private void ListPropers()
		{
			listPropers.ItemsSource = holiday == null ? null : holiday.PropersForYear[Math.Max(comboYear.SelectedIndex, 0)];
			listPropers.Items.Refresh();
		}

		private void textName_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (holiday != null)
				holiday.Name = textName.Text;
		}

		private void checkConstantPropers_Changed(object sender, RoutedEventArgs e)
		{
			if (holiday == null)
				return;
			holiday.constantPropers = checkConstantPropers.IsChecked == true;
			ListYears();
		}

		private void comboYear_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListPropers();
		}

		/// <summary>
		/// Adds the proper to the year chosen in the dialog: a reading or psalm carries the
		/// reference given there.
		/// </summary>
		private void btnAddProper_Click(object sender, RoutedEventArgs e)
		{
			if (holiday == null)
				return;

			var dialog = new NewProperDialog(Years);
			dialog.ProperYear = Math.Max(comboYear.SelectedIndex, 0);
			if (dialog.ShowDialog() != true)
				return;

			IPackage package;
			switch (dialog.ProperType)
			{
				case ProperType.Reading:
					package = ReadingPackage.Create(dialog.ProperName, dialog.ProperReference);
					break;
				case ProperType.Psalm:
					var psalm = PsalmPackage.Create(dialog.ProperName);
					psalm.Reference = dialog.ProperReference;
					package = psalm;
					break;
				default:
					package = ProperPackage.Create(dialog.ProperName);
					break;
			}

			int year = Math.Max(dialog.ProperYear, 0);
			ProperPackageCollection propers = holiday.PropersForYear[year];
			propers.Add(package);
			// Setting the collection back marks the holiday's propers as changed.
			holiday.PropersForYear[year] = propers;

			if (Years > 0)
				comboYear.SelectedIndex = year;
			ListPropers();
			listPropers.SelectedItem = package;
		}

		private void btnRemoveProper_Click(object sender, RoutedEventArgs e)
		{
			var package = listPropers.SelectedItem as IPackage;
			if (holiday == null || package == null)
				return;

			int year = Math.Max(comboYear.SelectedIndex, 0);
			ProperPackageCollection propers = holiday.PropersForYear[year];
			propers.Remove(package);
			holiday.PropersForYear[year] = propers;
			ListPropers();
		}
	}
}
