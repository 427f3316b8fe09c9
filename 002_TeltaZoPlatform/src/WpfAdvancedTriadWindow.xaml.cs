using System.Windows;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Floating window for the selection's transform gizmo: a triad group, with boxes that move
    /// the gizmo along its own axes and choose the scaled axes and the rotation snap. All of them
    /// act through the group's properties.
    /// </summary>
    public partial class WpfAdvancedTriadWindow : Window
    {
        public WpfAdvancedTriadWindow()
        {
            InitializeComponent();
        }
    }
}
