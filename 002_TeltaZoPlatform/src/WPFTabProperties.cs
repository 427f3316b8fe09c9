using ActiproSoftware.Windows.Controls.Ribbon.Controls;

namespace TeltaZo.Platform
{
    /// <summary>
    /// The properties ribbon tab. The main window shows none, so GlobalUI.PROPTab always gives
    /// null; the class exists only as that property's type.
    /// </summary>
    public class WPFTabProperties : Tab
    {
    }
}
