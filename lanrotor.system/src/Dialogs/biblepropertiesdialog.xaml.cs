using RENVATRA.Dialogs;
using LANROTOR.Data;

namespace LANROTOR.Dialogs
{
    public partial class BiblePropertiesDialog : DialogBase
    {
        private Bible bible;

        public BiblePropertiesDialog(Bible bible)
        {
            InitializeComponent();

            this.bible = bible;
            this.textName.Text = bible.Name;
            this.textAbbreviation.Text = bible.Abbreviation;
            this.textCopyright.Text = bible.Copyright;
        }

        #region Dialog Base

        protected override void OnAccept()
        {
            base.OnAccept();

            // The Bible is changed only on accept, so cancelling leaves it untouched.
            this.bible.Name = this.textName.Text;
            this.bible.Abbreviation = this.textAbbreviation.Text;
            this.bible.Copyright = this.textCopyright.Text;
        }

        protected override void OnValidateDialog(ValidateDialogEventArgs e)
        {
            base.OnValidateDialog(e);

            // Checks run only for an accepting result; cancelling closes without validation.
            if (e.DialogResult != true) {
                return;
            }

            if (this.textName.Text.Length == 0) {
                this.Flash = "You have not supplied a name for this translation of the Bible.";
                this.textName.Focus();
                e.Cancel = true;
                return;
            }

            if (this.textAbbreviation.Text.Length == 0) {
                this.Flash = "You have not supplied an abbreviation for this translation of the Bible.";
                this.textAbbreviation.Focus();
                e.Cancel = true;
            }
        }

        #endregion
    }
}
