/*
 * Lets the user draw sketch edges interactively. Each mouse move picks and snaps a point and
 * pushes it as the sketch's construction point, which follows the cursor. Each click sends a copy
 * of the live CreateSketchEdgeCmd, and Backspace removes the last point. Changes to the command's
 * EdgeType rebuild the construction curve: a loop type commits or discards the pending curve and
 * starts a fresh one, while other types refill the per-type parameter arrays first. loopStart
 * remembers the first vertex of the current string, so a click back onto it marks that vertex for
 * sewing. The handlers use createSketchEdgeCommand without null checks, so BeginMode or a set of
 * CurrentCommand has to come first.
 */
using System;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.IwGeometry;
using System.Drawing;
using SlimDX.Direct3D9;
using System.Windows.Input;
using System.ComponentModel;
using TeltaZo.Power;
using TeltaZo.Power.WindowsInterface;

namespace TeltaZo.Platform
{
    public class VPGACreateSketchEdgesCmdMode : VPGAPointCollectionCmdMode
    {
        /// <summary>
        /// Live command edited through the property grid. SendCommand sends copies of it, and
        /// MouseDown keeps changing it after each send.
        /// </summary>
        public CreateSketchEdgeCmd createSketchEdgeCommand;

        public override AbstractCommand CurrentCommand
        {
            get
            {
                return createSketchEdgeCommand;
            }
            // The value must be a CreateSketchEdgeCmd. The as-cast gives null for any other type,
            // and the subscription line then throws. Each set adds one more PropertyChanged
            // subscription.
            set
            {
                createSketchEdgeCommand = value as CreateSketchEdgeCmd;
                createSketchEdgeCommand.PropertyChanged += OnCommandPropChange;
            }
        }

        /// <summary>
        /// Every command sent by SendCommand is appended here in send order.
        /// </summary>
        public IwTArray<CreateSketchEdgeCmd> sketchEdgeCommands = new IwTArray<CreateSketchEdgeCmd>();

        /// <summary>
        /// Parameter arrays for the current edge type, reused for each curve. ChangeCurveType
        /// clears them before refilling, and CreateOrAddCurve receives them.
        /// </summary>
        IwTArray<double> doubleData;
        IwTArray<int> intData;

        /// <summary>
        /// First vertex of the edge string being drawn. It is null before the first click of a
        /// string, after a sew, and after BeginMode or StartNewLoop.
        /// </summary>
        IwSketchVertex loopStart = null;
        
        /// <summary>
        /// The three prompts are chosen by how many points have been selected so far.
        /// </summary>
        public VPGACreateSketchEdgesCmdMode()
        {
            m_commandTypesHandled.Add(typeof(CreatePolyEdgeCmd));

            zeroSelectedPointsPrompt = "Create Edges:\nClick First Point of Edge String";
            oneSelectedPointsPrompt = "Create Edges:\nClick Additional Points in Edge String";
            twoSelectedPointsPrompt = "Create Edges:\nRight Click or Excape to Finish String";

            intData = new IwTArray<int>();
            doubleData = new IwTArray<double>();
        }

        /// <summary>
        /// Only EdgeType changes are handled. Switching to a loop skips ChangeCurveType, so the new
        /// curve gets whatever intData and doubleData the previous type left.
        /// </summary>
        public void OnCommandPropChange(object sender, PropertyChangedEventArgs propChangeArg)
        {
            String propName = propChangeArg.PropertyName;

            if (propName == "EdgeType")
            {
                if (createSketchEdgeCommand.EdgeType == IwSketchEdgeType.IW_SKETCH_EDGE_type_LOOP)
                {
                    StartNewLoop();
                    return;
                }

                ChangeCurveType();
            }
        }


        /// <summary>
        /// EndLoop runs first so the pending curve is committed or discarded before a new one
        /// exists. Clearing loopStart makes the next click the start of the new loop.
        /// </summary>
        private void StartNewLoop()
        {
            EndLoop();

            loopStart = null;
            SketchExec.Sketch.CreateOrAddCurve(
                createSketchEdgeCommand.EdgeType,
                createSketchEdgeCommand.EdgeClassType,
                intData,
                doubleData);
        }

