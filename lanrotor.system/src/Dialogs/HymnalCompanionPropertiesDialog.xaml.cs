/*
 * Edits a HymnalCompanion's name and the hymnal it accompanies. The constructor fills the fields
 * from the companion, validation on acceptance requires both fields, and OnAccept writes them
 * back.
 */
using RENVATRA.Dialogs;
using LANROTOR.Data;
namespace LANROTOR.Dialogs
{

    public partial class HymnalCompanionPropertiesDialog : DialogBase
    {
        private HymnalCompanion hymnalCompanion;


        public HymnalCompanionPropertiesDialog(HymnalCompanion hymnalCompanion)
        {
            InitializeComponent();

            this.hymnalCompanion = hymnalCompanion;

            textName.Text = hymnalCompanion.Name;


            // Lists every hymnal in Globals.Hymnals and selects the companion's own hymnal, or
            // else the first entry.
            Hymnals hymnals = Globals.Hymnals;
            for (int i = 0; i < hymnals.Count; i++)
            {
                comboHymnals.Items.Add(hymnals[i]);
            }
            Hymnal h = hymnalCompanion.Hymnal;
            if (h != null)
            {
                comboHymnals.SelectedItem = h;
            }
            else
            {
                comboHymnals.SelectedIndex = 0;
            }
        }
        protected override void OnAccept()
        {
            base.OnAccept();
            hymnalCompanion.Name = textName.Text;
            hymnalCompanion.Hymnal = comboHymnals.SelectedItem as Hymnal;
        }
        protected override void OnValidateDialog(ValidateDialogEventArgs e)
        {
            base.OnValidateDialog(e);

            // Only an accepting close is checked. Each failed check shows a Flash message, moves
            // the user to the field and cancels the close.
            if (e.DialogResult != true)
                return;

            if (textName.Text.Length == 0)
            {
                Flash = "You have not yet named the Hymnal Companion.";
                textName.Focus();
                e.Cancel = true;
                return;
            }
            else
            {
                Hymnal h = comboHymnals.SelectedItem as Hymnal;
                if (h == null)
                {
                    Flash = "You have not selected the hymnal that this module is a companion to.";
                    // Opening the drop-down points the user straight at the missing choice.
                    comboHymnals.IsDropDownOpen = true;
                    e.Cancel = true;
                }

            }
        }
    }
}
