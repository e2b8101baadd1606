using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls;
using LANROTOR.Data.BibleML;
using RENVATRA.Xml;

namespace LANROTOR.Controls
{
    /// <summary>
    /// Interaction logic for BmlEditor.xaml
    /// </summary>
    public partial class BmlEditor : UserControl, ICanHasChanges
    {
        private BmlToXamlTranslator translator;
        private bool hasChanges = false;

        /// <summary>
        /// Creates a new BmlEditor instance.
        /// </summary>
        public BmlEditor()
        {
            InitializeComponent();

            translator = new BmlToXamlTranslator();

            // The checkbox states are taken from the translator's defaults. Setting them here
            // raises the changed handlers, which retranslate.
            this.checkContextualizations.IsChecked = (translator.ContextualizationMode == ContextualizationMode.On);
            this.checkPointing.IsChecked = translator.IncludeChantPointing;
        }

        /// <summary>
        /// Gets or sets the BibleML code, which determines the contents of the translated output.
        /// </summary>
        public string Bml
        {
            get
            {
                // Reading the property clears the change flag. HasChanges therefore becomes true
                // again only after the next text change.
                this.hasChanges = false;

                return XmlParser.RemoveCosmeticWhiteSpace(this.textBml.Text);
            }
            set
            {
                // Setting the text raises TextChanged, which sets the flag. It is cleared again
                // after the assignment so that loaded content does not count as a change.
                this.textBml.Text = XmlParser.AddCosmeticWhiteSpace(value);
                this.hasChanges = false;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether changes
        /// have been made to the Bml.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                return this.hasChanges;
            }
        }

        /// <summary>
        /// Handles changes to the textBml control and refreshes the translation.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBml_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshXaml();

            // Any edit to the text counts as a change.
            this.hasChanges = true;
        }

        /// <summary>
        /// Performs a translation from Bible ML to XAML and outputs the
        /// result to the viewer control.
        /// </summary>
        private void RefreshXaml()
        {
            this.viewer.Xaml = translator.Translate(XmlParser.RemoveCosmeticWhiteSpace(this.textBml.Text));
        }

        private void checkContextualizations_CheckedChanged(object sender, RoutedEventArgs e)
        {
            translator.ContextualizationMode = (checkContextualizations.IsChecked.Value ? ContextualizationMode.On : ContextualizationMode.Off);

            RefreshXaml();
        }

        private void checkPointing_CheckedChanged(object sender, RoutedEventArgs e)
        {
            translator.IncludeChantPointing = checkPointing.IsChecked.Value;

            RefreshXaml();
        }

        private void checkWrapText_CheckedChanged(object sender, RoutedEventArgs e)
        {
            this.textBml.TextWrapping = (this.checkWrapText.IsChecked == true ? TextWrapping.Wrap : TextWrapping.NoWrap);
        }
    }
}