        /// <summary>
        /// Does nothing when there is no construction curve. The cursor-following construction
        /// point is removed before NeedsMorePoints is asked, so it does not count toward the curve.
        /// A curve that is still too short is discarded, and any other curve is committed.
        /// </summary>
        private void EndLoop()
        {
            IwSketchEdge construction = SketchExec.Sketch.GetConstructionCurve();

            if (construction != null)
            {
                if (SketchExec.Sketch.GetConstructionPoint() != null)
                {
                    SketchExec.Sketch.RemoveLastPoint();
                    SketchExec.Sketch.SetConstructionPoint(null);

                }

                if (construction.NeedsMorePoints(construction.NumberSketchPoints()))
                {
                    SketchExec.Sketch.RemoveConstructCurve();
                }
                else
                {
                    SketchExec.Sketch.CommitConstructCurve(false, false);
                }
                this.SketchExec.Invalidate(ValidationTypes.ALL);
            }
        }


        public override string ToString()
        {
            return string.Format("Create Edges");
        }

        /// <summary>
        /// Sends and records the result of Copy() rather than the live command, which MouseDown
        /// edits right after this call. If Copy returns another type, the as-cast gives null and
        /// Send throws.
        /// </summary>
        public override void SendCommand()
        {
            CreateSketchEdgeCmd newCommand =  createSketchEdgeCommand.Copy() as CreateSketchEdgeCmd;
            newCommand.Send();

            sketchEdgeCommands.Add(newCommand);
        }

        public override bool HasCommandFocusLocked()
        {
            return true;
        }

        public override bool IsStickyCommand()
        {
            return true;
        }

        /// <summary>
        /// In move mode with a temporary point, draws a yellow label offset 20 and 25 pixels from
        /// it. When points are selected, it also draws the temporary point in red and the last
        /// selected point in light gray, each VertexSize + 3 in size, joined by a gray line. In
        /// that case base rendering is skipped entirely.
        /// </summary>
        public override void Render(object platformData)
        {
            Viewport viewport = platformData as Viewport;

            if (s_InMoveMode && s_TempMovePoint != null)
            {

                String movemsg = "Move Mode";
                Global.DxFont.DrawString(null, movemsg, 20 + s_TempMovePoint.screenX, 25 + s_TempMovePoint.screenY, new SlimDX.Color4(Color.Yellow));

                if (SelectedPoints.Size > 0)
                {
                    viewport.DrawScreenSpacePoint(s_TempMovePoint.point,
                        Global.PlatformSettings.VertexSize + 3,
                        new IwColor(System.Windows.Media.Colors.Red));

                    viewport.DrawScreenSpacePoint(SelectedPoints.GetLast().point,
                        Global.PlatformSettings.VertexSize + 3,
                        new IwColor(System.Windows.Media.Colors.LightGray));

                    viewport.DrawScreenSpaceLine(s_TempMovePoint.point,
                        SelectedPoints.GetLast().point,
                        1.0,
                        new IwColor(System.Windows.Media.Colors.LightGray));
                }
                return;
            }



            base.Render(platformData);
        }

        /// <summary>
        /// Sends a final command, shows the sketch's edges again, pops this mode off the manager,
        /// and repaints.
        /// </summary>
        public void FinishCommand()
        {
            this.SendCommand();
            SelectedPoints.ReSet();
            SketchObject.HideEdges = false;
            SketchObject.Invalidate(ValidationTypes.ALL);
            SelectedPoints.ReSet();

            this.CmdModeManager.PopCommandMode();

            Global.RepaintAllViews();
        }

