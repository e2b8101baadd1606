/*
 * Edits a PaperSettings object in place. The constructor copies its values into the controls, and
 * only OnAccept writes them back. A preset combo and the width, height and folded controls are
 * kept in step. Choosing a preset fills in the size and the fold, and any change to one of those
 * three picks the matching preset, or Custom. Music scale is shown as a percentage and can be
 * edited only while automatic scaling is off.
 */
using System.Windows;
using System.Windows.Controls;

using RENVATRA.Dialogs;
using RENVATRA.Documents;

namespace LANROTOR.Dialogs
{
    public partial class BulletinSizeDialog : DialogBase
    {
        /// <summary>
        /// Values match the combo's item positions, because SelectedIndex is cast to and from this
        /// enum.
        /// </summary>
        private enum PaperSizeIndex
        {
            LegalFolded = 0,
            LetterFolded = 1,
            LetterFull = 2,
            Custom = 3,
        }

        /// <summary>
        /// Held by reference and changed in place when the dialog is accepted.
        /// </summary>
        private PaperSettings settings;

        public BulletinSizeDialog(PaperSettings settings)
        {
            InitializeComponent();

            this.settings = settings;

            checkMusicAutoScale.IsChecked = settings.AutoScaleMusic;
            udWidth.Value = (decimal)settings.Size.Width;
            udHeight.Value = (decimal)settings.Size.Height;
            checkFolded.IsChecked = settings.IsFolded;
            // Stored as a fraction but shown as a percent, so 0.9 is shown as 90.
            udMusicScale.Value = (decimal)(settings.MusicScale * 100);
            udLeft.Value = (decimal)settings.Margins.Left;
            udTop.Value = (decimal)settings.Margins.Top;
            udRight.Value = (decimal)settings.Margins.Right;
            udBottom.Value = (decimal)settings.Margins.Bottom;
        }

        protected override void OnAccept()
        {
            base.OnAccept();

            settings.AutoScaleMusic = checkMusicAutoScale.IsChecked == true;
            settings.Size = new Size((double)udWidth.Value, (double)udHeight.Value);
            settings.IsFolded = checkFolded.IsChecked == true;
            // Converted back to a fraction, so 90 becomes 0.9.
            settings.MusicScale = (double)udMusicScale.Value / 100;
            settings.Margins = new Thickness((double)udLeft.Value, (double)udTop.Value, (double)udRight.Value, (double)udBottom.Value);
        }

        private void comboDefaultPaperSizes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Custom, or any other index such as -1 when nothing is selected, matches no case and
            // leaves the fields unchanged.
            switch ((PaperSizeIndex)comboDefaultPaperSizes.SelectedIndex)
            {
                case PaperSizeIndex.LegalFolded:
                    udWidth.Value = 14.0m;
                    udHeight.Value = 8.5m;
                    checkFolded.IsChecked = true;
                    break;

                case PaperSizeIndex.LetterFolded:
                    udWidth.Value = 11.0m;
                    udHeight.Value = 8.5m;
                    checkFolded.IsChecked = true;
                    break;

                case PaperSizeIndex.LetterFull:
                    udWidth.Value = 8.5m;
                    udHeight.Value = 11.0m;
                    checkFolded.IsChecked = false;
                    break;
            }
        }

        /// <summary>
        /// Uses exact comparisons against the preset values. For example, 14 by 8.5 folded selects
        /// LegalFolded, while 14 by 8.5 unfolded falls through to Custom.
        /// </summary>
        private void GuessPaperSize()
        {
            double width = (double)udWidth.Value;
            double height = (double)udHeight.Value;
            bool folded = checkFolded.IsChecked == true;

            PaperSizeIndex index;
            if (width == 14 && height == 8.5 && folded)
            {
                index = PaperSizeIndex.LegalFolded;
            }
            else if (width == 11 && height == 8.5 && folded)
            {
                index = PaperSizeIndex.LetterFolded;
            }
            else if (width == 8.5 && height == 11 && !folded)
            {
                index = PaperSizeIndex.LetterFull;
            }
            else
            {
                index = PaperSizeIndex.Custom;
            }

            comboDefaultPaperSizes.SelectedIndex = (int)index;
        }

        private void checkFolded_CheckedChanged(object sender, RoutedEventArgs e)
        {
            GuessPaperSize();
        }

        private void udWidth_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            GuessPaperSize();
        }

        private void udHeight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            GuessPaperSize();
        }

        private void checkMusicAutoScale_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) check state also enables manual scaling, because only an
            // explicit true disables it.
            udMusicScale.IsEnabled = checkMusicAutoScale.IsChecked != true;
        }
    }
}
