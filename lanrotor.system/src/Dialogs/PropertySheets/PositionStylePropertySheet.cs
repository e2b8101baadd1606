using RENVATRA.Controls;
using RENVATRA.Documents;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace LANROTOR.Dialogs.PropertySheets
{
	/// <summary>
	/// Interaction logic for PositionStylePropertySheet.xaml
	/// </summary>
	public partial class PositionStylePropertySheet : FlashControlBase, IPropertySheet
	{
		TextStyle style;
		/// <summary>
		/// Set while DisplayProperties loads the controls so the change handlers do not write the
		/// same values straight back into the style.
		/// </summary>
		bool isPropertyInternallySet;

		/// <summary>
		/// Initializes a new instance of the <see cref="PositionStylePropertySheet"/> class.
		/// </summary>
		public PositionStylePropertySheet()
		{
			InitializeComponent();
			// The combo holds the enum values themselves, so SelectedItem can be cast straight to
			// TextAlignment.
			comboAlignment.ItemsSource = Enum.GetValues(typeof(TextAlignment));
		}

		/// <summary>
		/// Gets the header of the property sheet.
		/// </summary>
		public string Header { get { return "Position"; } }

		/// <summary>
		/// Gets or sets the text style to edit.
		/// </summary>
		public TextStyle TextStyle
		{
			get { return style; }
			set
			{
				// Assigning the same style again does not reload the controls, so outside changes
				// to it are not shown until DisplayProperties is called.
				if (style != value)
				{
					style = value;
					DisplayProperties();
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the indentation properties are shown.
		/// </summary>
		public bool ShowIndentationProperties
		{
			get { return groupIndentation.Visibility == Visibility.Visible; }
			set { groupIndentation.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
		}

		/// <summary>
		/// Gets or sets whether the spacing properties are shown.
		/// </summary>
		public bool ShowSpacingProperties
		{
			get { return groupSpacing.Visibility == Visibility.Visible; }
			set { groupSpacing.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
		}

		/// <summary>
		/// Displays the properties of the text style.
		/// </summary>
		public void DisplayProperties()
		{
			if (style == null)
				return;

			// The flag must be cleared at the end; if it stayed set, no further user change would
			// reach the style.
			isPropertyInternallySet = true;
			comboAlignment.SelectedItem = style.TextAlignment;
			// Style values are doubles and the up-down controls hold decimals; for example 0.5 is
			// shown as 0.5m and converted back when edited.
			udLeftIndent.Value = (decimal)style.LeftIndent;
			udRightIndent.Value = (decimal)style.RightIndent;
			udFirstLineIndent.Value = (decimal)style.FirstLineIndent;
			udBefore.Value = (decimal)style.SpaceBeforeParagraph;
			udAfter.Value = (decimal)style.SpaceAfterParagraph;
			udLine.Value = (decimal)style.LineSpacing;
			isPropertyInternallySet = false;
		}

		/// <summary>
		/// Reverts the properties.
		/// </summary>
		public void RevertProperties()
		{
		}

		/// <summary>
		/// Saves the properties.
		/// </summary>
		public void SaveProperties()
		{
		}

		/// <summary>
		/// Called when [validate control].
		/// </summary>
		/// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
		protected override void OnValidateControl(CancelEventArgs e)
		{
			base.OnValidateControl(e);
		}

		private void comboAlignment_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (isPropertyInternallySet)
				return;
			if (style == null)
				return;
			// Edits go to the style at once, with no separate save step.
			style.TextAlignment = (TextAlignment)comboAlignment.SelectedItem;
		}

		private void udLeftIndent_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			if (isPropertyInternallySet)
				return;
			if (style == null)
				return;
			style.LeftIndent = (double)udLeftIndent.Value;
		}

		private void udRightIndent_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			if (isPropertyInternallySet)
				return;
			if (style == null)
				return;
			style.RightIndent = (double)udRightIndent.Value;
		}

		private void udFirstLineIndent_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			if (isPropertyInternallySet)
				return;
			if (style == null)
				return;
			style.FirstLineIndent = (double)udFirstLineIndent.Value;
		}

		private void udBefore_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			if (isPropertyInternallySet)
				return;
			if (style == null)
				return;
			style.SpaceBeforeParagraph = (double)udBefore.Value;
		}

		private void udAfter_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			if (isPropertyInternallySet)
				return;
			if (style == null)
				return;
			style.SpaceAfterParagraph = (double)udAfter.Value;
		}

		private void udLine_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			if (isPropertyInternallySet)
				return;
			if (style == null)
				return;
			style.LineSpacing = (double)udLine.Value;
		}

		bool IPropertySheet.ValidateControl()
		{
			return base.ValidateControl();
		}
	}
}
