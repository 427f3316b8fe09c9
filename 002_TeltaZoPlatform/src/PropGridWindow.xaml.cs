using ActiproSoftware.Windows.Controls.Docking;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Tool window with a property grid for the selection (GlobalUI.PropGridWindow).
    /// </summary>
    public partial class PropGridWindow : ToolWindow
    {
        public PropGridWindow(DockSite dockSite)
            : base(dockSite)
        {
            InitializeComponent();
        }
    }
}
