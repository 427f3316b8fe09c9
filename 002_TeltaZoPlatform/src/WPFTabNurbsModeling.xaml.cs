using ActiproSoftware.Windows.Controls.Ribbon.Controls;

namespace TeltaZo.Platform
{
    /// <summary>
    /// The ribbon tab called NMTab; its buttons are shown while a B-rep object is edited. The main
    /// window gives each named button its command (ConnectCommandsToTools).
    /// </summary>
    public partial class WPFTabNurbsModeling : Tab
    {
        public WPFTabNurbsModeling()
        {
            // Loads the XAML groups and buttons; the named fields stay null until then.
            InitializeComponent();
        }
    }
}
