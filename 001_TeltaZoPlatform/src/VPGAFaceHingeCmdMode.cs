/*
 * Runs an interactive hinge operation on the current face selection in two phases: first the user
 * picks an edge, then two gizmos adjust the command. BeginMode creates the FaceHingeCmd, listens
 * for its property changes and shows it in the property grid. While RequirePickEdges is true,
 * MouseMove keeps the edge under the cursor in SelectedPoints[0], and MouseDown sends the command
 * with that edge, stops edge picking and builds the gizmos. After that, the segment-wheel and
 * angle-arrow gizmos write NumberSections and RotationAngle back into the command, and each change
 * re-places the gizmos on the selection. The gizmosInit flag guards gizmo access and is cleared by
 * EndMode and DeleteGizmos.
 */
using System;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;
using System.ComponentModel;
using TeltaZo.Poly;

namespace TeltaZo.Platform
{
    public class VPGAFaceHingeCmdMode : VPGAPointCollectionCmdMode
    {
        /// <summary>
        /// Created in BeginMode, so BeginMode must run before SendCommand, the gizmo callbacks or
        /// property-change handling use it.
        /// </summary>
        public FaceHingeCmd FaceHingeCommand;
        public IwTArray<FaceHingeCmd> faceExtrudeCommands = new IwTArray<FaceHingeCmd>();
        IwPolyEdge hingeEdge;
        public bool gizmosInit = false;
        /// <summary>
        /// The hinge edge's end vertices are copied in here by InitGizmos, and InitGizmos may swap
        /// them so that start to end runs counter-clockwise about the face normal.
        /// </summary>
        IwPolyVertex startVert = new IwPolyVertex(IwVector3d.Zero, 0.0001);
        IwPolyVertex endVert = new IwPolyVertex(IwVector3d.Zero, 0.0001);
        IwVector3d placement = new IwVector3d();
        private MouseWheelGizmo NumSegmentsGizmo { get; set; }
        private CurvedArrowGizmo HingeAngleGizmo { get; set; }
        /// <summary>
        /// Point on the hinge edge's line closest to the selection center; it is the pivot of the
        /// angle gizmo and sets that gizmo's radius.
        /// </summary>
        IwVector3d rotationCenter;
        /// <summary>
        /// Unit-length sum of the selected faces' normals, recomputed by
        /// CalculateNormalSelectedFaces.
        /// </summary>
        IwVector3d normalVectorSelectedFaces = new IwVector3d();
        IwVector3d edgeVector;
        IwTArray<IwPolyEdge> tmpEdges = new IwTArray<IwPolyEdge>();

        public VPGAFaceHingeCmdMode()
        {
            RequirePickEdges = true;
            oneSelectedPointsPrompt = "Pick Edge to Hinge";
        }

        /// <summary>
        /// Must run only while SelectedPoints[0] holds an edge hit; MouseDown checks this before
        /// calling it.
        /// </summary>
        public override void SendCommand() 
        {
            PolyFaceSelection polyFaceSelection = SubDExec.CurrentSelection as PolyFaceSelection;
            IwAssert.NotNull( polyFaceSelection );

            IwPolyEdge edge = SelectedPoints[0].subObjectHit as IwPolyEdge;
            FaceHingeCommand.MajorPolyEdge = edge.UniqueId;
            FaceHingeCommand.Send();
        }

        /// <summary>
        /// Reports zero executions until an edge has been picked and the gizmos created.
        /// </summary>
        public override int GetCommandExecuteCount()
        {
            if (gizmosInit == false)
            {
                return 0;
            }
            return 1;
        }

        public override bool HasGizmos()
        {
            return true;
        }

