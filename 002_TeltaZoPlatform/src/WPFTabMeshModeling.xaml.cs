using ActiproSoftware.Windows.Controls.Ribbon.Controls;

namespace TeltaZo.Platform
{
    /// <summary>
    /// The ribbon tab called MeshTab; its buttons are shown while a mesh object is edited. The main
    /// window gives each named button its command (ConnectCommandsToTools).
    /// </summary>
    public partial class WPFTabMeshModeling : Tab
    {
        public WPFTabMeshModeling()
        {
            // Loads the XAML groups and buttons; the named fields stay null until then.
            InitializeComponent();
        }
    }
}
