// Stand-in for ActiproSoftware's shared WPF controls (outside UI library): the glass window, the
// animated expander and the shared event arguments. Plain WPF underneath.
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows
{
    /// <summary>Arguments of a string property change (e.g. MaskedTextBox.TextChanged).</summary>
    public class StringPropertyChangedRoutedEventArgs : RoutedEventArgs
    {
    }
}

namespace ActiproSoftware.Windows.Controls
{
    /// <summary>A window with a glass frame: a plain WPF window.</summary>
    public class GlassWindow : Window
    {
        public bool IsMaximizeButtonVisible { get; set; } = true;
    }

    /// <summary>An expander that animates opening and closing: a plain WPF expander.</summary>
    public class AnimatedExpander : Expander
    {
        public Thickness HeaderPadding { get; set; }
    }
}
