/*
 * Registers one extrude-sketch and one revolve-sketch command mode with the distributor's manager;
 * the static flag makes every call after the first a no-op, even when a different distributor is
 * passed.
 */
#region Using Directives
using TeltaZo;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;

#endregion

namespace TeltaZo.Platform
{
    public partial class BrepCommandModes
    {
        #region Static Methods
        private static bool registeredBrepAlready = false;
        public static void RegisterBrepCommandModes(VPGACommandModeDistributor cmd)
        {
            if (!registeredBrepAlready)
            {
                registeredBrepAlready = true;
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGAExtrudeSketchCmdMode());
                cmd.CommandModeMgr.RegisterPlatformCommandMode(new VPGARevolveSketchCmdMode());
            }
        }
        #endregion
    }
}
