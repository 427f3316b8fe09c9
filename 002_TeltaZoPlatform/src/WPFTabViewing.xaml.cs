using ActiproSoftware.Windows.Controls.Ribbon.Controls;

namespace TeltaZo.Platform
{
    /// <summary>
    /// The ribbon tab called VTab; its buttons are shown at all times. The main window gives each
    /// named button its command (ConnectCommandsToTools).
    /// </summary>
    public partial class WPFTabViewing : Tab
    {
        public WPFTabViewing()
        {
            // Loads the XAML groups and buttons; the named fields stay null until then.
            InitializeComponent();
        }
    }
}
