/*
 * Edits a tune record through two text boxes, a name and a meter. DisplayValue takes the record
 * from Value and fills both boxes. After that, the TextChanged handlers write each keystroke
 * straight back into the record. Validation refuses an empty meter. Other changes to the record's
 * name are copied back into the name box.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;

using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Data;

#endregion

namespace LANROTOR.Controls.Editors
{
    public partial class TuneEditor : RecordEditorBase
    {
        #region Constructors

        public TuneEditor()
        {
            InitializeComponent();
        }

        #endregion

        #region Instance Variables

        /// <summary>
        /// The record being edited, or null when Value is not a Tune. Every handler checks it
        /// first, so nothing is written while no tune is shown.
        /// </summary>
        LANROTOR.Data.Tune tune;

        #endregion

        #region Methods

        protected override void OnValidateControl(System.ComponentModel.CancelEventArgs e)
        {
            if (tune == null)
                return;

            // An empty meter stops validation here: it sets the message, flashes the box and
            // cancels, so base validation is skipped.
            if (textMeter.Text.Length == 0)
            {
                Flash = "What is the meter of " + textName.Text + "?";
                FlashControl(textMeter);
                e.Cancel = true;
                return;
            }

            base.OnValidateControl(e);
        }

        /// <summary>
        /// Left empty because the TextChanged handlers have already copied each edit into the
        /// record.
        /// </summary>
        protected override void _ApplyEdits(bool duringDisplayValue)
        { }

        protected override void FlashName()
        {
            FlashControl(this.textName);
        }
        
        protected override void DisplayValue()
        {
            // The field is assigned before the boxes are filled, so any TextChanged raised by
            // SetText writes to the new record, not the old one.
            this.tune = this.Value as LANROTOR.Data.Tune;

            if (tune != null)
            {
                this.textName.SetText(tune.Name);
                this.textMeter.SetText(tune.meter);
            }
            else
            {
                this.textName.SetText("");
                this.textMeter.SetText("");
            }
        }

        protected override void OnRecordFieldChanged(RecordFieldChangedEventArgs e)
        {
            if (tune == null)
                return;

            // Only the "name" field is mirrored; changes to other fields leave the boxes as they
            // are.
            if (e.Field.Equals("name"))
                textName.Text = tune.Name;
        }
        #endregion

        #region Event Handlers

        private void textName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tune != null)
                tune.Name = textName.Text;
        }

        private void textMeter_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tune != null)
                tune.meter = textMeter.Text;
        }

        #endregion
    }
}
