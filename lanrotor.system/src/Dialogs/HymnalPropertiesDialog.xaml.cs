/*
 * A dialog that edits a hymnal's name and abbreviation. It fills both boxes from the hymnal when
 * it is built, and copies them back only on accept. Validation runs only when the dialog result is
 * true, and it checks the name first and then the abbreviation.
 */
using System.Windows;
using System.Windows.Controls;

using RENVATRA;
using RENVATRA.Dialogs;

namespace LANROTOR.Dialogs
{
    public partial class HymnalPropertiesDialog : DialogBase
    {
        public HymnalPropertiesDialog(LANROTOR.Data.Hymnal hymnal)
        {
            InitializeComponent();

            this.hymnal = hymnal;
            this.textName.Text = hymnal.Name;
            this.textAbbreviation.Text = hymnal.Abbreviation;
        }

        LANROTOR.Data.Hymnal hymnal;

        protected override void OnAccept()
        {
            base.OnAccept();

            hymnal.Name = this.textName.Text;
            hymnal.Abbreviation = this.textAbbreviation.Text;
        }

        protected override void OnValidateDialog(ValidateDialogEventArgs e)
        {
            base.OnValidateDialog(e);

            // Cancelling or closing skips the checks, so empty fields do not block leaving the
            // dialog.
            if (e.DialogResult == null || e.DialogResult == false)
                return;

            // The first empty field gets focus and cancels the accept, and the abbreviation is
            // checked only once a name is present.
            if (this.textName.Text.Length == 0)
            {
                this.Flash = "You have not supplied a name for this hymnal.";
                this.textName.Focus();
                e.Cancel = true;
                return;
            }

            if (this.textAbbreviation.Text.Length == 0)
            {
                this.Flash = "You have not supplied an abbreviation for this hymnal.";
                this.textAbbreviation.Focus();
                e.Cancel = true;
                return;
            }
        }
    }
}
