/*
 * Dialog for editing one subcaption string, read and written through SubcaptionText; set it before
 * showing so the text box starts with the current value.
 */
using RENVATRA;
using RENVATRA.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LANROTOR.Dialogs
{
    /// <summary>
    /// Interaction logic for EditSubcaptionDialog.xaml
    /// </summary>
    public partial class EditSubcaptionDialog : RENVATRA.Dialogs.DialogBase
    {
        public EditSubcaptionDialog()
        {
            InitializeComponent();
        }

        public string SubcaptionText
        {
            get
            {
                return textSubcaption.Text;
            }
            set
            {
                textSubcaption.Text = value;
            }
        }

        protected override void OnFirstActivation(EventArgs e)
        {
            base.OnFirstActivation(e);
            // On first activation all text is selected and focused, so typing replaces the old
            // subcaption at once.
            textSubcaption.SelectAll();
            textSubcaption.Focus();
        }

    }
}
