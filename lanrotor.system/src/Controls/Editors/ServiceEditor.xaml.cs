/*
 * Edits one Service record. DisplayValue shows the record's date and name and hands the record to
 * the embedded element editor, which owns the liturgy elements and tracks their changes. Both
 * change tracking and applying edits are delegated to that editor, and the constructor limits
 * which liturgy element types it offers.
 */
using System.Windows;
using System.Windows.Controls;
using LANROTOR.Data;
namespace LANROTOR.Controls.Editors
{

    public partial class ServiceEditor : RecordEditorBase 
    {
        private Service service;

        public ServiceEditor()
        {
            InitializeComponent();
            // Default set of element types a service may contain; AllowedElementTypes can replace
            // it after construction.
            editor.AllowedElementTypes = new LiturgyElementType[]
                                            {
                                                LiturgyElementTypes.Caption, LiturgyElementTypes.CommonElement, 
                                                LiturgyElementTypes.Collect, LiturgyElementTypes.Default, 
                                                LiturgyElementTypes.Group, LiturgyElementTypes.Heading,
                                                LiturgyElementTypes.Hymn, LiturgyElementTypes.OptionGroup,
                                                LiturgyElementTypes.Proper, LiturgyElementTypes.Reading, 
                                                LiturgyElementTypes.Rubric, LiturgyElementTypes.SharedRole
                                            };
        }

        /// <summary>
        /// Reads and writes straight through to the embedded editor, so there is no separate copy
        /// to keep in sync.
        /// </summary>
        public LiturgyElementType[] AllowedElementTypes
        {
            get
            {
                return editor.AllowedElementTypes;
            }
            set
            {
                editor.AllowedElementTypes = value;
            }
        }


        /// <summary>
        /// Edits are pushed into the record only on a real apply, not while a value is being
        /// displayed.
        /// </summary>
        protected override void _ApplyEdits(bool duringDisplayValue)
        {
            if (!duringDisplayValue)
                editor.ApplyEdits();
        }

        protected override bool CalculateHasChanges()
        {
            return editor.HasChanges;
        }

        protected override void OnValidateControl(System.ComponentModel.CancelEventArgs e)
        {
        }


        protected override void OnRecordFieldChanged(RENVATRA.Data.RecordFieldChangedEventArgs e)
        {
        }

        protected override void DisplayValue()
        {
        
            // The editor gets the record before the null check, so a null or non-Service Value
            // also clears the editor.
            service = Value as Service;
            editor.CurrentRecord = service;
            

            if (service == null)
            {
                textDate.Text = "None selected";
                textName.SetText("");
                return;
            }

            // ToLongDateString formats the date in the current culture.
            textDate.Text = service.Date.ToLongDateString();
            textName.SetText(service.Name);
        }

        private void textName_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void comboHoliday_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }


    }
}
