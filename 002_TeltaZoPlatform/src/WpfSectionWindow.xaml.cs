using System.Windows;
using System.Windows.Data;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Edits the section display of the edited object: which sections are shown, the cutaway,
    /// x-ray and the number of sections. These settings are hidden from the property grid, so this
    /// window is where they are changed.
    /// </summary>
    public partial class WpfSectionWindow : Window
    {
        public WpfSectionWindow()
        {
            InitializeComponent();
            DataContext = Global.GetEditObject();
        }

        /// <summary>
        /// Every setting invalidates the object's display, so the views are repainted after each
        /// change.
        /// </summary>
        private void OnSettingChanged(object sender, DataTransferEventArgs e)
        {
            Global.RepaintAllViews();
        }

        private void OnResetClick(object sender, RoutedEventArgs e)
        {
            Global.GetEditObject().ResetSectionPlacement();
            Global.RepaintAllViews();
        }
    }
}