        /// <summary>
        /// Snap indicators are cleared on every press, and ProcessControlKeys can consume the click
        /// before anything is sent.
        /// </summary>
        public override void MouseDown(object platformData)
        {
            ParallelSnapEdge = null;
            AngleSnapEdge = null;
            ParallelAndPurpendicular = false;
            AxisSnapped = false;

            if (this.ProcessControlKeys(true)) return;

            this.MouseIsDown = true;

            // A click whose last sketch point matches loopStart closes the string by sewing. This
            // happens only when the construction curve needs no more points or has at most one.
            IwSketchEdge cc = SketchExec.Sketch.GetConstructionCurve();
            if (loopStart != null && SketchExec.Sketch.GetLastPoint().Point == loopStart.Point)
            {
                if (!cc.NeedsMorePoints() || cc.NumberSketchPoints() <= 1)
                {
                    createSketchEdgeCommand.VertexToSew = loopStart;
                }
            }

            // The send happens before the ruled-to-polyline switch and the VertexToSew reset, so
            // the sent copy still carries the type and sew vertex of this click.
            SendCommand();

            if (createSketchEdgeCommand.EdgeType == IwSketchEdgeType.IW_SKETCH_EDGE_type_RULED)
            {
                createSketchEdgeCommand.EdgeType = IwSketchEdgeType.IW_SKETCH_EDGE_type_POLYLINE;
            }

            // After a sew, both the sew target and loopStart are cleared, so the next click begins
            // a new string. Otherwise, the first click of a string records its vertex as
            // loopStart.
            if (createSketchEdgeCommand.VertexToSew != null)
            {
                createSketchEdgeCommand.VertexToSew = null;
                loopStart = null;
            }
            else if (loopStart == null)
            {
                loopStart = SketchExec.Sketch.GetLastPoint();
            }

            Global.RepaintAllViews();
        }

        /// <summary>
        /// Only move mode does work here. It leaves move mode, clears the current selection,
        /// re-picks under the cursor and stores the result as the last selected point. MouseIsDown
        /// is cleared in every case.
        /// </summary>
        public override void MouseUp(object platformData)
        {
            if (s_InMoveMode)
            {
                s_InMoveMode = false;
                s_TempMovePoint = null;

                s_TransformCommand = null;
                // This local SketchExec hides the inherited member for the rest of the block.
                SketchExecutive SketchExec = SketchObject.AbsExecutive as SketchExecutive;
                SketchExec.CurrentSelection = null;

                IwMouseData mouseevt = platformData as IwMouseData;
                IwProjectionPlaneType pnt = IwProjectionPlaneType.NONE;
                if (createSketchEdgeCommand.SketchInViewPlane) pnt = IwProjectionPlaneType.SCREEN;

                IwSelectedPoint selPoint;

                IwSelectionType selType = IwSelectionType.IW_SELECT_EDGE_RING;
                Global.ClearSelectionHits();

                // Picks faces when reference geometry is present and edge rings otherwise. The
                // same rule is used in MouseMove.
                if (SketchObject.ReferenceGeometry != null) selType = IwSelectionType.IW_SELECT_FACE;

                Selection selection = new Selection(
                    (int)mouseevt.X,
                    (int)mouseevt.Y,
                    pnt,
                    selType,
                    Global.ActiveViewport)
                {
                    SubObjPickingFilter = this.GetSubObjectFilter()
                };

                selPoint = selection.PickAndSnap(SketchObject.SnappingParameters, SelectedPoints);

                // A slot is added only when the list is empty, or when it holds one point and
                // FirstPoint is false. The assignment below then always overwrites the last slot
                // with the new pick.
                if (SelectedPoints.GetSize() == 0)
                {
                    SelectedPoints.Add(selPoint);
                }
                else if (SelectedPoints.Size == 1 && !FirstPoint)
                {
                    //only add a point if one doesn't already exist
                    SelectedPoints.Add(selPoint);
                }

                SelectedPoints[SelectedPoints.GetSize() - 1] = selPoint;

            }

            MouseIsDown = false;
        }

        /// <summary>
        /// Combines one flag per enabled snapping option. For example, vertex and face snapping
        /// alone give VERTICES | FACES, and no options give NONE.
        /// </summary>
        public IwSubObjectFilterType GetSubObjectFilter()
        {
            IwSubObjectFilterType retVal = IwSubObjectFilterType.NONE;

            if (createSketchEdgeCommand.VertexSnapping)
            {
                retVal |= IwSubObjectFilterType.VERTICES;
            }

            if (createSketchEdgeCommand.EdgeSnapping)
            {
                retVal |= IwSubObjectFilterType.EDGES;
            }

            if (createSketchEdgeCommand.FaceSnapping)
            {
                retVal |= IwSubObjectFilterType.FACES;
            }

            return retVal;
        }

