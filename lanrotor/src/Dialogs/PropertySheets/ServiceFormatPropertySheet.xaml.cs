/*
 * Shows and edits the default formatting choices held in the IEditableFormattingContext given to
 * the constructor. There is a content type and a caption source for each of hymns, readings,
 * propers and liturgies, plus five include flags. DisplayProperties copies the context's values
 * into radio buttons and check boxes. SaveProperties copies the control state back, either to that
 * same context or to another one passed in. RevertProperties re-runs the display step, so unsaved
 * edits exist only in the controls, and validation is left entirely to the base control.
 */
using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls;
using LANROTOR.Data;

namespace LANROTOR.Dialogs.PropertySheets
{
    /// <summary>
    /// Interaction logic for ServiceFormatPropertySheet.xaml
    /// </summary>
    public partial class ServiceFormatPropertySheet : FlashControlBase, IPropertySheet
    {
        // Variables

        private IEditableFormattingContext settings;

        // Constructors

        public ServiceFormatPropertySheet(IEditableFormattingContext settings)
        {
            // InitializeComponent creates the radio buttons and check boxes, so it has to run
            // before DisplayProperties or SaveProperties touch them.
            this.InitializeComponent();
            // The context is kept for DisplayProperties and the parameterless SaveProperties, and
            // nothing is read from it until DisplayProperties runs.
            this.settings = settings;
        }
        
        // IPropertySheet Interface

        public string Header
        {
            get
            {
                return "Service Format";
            }
        }

        /// <summary>
        /// Loads the stored defaults into the controls. Any content type other than Title or Melody
        /// shows as Text, and any caption source other than None or PackageName shows as Element,
        /// so exactly one button in each group is checked.
        /// </summary>
        public void DisplayProperties()
        {
            // Display Content

            ContentType contentType = settings.DefaultContentTypeForHymns;
            // SaveProperties tests Title, then Melody, then falls back to Text, the same order
            // used here, so a Title, Melody or Text value round-trips unchanged through display
            // and save.
            if (contentType == ContentType.Title)
                this.radioHymnTitle.IsChecked = true;
            else if (contentType == ContentType.Melody)
                this.radioHymnMelody.IsChecked = true;
            else
                this.radioHymnText.IsChecked = true;
            // The one local is reused for all four groups, and each block reloads it from its own
            // property before comparing.
            contentType = settings.DefaultContentTypeForReadings;
            if (contentType == ContentType.Title)
                this.radioReadingTitle.IsChecked = true;
            else if (contentType == ContentType.Melody)
                this.radioReadingMelody.IsChecked = true;
            else
                this.radioReadingText.IsChecked = true;
            contentType = settings.DefaultContentTypeForPropers;
            if (contentType == ContentType.Title)
                this.radioProperTitle.IsChecked = true;
            else if (contentType == ContentType.Melody)
                this.radioProperMelody.IsChecked = true;
            else
                this.radioProperText.IsChecked = true;
            contentType = settings.DefaultContentTypeForLiturgies;
            if (contentType == ContentType.Title)
                this.radioLiturgyTitle.IsChecked = true;
            else if (contentType == ContentType.Melody)
                this.radioLiturgyMelody.IsChecked = true;
            else
                this.radioLiturgyText.IsChecked = true;

            // Display Captions

            switch (settings.DefaultCaptionNameForHymns)
            {
                // None maps to the "Hidden" button and PackageName to "Package"; every other
                // source, including ElementName, lands on "Element".
                case CaptionNameSource.None:
                    this.radioHymnHidden.IsChecked = true;
                    break;
                case CaptionNameSource.PackageName:
                    this.radioHymnPackage.IsChecked = true;
                    break;
                default:
                    this.radioHymnElement.IsChecked = true;
                    break;
            }
            switch (settings.DefaultCaptionNameForReadings)
            {
                case CaptionNameSource.None:
                    this.radioReadingHidden.IsChecked = true;
                    break;
                case CaptionNameSource.PackageName:
                    this.radioReadingPackage.IsChecked = true;
                    break;
                default:
                    this.radioReadingElement.IsChecked = true;
                    break;
            }
            switch (settings.DefaultCaptionNameForPropers)
            {
                case CaptionNameSource.None:
                    this.radioProperHidden.IsChecked = true;
                    break;
                case CaptionNameSource.PackageName:
                    this.radioProperPackage.IsChecked = true;
                    break;
                default:
                    this.radioProperElement.IsChecked = true;
                    break;
            }
            switch (settings.DefaultCaptionNameForLiturgies)
            {
                case CaptionNameSource.None:
                    this.radioLiturgyHidden.IsChecked = true;
                    break;
                case CaptionNameSource.PackageName:
                    this.radioLiturgyPackage.IsChecked = true;
                    break;
                default:
                    this.radioLiturgyElement.IsChecked = true;
                    break;
            }

            // Display Options

            this.checkChantPointing.IsChecked = settings.IncludeChantPointing;
            this.checkHeadings.IsChecked = settings.IncludeHeadings;
            this.checkStanzaNumbers.IsChecked = settings.IncludeStanzaNumbers;
            this.checkVerseNumbers.IsChecked = settings.IncludeVerseNumbers;
            // checkWOC is the box bound to IncludeWordsOfChristInRed.
            this.checkWOC.IsChecked = settings.IncludeWordsOfChristInRed;
        }

