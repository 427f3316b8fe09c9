using System;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Draws strings of control mesh edges freehand: pressing starts a string, dragging adds a
    /// point and its edge each time the cursor has gone MinimumEdgePixels from the last point,
    /// and releasing ends the string. A right click leaves the mode.
    /// </summary>
    public class VPGADrawPolyEdgesCmdMode : VPGACreatePolyEdgesCmdMode
    {
        /// <summary>Screen distance the cursor must travel before the next point is placed.</summary>
        private const int MinimumEdgePixels = 20;

        public VPGADrawPolyEdgesCmdMode()
        {
            zeroSelectedPointsPrompt = "Draw Edges:\nPress and Drag to Draw an Edge String";
            oneSelectedPointsPrompt = null;
            twoSelectedPointsPrompt = null;
        }

        public override string ToString()
        {
            return "Draw Edges";
        }

        public override void MouseDown(object platformData)
        {
            IwMouseData mouseData = platformData as IwMouseData;
            if (IsRightButton(mouseData))
            {
                Excape();
                return;
            }
            MouseIsDown = true;
            EndString();
            FixPoint(mouseData);
        }

        public override void MouseUp(object platformData)
        {
            IwMouseData mouseData = platformData as IwMouseData;
            if (MouseIsDown && SelectedPoints.Size > 1)
            {
                IwSelectedPoint lastFixed = SelectedPoints[SelectedPoints.Size - 2];
                if (lastFixed.screenX != mouseData.X || lastFixed.screenY != mouseData.Y)
                {
                    FixPoint(mouseData);
                }
            }
            MouseIsDown = false;
            EndString();
        }

        public override void MouseMove(object platformData)
        {
            base.MouseMove(platformData);
            IwMouseData mouseData = platformData as IwMouseData;
            if (!MouseIsDown || SelectedPoints.Size < 2)
            {
                return;
            }
            IwSelectedPoint lastFixed = SelectedPoints[SelectedPoints.Size - 2];
            if (Math.Abs(mouseData.X - lastFixed.screenX) + Math.Abs(mouseData.Y - lastFixed.screenY) >= MinimumEdgePixels)
            {
                FixPoint(mouseData);
            }
        }
    }
}