        /// <summary>
        /// Move mode is handled entirely by ProcessMouseMoveInMoveMode. Otherwise the point under
        /// the cursor is picked, snapped and written as the sketch's construction point.
        /// </summary>
        public override void MouseMove(object platformData)
        {
            IwMouseData mouseevt = platformData as IwMouseData;
            IwProjectionPlaneType pnt = IwProjectionPlaneType.NONE;
            if (createSketchEdgeCommand.SketchInViewPlane) pnt = IwProjectionPlaneType.SCREEN;

            if (s_InMoveMode)
            {
                ProcessMouseMoveInMoveMode(mouseevt);
                return;
            }

            IwSelectedPoint selPoint;
            IwSelectionType selType = IwSelectionType.IW_SELECT_EDGE_RING;
            Global.ClearSelectionHits();

            if (SketchObject.ReferenceGeometry != null) selType = IwSelectionType.IW_SELECT_FACE;

            Selection selection = new Selection(
                    (int)mouseevt.X,
                    (int)mouseevt.Y,
                    pnt,
                    selType,
                    Global.ActiveViewport)
            {
                SubObjPickingFilter = this.GetSubObjectFilter()
            };

            selPoint = selection.PickAndSnap(SketchObject.SnappingParameters, SelectedPoints);

            // A pick that hits nothing clears the alternate selections on the sketch object.
            if (selPoint.objectHit == null)
            {
                ClearAlternateSelections(SketchObject);
            }

            if (SelectedPoints.GetSize() == 0)
            {
                SelectedPoints.Add(selPoint);
            }
            else if (SelectedPoints.Size == 1 && !FirstPoint)
            {
                //only add a point if one doesn't already exist
                SelectedPoints.Add(selPoint);
            }

            SelectedPoints[SelectedPoints.GetSize() - 1] = selPoint;

            
            // Dragging with the left button while Alt or Ctrl is held acts as a click on every
            // move, then trims the selection to one point. This lays down points continuously.
            if (mouseevt.Event.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                if (NativeMethods.IsKeyDown(WindowsKey.AltKey) ||
                    NativeMethods.IsKeyDown(WindowsKey.ControlKey))
                {
                    MouseDown(platformData);
                    SelectedPoints.SetSize(1);
                    return;
                }
            }




            IwAxis2Placement axes = Global.ActiveViewport.CameraPlacement;

            IwVector3d point = selPoint.point;
            // The picked world point is moved into the sketch node's local frame, where the snaps
            // and the sketch work.
            point = SketchObject.NodePlacement.InvertPoint3d(point);

            // While a Bezier edge is being dragged, the cursor shapes the derivative at the last
            // point instead of moving the construction point. No snapping happens in this case.
            if (MouseIsDown &&
                createSketchEdgeCommand.EdgeType == IwSketchEdgeType.IW_SKETCH_EDGE_type_BEZIER)
            {
                AdjustBezierDerivative(point);
                SketchExec.Invalidate(ValidationTypes.ALL);
                Global.RepaintAllViews();
                return;
            }

            // A vertex snap takes priority: when it hits, the angle, alignment, axis and grid
            // snaps are all skipped, so none of them can pull the point off the vertex. Those four
            // run in this order, each starting from the previous result.
            bool isSnapped = false;
            if (createSketchEdgeCommand.VertexSnapping)
            {
                isSnapped = VertexSnap(ref point);
            }

            if (!isSnapped)
            {
                if (createSketchEdgeCommand.AngleSnapping)
                {
                    AngleSnap(ref point);
                }

                if (createSketchEdgeCommand.ViewportVertexAlignmentSnapping)
                {
                    VertexAlignmentSnap(ref point, axes);
                }

                if (createSketchEdgeCommand.AxisSnapping)
                {
                    AxisSnap(ref point);
                }

                GridSnap(ref point);
            }

            SketchExec.Sketch.AddOrUpdateConstPoint(point, IwSketchVertexType.SKETCH_VERTEX_TYPE_interior);
            SketchExec.Invalidate(ValidationTypes.ALL);
            Global.RepaintAllViews();
        }

        /// <summary>
        /// platformData is cast directly to the WPF KeyEventArgs, so any other argument type
        /// throws. Only Backspace is handled.
        /// </summary>
        public override void KeyDown(object platformData)
        {
            System.Windows.Input.KeyEventArgs evt = (System.Windows.Input.KeyEventArgs)platformData;
            if (evt.Key == System.Windows.Input.Key.Back)
            {
                RemoveLastPoint();
            }
        }

