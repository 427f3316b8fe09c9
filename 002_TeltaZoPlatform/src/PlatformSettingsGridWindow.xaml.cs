/*
 * A dock-site tool window built around the property grid pGrid, with its name and title replaced
 * only when non-null values are passed.
 */
namespace TeltaZo.Platform
{
  using System.Windows;
  using System.Windows.Input;
  using ActiproSoftware.Windows.Controls.Docking;
  using ActiproSoftware.Windows.Controls.Ribbon;

  /// <summary>
  /// Interaction logic for PlatformSettingsGridWindow.xaml
  /// </summary>
  public partial class PlatformSettingsGridWindow : ToolWindow
  {
    public PlatformSettingsGridWindow(DockSite dockSite, string name = null, string title = null)
      : base(dockSite)
    {
      InitializeComponent();

      if (name != null)
        this.Name = name;
      if (title != null)
        this.Title = title;

      // Removes any sort the grid holds after loading its markup.
      pGrid.SortDescriptions.Clear();

      pGrid.KeyUp += delegate(object source, KeyEventArgs args)
      {
        // Only a released Return key acts, and it gives focus to the grid itself.
        if (args.Key == Key.Return)
          pGrid.Focus();
      };
    }
  }
}
