/*
 * A WpfGroup subclass whose layout is defined in XAML; its constructor only loads that markup.
 */
namespace TeltaZo.Platform
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Forms;
  using SlimDX.Wpf;
  using ActiproSoftware.Windows.Controls.Docking;
  using TeltaZo.Power;
  using System.Windows.Media.TextFormatting;
  using ActiproSoftware.Windows.Controls.Ribbon;
  using ActiproSoftware.Windows.Controls.Ribbon.Controls;
  using System.Windows.Interop;
  using SlimDX.Direct3D9;
  using SlimDX;

  /// <summary>
  /// Interaction logic for WPFSelectionGroup.xaml
  /// </summary>
  public partial class WpfSubDSelectionGroup : WpfGroup
  {
    public WpfSubDSelectionGroup()
    {
      // Must run before any named element from the XAML is used.
      InitializeComponent();
    }
  }
}
