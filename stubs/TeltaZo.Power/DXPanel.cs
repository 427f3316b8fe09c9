// Stand-in for TeltaZo.Power.DXControl (outside framework's WinForms panel that a viewport draws into).
namespace TeltaZo.Power.DXControl
{
    /// <summary>The panel whose window handle a device presents to; all members come from Panel.</summary>
    public class DXPanel : System.Windows.Forms.Panel
    {
    }
}
