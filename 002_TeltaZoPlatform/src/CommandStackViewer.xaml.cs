using ActiproSoftware.Windows.Controls.Docking;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Tool window with a tree for the command stack (GlobalUI.CommandStackViewerWindow); the UI
    /// callback empties the tree when no object is being edited.
    /// </summary>
    public partial class CommandStackViewer : ToolWindow
    {
        public CommandStackViewer(DockSite dockSite)
            : base(dockSite)
        {
            InitializeComponent();
        }
    }
}