        public override bool IsAnyGizmoSelected()
        {
            if (gizmosInit)
            {
                if ((NumSegmentsGizmo.wheelSelected) || (HingeAngleGizmo.yRotateSelected))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Only the segment wheel is handled here, and the cast truncates, so 3.7 becomes 3
        /// sections.
        /// </summary>
        public override void SetSelectedGizmoValue(double value)
        {
            if (gizmosInit)
            {
                if (NumSegmentsGizmo.wheelSelected)
                {
                    FaceHingeCommand.NumberSections = (int)value;
                }
            }
        }

        public void UpdateNumSegmentGizmo(IwObjectInWorld node, MouseWheelGizmo gizmo)
        {
            // Values below one are clamped: an EditValue of 0.5 fails the first test, so the
            // second resets the wheel and the command to 1 section, while 4.9 gives 4 sections.
            if (NumSegmentsGizmo.EditValue >= 1)
            {
                FaceHingeCommand.NumberSections = (int)NumSegmentsGizmo.EditValue;
            }
            if (NumSegmentsGizmo.EditValue < 1)
            {
                NumSegmentsGizmo.EditValue = 1;
                FaceHingeCommand.NumberSections = 1;
            }
            UICallback.RefreshPropertyGrid();
        }

        public void UpdateHingeAngleGizmo(IwObjectInWorld node, CurvedArrowGizmo gizmo)
        {
            // The gizmo angle is added to the stored angle as a delta, so a stored 30 degrees plus
            // a 5 degree drag gives 35 degrees.
            double angle = FaceHingeCommand.RotationAngle.InDegrees();
            angle += HingeAngleGizmo.RotationAngle;
            Angle newAngle = new Angle(AngleUnits.Degrees, angle);
            FaceHingeCommand.RotationAngle = newAngle;
            SnapGizmosToSelection();
            UICallback.RefreshPropertyGrid();
        }

        /// <summary>
        /// Escape works in two steps: the first press clears a pending pick and stays in this mode,
        /// and the next press pops the mode.
        /// </summary>
        public override void Excape()
        {
            if (SelectedPoints.Size > 0)
            {
                SelectedPoints.ReSet();
                FirstPoint = true;
                SubDObject.Invalidate( ValidationTypes.AllNewMask );
                Global.RepaintAllViews();

                return;
            }

            SubDObject.CommandModeManager.PopCommandMode();
            Global.RepaintAllViews();
        }

        public void FinishCommand()
        {

        }

        public override bool IsStickyCommand()
        {
            return true;
        }

        public override void MouseDown( System.Object platformData )
        {
            IwMouseData mouseData = platformData as IwMouseData;
            MouseIsDown = true;

            // A gizmo drag can only begin once at least one gizmo exists.
            if ((NumSegmentsGizmo!= null) || ( HingeAngleGizmo != null))
            {
                Global.OpenContext.GizmoObjContainer.OnBegin(mouseData.X, mouseData.Y);
            }

            if (SelectedPoints.GetSize() == 1)
            {
                IwSelectedPoint selPt = SelectedPoints[0];
                if (selPt.objectHit != null)
                {
                    IwPolyEdge edge = selPt.subObjectHit as IwPolyEdge;
                    hingeEdge = edge;
                    if (hingeEdge != null)
                    {
                        // SendCommand reads SelectedPoints[0], so it must run before Excape resets
                        // that list; edge picking is switched off afterwards so that MouseMove
                        // stops refilling the list and starts driving the gizmos.
                        SendCommand();
                        oneSelectedPointsPrompt = null;
                        Excape();
                        RequirePickEdges = false;
                        InitGizmos();
                        ShowGizmos();
                    }
                }
            }
        }

        /// <summary>
        /// Ends a gizmo drag and drops any pick gathered during it.
        /// </summary>
        public override void MouseUp( System.Object platformData )
        {
            if (Global.OpenContext.GizmoObjContainer.ActiveGizmo != null)
            {
                Global.OpenContext.GizmoObjContainer.OnEnd();
                SelectedPoints.ReSet();
            }
        }

        public override void MouseMove( System.Object platformData )
        {
            IwMouseData mouseData = platformData as IwMouseData; 
            IwSelectedPoint picked;
            IwSelectionType selType = IwSelectionType.All;
            Global.ClearSelectionHits();

            if (RequirePickEdges == true)
            {
                picked = Selection.PickPoint(mouseData.X, mouseData.Y, IwSubObjectFilterType.PolyEdge, selType, Global.ActiveViewport);

                // The first move adds the single slot and later moves overwrite it, so at most one
                // pick is kept. The pick may not be an edge, which MouseDown checks.
                if (SelectedPoints.GetSize() == 0)
                {
                    SelectedPoints.Add(picked);
                }
                else
                {
                    SelectedPoints[0] = picked;    
                }    
            }
            else
            {
                // While the cursor is over a gizmo, the gizmos are neither moved nor repainted
                // here.
                if (HitGizmoOnMove(mouseData.X, mouseData.Y) == true)
                {
                    return;
                }
                SnapGizmosToSelection();
            }
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Sets placement to the selection center and averages the face normals by summing and
        /// unitizing; for example, normals (0,0,1) and (0,1,0) give about (0,0.707,0.707).
        /// </summary>
        public void CalculateNormalSelectedFaces()
        {
            PolyFaceSelection polyFaceSelection = SubDExec.CurrentSelection as PolyFaceSelection;

            IwTArray<IwPolyFace> faces = new IwTArray<IwPolyFace>();
            faces = polyFaceSelection.GetSelectedFaces();

            int cType = 0;
            IwVector3d cOrigin = new IwVector3d();
            placement = polyFaceSelection.GetSelectionCenter(out cType, out cOrigin);
            polyFaceSelection.GetSelectionTransform(out cType, out cOrigin);

            normalVectorSelectedFaces = IwVector3d.Zero;
            for (int i = 0; i < faces.Size; i++)
            {
                IwVector3d normalFace = faces[i].GetNormal();
                normalVectorSelectedFaces += normalFace;
            }
            normalVectorSelectedFaces.Unitize();
        }

        /// <summary>
        /// Both gizmos are created here, so the gizmosInit checks elsewhere protect every access to
        /// them.
        /// </summary>
        public override void InitGizmos()
        {
            gizmosInit = true;
            NumSegmentsGizmo = new MouseWheelGizmo("NumberSegments", Global.OpenContext.GizmoObjContainer, SubDObject, 20, new MouseWheelGizmo.UpdatedCallback(UpdateNumSegmentGizmo), false);
            HingeAngleGizmo = new CurvedArrowGizmo("HingeAngle", Global.OpenContext.GizmoObjContainer, SubDObject, new CurvedArrowGizmo.UpdateCurvedArrowGizmoCallback(UpdateHingeAngleGizmo));
            CalculateNormalSelectedFaces();

            startVert.Init(hingeEdge.StartPoint, hingeEdge.GetTolerance());
            endVert.Init(hingeEdge.EndPoint, hingeEdge.GetTolerance());

            IwVector3d vecStart = startVert.Point - placement;
            IwVector3d vecEnd = endVert.Point - placement;
            // A non-positive counter-clockwise angle about the normal, seen from the selection
            // center, means the endpoints run the other way, so they are swapped to keep
            // edgeVector consistent with the faces' orientation.
            if (normalVectorSelectedFaces.CCWAngleBetweenInDegrees(vecStart, vecEnd) <= 0)
            {
                IwPolyVertex temp = startVert;
                startVert = endVert;
                endVert = temp;
            }

            edgeVector = endVert.Point - startVert.Point;
            edgeVector.Unitize();
            double parameter;
            // Because edgeVector has unit length, parameter is a distance along the edge; with
            // start (0,0,0), direction (1,0,0) and placement (2,3,0), parameter is 2 and the pivot
            // is (2,0,0).
            IwGU.LineClosestPoint(startVert.Point, edgeVector, placement, out parameter);
            rotationCenter.x = startVert.Point.x + parameter * edgeVector.x;
            rotationCenter.y = startVert.Point.y + parameter * edgeVector.y;
            rotationCenter.z = startVert.Point.z + parameter * edgeVector.z;

            HingeAngleGizmo.RotationOrigin = rotationCenter;

            SnapGizmosToSelection();
        }

        /// <summary>
        /// Runs the command again with its new values, then moves the gizmos to the changed faces
        /// and copies the section count into the wheel so that edits in the grid show on the gizmo.
        /// </summary>
        public void OnCommandPropChange(object sender, PropertyChangedEventArgs propChangeArg)
        {
            FaceHingeCmd cmd = FaceHingeCommand;
            cmd.Update();

            if (gizmosInit == true)
            {
                SnapGizmosToSelection();
                NumSegmentsGizmo.EditValue = cmd.NumberSections;
            }

            SubDObject.Invalidate(ValidationTypes.AllNewMask);
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Builds the gizmo frame at the selection center: x is the edge crossed with the normal,
        /// and y is the normal crossed with x, which is the part of the edge direction
        /// perpendicular to the normal. This requires both gizmos to exist.
        /// </summary>
        public void SnapGizmosToSelection()
        {
            CalculateNormalSelectedFaces();

            IwVector3d xDir = new IwVector3d();
            edgeVector.CrossProduct(normalVectorSelectedFaces, out xDir);
            IwVector3d yDir = new IwVector3d();
            normalVectorSelectedFaces.CrossProduct(xDir, out yDir);
            IwAxis2Placement ap = new IwAxis2Placement(placement, xDir, yDir);

            NumSegmentsGizmo.LocalPlacement = ap;
            NumSegmentsGizmo.OffsetAlongZAxisRelativeToGizmoSize = 1;
            NumSegmentsGizmo.CreateGizmoMesh();

            IwVector3d vecRotOrigin = ap.Origin - rotationCenter;
            // The arrow's radius is the distance from the pivot on the edge to the selection
            // center, so the arc passes through the gizmo origin.
            double radius = vecRotOrigin.Length();
            HingeAngleGizmo.Radius = radius;
            HingeAngleGizmo.LocalPlacement = ap;
            HingeAngleGizmo.CreateGizmoMesh();
        }

        public override void BeginMode( AbstractCommand workingCommand )
        {
            FaceHingeCommand = new FaceHingeCmd(SubDExec);
            FaceHingeCommand.PropertyChanged += OnCommandPropChange;
            SubDObject.CanBePicked = true;
            
            UICallback.SetPropertyGridObject( FaceHingeCommand, "Hinge", false);
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Puts the mode back into edge picking with an empty pick list, so the next time it is
        /// entered it starts with picking an edge.
        /// </summary>
        public override void EndMode()
        {
            base.EndMode();
            SubDObject.CanBePicked = true;
            gizmosInit = false;
            RequirePickEdges = true;
            SelectedPoints.ReSet();
            RemoveCurrentMode();    
        }

        public override void PauseMode()
        {
            base.PauseMode();
        }

        public override string ToString()
        {    
            return "Face Hinge Command";
        }

        public override bool HasCommandFocusLocked()
        {
            return true;
        }

        public override void HideGizmos()
        {
            if (NumSegmentsGizmo != null)
            {
                NumSegmentsGizmo.IsVisible = false;
            }
            if (HingeAngleGizmo != null)
            {
                HingeAngleGizmo.IsVisible = false;
            }

        }

        public override void ShowGizmos()
        {
            if (NumSegmentsGizmo != null)
            {
                NumSegmentsGizmo.IsVisible = true;
            }
            if (HingeAngleGizmo != null)
            {
                HingeAngleGizmo.IsVisible = true;
            }
        }

        public override void DeleteGizmos()
        {
            // The flag is cleared first, so gizmo-guarded code stops reaching these objects before
            // they are disposed and set to null.
            gizmosInit = false;
            if (NumSegmentsGizmo != null)
            {
                NumSegmentsGizmo.Dispose();
                NumSegmentsGizmo = null;
            }
            if (HingeAngleGizmo != null)
            {
                HingeAngleGizmo.Dispose();
                HingeAngleGizmo = null;
            }
        }
    }
}
