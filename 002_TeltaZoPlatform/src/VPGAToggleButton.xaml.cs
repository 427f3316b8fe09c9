using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TeltaZo.Platform
{
  /// <summary>
  /// Overrides ToggleButton to suppress the mouse toggle event.
  /// </summary>
  public partial class VPGAToggleButton : ToggleButton
  {
    /// <summary>
    /// Left empty so a click never changes IsChecked; the state only changes when set from code.
    /// </summary>
    protected override void OnToggle()
    {
    }
  }
}
