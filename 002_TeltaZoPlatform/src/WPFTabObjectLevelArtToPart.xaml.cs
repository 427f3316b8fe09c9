using ActiproSoftware.Windows.Controls.Ribbon.Controls;

namespace TeltaZo.Platform
{
    /// <summary>
    /// The ribbon tab called OLATPTab, the object-level tools (used while nothing is being
    /// edited). The main window gives each named button its command (ConnectCommandsToTools).
    /// </summary>
    public partial class WPFTabObjectLevelArtToPart : Tab
    {
        public WPFTabObjectLevelArtToPart()
        {
            // Loads the XAML groups and buttons; the named fields stay null until then.
            InitializeComponent();
        }
    }
}
