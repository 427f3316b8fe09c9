using System.Windows;

using ActiproSoftware.Windows.Controls.Ribbon.Controls;

namespace TeltaZo.Platform
{
    #region WPFTabSubDModeling Class
    /// <summary>
    /// This class is the implementation of the Ribbon Tab, called SDMTab.
    /// </summary>
    /// <remarks>
    /// An instance of this tab is displayed in SubdModeling mode of execution.
    /// </remarks>
    public partial class WPFTabSubDModeling : Tab
    {
        #region Constructor(s)
        /// <summary>
        ///   WPFTabSubDModeling class constructor.
        /// </summary>
        public WPFTabSubDModeling()
        {
            // Loads the XAML markup and assigns the named button fields; before this call they are
            // null, so wire actions afterwards.
            InitializeComponent();
        }
        #endregion
    }
    #endregion
}
