using System.Windows.Controls;
using System.Windows.Markup;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Base of the edit panel's groups. A group shows one object, its DataContext: the command a
    /// mode hands to the edit panel, the selection command mode, or an object selection. Its XAML
    /// binds plain controls to that object's properties, so editing a control sets the property.
    /// </summary>
    public class WpfGroup : UserControl
    {
        /// <summary>
        /// Loads the derived group's XAML, so a group whose XAML needs no code has no code-behind.
        /// A group that calls InitializeComponent itself loads it once: the generated method
        /// returns at once when the content is already loaded. A plain WpfGroup written inline in
        /// another XAML file has no XAML of its own and loads nothing here.
        /// </summary>
        public WpfGroup()
        {
            IComponentConnector xaml = this as IComponentConnector;
            if (xaml != null)
                xaml.InitializeComponent();
        }
    }
}
