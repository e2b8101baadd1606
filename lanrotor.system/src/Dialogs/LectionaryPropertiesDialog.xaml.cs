/*
 * Edits a Lectionary's name, series length and first year. The numeric boxes get input filters,
 * validation on acceptance requires a name and two values that int.TryParse accepts, and OnAccept
 * parses the values and stores them.
 */
using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls.Utilities;
using RENVATRA.Dialogs;
using LANROTOR.Data;
namespace LANROTOR.Dialogs
{
    public partial class LectionaryPropertiesDialog : DialogBase
    {
        private Lectionary lectionary;


        public LectionaryPropertiesDialog(Lectionary lectionary)
        {
            InitializeComponent();

            // Both numeric boxes share the TextBoxUtilities preview handlers for typed text and
            // key presses.
            textSeriesLength.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(TextBoxUtilities.PreviewTextInput_CoerceNumerical);
            textSeriesLength.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(TextBoxUtilities.PreviewKeyDown_ProhibitSpaces);

            textFirstYear.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(TextBoxUtilities.PreviewTextInput_CoerceNumerical);
            textFirstYear.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(TextBoxUtilities.PreviewKeyDown_ProhibitSpaces);



            this.lectionary = lectionary;

            textName.Text = lectionary.Name;
            textSeriesLength.Text = lectionary.SeriesLength.ToString();
            textFirstYear.Text = lectionary.YearOne.ToString();
        }

        protected override void OnAccept()
        {
            base.OnAccept();
            lectionary.Name = textName.Text;
            // Parsing relies on the input filters and on OnValidateDialog having rejected boxes
            // that do not hold a valid int.
            lectionary.SeriesLength = int.Parse(textSeriesLength.Text);
            lectionary.YearOne = int.Parse(textFirstYear.Text);
        }

        protected override void OnValidateDialog(ValidateDialogEventArgs e)
        {
            base.OnValidateDialog(e);

            // Only an accepting close is validated. The checks stop at the first failure, set
            // Flash, focus the box and cancel the close.
            if (e.DialogResult != true)
                return;


            if (textName.Text.Length == 0)
            {
                Flash = "Please enter a name for this lectionary.";
                textName.Focus();
                e.Cancel = true;
                return;
            }

            int parsed;
            // The only range rule is what int.TryParse accepts: an empty box or a value beyond
            // Int32 fails, while zero or a negative number passes.
            if (!int.TryParse(textSeriesLength.Text, out parsed))
            {
                Flash = "How many years does this lectionary span?";
                textSeriesLength.Focus();
                e.Cancel = true;
                return;
            }
            if (!int.TryParse(textFirstYear.Text, out parsed))
            {
                Flash = "In what year does this lectionary start?";
                textFirstYear.Focus();
                e.Cancel = true;
                return;
            }

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult on a window opened with ShowDialog closes it with that
            // result.
            this.DialogResult = true;
        }
    }
}