        public void RevertProperties()
        {
            // Discards the edits by showing the stored settings again.
            DisplayProperties();
        }

        public void SaveProperties()
        {
            // Delegates to the overload with the stored context, so both save paths share a single
            // control-to-setting mapping.
            SaveProperties(this.settings);
        }

        /// <summary>
        /// Writes the current control state to the given context rather than the one passed to the
        /// constructor, so the same choices can be applied to another context. Each group falls
        /// back to Text or ElementName when neither of its other buttons is checked, matching
        /// the fallback used when displaying.
        /// </summary>
        public void SaveProperties(IEditableFormattingContext context)
        {
            // Save Content

            if (radioHymnTitle.IsChecked == true)
                context.DefaultContentTypeForHymns = ContentType.Title;
            else if (radioHymnMelody.IsChecked == true)
                context.DefaultContentTypeForHymns = ContentType.Melody;
            else
                context.DefaultContentTypeForHymns = ContentType.Text;
            // IsChecked is a nullable bool, so == true treats null and false alike, and a button
            // in either state falls through to the next test.
            if (radioReadingTitle.IsChecked == true)
                context.DefaultContentTypeForReadings = ContentType.Title;
            else if (radioReadingMelody.IsChecked == true)
                context.DefaultContentTypeForReadings = ContentType.Melody;
            else
                context.DefaultContentTypeForReadings = ContentType.Text;
            if (radioProperTitle.IsChecked == true)
                context.DefaultContentTypeForPropers = ContentType.Title;
            else if (radioProperMelody.IsChecked == true)
                context.DefaultContentTypeForPropers = ContentType.Melody;
            else
                context.DefaultContentTypeForPropers = ContentType.Text;
            if (radioLiturgyTitle.IsChecked == true)
                context.DefaultContentTypeForLiturgies = ContentType.Title;
            else if (radioLiturgyMelody.IsChecked == true)
                context.DefaultContentTypeForLiturgies = ContentType.Melody;
            else
                context.DefaultContentTypeForLiturgies = ContentType.Text;

            // Save Captions

            if (radioHymnHidden.IsChecked == true)
                context.DefaultCaptionNameForHymns = CaptionNameSource.None;
            else if (radioHymnPackage.IsChecked == true)
                context.DefaultCaptionNameForHymns = CaptionNameSource.PackageName;
            else
                context.DefaultCaptionNameForHymns = CaptionNameSource.ElementName;
            // For example, if neither Hidden nor Package is checked, ElementName is written even
            // when the Element button itself is not checked.
            if (radioReadingHidden.IsChecked == true)
                context.DefaultCaptionNameForReadings = CaptionNameSource.None;
            else if (radioReadingPackage.IsChecked == true)
                context.DefaultCaptionNameForReadings = CaptionNameSource.PackageName;
            else
                context.DefaultCaptionNameForReadings = CaptionNameSource.ElementName;
            if (radioProperHidden.IsChecked == true)
                context.DefaultCaptionNameForPropers = CaptionNameSource.None;
            else if (radioProperPackage.IsChecked == true)
                context.DefaultCaptionNameForPropers = CaptionNameSource.PackageName;
            else
                context.DefaultCaptionNameForPropers = CaptionNameSource.ElementName;
            if (radioLiturgyHidden.IsChecked == true)
                context.DefaultCaptionNameForLiturgies = CaptionNameSource.None;
            else if (radioLiturgyPackage.IsChecked == true)
                context.DefaultCaptionNameForLiturgies = CaptionNameSource.PackageName;
            else
                context.DefaultCaptionNameForLiturgies = CaptionNameSource.ElementName;

            // Save Options

            context.IncludeChantPointing = checkChantPointing.IsChecked == true;
            // Comparing with true turns a null IsChecked into false, so every flag gets a definite
            // value.
            context.IncludeHeadings = checkHeadings.IsChecked == true;
            context.IncludeStanzaNumbers = checkStanzaNumbers.IsChecked == true;
            context.IncludeVerseNumbers = checkVerseNumbers.IsChecked == true;
            context.IncludeWordsOfChristInRed = checkWOC.IsChecked == true;
        }
        /// <summary>
        /// An explicit interface member that only forwards to the base ValidateControl, so a caller
        /// using the IPropertySheet interface gets the base control's validation.
        /// </summary>
        bool IPropertySheet.ValidateControl()
        {
            return base.ValidateControl();
        }

        /// <summary>
        /// Passes e to the base handler unchanged, so validation here is whatever FlashControlBase
        /// does.
        /// </summary>
        protected override void OnValidateControl(System.ComponentModel.CancelEventArgs e)
        {
            base.OnValidateControl(e);
        }
    }
}
