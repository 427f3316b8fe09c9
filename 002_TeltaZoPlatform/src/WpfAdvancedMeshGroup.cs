namespace TeltaZo.Platform
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// WPF control for editing advanced mesh editing functionality
    /// </summary>
    public partial class WpfAdvancedMeshGroup : WpfGroup, System.Windows.Markup.IComponentConnector
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="TeltaZo.Platform.WpfAdvancedMeshGroup"/> class.
        /// </summary>
        public WpfAdvancedMeshGroup()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles the select connected checkbox toggling.
        /// This controls the CurrentSelection SubDExec property that is on the
        /// Vpga object and it will keep connected faces contiguous during selection.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnSelectConnectedChanged(object sender, RoutedEventArgs e)
        {
            // Wired to both Checked and Unchecked, so the mode mirrors the box state. Those events
            // fire only for true or false, so IsChecked.Value never meets null here.
            var button = sender as CheckBox;
            // When there is no selection command mode, the toggle is ignored and the box state is
            // not applied.
            var mode = Global.GetSelectionCmdMode();
            if (button == null || mode == null)
            {
                return;
            }

            mode.ConnectedMode = button.IsChecked.Value;
        }

        /// <summary>
        /// Handles the quick move checkbox toggling.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnQuickMoveChanged(object sender, RoutedEventArgs e)
        {
            // Same pattern as OnSelectConnectedChanged: one handler serves both events and does
            // nothing without a selection command mode.
            var button = sender as CheckBox;
            var mode = Global.GetSelectionCmdMode();
            if (button == null || mode == null)
            {
                return;
            }

            mode.QuickMoveEnabled = button.IsChecked.Value;
        }

        /// <summary>
        /// Handles the section button click.
        /// Starts the section window.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnSectionButtonClick(object sender, RoutedEventArgs e)
        {
            this.openFloater(new WpfSectionWindow());
        }

        /// <summary>
        /// Handles the triad button click.
        /// Opens the triad window for subd to add, remove and control triad locations.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnTriadButtonClick(object sender, RoutedEventArgs e)
        {
            this.openFloater(new WpfAdvancedTriadWindow());
        }

        /// <summary>
        /// Opens the floater.
        /// </summary>
        /// <param name="floater">The floater.</param>
        private void openFloater(Window floater)
        {
            // Owned by the ribbon window, so the floater stays above it and closes with it. Show
            // keeps it modeless.
            floater.Owner = GlobalUI.RibbonWindowArtToPart;
            floater.Show();
        }
    }
}
