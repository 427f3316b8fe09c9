/*
 * Mouse handling for a selection mode built on SelectionCommandMode, which supplies the selection
 * and transform commands; button state is read from the attached input event when one exists,
 * otherwise from the mouse data's own flag.
 */
using System.Windows.Input;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    public class VPGAQuadMeshSelectionCmdMode : SelectionCommandMode
    {
        public VPGAQuadMeshSelectionCmdMode() : base()
        {
        }

        public override void MouseDown(object platformData)
        {
            IwMouseData mouseData = platformData as IwMouseData;

            // With no attached event, the LeftButton flag on the mouse data stands in for the
            // event's button state.
            if (mouseData.Event != null)
            {
                if (mouseData.Event.LeftButton == MouseButtonState.Pressed)
                {
                }
            }
            else
            {
                if (mouseData.LeftButton == true)
                {
                }
            }
        }

        public override void Excape()
        {
        }
    }
}
