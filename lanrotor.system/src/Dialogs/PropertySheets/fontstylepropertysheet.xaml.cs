/*
 * Provides a font property page that edits a TextStyle's family, size, bold, italic, underline and
 * color. Family and size each have a text box kept in step with a list, and every edit writes
 * straight into the style. The isPropertyInternallySet flag marks updates the code makes itself,
 * so the change events they raise do not write back into the style. DisplayProperties loads the
 * controls whenever a different style is assigned, while RevertProperties and SaveProperties have
 * empty bodies and leave the style as edited.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RENVATRA.Controls;
using RENVATRA.Dialogs;
using RENVATRA.Documents;

namespace LANROTOR.Dialogs.PropertySheets
{
    /// <summary>
    /// Interaction logic for FontStylePropertySheet.xaml
    /// </summary>
    public partial class FontStylePropertySheet : FlashControlBase, IPropertySheet
    {
        /// <summary>
        /// Fixed sizes offered in the list; a typed size not in this list clears the list selection
        /// instead of being added.
        /// </summary>
        static readonly double[] DefaultFontSizes = new double[] { 8, 9, 10, 11, 12, 13, 14, 15, 16, 18, 20, 22, 24, 28, 32, 36, 40, 48, 64, 72 };

        TextStyle style;
        bool isPropertyInternallySet;

        public FontStylePropertySheet()
        {
            InitializeComponent();

            listFontFamilies.ItemsSource = System.Windows.Media.Fonts.SystemFontFamilies;
            listFontSizes.ItemsSource = DefaultFontSizes;
        }

        #region Public Properties
        public string Header
        {
            get { return "Font"; }
        }

        public TextStyle TextStyle
        {
            get { return style; }
            set
            {
                // Assigning the same style again is ignored and does not refresh the controls.
                if (style != value)
                {
                    style = value;
                    DisplayProperties();
                }
            }
        }
        #endregion

        #region Public Methods
        public void DisplayProperties()
        {
            if (style == null)
                return;

            // The flag is set while the controls are filled, so their change handlers do not write
            // these values back into the style.
            isPropertyInternallySet = true;
            textFontFamily.SetText(style.FontFamily.Source);
            textFontSize.SetText(style.FontSize.ToString());
            checkBold.IsChecked = style.FontWeight.Equals(FontWeights.Bold);
            checkItalic.IsChecked = style.FontStyle.Equals(FontStyles.Italic);
            checkUnderline.IsChecked = style.IsUnderlined;
            rectangleColor.Background = style.Foreground;
            isPropertyInternallySet = false;
        }

        public void RevertProperties()
        {
        }

        public void SaveProperties()
        {
        }

        protected override void OnValidateControl(System.ComponentModel.CancelEventArgs e)
        {
            base.OnValidateControl(e);
        }
        #endregion

        #region Typed Text Control Event Delegates
        private void textFontSize_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // A lone "." is let through so decimal sizes can be typed; any other input that does
            // not parse as a number, such as a letter or "-", is blocked.
            if (e.Text.Equals("."))
                return;

            double d;
            if (!double.TryParse(e.Text, out d))
                e.Handled = true;
        }
        #endregion

        #region Control Event Delegates
        private void textFontFamily_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The flag is saved and restored around the list update so the selection change does
            // not echo into the text box, while an outer internal update stays marked.
            bool old = isPropertyInternallySet;
            isPropertyInternallySet = true;

            FontFamily family = new FontFamily(textFontFamily.Text);
            // A name not found in the system font list clears the selection, but the style still
            // receives the typed family.
            if (listFontFamilies.Items.Contains(family))
                listFontFamilies.SelectedItem = family;
            else
                listFontFamilies.SelectedIndex = -1;

            isPropertyInternallySet = old;

            if (isPropertyInternallySet)
                return;

            if (style != null)
                style.FontFamily = family;
        }

        private void textFontSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            double fontSize;
            // Text that does not parse, such as an empty box, leaves both the list and the style
            // unchanged.
            if (!double.TryParse(textFontSize.Text, out fontSize))
                return;

            bool old = isPropertyInternallySet;
            isPropertyInternallySet = true;

            // Matching is by value, so typing "12" selects the list entry 12.
            if (listFontSizes.Items.Contains(fontSize))
                listFontSizes.SelectedItem = fontSize;
            else
                listFontSizes.SelectedIndex = -1;

            isPropertyInternallySet = old;

            if (isPropertyInternallySet)
                return;

            if (style != null)
                style.FontSize = fontSize;
        }

        private void listFontFamilies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object item = listFontFamilies.SelectedItem;

            listFontFamilies.ScrollIntoView(item);

            if (isPropertyInternallySet)
                return;

            FontFamily family = item as FontFamily;

            // Writing the text box runs textFontFamily_TextChanged, which also sets
            // style.FontFamily before the assignment below.
            textFontFamily.Text = family == null ? "" : family.Source;

            if (style != null)
                style.FontFamily = family;
        }

        private void listFontSizes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object item = listFontSizes.SelectedItem;

            listFontSizes.ScrollIntoView(item);

            if (isPropertyInternallySet)
                return;

            // Only the text box is written here; its TextChanged handler parses the text and sets
            // the style's size.
            textFontSize.Text = item == null ? "" : item.ToString();
        }

        private void checkBold_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (isPropertyInternallySet)
                return;

            if (style == null)
                return;

            // IsChecked is nullable; anything other than true, including null, gives normal
            // weight.
            if (checkBold.IsChecked == true)
                style.FontWeight = FontWeights.Bold;
            else
                style.FontWeight = FontWeights.Normal;
        }

        private void checkItalic_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (isPropertyInternallySet)
                return;

            if (style == null)
                return;

            if (checkItalic.IsChecked == true)
                style.FontStyle = FontStyles.Italic;
            else
                style.FontStyle = FontStyles.Normal;
        }

        private void checkUnderline_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (isPropertyInternallySet)
                return;

            if (style == null)
                return;

            if (checkUnderline.IsChecked == true)
                style.IsUnderlined = true;
            else
                style.IsUnderlined = false;
        }

        private void btnPickColor_Click(object sender, RoutedEventArgs e)
        {
		    if (isPropertyInternallySet)
                return;

            if (style == null)
                return;

            ColorPickerDialog dlg = new ColorPickerDialog();
            dlg.SelectedColor = style.Color;
            if (dlg.ShowDialog() == true)
            {
                // The swatch is redrawn from style.Foreground only when the dialog returns true;
                // cancelling leaves both the style and the swatch unchanged.
                style.Color = dlg.SelectedColor;
                rectangleColor.Background = style.Foreground;
            }
        }
        #endregion


        /// <summary>
        /// Explicit interface member that forwards to the base class validation; the
        /// OnValidateControl override here only calls the base.
        /// </summary>
        bool IPropertySheet.ValidateControl()
        {
            return base.ValidateControl();
        }
    }
}
