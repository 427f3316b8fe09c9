// Stand-in for PlatformCore (outside platform control library): the decimal text box that 002's
// ResizeObjectControl.xaml names (assembly=PlatformCore). A plain WPF text box underneath.
using System.Windows.Controls;

namespace TeltaZo.Power.Platform
{
    /// <summary>A text box for a decimal number; the caller reads and writes its Text.</summary>
    public class DecimalTextBox : TextBox
    {
    }
}
