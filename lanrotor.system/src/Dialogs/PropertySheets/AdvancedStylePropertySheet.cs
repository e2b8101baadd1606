/*
 * Shows and edits a text transformation's letter case, prefix and suffix in a property sheet.
 * Assigning TextTransformation fills the controls through DisplayProperties, and each control's
 * change handler then writes straight back into that same object, so edits take effect at once and
 * RevertProperties and SaveProperties are empty. The isPropertyInternallySet flag, shared by all
 * handlers, stops writes made by the sheet itself from flowing back into the object.
 */
using System.Windows;
using System.Windows.Controls;

using RENVATRA.Documents;
using System.ComponentModel;
using RENVATRA.Controls;
using RENVATRA;

namespace LANROTOR.Dialogs.PropertySheets
{
	/// <summary>
	/// Interaction logic for AdvancedStylePropertySheet.xaml
	/// </summary>

	public partial class AdvancedStylePropertySheet : RENVATRA.Controls.FlashControlBase, RENVATRA.Controls.IPropertySheet
	{
        ITextTransformation style;
        bool isPropertyInternallySet;

		public AdvancedStylePropertySheet()
		{
			this.InitializeComponent();
		}

        public string Header
        {
            get { return "Advanced"; }
        }

        public ITextTransformation TextTransformation
        {
            get { return style; }
            // A redisplay happens only when a different object is assigned; reassigning the same
            // object after it changed elsewhere leaves the controls stale.
            set
            {
                if (style != value)
                {
                    style = value;
                    DisplayProperties();
                }
            }
        }

        public void DisplayProperties()
        {
            // With no object, the controls keep whatever they last showed.
            if (style == null)
                return;

            isPropertyInternallySet = true;
            checkAllCaps.IsChecked = (style.LetterCase == LetterCase.Upper);
            checkAllLower.IsChecked = (style.LetterCase == LetterCase.Lower);
            textPrefix.SetText(style.Prefix);
            textSuffix.SetText(style.Suffix);
            isPropertyInternallySet = false;
        }

        public void RevertProperties() { }

        public void SaveProperties() { }

        protected override void OnValidateControl(CancelEventArgs e)
        {
 	        base.OnValidateControl(e);
        }

        private void textPrefix_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isPropertyInternallySet)
                return;

            if (style == null)
                return;

            style.Prefix = textPrefix.Text;
        }

        private void textSuffix_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isPropertyInternallySet)
                return;

            if (style == null)
                return;

            style.Suffix = textSuffix.Text;
        }

        private void checkAllCaps_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (checkAllCaps.IsChecked == true)
            {
                // The previous flag value is restored rather than cleared, so when
                // DisplayProperties sets this box the flag stays raised for its remaining lines.
                bool t = isPropertyInternallySet;
                isPropertyInternallySet = true;
                // With the flag raised, the other box's handler returns early instead of writing
                // LetterCase.Normal before this handler writes Upper.
                checkAllLower.IsChecked = false;
                isPropertyInternallySet = t;
            }

            if (isPropertyInternallySet)
                return;

            if (style == null)
                return;

            // Unchecking by the user gives Normal, even if All lower was never checked before.
            style.LetterCase = checkAllCaps.IsChecked == true ? LetterCase.Upper : LetterCase.Normal;
        }

        private void checkAllLower_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (checkAllLower.IsChecked == true)
            {
                bool t = isPropertyInternallySet;
                isPropertyInternallySet = true;
                checkAllCaps.IsChecked = false;
                isPropertyInternallySet = t;
            }

            if (isPropertyInternallySet)
                return;

            if (style == null)
                return;

            style.LetterCase = checkAllLower.IsChecked == true ? LetterCase.Lower : LetterCase.Normal;
        }

        private void checkKeepCaptionWithNext_CheckedChanged(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Explicit interface member that forwards to the base validation.
        /// </summary>
        bool IPropertySheet.ValidateControl()
        {
            return base.ValidateControl();
        }
    }
}