        /// <summary>
        /// When a construction point exists, the vertex treated as last is the one before it. The
        /// construction point's position is saved so it can be put back after the removal.
        /// </summary>
        private void RemoveLastPoint()
        {
            bool blnConstPoint = false;
            IwVector3d constPoint = IwVector3d.Zero;
            IwSketchVertex lastPoint = SketchExec.Sketch.GetLastPoint();

            if (SketchExec.Sketch.GetConstructionPoint() != null)
            {
                blnConstPoint = true;
                constPoint = SketchExec.Sketch.GetConstructionPoint().Point;
                lastPoint = SketchExec.Sketch.GetConstructionPoint().GetPreviousSketchPoint();
            }

            // Removing the loop's start vertex clears loopStart, so the next click starts a new
            // string.
            if (lastPoint == loopStart)
            {
                loopStart = null;
            }

            SketchExec.Sketch.RemoveLastPoint();

            // If the removal deleted the construction curve, a new one is made with the current
            // type and parameters so drawing can continue.
            if (SketchExec.Sketch.GetConstructionCurve() == null)
            {
                SketchExec.Sketch.CreateOrAddCurve(createSketchEdgeCommand.EdgeType, createSketchEdgeCommand.EdgeClassType, intData, doubleData);
            }

            if (blnConstPoint)
                SketchExec.Sketch.AddOrUpdateConstPoint(constPoint, IwSketchVertexType.SKETCH_VERTEX_TYPE_interior);

            SketchObject.Invalidate(ValidationTypes.ALL);
            Global.RepaintAllViews();
        }


        /// <summary>
        /// Inserts at the last sketch point a derivative running from that point to the cursor. For
        /// example, a last vertex at (1,0,0) and a cursor at (3,1,0) give (2,1,0). Nothing happens
        /// when the curve has no points.
        /// </summary>
        private void AdjustBezierDerivative(IwVector3d point)
        {
            //Get the curve.
            IwSketchEdge construction = SketchExec.Sketch.GetConstructionCurve();

            //Editing the last segment.
            int last = construction.NumberSketchPoints() - 1;
            if (last < 0)
            {
                return;
            }

            IwSketchVertex lastVertex = construction.GetSketchPoint(last);

            construction.InsertPoint(lastVertex.Point, 0, point - lastVertex.Point, null, lastVertex);
        }


