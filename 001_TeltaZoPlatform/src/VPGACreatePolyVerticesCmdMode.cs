/*
 * Places one free control mesh vertex for each left click. MouseDown resets SelectedPoints to the
 * single snapped pick, and SendCommand builds a standalone vertex in a new mesh that TopoInsertCmd
 * inserts into the edited object. MouseMove keeps that one entry on the cursor, using the edge
 * mode's static picking helpers.
 */
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Adds a free control mesh vertex at each click, snapped with the object's snapping
    /// settings, by inserting a one-vertex mesh. A right click leaves the mode.
    /// </summary>
    public class VPGACreatePolyVerticesCmdMode : VPGAPointCollectionCmdMode
    {
        public VPGACreatePolyVerticesCmdMode()
        {
            zeroSelectedPointsPrompt = "Create Vertices:\nClick to Place a Vertex";
        }

        public override string ToString()
        {
            return "Create Vertices";
        }

        /// <summary>Inserts a vertex at the point under the cursor.</summary>
        public override void SendCommand()
        {
            // In the shown code MouseDown adds a point before calling this, so the guard only
            // matters for a call made with an empty list.
            if (SelectedPoints.Size == 0)
            {
                return;
            }
            // The pick is converted into the object's node space before the vertex is built.
            IwVector3d point = SubDObject.PointInNodeSpace(SelectedPoints.GetLast().point);
            IwPolyBrep vertexMesh = new IwPolyBrep(IwMath.EffectiveZeroSquareRoot);
            IwPolyVertex vertex;
            // Creates a one-vertex mesh holding the point; the TopoInsertCmd below adds it to the
            // edited control mesh.
            vertexMesh.MakeStandalonePolyVertex(point, IwMath.EffectiveZero, out vertex);

            new TopoInsertCmd(SubDExec, vertexMesh).Send();

            SubDObject.Invalidate(ValidationTypes.SubDMesh);
            Global.RepaintAllViews();
        }

        public override void BeginMode(AbstractCommand workingCommand)
        {
            base.BeginMode(workingCommand);
            MouseIsDown = false;
            SubDObject.CanBePicked = true;
        }

        public override void EndMode()
        {
            SelectedPoints.ReSet();
        }

        public override void MouseDown(object platformData)
        {
            IwMouseData mouseData = platformData as IwMouseData;
            // A right click leaves the mode at once, since there is no string to end.
            if (VPGACreatePolyEdgesCmdMode.IsRightButton(mouseData))
            {
                Excape();
                return;
            }
            MouseIsDown = true;
            // The reset leaves only this click in the list, and SendCommand reads it with GetLast.
            SelectedPoints.ReSet();
            SelectedPoints.Add(VPGACreatePolyEdgesCmdMode.PickPoint(this, mouseData));
            SendCommand();
        }

        public override void MouseUp(object platformData)
        {
            MouseIsDown = false;
        }

        public override void MouseMove(object platformData)
        {
            IwSelectedPoint point = VPGACreatePolyEdgesCmdMode.PickPoint(this, platformData as IwMouseData);
            // The list is empty on the first move and after EndMode, so an entry is added before
            // it is overwritten.
            if (SelectedPoints.Size == 0)
            {
                SelectedPoints.Add(point);
            }
            SelectedPoints[SelectedPoints.Size - 1] = point;
            Global.RepaintAllViews();
        }
    }
}
