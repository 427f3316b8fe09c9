using ActiproSoftware.Windows.Controls.Ribbon.Controls;

namespace TeltaZo.Platform
{
    /// <summary>
    /// The ribbon tab called SKTab; its buttons are shown while a sketch object is edited. The main
    /// window gives each named button its command (ConnectCommandsToTools).
    /// </summary>
    public partial class WPFTabSketching : Tab
    {
        public WPFTabSketching()
        {
            // Loads the XAML groups and buttons; the named fields stay null until then.
            InitializeComponent();
        }
    }
}