        /// <summary>
        /// Rounds x and y to the nearest integers and sets z to 0, and keeps the result only within
        /// 5 pixels. Example: a pixel size of 0.02 gives a tolerance of 0.1. For (2.03, 4.98, 0),
        /// the distance to (2,5,0) is about 0.036, so the point snaps. A z of 0.1 would push the
        /// distance to about 0.106, and the point would not snap.
        /// </summary>
        private bool GridSnap(ref IwVector3d point)
        {
            double distanceTol = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(point) * 5.0; // 5 pixels
            IwVector3d gridSnap = new IwVector3d(Math.Round(point.x), Math.Round(point.y), 0);

            if (gridSnap.DistanceBetween(point) < distanceTol)
            {
                point = gridSnap;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Measures from the vertex before the construction point, or from the last point when
        /// there is none. For the x and then the y axis, a delta within SnappingAngleDeg of the
        /// axis, in either direction, keeps only that axis component. Example: from (0,0,0) to
        /// (10,0.5,0) with 5 degrees, the angle to x is about 2.9 degrees, so the point becomes
        /// (10,0,0). Every path returns false.
        /// </summary>
        private bool AxisSnap(ref IwVector3d point)
        {
            IwSketchVertex prev = SketchExec.Sketch.GetConstructionPoint();
            if (prev == null)
            {
                prev = SketchExec.Sketch.GetLastPoint();
            }
            else
            {
                prev = prev.GetPreviousSketchPoint();
            }

            if (prev != null)
            {
                IwVector3d prevPoint = prev.Point;
                IwVector3d delta = point - prevPoint;
                if(!delta.IsZeroVector())
                {
                    for (int i = 0; i < 2; ++i)
                    {
                        IwVector3d xAxis = new IwVector3d(0, 0, 0);
                        xAxis[i] = 1.0;

                        double angle = delta.AngleBetweenInDegrees(xAxis);
                        if (angle < createSketchEdgeCommand.SnappingAngleDeg || 180.0 - angle < createSketchEdgeCommand.SnappingAngleDeg)
                        {
                            delta = xAxis * delta.Dot(xAxis);
                            point = prevPoint + delta;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Needs more than two points on the construction curve. p0 and p1 are the third- and
        /// second-to-last points. The turn angle between v0 and v1 snaps to 0, 90 or 180 degrees
        /// within SnappingAngleDeg. v0 is then rotated by that angle about v0 * v1 and scaled to
        /// v1's projection, and the point is placed that far from p1. Example: a turn of 87 degrees
        /// with a 5-degree tolerance snaps to 90. When v0 * v1 is zero, no snap is made.
        /// </summary>
        private bool AngleSnap(ref IwVector3d point)
        {
            IwSketchEdge const_curve = SketchExec.Sketch.GetConstructionCurve();
            int num = (const_curve == null) ? 0 : const_curve.NumberSketchPoints();
            if (num > 2)
            {
                IwVector3d p0 = const_curve.GetSketchPoint(num - 3).Point;
                IwVector3d p1 = const_curve.GetSketchPoint(num - 2).Point;
                IwVector3d v0 = p1 - p0;
                IwVector3d v1 = point - p1;
                IwVector3d normal = v0 * v1;

                if (normal.IsZeroVector())
                {
                    return false;
                }

                normal.Unitize();

                double angle = v0.AngleBetweenInDegrees(v1);
                double interval = 90.0;

                for (double snap = 0.0; snap <= 180.0; snap += interval)
                {
                    if (Math.Abs(angle - snap) < createSketchEdgeCommand.SnappingAngleDeg)
                    {
                        IwAxis2Placement XF = IwAxis2Placement.Identity;
                        XF.RotateAboutAxisDegrees(-snap, normal);

                        v0 = XF.InvertPoint3d(v0);
                        v0.Unitize();
                        v0 *= v0.Dot(v1);

                        point = v0 + p1;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Works in camera coordinates, comparing against every sketch vertex. asin(|component| /
        /// length) below the snapping angle means the offset lies nearly within the plane across
        /// that axis, so that coordinate is copied from the vertex. Example: an offset of (10, 0.3,
        /// 0) with 5 degrees gives about 1.7 degrees, so the point takes the vertex's y. Later
        /// vertices start from the already adjusted point. The point is transformed back only if
        /// something snapped.
        /// </summary>
        private bool VertexAlignmentSnap(ref IwVector3d point, IwAxis2Placement axes)
        {
            bool snapped = false;
            IwVector3d pointInViewCoords = axes.InvertPoint3d(point);
            IwTArray<IwSketchVertex> vertexArray = new IwTArray<IwSketchVertex>();
            SketchExec.Sketch.GetVertices(vertexArray, false);

            double snappingAngleRad = IwMath.DegreesToRadians(createSketchEdgeCommand.SnappingAngleDeg);

            foreach (IwSketchVertex vertex in vertexArray)
            {
                IwVector3d checkPointInViewCoords = axes.InvertPoint3d(vertex.Point);

                IwVector3d vecBetween = pointInViewCoords - checkPointInViewCoords;
                double dist = vecBetween.Length();

                if (!vecBetween.IsZeroVector())
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        double achievedSnappingAngleRad = Math.Asin(Math.Abs(vecBetween[i]) / dist);
                        if (achievedSnappingAngleRad < snappingAngleRad)
                        {
                            pointInViewCoords[i] = checkPointInViewCoords[i];
                            snapped = true;
                        }
                    }
                }
            }

            if (snapped)
            {
                point = axes.TransformPoint(pointInViewCoords);
            }


            return snapped;
        }

        /// <summary>
        /// Uses a tolerance of 5 pixels in world units and compares squared distances. The first
        /// vertex within tolerance, in GetVertices order, wins rather than the nearest one. The
        /// construction point is skipped so the cursor point cannot snap onto itself.
        /// </summary>
        private bool VertexSnap(ref IwVector3d point)
        {
            double distTol = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(point);

            double pixelTol = 5.0;
            distTol *= pixelTol;

            IwTArray<IwSketchVertex> vertexArray = new IwTArray<IwSketchVertex>();
            SketchExec.Sketch.GetVertices(vertexArray, false);

            IwSketchVertex const_point = SketchExec.Sketch.GetConstructionPoint();

            foreach (IwSketchVertex vertex in vertexArray)
            {
                if (vertex != const_point)
                {
                    double dist = point.DistanceBetweenSquared(vertex.Point);
                    if (dist < distTol * distTol)
                    {
                        point = vertex.Point;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Clears both parameter arrays, fills them with the fixed values for the current edge
        /// type, and rebuilds the construction curve with them. Linear, ruled, mesh, loop and
        /// unlisted types leave both arrays empty.
        /// </summary>
        private void ChangeCurveType()
        {
            intData.ReSet();
            doubleData.ReSet();

            switch (createSketchEdgeCommand.EdgeType)
            {
                case IwSketchEdgeType.IW_SKETCH_EDGE_type_BEZIER:
                    intData.Add(0);
                    intData.Add(0);
                    break;
                case IwSketchEdgeType.IW_SKETCH_EDGE_type_CIRCULAR_ARC:
                case IwSketchEdgeType.IW_SKETCH_EDGE_type_RATIONAL_B:
                    intData.Add(4);
                    intData.Add(0);
                    doubleData.Add(0.5);
                    break;
                case IwSketchEdgeType.IW_SKETCH_EDGE_type_CONIC_ARC:
                    intData.Add(3);
                    intData.Add(1);
                    intData.Add(2);
                    intData.Add(1);
                    intData.Add(1);
                    doubleData.Add(1.0);
                    doubleData.Add(2.0);
                    doubleData.Add(0.5);
                    doubleData.Add(0.5);
                    break;
                case IwSketchEdgeType.IW_SKETCH_EDGE_type_GENERAL_CONIC:
                    intData.Add(3);
                    intData.Add(0);
                    break;
                case IwSketchEdgeType.IW_SKETCH_EDGE_type_PARABOLIC_ARC:
                    intData.Add(3);
                    doubleData.Add(0.01);
                    break;
                case IwSketchEdgeType.IW_SKETCH_EDGE_type_NURBS:
                    intData.Add(3);
                    break;
                case IwSketchEdgeType.IW_SKETCH_EDGE_type_LINEAR:
                    break;
                case IwSketchEdgeType.IW_SKETCH_EDGE_type_RULED:
                    break;
                case IwSketchEdgeType.IW_SKETCH_EDGE_type_MESH:
                    break;
                case IwSketchEdgeType.IW_SKETCH_EDGE_type_LOOP:
                    break;
                default:
                    break;
            }

            SketchExec.Sketch.CreateOrAddCurve(
                createSketchEdgeCommand.EdgeType,
                createSketchEdgeCommand.EdgeClassType,
                intData,
                doubleData
            );
            SketchExec.Invalidate(ValidationTypes.ALL);
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Makes the sketch pickable and creates the command if none exists; the setter subscribes
        /// to its changes. It then builds the construction curve for the current type, clears
        /// loopStart and shows the command in the property grid.
        /// </summary>
        public override void BeginMode(AbstractCommand workingCommand)
        {
            this.MouseIsDown = false;
            if (this.SketchObject != null)
            {
                this.SketchObject.CanBePicked = true;
            }

            if (CurrentCommand == null)
            {
                CurrentCommand = new CreateSketchEdgeCmd(SketchExec);
            }

            ChangeCurveType();

            loopStart = null;

            GlobalFramework.UICallback.SetPropertyGridObject(CurrentCommand, "Create Poly Edges", false);
        }

        /// <summary>
        /// Commits or discards the pending construction curve through EndLoop, then clears the
        /// property grid.
        /// </summary>
        public override void EndMode()
        {
            if (this.SketchObject != null)
            {
                this.SketchObject.CanBePicked = true;
            }

            EndLoop();
            
            GlobalFramework.UICallback.SetPropertyGridObject(null, null, false);
        }

        /// <summary>
        /// Pausing leaves the construction curve, loopStart and the selected points untouched.
        /// </summary>
        public override void PauseMode()
        {

        }
    }
}
