using TeltaZo.SubdivisionLibrary;
using System.Windows;
using System.Windows.Controls;

namespace TeltaZo.Platform
{
  /// <summary>
  /// Interaction logic for WpfSubDViewingGroup.xaml
  /// </summary>
  public partial class WpfSubDViewingGroup : WpfGroup
  {
    /// <summary>
    /// All viewing controls come from the XAML; nothing else is set up here.
    /// </summary>
    public WpfSubDViewingGroup()
    {
      // Required to initialize variables
      InitializeComponent();
    }
  }
}
