/*
 * An inline element that shows a responsorial marker: an icon glyph in a symbol font, a gray bar
 * separator, and the text in a smaller UI font. Icon and Text are dependency properties, and a
 * change to either rewrites both runs through ShowWhich.
 */
using System;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;

namespace LANROTOR.Documents
{
    /// <summary>
    /// Responsorial indication
    /// </summary>
    public class ResponsorialSpan : Span
    {
        public static readonly DependencyProperty IconProperty;
        public static readonly DependencyProperty TextProperty;

        /// <summary>
        /// Kept so that ShowWhich can refill the icon and content runs without searching the
        /// inlines.
        /// </summary>
        Run runLeft;
        Run runContent;

        static ResponsorialSpan()
        {
            // The defaults are icon L and empty text. Default values do not raise the change
            // callbacks, so the runs stay empty until a property is set.
            IconProperty = DependencyProperty.Register("Icon", typeof(RENVATRA.Documents.ResponsorialIcon), typeof(ResponsorialSpan), new FrameworkPropertyMetadata(RENVATRA.Documents.ResponsorialIcon.L, FrameworkPropertyMetadataOptions.None, IconPropertyChanged));
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ResponsorialSpan), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None, TextPropertyChanged));
        }

        public ResponsorialSpan()
        {
            Span s;

            // Each run sits in its own span so that the font, size and color apply to that part
            // only.
            this.Inlines.Add(s = new Span(this.runLeft = new Run()));
            s.FontFamily = new FontFamily("LANROTORSymbol");
            s.FontSize = 15;

            this.Inlines.Add(s = new Span(new Run(" | ")));
            s.Foreground = Brushes.DarkGray;

            this.Inlines.Add(s = new Span(this.runContent = new Run()));
            s.FontFamily = new FontFamily("Segoe UI");
            s.FontSize = 12;
        }

        #region Dependency Properties

        public RENVATRA.Documents.ResponsorialIcon Icon
        {
            get { return (RENVATRA.Documents.ResponsorialIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        #endregion

        private void ShowWhich()
        {
            // The icon is converted to a string and shown in the LANROTORSymbol font set in the
            // constructor.
            this.runLeft.Text = new RENVATRA.Documents.ResponsorialIconTypeConverter().ConvertToString(this.Icon);
            this.runContent.Text = this.Text;
        }

        static void IconPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and receives any DependencyObject, so the cast is checked
            // before the refresh.
            ResponsorialSpan responsorialSpan = o as ResponsorialSpan;
            if (responsorialSpan != null) {
                responsorialSpan.ShowWhich();
            }
        }

        private static void TextPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ResponsorialSpan responsorialSpan = o as ResponsorialSpan;
            if (responsorialSpan != null) {
                responsorialSpan.ShowWhich();
            }
        }
    }
}
