namespace TeltaZo.Platform
{
    /// <summary>
    /// Placement mode for a flat rectangle in the edited subdivision object: the box mode with two
    /// picks, a corner and the opposite corner, and no height.
    /// </summary>
    public class VPGASubDRectanglePrimitiveCmdMode : VPGASubDBoxPrimitiveCmdMode
    {
        protected override bool HasHeight
        {
            get { return false; }
        }

        protected override void PushOn(CommandModeManager manager)
        {
            manager.PushCommandMode<VPGASubDRectanglePrimitiveCmdMode>();
        }

        public override string ToString()
        {
            return "Rectangle Creation";
        }
    }
}
