/*
 * Docked tool window whose content comes from its XAML; the constructor attaches it to the given
 * dock site and replaces Name and Title only when non-null values are passed.
 */
using System.Windows.Controls.Primitives;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.IwGeometry;
using ActiproSoftware.Windows.Controls.Docking;
using Button = System.Windows.Controls.Button;

namespace TeltaZo.Platform
{
  /// <summary>
  /// Tool window that holds the viewing and advanced groups.
  /// </summary>
  public partial class EditPanel : ToolWindow
  {
    public EditPanel(DockSite dockSite, string name = null, string title = null)
      : base(dockSite)
    {
      InitializeComponent();

      if (name != null)
        Name = name;
      if (title != null)
        Title = title;
    }
  }
}
