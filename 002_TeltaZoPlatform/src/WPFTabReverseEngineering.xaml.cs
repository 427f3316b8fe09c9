/*
 * Code-behind for a ribbon tab whose contents are declared in its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace TeltaZo.Platform
{
	/// <summary>
	/// Interaction logic for WPFTabReverseEngineering.xaml
	/// </summary>
	public partial class WPFTabReverseEngineering : ActiproSoftware.Windows.Controls.Ribbon.Controls.Tab
	{
		public WPFTabReverseEngineering()
		{
			// Loads the XAML-declared children into this tab; without this call the tab stays
			// empty.
			this.InitializeComponent();
		}
	}
}
