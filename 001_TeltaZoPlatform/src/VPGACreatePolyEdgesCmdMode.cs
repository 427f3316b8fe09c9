/*
 * Turns clicks in the viewport into chains of control mesh edges. SelectedPoints holds the fixed
 * points of the current string plus one trailing entry that MouseMove keeps replacing with the
 * point under the cursor. FixPoint turns that trailing entry into the clicked point and appends a
 * copy as the new trailing entry, then SendCommand sends an edge between the last two fixed
 * points. BeginMode must run first, because it creates the command that SendCommand copies.
 * PickPoint and IsRightButton are static and are also used by the vertex mode.
 */
using System;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Builds strings of control mesh edges by clicking: each click after the first sends one
    /// CreatePolyEdgeCmd from the previous point to the clicked one, joining any vertex picked. A
    /// right click ends the string, and a second right click leaves the mode.
    /// </summary>
    public class VPGACreatePolyEdgesCmdMode : VPGAPointCollectionCmdMode
    {
        /// <summary>
        /// Created in BeginMode and handed to the property grid; SendCommand sends a Copy of it for
        /// each edge rather than this object itself.
        /// </summary>
        public CreatePolyEdgeCmd createPolyEdgeCommand;

        public override AbstractCommand CurrentCommand
        {
            get { return createPolyEdgeCommand; }
            // An as cast, so any command that is not a CreatePolyEdgeCmd stores null.
            set { createPolyEdgeCommand = value as CreatePolyEdgeCmd; }
        }

        public VPGACreatePolyEdgesCmdMode()
        {
            m_commandTypesHandled.Add(typeof(CreatePolyEdgeCmd));

            zeroSelectedPointsPrompt = "Create Edges:\nClick First Point of Edge String";
            oneSelectedPointsPrompt = "Create Edges:\nClick Additional Points in Edge String";
            twoSelectedPointsPrompt = "Create Edges:\nRight Click to Finish String";
        }

        public override string ToString()
        {
            return "Create Edges";
        }

        /// <summary>
        /// Sends an edge between the last two fixed points (the last point follows the cursor),
        /// as a copy so the command shown in the property grid stays unchanged.
        /// </summary>
        public override void SendCommand()
        {
            // Three entries are needed because the cursor entry is last: after one click the list
            // is [p0, cursor], after two it is [p0, p1, cursor], and the edge runs from index 0 to
            // index 1.
            if (SelectedPoints.Size < 3)
            {
                return;
            }
            IwSelectedPoint start = SelectedPoints[SelectedPoints.Size - 3];
            IwSelectedPoint end = SelectedPoints[SelectedPoints.Size - 2];

            CreatePolyEdgeCmd edgeCommand = createPolyEdgeCommand.Copy() as CreatePolyEdgeCmd;
            edgeCommand.StartPoint = SubDObject.PointInNodeSpace(start.point);
            // The as cast gives null when the pick hit an edge, a face or nothing, so a vertex is
            // passed only when one was picked.
            edgeCommand.StartVertex = start.subObjectHit as IwPolyVertex;
            edgeCommand.EndPoint = SubDObject.PointInNodeSpace(end.point);
            edgeCommand.EndVertex = end.subObjectHit as IwPolyVertex;
            edgeCommand.Send();

            // Marks the mesh stale so the new edge shows after the repaint.
            SubDObject.Invalidate(ValidationTypes.SubDMesh);
            Global.RepaintAllViews();
        }

        /// <summary>Drops the points of the current string.</summary>
        protected void EndString()
        {
            // With the list empty, the next MouseMove adds a fresh cursor entry and the next click
            // starts a new string with no edge back to the old one.
            SelectedPoints.ReSet();
            FirstPoint = true;
            Global.RepaintAllViews();
        }

        /// <summary>What is under the cursor, snapped with the mode object's snapping settings.</summary>
        internal static IwSelectedPoint PickPoint(VPGAPointCollectionCmdMode mode, IwMouseData mouseData)
        {
            // Hits from the previous pick are cleared before each new pick.
            Global.ClearSelectionHits();
            Selection selection = new Selection(mouseData.X, mouseData.Y, IwProjectionPlaneType.NONE,
                IwSelectionType.NORMAL, Global.ActiveViewport)
            {
                SubObjPickingFilter = IwSubObjectFilterType.VERTICES | IwSubObjectFilterType.EDGES | IwSubObjectFilterType.FACES
            };
            // The points collected so far are passed into the snap along with the object's
            // snapping settings.
            return selection.PickAndSnap(mode.SubDObject.SnappingParameters, mode.SelectedPoints);
        }

        /// <summary>Fixes the point under the cursor and sends the edge it ends.</summary>
        protected void FixPoint(IwMouseData mouseData)
        {
            IwSelectedPoint point = PickPoint(this, mouseData);
            // Happens only when the click comes before any MouseMove has added a cursor entry.
            if (SelectedPoints.Size == 0)
            {
                SelectedPoints.Add(point);
            }
            // The clicked point replaces the cursor entry and becomes fixed, and the appended copy
            // becomes the new cursor entry, so Size grows by one for each click.
            SelectedPoints[SelectedPoints.Size - 1] = point;
            SelectedPoints.Add(new IwSelectedPoint(point));
            FirstPoint = false;
            SendCommand();
        }

        internal static bool IsRightButton(IwMouseData mouseData)
        {
            // Event can be null, in which case the RightButton flag on the mouse data decides.
            return (mouseData.Event != null && mouseData.Event.RightButton == System.Windows.Input.MouseButtonState.Pressed) ||
                mouseData.RightButton;
        }

        public override void BeginMode(AbstractCommand workingCommand)
        {
            base.BeginMode(workingCommand);
            MouseIsDown = false;
            FirstPoint = true;
            SubDObject.CanBePicked = true;
            // Each entry into the mode gets a new command for the property grid to edit.
            CurrentCommand = new CreatePolyEdgeCmd(SubDExec);
            GlobalFramework.UICallback.SetPropertyGridObject(CurrentCommand, "Create Poly Edges", false);
        }

        public override void EndMode()
        {
            SubDObject.CanBePicked = true;
            SelectedPoints.ReSet();
            GlobalFramework.UICallback.SetPropertyGridObject(null, null, false);
        }

        public override void PauseMode()
        {
        }

        public override void MouseDown(object platformData)
        {
            IwMouseData mouseData = platformData as IwMouseData;
            if (IsRightButton(mouseData))
            {
                // A Size above 1 means this string has at least one click. For example, after
                // EndString the Size is 0, a move makes it 1, and the next right click calls
                // Excape.
                if (SelectedPoints.Size > 1)
                {
                    EndString();
                }
                else
                {
                    Excape();
                }
                return;
            }
            // A true result means a control key took the click, so no point is fixed.
            if (ProcessControlKeys(true))
            {
                return;
            }
            MouseIsDown = true;
            FixPoint(mouseData);
        }

        public override void MouseUp(object platformData)
        {
            // Releasing the button ends a move-mode drag by clearing the shared static move state.
            if (s_InMoveMode)
            {
                s_InMoveMode = false;
                s_TempMovePoint = null;
                s_TransformCommand = null;
            }
            MouseIsDown = false;
        }

        public override void MouseMove(object platformData)
        {
            IwMouseData mouseData = platformData as IwMouseData;
            // In move mode, movement goes to the move handling and the cursor entry is not
            // updated.
            if (s_InMoveMode)
            {
                ProcessMouseMoveInMoveMode(mouseData);
                return;
            }
            IwSelectedPoint point = PickPoint(this, mouseData);
            // When nothing is under the cursor, the object's alternate selections are cleared.
            if (point.objectHit == null)
            {
                ClearAlternateSelections(SubDObject);
            }
            if (SelectedPoints.Size == 0)
            {
                SelectedPoints.Add(point);
            }
            // Keeps the trailing entry on the cursor without fixing it.
            SelectedPoints[SelectedPoints.Size - 1] = point;
            Global.RepaintAllViews();
        }
    }
}
