/*
 * Value is a dependency property whose change callback is the one place that rewrites the text and
 * raises the routed ValueChanged. Bindings, code, typing, buttons and arrow keys all end in that
 * callback. Typed text is not applied live: ReadText parses it with the current culture and sets
 * Value, or restores the formatted value when parsing fails. Stepping first applies any pending
 * text, then adds direction times Increment.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RENVATRA.Controls
{
    /// <summary>
    /// A number box with up and down buttons. The text is read when it loses focus or Enter is
    /// pressed; text that is no number puts the last value back. The arrow keys and buttons step
    /// by Increment. Each change of Value raises ValueChanged.
    /// </summary>
    public class NumericUpDown : UserControl
    {
        /// <summary>
        /// A binding on Value is two-way by default, so it receives typed and stepped edits back.
        /// The default is 0m.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(decimal), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValuePropertyChanged));

        /// <summary>
        /// The default step is 0.1. No bounds are applied, so Value may go negative; a step that
        /// leaves decimal's range throws OverflowException in Step.
        /// </summary>
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(decimal), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0.1m));

        /// <summary>
        /// The event bubbles, so a parent can handle ValueChanged for several of these controls at
        /// once.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(NumericUpDown));

        private readonly TextBox textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center, MinWidth = 50 };

        public NumericUpDown()
        {
            var up = new RepeatButton { Content = "\u25B2", FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            var down = new RepeatButton { Content = "\u25BC", FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            // A RepeatButton keeps raising Click while it is held down, so holding a button keeps
            // stepping.
            up.Click += (sender, e) => Step(1);
            down.Click += (sender, e) => Step(-1);

            var buttons = new UniformGrid { Rows = 2, Columns = 1 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);

            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Right);
            panel.Children.Add(buttons);
            panel.Children.Add(textBox);
            this.Content = panel;

            // The change callback does not run for the default value, so the initial text is
            // written here.
            textBox.Text = FormatValue(Value);
            textBox.LostFocus += (sender, e) => ReadText();
            textBox.PreviewKeyDown += textBox_PreviewKeyDown;
        }

        public event RoutedPropertyChangedEventHandler<decimal> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public decimal Increment
        {
            get { return (decimal)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        protected virtual void OnValueChanged(RoutedPropertyChangedEventArgs<decimal> e)
        {
            RaiseEvent(e);
        }

        private static void ValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NumericUpDown)d;
            // The text is rewritten even when the change came from typing, so it shows the
            // normalized form, for example "2.50000" becomes "2.5".
            control.textBox.Text = FormatValue((decimal)e.NewValue);
            control.OnValueChanged(new RoutedPropertyChangedEventArgs<decimal>((decimal)e.OldValue, (decimal)e.NewValue, ValueChangedEvent));
        }

        private static string FormatValue(decimal value)
        {
            // "0.###" shows at most three decimals and drops trailing zeros: 3.10 shows "3.1",
            // 1.2344 shows "1.234" and 5 shows "5". Value itself keeps its full precision.
            return value.ToString("0.###", CultureInfo.CurrentCulture);
        }

        private void Step(int direction)
        {
            // Reading first makes the step start from a typed but not yet applied number. With
            // text "7" and Value 5, Up gives 7.1, not 5.1.
            ReadText();
            Value += direction * Increment;
        }

        private void ReadText()
        {
            decimal value;
            // NumberStyles.Number accepts a sign, group separators and a decimal point, but not
            // exponents or currency symbols. Empty or invalid text fails and restores the last
            // value.
            if (decimal.TryParse(textBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value))
                Value = value;
            else
                textBox.Text = FormatValue(Value);
        }

        private void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Enter is not marked handled, so the key still goes on to the TextBox.
                case Key.Enter:
                    ReadText();
                    break;
                case Key.Up:
                    Step(1);
                    // Marking Up and Down handled keeps the TextBox from also acting on these
                    // keys.
                    e.Handled = true;
                    break;
                case Key.Down:
                    Step(-1);
                    e.Handled = true;
                    break;
            }
        }
    }
}
