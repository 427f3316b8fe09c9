// Stand-in for ActiproSoftware's WPF editors (outside UI library): the masked text box and the
// integer edit box. Plain WPF text boxes underneath; no mask or spinner.
using System;
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Editors
{
    /// <summary>A text box whose TextChanged carries the library's string-change arguments.</summary>
    public class MaskedTextBox : TextBox
    {
        public MaskedTextBox()
        {
            base.TextChanged += (sender, e) => TextChanged?.Invoke(this, new StringPropertyChangedRoutedEventArgs());
        }

        public new event EventHandler<StringPropertyChangedRoutedEventArgs> TextChanged;
    }

    /// <summary>A box for editing an integer; Value follows the text and is null when it is not a number.</summary>
    public class Int32EditBox : TextBox
    {
        public Int32EditBox()
        {
            base.TextChanged += (sender, e) =>
            {
                int v;
                Value = int.TryParse(Text, out v) ? v : (int?)null;
            };
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(int?), typeof(Int32EditBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((Int32EditBox)d).Text = e.NewValue?.ToString() ?? string.Empty));

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>The value the box starts from when it has none.</summary>
        public int? InitialValue { get; set; }

        public Visibility SpinnerVisibility { get; set; }
    }
}
