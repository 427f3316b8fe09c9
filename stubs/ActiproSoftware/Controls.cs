// Stand-in for ActiproSoftware's shared WPF controls (outside UI library): the glass window, the
// animated expander and the shared event arguments. Plain WPF underneath.
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows
{
    /// <summary>Arguments of a string property change (e.g. MaskedTextBox.TextChanged).</summary>
    public class StringPropertyChangedRoutedEventArgs : RoutedEventArgs
    {
        public StringPropertyChangedRoutedEventArgs(string oldValue, string newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string OldValue { get; }
        public string NewValue { get; }
    }
}

namespace ActiproSoftware.Windows.Controls
{
    /// <summary>A window with a glass frame: a plain WPF window.</summary>
    public class GlassWindow : Window
    {
        public static readonly DependencyProperty IsMaximizeButtonVisibleProperty =
            DependencyProperty.Register(nameof(IsMaximizeButtonVisible), typeof(bool), typeof(GlassWindow),
                new PropertyMetadata(true));

        public bool IsMaximizeButtonVisible
        {
            get { return (bool)GetValue(IsMaximizeButtonVisibleProperty); }
            set { SetValue(IsMaximizeButtonVisibleProperty, value); }
        }
    }

    /// <summary>An expander that animates opening and closing: a plain WPF expander.</summary>
    public class AnimatedExpander : Expander
    {
        public static readonly DependencyProperty HeaderPaddingProperty =
            DependencyProperty.Register(nameof(HeaderPadding), typeof(Thickness), typeof(AnimatedExpander));

        public Thickness HeaderPadding
        {
            get { return (Thickness)GetValue(HeaderPaddingProperty); }
            set { SetValue(HeaderPaddingProperty, value); }
        }
    }
}
