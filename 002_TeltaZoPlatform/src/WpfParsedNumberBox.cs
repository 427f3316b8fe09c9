using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TeltaZo.ExpressionParser;

namespace TeltaZo.Platform
{
    /// <summary>
    /// A text box for one number. What is typed is parsed as an expression by the platform's
    /// expression parser (so "2*3" or "10mm" are accepted) when Enter is pressed or the box
    /// loses the keyboard focus, and the result becomes Value. Text that does not parse or
    /// evaluate leaves Value as it was, and the box shows Value again. A null Value shows an empty
    /// box, as for a setting whose selected objects disagree. Text left as shown is not parsed
    /// again, so moving the focus through the box does not round Value to its displayed digits.
    /// </summary>
    public class WpfParsedNumberBox : TextBox
    {
        private string m_shownText = string.Empty;

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double?), typeof(WpfParsedNumberBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((WpfParsedNumberBox)d).ShowValue()));

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Commit();
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            Commit();
            base.OnLostKeyboardFocus(e);
        }

        private void Commit()
        {
            if (Text == m_shownText)
                return;
            Tokenizer tokenizer = new Tokenizer();
            tokenizer.LoadBuffer(Text);
            bool executionError;
            double value = tokenizer.EvaluateExpression(out executionError);
            if (!executionError && tokenizer.IsValidExpression())
                Value = value;
            ShowValue();
        }

        private void ShowValue()
        {
            m_shownText = Value.HasValue ? Value.Value.ToString() : string.Empty;
            Text = m_shownText;
        }
    }
}
