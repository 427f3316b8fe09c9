/*
 * Builds polygon faces from a mouse stroke: a press on a mesh edge or face starts the stroke, and
 * mouse moves collect picked points. On each move, the face descriptors in the shared
 * CreatePolyFaceCmd are rebuilt along a B-spline fitted through those points. MouseDown resets the
 * stroke and seeds SelectedPoints with the first pick. MouseMove appends or replaces points and
 * trims the stroke where it reaches lamina (boundary) edges through FindCrossingEdge. It then fits
 * sketchCurve and lays out the left, intermediate and final right edge builders, snapping them to
 * reference geometry and to nearby boundary edges and vertices. MouseUp sends a copy of the
 * command when the stroke qualifies, then clears the points. Draw and Render preview the current
 * builders and call FixOrientationsAndValidate on each one as they draw, and FinishCommand sends
 * any pending stroke and pops the mode.
 */
using System;
using System.Linq;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.Poly;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using Color = System.Drawing.Color;
using Rectangle = TeltaZo.IwGeometry.Rectangle;
using SlimDX.Direct3D9;

namespace TeltaZo.Platform
{
    /// <summary>
    /// State shared by every handler: SelectedPoints from the base class holds the current stroke,
    /// createPolyFaceCommand holds the face builders derived from it, and sketchCurve holds the
    /// curve fitted through it. A stroke runs MouseDown, then MouseMove calls, then MouseUp, and
    /// each stage reads what the previous one left in these members.
    /// </summary>
    public class VPGAPaintPolyFacesCmdMode : VPGAPointCollectionCmdMode
    {
        public bool SketchingMode = false;
        /// <summary>
        /// Curve fitted through the de-duplicated stroke points in MouseMove. It is disposed and
        /// refitted on every qualifying move, disposed again after MouseUp sends a command, and
        /// tessellated by Draw and Render whenever it is non-null.
        /// </summary>
        public IwBSplineCurve sketchCurve;
        /// <summary>
        /// The working command whose faceBuilders list and snapping flags all handlers read and
        /// write. It is set through CurrentCommand, and BeginMode creates one when none is set, so
        /// the mouse handlers dereference it without a null check.
        /// </summary>
        public CreatePolyFaceCmd createPolyFaceCommand;
        /// <summary>
        /// Every copy sent by SendCommand is appended here, so each entry is a command already sent
        /// for one stroke.
        /// </summary>
        public IwTArray<CreatePolyFaceCmd> polyFacesCommands = new IwTArray<CreatePolyFaceCmd>();

        /// <summary>
        /// Registers CreatePolyFaceCmd as a handled command type and sets the prompt text shown for
        /// zero, one and two selected points.
        /// </summary>
        public VPGAPaintPolyFacesCmdMode()
        {
            m_commandTypesHandled.Add(typeof(CreatePolyFaceCmd));
            zeroSelectedPointsPrompt = "Paint Faces:\nClick and Hold Starting Edge/Face of Face and Drag";
            oneSelectedPointsPrompt = "Paint Faces:\nDrag Mouse to Create Faces";
            twoSelectedPointsPrompt = "Paint Faces:\nLift Mouse Button to Finish";
        }

        /// <summary>
        /// The setter converts with 'as', so assigning a command of any other type stores null in
        /// createPolyFaceCommand rather than throwing.
        /// </summary>
        public override AbstractCommand CurrentCommand
        {
            get
            {
                return createPolyFaceCommand;
            }

            set
            {
                createPolyFaceCommand = value as CreatePolyFaceCmd;
            }
        }

        /// <summary>
        /// The format string has no placeholders and the argument array is empty, so this returns
        /// the literal label.
        /// </summary>
        public override string ToString()
        {
            return String.Format("Create Faces", new object[0]);
        }

        /// <summary>
        /// Sends a copy rather than the working command itself. The working command's builders are
        /// then cleared with ReSet, so the next stroke starts from an empty list while the sent
        /// copy keeps the faces it was built with. With fewer than two selected points nothing is
        /// sent and the builders are left as they are.
        /// </summary>
        public override void SendCommand()
        {
            if (SelectedPoints.Size >= 2)
            {
                // The cast relies on Copy returning a CreatePolyFaceCmd. If it returned another
                // type, createCmd would be null and the next line would throw.
                CreatePolyFaceCmd createCmd = this.createPolyFaceCommand.Copy() as CreatePolyFaceCmd;
                createCmd.Send();
                polyFacesCommands.Add(createCmd);
                createPolyFaceCommand.faceBuilders.ReSet();
            }
        }

        /// <summary>
        /// Reports the flag that MouseDown sets. It is true when the control-key path is taken, or
        /// when the press lands on a face that is already in the current PolyFaceSelection, and
        /// every press clears it first.
        /// </summary>
        public override bool HasCommandFocusLocked()
        {
            return CommandFocusLocked;
        }
        private bool CommandFocusLocked { get; set; }

        /// <summary>
        /// Returning true keeps this mode active after a command is sent, so successive strokes
        /// each produce their own command until FinishCommand pops the mode.
        /// </summary>
        public override bool IsStickyCommand()
        {
            return true;
        }

        /// <summary>
        /// Immediate-mode preview through Gfx, parallel to Render. It draws the left and right edge
        /// of every builder in blue, adds the two closing sides only for builders that validate,
        /// draws the sketch curve in red, and draws every selected point in yellow. Nothing is
        /// drawn for builders while one or fewer points are selected.
        /// </summary>
        public void Draw()
        {
            if (SelectedPoints.Size > 1)
            {
                foreach (IwFaceBuildDescriptor fbuilder in this.createPolyFaceCommand.faceBuilders)
                {
                    Gfx.Blue();
                    Gfx.DrawLine(fbuilder.left.StartPoint, fbuilder.left.EndPoint);
                    Gfx.DrawLine(fbuilder.right.StartPoint, fbuilder.right.EndPoint);
                    // Validation runs during drawing and can reorient the builder's edges, so the
                    // ValidFace test just below sees the state after orientation has been fixed.
                    fbuilder.FixOrientationsAndValidate(this.SubDObject.SubDExec.ControlMesh);
                    if (fbuilder.ValidFace)
                    {
                        // The closing sides join left end to right start and right end to left
                        // start, which matches the edge directions FixOrientationsAndValidate has
                        // just settled.
                        Gfx.DrawLine(fbuilder.left.EndPoint, fbuilder.right.StartPoint);
                        Gfx.DrawLine(fbuilder.right.EndPoint, fbuilder.left.StartPoint);
                    }
                    else
                    {
                        System.Console.WriteLine("Invalid Face");
                    }
                }
                // Exactly three points outside a drag is the state MouseUp leaves when it adds a
                // pending third point. The last segment and its corner point are drawn so the
                // pending connection is visible.
                if (SelectedPoints.Size == 3 && !this.DraggingMouse)
                {
                    Gfx.DrawLine(this.SelectedPoints.GetLast().point, this.SelectedPoints.GetNextToLast().point);                    
                    Gfx.DrawPoint(this.SelectedPoints.GetNextToLast().point);
                }
            }
            if (this.sketchCurve != null)
            {
                Gfx.Red();
                IwTArray<IwVector3d> line3d1 = new IwTArray<IwVector3d>();
                this.sketchCurve.Tessellate(this.sketchCurve.NaturalInterval, 0.0, 5.0, 3, null, line3d1);
                Gfx.DrawPolyLine(line3d1);
            }
            Gfx.Yellow();
            // Points are drawn last so they sit on top of the edge and curve lines.
            foreach (IwSelectedPoint par1 in this.SelectedPoints)
            {
                Gfx.DrawPoint(par1.point);
            }
        }
        /// <summary>
        /// Viewport-based preview. In move mode it only shows the "Move Mode" label, the temporary
        /// move point in red, the last selected point and a line joining them. Otherwise it batches
        /// every builder edge into one DrawScreenSpaceLines call, highlights the pending
        /// three-point segment, and then lets the base class render.
        /// </summary>
        public override void Render(Object platformData)
        {
            Viewport vp = platformData as Viewport;
            // Move mode needs both the flag and a temporary point, because the label and markers
            // are positioned from s_TempMovePoint's screen coordinates.
            if (this.s_InMoveMode && this.s_TempMovePoint != null)
            {
                String s = "Move Mode";
                // The label is skipped when no DirectX font exists, but the point and line markers
                // below are still drawn.
                if (Global.DxFont != null)
                    Global.DxFont.DrawString(null, s, 20 + this.s_TempMovePoint.screenX, 25 + this.s_TempMovePoint.screenY, Color.Yellow);
                vp.DrawScreenSpacePoint(this.s_TempMovePoint.point, Global.PlatformSettings.VertexSize + 3, Colors.Red, true);
                vp.DrawScreenSpacePoint(this.SelectedPoints.GetLast().point, Global.PlatformSettings.VertexSize + 3, Colors.LightGray, true);
                if (this.SelectedPoints.Size > 0)
                    vp.DrawScreenSpaceLine(this.s_TempMovePoint.point, this.SelectedPoints.GetLast().point, 1.0, Colors.LightGray, true);
            }
            else
            {
                if (SelectedPoints.Size > 1)
                {
                    // points and points2 are parallel arrays: entry i of each gives the start and
                    // end of one line. Both must receive the same number of entries per builder
                    // for the pairs to stay aligned, which is why every Add to one list is matched
                    // by an Add to the other.
                    IwTArray<IwVector3d> points = new IwTArray<IwVector3d>();
                    IwTArray<IwVector3d> points2 = new IwTArray<IwVector3d>();
                    foreach (IwFaceBuildDescriptor fbuilder in this.createPolyFaceCommand.faceBuilders)
                    {
                        points.Add(fbuilder.left.StartPoint);
                        points2.Add(fbuilder.left.EndPoint);
                        points.Add(fbuilder.right.StartPoint);
                        points2.Add(fbuilder.right.EndPoint);
                        // As in Draw, validation happens before ValidFace is read, so the closing
                        // sides are included only for builders that are valid after their
                        // orientation is fixed.
                        fbuilder.FixOrientationsAndValidate(this.SubDObject.SubDExec.ControlMesh);
                        if (fbuilder.ValidFace)
                        {
                            points.Add(fbuilder.left.EndPoint);
                            points2.Add(fbuilder.right.StartPoint);
                            points.Add(fbuilder.right.EndPoint);
                            points2.Add(fbuilder.left.StartPoint);
                        }

                    }
                    vp.DrawScreenSpaceLines(points, points2, Global.PlatformSettings.EdgeThickness, Colors.Blue, true);
                    // Mirrors the three-point case in Draw: the segment to the pending point is
                    // drawn in blue and the next-to-last point is marked in red, slightly larger
                    // than a normal vertex.
                    if (SelectedPoints.Size == 3 && !this.DraggingMouse)
                    {
                        vp.DrawScreenSpaceLine(this.SelectedPoints.GetLast().point, this.SelectedPoints.GetNextToLast().point, Global.PlatformSettings.EdgeThickness, Colors.Blue, true);
                        vp.DrawScreenSpacePoint(this.SelectedPoints.GetNextToLast().point, Global.PlatformSettings.VertexSize + 2, Colors.Red, true);
                    }
                }

                if (this.sketchCurve != null)
                {
                    IwTArray<IwVector3d> points = new IwTArray<IwVector3d>();
                    this.sketchCurve.Tessellate(this.sketchCurve.NaturalInterval, 0.0, 5.0, 3, null, points);
                    IwTArray<IwVector3d> cvs = new IwTArray<IwVector3d>();
                    sketchCurve.GetControlPolygon(cvs);
                }

                // The base class renders only outside move mode, so its own markers do not overlap
                // the move-mode display.
                base.Render(platformData);
            }
        }
        /// <summary>
        /// Ends the whole paint session. It sends any stroke still holding two or more points,
        /// regenerates the control mesh's unique IDs so the new faces get IDs, and returns the
        /// object to a plain control-mesh display at subdivision level 0 with edges shown and no
        /// highlight. It then invalidates all cached data, pops this mode from the manager and
        /// repaints.
        /// </summary>
        public void FinishCommand()
        {
            this.SendCommand();
            this.SelectedPoints.ReSet();
            // IDs are regenerated after sending because the builders and later lookups identify
            // vertices and edges by UniqueId through the ID mappers.
            this.SubDExec.ControlMesh.IDMappersGenerateUniqueIDs();
            this.SubDObject.HideEdges = false;
            this.SubDObject.DisplayMode = DisplayMode.ControlMesh;
            this.SubDObject.SubdivisionLevel = 0;
            this.SubDObject.HighlightSubDMesh = false;
            this.SubDObject.Invalidate(Power.ValidationTypes.ALLTYPES);
            this.SelectedPoints.ReSet();
            SubDObject.CommandModeManager.PopCommandMode();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Starts a stroke. Snap state from any previous stroke is cleared, and a right-button
        /// press escapes instead. A press with the control keys switches on all three snap types
        /// and locks focus without picking anything. Otherwise vertex snapping is turned off, the
        /// point list is reset, and the first point is picked from edges and faces only.
        /// </summary>
        public override void MouseDown(Object platformData)
        {
            this.ParallelSnapEdge = null;
            this.AngleSnapEdge = null;
            this.ParallelAndPurpendicular = false;
            this.AxisSnapped = false;
            CommandFocusLocked = false;
            IwMouseData data = platformData as IwMouseData;
            // The right button is read either from the WPF event or from the platform's own flag,
            // so both input paths lead to Excape.
            if ((data.Event != null && data.Event.RightButton == MouseButtonState.Pressed) || data.RightButton)
            {
                Excape();
                return;
            }
            // ProcessControlKeys(true) handling the press means this click is a modifier action
            // rather than a stroke start, so it returns before the point list is reset.
            if (this.ProcessControlKeys(true))
            {
                this.createPolyFaceCommand.VertexSnapping = true;
                this.createPolyFaceCommand.EdgeSnapping = true;
                this.createPolyFaceCommand.FaceSnapping = true;
                CommandFocusLocked = true;
                return;
            }
            else
            {
                // Default stroke snapping: the stroke attaches to edges and faces but not to
                // vertices. MouseMove and MouseUp build their pick filters from these flags
                // through GetSubObjectFilter.
                this.createPolyFaceCommand.VertexSnapping = false;
                this.createPolyFaceCommand.EdgeSnapping = true;
                this.createPolyFaceCommand.FaceSnapping = true;
            }
            this.SelectedPoints.ReSet();
            if (this.createPolyFaceCommand.faceBuilders.Size > 0)
            {
                IwFaceBuildDescriptor FaceBuilder = this.createPolyFaceCommand.faceBuilders.GetLast();
            }
            // The first pick uses a fixed edge-or-face mask rather than GetSubObjectFilter, so a
            // stroke can begin only on an edge or inside a face.
            IwSubObjectFilterType mask = IwSubObjectFilterType.Edge;
            mask |= IwSubObjectFilterType.Face;
            MouseIsDown = true;
            if (this.SelectedPoints.Size < 2)
            {
                // Clearing FirstPoint lets the next MouseMove append a second point instead of
                // replacing this one, since MouseMove appends when there is exactly one point and
                // FirstPoint is false.
                FirstPoint = false;
                IwSelectionType sltype = IwSelectionType.Window;
                Global.ClearSelectionHits();
                // With reference geometry present the pick uses Complete selection instead of
                // Window. The same switch is repeated before every pick in this class.
                if (this.SubDObject.ReferenceGeometry != null)
                    sltype = IwSelectionType.Complete;
                IwSelectedPoint pnt = Selection.PickPoint(data.X, data.Y, mask, sltype, Global.ActiveViewport);
                IwPolyFace pface = pnt.subObjectHit as IwPolyFace;
                if (pface != null)
                {
                    // Pressing on a face that is already selected locks command focus, which
                    // HasCommandFocusLocked reports. A pick on an edge leaves the lock off.
                    PolyFaceSelection pfs = this.SubDObject.SubDExec.CurrentSelection as PolyFaceSelection;
                    if (pfs != null && pfs.IsSelected(pface.UniqueId))
                        CommandFocusLocked = true;
                }
                this.SelectedPoints.Add(pnt);
                Global.RepaintAllViews();
            }
        }
        /// <summary>
        /// Ends a stroke. In move mode it first applies an edge-to-edge snap when both the last
        /// point and the move point are on edges, then re-picks the release position into the
        /// stroke. With two or more points it either adds a pending third point or sends the
        /// command and refreshes the meshes. The point list is always reset and FirstPoint set
        /// before returning, ready for the next press.
        /// </summary>
        public override void MouseUp(object platformData)
        {
            if (this.s_InMoveMode == true)
            {
                IwPolyEdge edge1 = this.SelectedPoints.GetLast().subObjectHit as IwPolyEdge;
                if (edge1 != null)
                {
                    IwPolyEdge edge2 = s_TempMovePoint.subObjectHit as IwPolyEdge;
                    if (edge2 != null)
                    {
                        // Snaps only when both ends are polygon edges. A release over a face or
                        // vertex just leaves move mode without a snap command.
                        this.SendSnapEdgeToEdgeCommand(edge1, edge2);
                    }
                }
                this.s_InMoveMode = false;
                this.s_TempMovePoint = null;
                this.s_TransformCommand = null;
                SubDExecutive sde = this.SubDObject.SubDExec;
                // Clearing the current selection before re-picking keeps the move-mode selection
                // from being carried into the stroke.
                sde.CurrentSelection = null;
                IwMouseData data = platformData as IwMouseData;
                IwProjectionPlaneType planeType = IwProjectionPlaneType.Model;
                if (this.createPolyFaceCommand.SketchInViewPlane)
                {
                    planeType = IwProjectionPlaneType.View;
                }
                IwSelectedPoint point2;
                IwSelectionType selType = IwSelectionType.Window;
                Global.ClearSelectionHits();
                if (this.SubDObject.ReferenceGeometry != null)
                    selType = IwSelectionType.Complete;
                Selection sl = new Selection(data.X, data.Y, planeType, selType, Global.ActiveViewport);
                sl.SubObjPickingFilter = GetSubObjectFilter();
                point2 = sl.PickAndSnap(this.SubDObject.SnappingParameters, this.SelectedPoints);
                // Same append-or-replace rule as MouseMove: an empty list or a lone point after
                // MouseDown gets a new entry. The assignment right after then overwrites the last
                // slot, so in the appended case it writes the same point again.
                if (this.SelectedPoints.GetSize() == 0)
                {
                    SelectedPoints.Add(point2);
                }
                else if (this.SelectedPoints.Size == 1 && !FirstPoint)
                {
                    SelectedPoints.Add(point2);
                }
                SelectedPoints[SelectedPoints.GetSize() - 1] = point2;
            }
            if (SelectedPoints.Size > 1)
            {
                bool snappingNextEdge = false;
                // If the last face builder's final edge already snapped at either end, the stroke
                // is treated as landing on an existing edge, so it is sent even when the release
                // point itself is not on an edge.
                if (createPolyFaceCommand.faceBuilders.Size > 0)
                {
                    IwFaceBuildDescriptor FaceBuilder = this.createPolyFaceCommand.faceBuilders.GetLast();
                    if (FaceBuilder.right.Start.IsSnapped() || FaceBuilder.right.End.IsSnapped())
                    {
                        snappingNextEdge = true;
                    }
                }

                IwMouseData data = platformData as IwMouseData;
                IwSubObjectFilterType mask1 = IwSubObjectFilterType.Vertex;
                mask1 |= IwSubObjectFilterType.Edge;
                mask1 |= IwSubObjectFilterType.Face;
                // A two-point stroke that ends off an edge with no snap is not sent. A third point
                // is picked with vertices allowed, and this is the three-point pending state that
                // Draw and Render highlight.
                if (SelectedPoints.GetSize() == 2 && !(SelectedPoints.GetLast().subObjectHit is IwPolyEdge) && !snappingNextEdge)
                {
                    Global.ClearSelectionHits();
                    IwSelectionType sltype = IwSelectionType.Window;
                    if (this.SubDObject.ReferenceGeometry != null)
                        sltype = IwSelectionType.Complete;
                    SelectedPoints.Add(Selection.PickPoint(data.X, data.Y, mask1, sltype, Global.ActiveViewport));
                    Global.RepaintAllViews();
                }
                else if (SelectedPoints.GetSize() >= 3 || (SelectedPoints.GetLast().subObjectHit is IwPolyEdge) || snappingNextEdge)
                {
                    ClearAlternateSelections(SubDObject);
                    SendCommand();
                    this.SubDObject.Invalidate(Power.ValidationTypes.ALLTYPES);
                    // The update is forced in full but skips the subdivision meshes, so only the
                    // control mesh display is refreshed for the new faces.
                    SubDModelViewManager.MeshUpdateOptions opts = new SubDModelViewManager.MeshUpdateOptions();
                    opts.ForceFullUpdate = true;
                    opts.UpdateSubdivisionMeshes = false;
                    SubDObject.SubDModelViewManager.UpdateMeshes(opts);
                    Global.RepaintAllViews();
                    if (SelectedPoints.Size >= 3)
                    {
                        // For longer strokes only the trailing points are kept. Two-point strokes
                        // drop their first point instead.
                        SelectedPoints.RemoveAt(0, SelectedPoints.Size - 2);
                    }
                    else
                    {
                        SelectedPoints.RemoveAt(0, 1);
                    }
                    Global.ClearSelectionHits();
                    IwSelectionType sltype2 = IwSelectionType.Window;
                    if (this.SubDObject.ReferenceGeometry != null)
                        sltype2 = IwSelectionType.Complete;
                    // The kept first point is picked again at its screen position with the current
                    // snap filter, so it refers to the mesh as changed by the command just sent.
                    IwSelectedPoint sp = this.SelectedPoints[0];
                    IwProjectionPlaneType pt = IwProjectionPlaneType.Model;
                    if (this.createPolyFaceCommand.SketchInViewPlane)
                    {
                        pt = IwProjectionPlaneType.View;
                    }
                    Selection sl = new Selection(sp.screenX, sp.screenY, pt, sltype2, Global.ActiveViewport);
                    sl.SubObjPickingFilter = GetSubObjectFilter();
                    SelectedPoints[0] = sl.PickAndSnap(SubDObject.SnappingParameters, SelectedPoints);
                    // The sketch curve belongs to the stroke that was just sent, so it is disposed
                    // here and the preview no longer shows it.
                    if (this.sketchCurve != null)
                    {
                        this.sketchCurve.Dispose();
                        this.sketchCurve = null;
                    }
                }
            }
            // Runs on every release, in move mode or not, so the next MouseDown always starts with
            // an empty point list and no drag in progress.
            DraggingMouse = false;
            SelectedPoints.ReSet();
            FirstPoint = true;
        }
        /// <summary>
        /// Builds the pick filter from the command's three snap flags, one bit per enabled flag.
        /// With every flag off the result is NONE.
        /// </summary>
        public IwSubObjectFilterType GetSubObjectFilter()
        {
            IwSubObjectFilterType filter = IwSubObjectFilterType.NONE;
            if (this.createPolyFaceCommand.VertexSnapping) filter = filter | IwSubObjectFilterType.Vertex;
            if (this.createPolyFaceCommand.EdgeSnapping) filter = filter | IwSubObjectFilterType.Edge;
            if (this.createPolyFaceCommand.FaceSnapping) filter = filter | IwSubObjectFilterType.Face;
            return filter;
        }

        /// <summary>
        /// Walks the stroke from startingIndexInFace, forward or backward, to find where it reaches
        /// a lamina (boundary) edge of the control mesh. A point that lies on such an edge, a
        /// lamina vertex with a lamina edge, or a segment between points on different faces that
        /// crosses such an edge all count. On success it returns the edge, the parameter of the
        /// crossing on it, and the index of the last stroke point before the crossing. The walk
        /// stops at the first point that is off the mesh or hits something other than a face, edge
        /// or vertex.
        /// </summary>
        public bool FindCrossingEdge(int startingIndexInFace, bool forwardSearch,
            out int firstOutsidePointIndex, out IwPolyEdge crossingEdge, out double edgeParameterOfCross)
        {
            // Output defaults: if no crossing is found, the caller gets the start index, no edge
            // and parameter 0.
            firstOutsidePointIndex = startingIndexInFace;
            crossingEdge = null;
            edgeParameterOfCross = 0;
            if (SelectedPoints[startingIndexInFace].subObjectHit == null)
                return false;
            // A start point on another mesh or on reference geometry cannot begin a walk across
            // this control mesh.
            if (!SelectedPoints[startingIndexInFace].IsOnThisMesh(SubDObject.SubDExec.ControlMesh))
                return false;
            IwVector3d lastPnt = SelectedPoints[startingIndexInFace].point;
            IwPolyFace lastFace = SelectedPoints[startingIndexInFace].subObjectHit as IwPolyFace;
            IwPolyEdge lastEdge = SelectedPoints[startingIndexInFace].subObjectHit as IwPolyEdge;
            IwPolyVertex lastVertex = SelectedPoints[startingIndexInFace].subObjectHit as IwPolyVertex;
            // Only face, edge and vertex hits are handled. If the start point is an edge or vertex
            // rather than a face, the walk below is skipped and only the single-point checks after
            // it run.
            if (lastFace == null && lastEdge == null && lastVertex == null) return false;
            int searchIndex = startingIndexInFace;
            IwPolyFace face; IwPolyEdge edge;
            IwPolyVertex vertex;
            IwTArray<IwPolyEdge> polyEdges;
            if (lastFace != null)
            {
                if (forwardSearch)
                {
                    // The forward walk begins at the point after the start, because the start
                    // point itself is the face the walk leaves from.
                    searchIndex++;
                    for (; searchIndex < SelectedPoints.Size; searchIndex++)
                    {
                        if (!SelectedPoints[searchIndex].IsOnThisMesh(SubDObject.SubDExec.ControlMesh))
                            break;
                        if (SelectedPoints[searchIndex].subObjectHit is IwPolyFace)
                        {
                            face = SelectedPoints[searchIndex].subObjectHit as IwPolyFace;
                            if (lastFace != null && face != lastFace)
                            {
                                // A change of face between consecutive points is tested against
                                // the previous face's edges. A lamina crossing stops the walk with
                                // searchIndex on the point beyond it, and an interior crossing
                                // just moves lastFace on.
                                if (FindSegmentCrossingPointOnFace(lastFace, SelectedPoints[searchIndex - 1].point, SelectedPoints[searchIndex].point,
                                out crossingEdge, out edgeParameterOfCross) && crossingEdge.IsLamina())
                                    break;
                                else
                                    lastFace = face;
                            }
                        }
                        else if (SelectedPoints[searchIndex].subObjectHit is IwPolyEdge)
                        {
                            edge = SelectedPoints[searchIndex].subObjectHit as IwPolyEdge;
                            crossingEdge = null;
                            if (edge.IsLamina()) crossingEdge = edge;
                            if (edge.Radial != null && edge.Radial.IsLamina()) crossingEdge = edge.Radial;
                            if (crossingEdge != null)
                            {
                                // For a direct hit on a lamina edge, the previous point is
                                // reported as the last inside point, and the crossing parameter is
                                // where this point drops onto the edge.
                                firstOutsidePointIndex = searchIndex - 1;
                                // The hit edge itself is reported even when only its radial was
                                // lamina, so DropPoint below measures along the edge that was
                                // actually picked.
                                crossingEdge = edge;
                                double tmp;
                                crossingEdge.DropPoint(SelectedPoints[searchIndex].point, out edgeParameterOfCross, out tmp);
                                return true;
                            }
                        }
                        else if (SelectedPoints[searchIndex].subObjectHit is IwPolyVertex)
                        {
                            vertex = SelectedPoints[searchIndex].subObjectHit as IwPolyVertex;
                            // Only lamina vertices are examined. The first starting edge that is
                            // lamina, or whose radial is, becomes the crossing, parameterised by
                            // dropping the vertex hit onto it.
                            if (vertex.IsLaminaVertex())
                            {
                                polyEdges = new IwTArray<IwPolyEdge>();
                                vertex.GetStartingPolyEdges(polyEdges);
                                crossingEdge = null;
                                foreach (IwPolyEdge edgeV in polyEdges)
                                {
                                    if (edgeV.IsLamina()) crossingEdge = edgeV;
                                    if (edgeV.Radial != null && edgeV.Radial.IsLamina()) crossingEdge = edgeV.Radial;
                                    if (crossingEdge != null)
                                    {
                                        firstOutsidePointIndex = searchIndex - 1;
                                        crossingEdge = edgeV;
                                        double tmp;
                                        crossingEdge.DropPoint(SelectedPoints[searchIndex].point, out edgeParameterOfCross, out tmp);
                                        return true;
                                    }
                                }
                            }
                        }
                        else
                            break;
                    }
                    // The walk ran past the last point without leaving the mesh or meeting a
                    // boundary. The list is cut down to its last point, which makes the caller's
                    // later checks of Size > 1 fail, so no faces are built on this move. For
                    // example, a five-point stroke wholly inside one region becomes a single
                    // point.
                    if (searchIndex >= SelectedPoints.Size)
                    {
                        SelectedPoints[0] = SelectedPoints.GetLast();
                        SelectedPoints.SetSize(1);
                        return false;
                    }
                    // The point before the break is where the segment test below starts, so the
                    // search covers only the segment that left the last face.
                    lastPnt = SelectedPoints[searchIndex - 1].point;
                }
                else
                {
                    // The backward walk mirrors the forward one, using the following point as the
                    // segment start and as the last inside point.
                    searchIndex--;
                    for (; searchIndex >= 0; searchIndex--)
                    {
                        if (!SelectedPoints[searchIndex].IsOnThisMesh(SubDObject.SubDExec.ControlMesh))
                            break;
                        if (SelectedPoints[searchIndex].subObjectHit is IwPolyFace)
                        {
                            face = SelectedPoints[searchIndex].subObjectHit as IwPolyFace;
                            if (lastFace != null && face != lastFace)
                            {
                                if (FindSegmentCrossingPointOnFace(lastFace, SelectedPoints[searchIndex + 1].point, SelectedPoints[searchIndex].point,
                                    out crossingEdge, out edgeParameterOfCross) && crossingEdge.IsLamina())
                                    break;
                                else
                                    lastFace = face;
                            }
                        }
                        else if (SelectedPoints[searchIndex].subObjectHit is IwPolyEdge)
                        {
                            edge = SelectedPoints[searchIndex].subObjectHit as IwPolyEdge;
                            crossingEdge = null;
                            if (edge.IsLamina()) crossingEdge = edge;
                            if (edge.Radial != null && edge.Radial.IsLamina()) crossingEdge = edge.Radial;
                            if (crossingEdge != null)
                            {
                                // Backward, the last inside point is the following one, so the
                                // reported index is searchIndex + 1.
                                firstOutsidePointIndex = searchIndex + 1;
                                double tmp;
                                crossingEdge.DropPoint(SelectedPoints[searchIndex].point, out edgeParameterOfCross, out tmp);
                                return true;
                            }
                        }
                        else if (SelectedPoints[searchIndex].subObjectHit is IwPolyVertex)
                        {
                            vertex = SelectedPoints[searchIndex].subObjectHit as IwPolyVertex;
                            if (vertex.IsLaminaVertex())
                            {
                                polyEdges = new IwTArray<IwPolyEdge>();
                                vertex.GetStartingPolyEdges(polyEdges);
                                crossingEdge = null;
                                foreach (IwPolyEdge edgeV in polyEdges)
                                {
                                    if (edgeV.IsLamina()) crossingEdge = edgeV;
                                    if (edgeV.Radial != null && edgeV.Radial.IsLamina()) crossingEdge = edgeV.Radial;
                                    if (crossingEdge != null)
                                    {
                                        firstOutsidePointIndex = searchIndex + 1;
                                        crossingEdge = edgeV;
                                        double tmp;
                                        crossingEdge.DropPoint(SelectedPoints[searchIndex].point, out edgeParameterOfCross, out tmp);
                                        return true;
                                    }
                                }
                            }
                        }
                        else
                            break;
                    }
                    // When the backward walk reaches the front of the list, the list is cut to its
                    // first point and no crossing is reported.
                    if (searchIndex <= 0)
                    {
                        SelectedPoints[0] = SelectedPoints.GetFirst();
                        SelectedPoints.SetSize(1);
                        return false;
                    }
                    lastPnt = SelectedPoints[searchIndex - 1].point;
                }
            }
            // Final single-point checks at searchIndex. An edge hit counts only when it, or its
            // radial, borders lastFace and is lamina; in that case firstOutsidePointIndex keeps
            // its default.
            if (SelectedPoints[searchIndex].subObjectHit is IwPolyEdge)
            {
                IwPolyEdge edge2 = SelectedPoints[searchIndex].subObjectHit as IwPolyEdge;
                if (edge2 != null && edge2.PolyBrep == SubDObject.SubDExec.ControlMesh)
                {
                    if (edge2.PolyFace == lastFace)
                        crossingEdge = edge2;
                    if (edge2.Radial != null && edge2.Radial.PolyFace == lastFace)
                        crossingEdge = edge2.Radial;
                    if (crossingEdge != null && crossingEdge.IsLamina())
                    {
                        double t;
                        crossingEdge.DropPoint(SelectedPoints[searchIndex].point, out edgeParameterOfCross, out t);
                        return true;
                    }
                }
            }
            else if (lastFace != null && lastFace.PolyBrep == SubDObject.SubDExec.ControlMesh)
            {
                int countCrosses = 0;
                while (FindSegmentCrossingPointOnFace(lastFace, lastPnt, SelectedPoints[searchIndex].point,
                    out crossingEdge, out edgeParameterOfCross))
                {
                    countCrosses++;
                    // Caps the walk: the sixth crossing returns false, so a segment that threads
                    // through many faces reports no boundary rather than looping.
                    if (countCrosses > 5) return false;
                    if (crossingEdge.IsLamina())
                    {
                        if (forwardSearch)
                            firstOutsidePointIndex = searchIndex - 1;
                        else
                            firstOutsidePointIndex = searchIndex + 1;
                        return true;
                    }
                    else
                    {
                        IwPolyEdge rad = crossingEdge.Radial;
                        // An interior edge without a radial has no neighbouring face to continue
                        // into, so the walk ends without a crossing.
                        if (rad == null)
                            return false;
                        lastFace = rad.PolyFace;
                        lastPnt = crossingEdge.Evaluate(edgeParameterOfCross);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Finds which edge of a face a segment crosses. The segment from startPnt to endPnt is
        /// tested against every edge of the face within that edge's tolerance. The nearest hit
        /// wins, and its parameter on the edge is returned. It returns false and a null edge when
        /// no edge is close enough.
        /// </summary>
        public bool FindSegmentCrossingPointOnFace(IwPolyFace face, IwVector3d startPnt, IwVector3d endPnt,
            out IwPolyEdge crossingEdge, out double crossingEdgeParameter)
        {
            crossingEdge = null;
            crossingEdgeParameter = 0;
            IwTArray<IwPolyEdge> edgeArray = new IwTArray<IwPolyEdge>();
            face.GetPolyEdges(edgeArray);
            double minDistance = IwMath.BigDouble;
            int numCross;
            double[] l0ts = new double[4]; double[] l1ts = new double[4];
            double[] dist2 = new double[4];
            foreach (IwPolyEdge edge in edgeArray)
            {
                IwGU.SegmentSegmentClosestPoint(
                    startPnt, endPnt, edge.StartPoint, edge.EndPoint, edge.GetTolerance(),
                    out numCross, l0ts, l1ts, dist2);
                for (int i = 0; i < numCross; i++)
                {
                    // Hits at the very start of the segment are ignored. This matters to
                    // FindCrossingEdge, which restarts the segment at the previous crossing point:
                    // without the threshold the edge just crossed would be found again.
                    if (dist2[i] < minDistance && l0ts[i] > IwMath.EffectiveZeroSquareRoot * 10)
                    {
                        minDistance = dist2[i];
                        crossingEdge = edge;
                        crossingEdgeParameter = l1ts[i];
                    }
                }
            }
            if (crossingEdge != null)
                return true;
            return false;
        }
        /// <summary>
        /// Adjusts the right edge builder so the face closes onto boundary edges at the left edge's
        /// ends. Each side looks at the non-manifold edges leaving the left start (or end) vertex,
        /// or the left start (or end) edge, and picks the one whose direction makes the smallest
        /// angle, within SnappingAngleDeg, with the face's diagonal. The right edge's end (first
        /// side) or start (second side) is then snapped onto that edge, and the opposite end is
        /// placed through pivotPoint.
        /// </summary>
        public void SnapRightOntoAdjacentEdges(IwPolyBrep controlPoly, IwFaceBuildDescriptor faceBuilder, IwVector3d pivotPoint)
        {
            IwVector3d facePlaneNormal = faceBuilder.ReferenceSurfaceNormal;
            facePlaneNormal.Unitize();
            IwPolyEdge existingEdge = controlPoly.IDMappersGetPolyEdge(faceBuilder.left.ExistingEdge);
            IwPolyVertex verL = controlPoly.IDMappersGetPolyVertex(faceBuilder.left.Start.Vertex);
            IwPolyVertex verR = controlPoly.IDMappersGetPolyVertex(faceBuilder.left.End.Vertex);
            IwPolyEdge leftStartEdge = controlPoly.IDMappersGetPolyEdge(faceBuilder.left.Start.Edge);
            IwPolyEdge leftEndEdge = controlPoly.IDMappersGetPolyEdge(faceBuilder.left.End.Edge);
            double snappingAngle = this.createPolyFaceCommand.SnappingAngleDeg;
            // The percentage setting is converted to a 0..1 edge parameter: a drop at or beyond
            // this fraction snaps to the edge's end vertex instead of a point on the edge.
            double endSnapPercent = this.createPolyFaceCommand.AdjacentEdgeEndSnapPercentage / 100;
            IwEdgeBuildDescriptor newEdgeBuilder = faceBuilder.right;

            if (verL != null || leftStartEdge != null)//snap to first way
            {
                // The diagonal from the left start to the right end, flattened into the face
                // plane, is the direction a boundary edge must roughly follow to be a snap
                // candidate.
                IwVector3d newFirstRight = faceBuilder.right.EndPoint - faceBuilder.left.StartPoint;
                newFirstRight = newFirstRight.ProjectToPlane(facePlaneNormal);

                IwTArray<IwPolyEdge> polyEdges0 = new IwTArray<IwPolyEdge>();
                if (verL != null)
                    verL.GetStartingPolyEdges(polyEdges0);
                else
                    polyEdges0.Add(leftStartEdge);
                double minAngle = IwMath.BigDouble;
                IwPolyEdge minAngleEdge = null;
                foreach (IwPolyEdge poly in polyEdges0)
                {
                    if (!poly.IsManifold())
                    {
                        IwVector3d edgeCCWogOut = poly.GetCCWVector();
                        edgeCCWogOut = edgeCCWogOut.ProjectToPlane(facePlaneNormal);
                        double angleEdgeToFirstRight = edgeCCWogOut.AngleBetweenInDegrees(newFirstRight);
                        // The same as angle <= snappingAngle and angle <= minAngle, so a later
                        // edge with an equal angle replaces an earlier one.
                        if (!(angleEdgeToFirstRight > snappingAngle) && !(angleEdgeToFirstRight > minAngle))
                        {
                            minAngle = angleEdgeToFirstRight;
                            minAngleEdge = poly;
                        }
                    }
                }
                if (minAngleEdge != null)
                {
                    double tstart, tpiv;
                    minAngleEdge.DropPoint(pivotPoint, out tstart, out tpiv);
                    // Example: with AdjacentEdgeEndSnapPercentage 80 the threshold is 0.8, so a
                    // drop at t = 0.85 becomes t = 1.0 and snaps to the edge's end vertex, while t
                    // = 0.5 snaps to the middle of the edge.
                    if (tstart >= endSnapPercent) tstart = 1.0;
                    double dist; IwGU.LineClosestPoint(minAngleEdge.StartPoint, minAngleEdge.GetCCWVector(), pivotPoint, out dist);
                    // Returning here leaves the whole method, so the second side is not tried
                    // either.
                    if (dist > 1.8) return;
                    IwVector3d ptSnapped = minAngleEdge.Evaluate(tstart);
                    double tend; IwGU.LineClosestPoint(faceBuilder.right.StartPoint, faceBuilder.right.Vector, pivotPoint, out tend);
                    double distPivot2Snapped = pivotPoint.DistanceBetween(ptSnapped);
                    // Keeps pivotPoint at the same fraction along the right edge. With tend = 0.25
                    // and a pivot 3 from the snapped point, the new start lies 0.25 * 3 / 0.75 = 1
                    // beyond the pivot, giving a length-4 edge with the pivot a quarter of the way
                    // along.
                    double newLengthBelow = tend * distPivot2Snapped / (1.0 - tend);
                    IwVector3d upVector = pivotPoint - ptSnapped;
                    // A snapped point on the pivot gives no direction to extend along, so no
                    // change is made.
                    if (upVector.LengthSquared() < IwMath.EffectiveZeroSquared) return;
                    upVector.Unitize();
                    if (tstart >= endSnapPercent)
                    {
                        newEdgeBuilder.End.Point = ptSnapped;
                        // A snap at the edge end records the end vertex's id, and a snap inside
                        // the edge records the edge id. These ids are how the builder later refers
                        // to existing topology.
                        newEdgeBuilder.End.Vertex = minAngleEdge.EndVertex.UniqueId;
                    }
                    else
                    {
                        newEdgeBuilder.End.Point = ptSnapped;
                        newEdgeBuilder.End.Edge = minAngleEdge.UniqueId;
                    }
                    newEdgeBuilder.Start.Point = pivotPoint + upVector * newLengthBelow;
                }
            }
            // The second side mirrors the first: it uses the diagonal from the left end to the
            // right start and snaps the right edge's start.
            if (verR != null || leftEndEdge != null)//snap to Second way
            {
                IwVector3d newSecondRight = faceBuilder.right.StartPoint - faceBuilder.left.EndPoint;
                newSecondRight = newSecondRight.ProjectToPlane(facePlaneNormal);
                IwTArray<IwPolyEdge> polyEdges1 = new IwTArray<IwPolyEdge>();
                if (verR != null)
                    verR.GetStartingPolyEdges(polyEdges1);
                else
                    polyEdges1.Add(leftEndEdge);
                double minAngle = IwMath.BigDouble;
                IwPolyEdge minAngleEdge = null;
                foreach (IwPolyEdge poly in polyEdges1)
                {
                    if (!poly.IsManifold())
                    {
                        IwVector3d edgeCCWogOut = poly.GetCCWVector();
                        edgeCCWogOut = edgeCCWogOut.ProjectToPlane(facePlaneNormal);
                        // Unlike the first side, edges that collapse to zero length in the face
                        // plane are skipped before their angle is measured.
                        if (edgeCCWogOut.LengthSquared() < IwMath.EffectiveZeroSquared) continue;
                        double angleEdgeToSecondRight = edgeCCWogOut.AngleBetweenInDegrees(newSecondRight);
                        if (!(angleEdgeToSecondRight > snappingAngle) && !(angleEdgeToSecondRight > minAngle))
                        {
                            minAngle = angleEdgeToSecondRight;
                            minAngleEdge = poly;
                        }
                    }
                }
                if (minAngleEdge != null)
                {
                    double tstart, tpiv;
                    minAngleEdge.DropPoint(pivotPoint, out tstart, out tpiv);
                    if (tstart >= endSnapPercent) tstart = 1.0;
                    double dist; IwGU.LineClosestPoint(minAngleEdge.StartPoint, minAngleEdge.GetCCWVector(), pivotPoint, out dist);
                    if (dist > 1.8) return;
                    IwVector3d ptSnapped = minAngleEdge.Evaluate(tstart);
                    double tend; IwGU.LineClosestPoint(faceBuilder.right.EndPoint, -faceBuilder.right.Vector, pivotPoint, out tend);
                    double distPivot2Snapped = pivotPoint.DistanceBetween(ptSnapped);
                    double newLengthBelow = tend * distPivot2Snapped / (1.0 - tend);
                    IwVector3d upVector = pivotPoint - ptSnapped;
                    if (upVector.LengthSquared() < IwMath.EffectiveZeroSquared) return;
                    upVector.Unitize();
                    if (tstart >= endSnapPercent)
                    {
                        newEdgeBuilder.Start.Point = ptSnapped;
                        newEdgeBuilder.Start.Vertex = minAngleEdge.EndVertex.UniqueId;
                    }
                    else
                    {
                        newEdgeBuilder.Start.Point = ptSnapped;
                        newEdgeBuilder.Start.Edge = minAngleEdge.UniqueId;
                    }
                    // An end already snapped by the first side keeps its position. Only a free end
                    // is moved through the pivot.
                    if (!newEdgeBuilder.End.IsSnapped())
                        newEdgeBuilder.End.Point = pivotPoint + upVector * newLengthBelow;
                }
            }
            faceBuilder.right = newEdgeBuilder;
        }

        /// <summary>
        /// Walks along the sketch curve looking for an existing boundary vertex just off the left
        /// edge that the curve passes close to. When one is found, the face's right edge is
        /// anchored at that vertex and the curve range is advanced to its projection. MouseMove
        /// calls this repeatedly, starting a new face builder after each success, and stops when it
        /// returns false. curveIvl2 returns the shortened range, with Min moved to the snap
        /// parameter.
        /// </summary>
        public bool SnapVerticesToCurvePerpendicular(IwExtent1d curveIvl, IwBSplineCurve sketchCurve,
           IwFaceBuildDescriptor faceBuilder, IwPolyEdge finalEdge, out IwExtent1d curveIvl2)
        {
            curveIvl2 = curveIvl;
            bool weHadChanged = false;
            IwSolutionArray solutions = new IwSolutionArray(8);
            IwTArray<IwPolyEdge> polyEdges = new IwTArray<IwPolyEdge>();
            IwTArray<IwPolyEdge> polyEdges1 = new IwTArray<IwPolyEdge>();
            IwPolyBrep controlPoly = this.SubDObject.SubDExec.ControlMesh;
            IwVector3d facePlaneNormal = faceBuilder.ReferenceSurfaceNormal;
            facePlaneNormal.Unitize();
            // The mesh lookups go through the ID mappers, so the builder's stored ids must match
            // the mesh's current unique ids.
            IwPolyEdge existingEdge = controlPoly.IDMappersGetPolyEdge(faceBuilder.left.ExistingEdge);
            IwPolyVertex verL = controlPoly.IDMappersGetPolyVertex(faceBuilder.left.Start.Vertex);
            IwPolyVertex verR = controlPoly.IDMappersGetPolyVertex(faceBuilder.left.End.Vertex);
            IwPolyEdge leftStartEdge = controlPoly.IDMappersGetPolyEdge(faceBuilder.left.Start.Edge);
            IwPolyEdge leftEndEdge = controlPoly.IDMappersGetPolyEdge(faceBuilder.left.End.Edge);
            double snappingAngle = this.createPolyFaceCommand.SnappingAngleDeg;
            IwEdgeBuildDescriptor newEdgeBuilder = faceBuilder.right;
            if (verL != null || leftStartEdge != null)//snap to first way
            {
                if (verL != null)
                    verL.GetStartingPolyEdges(polyEdges);
                else
                    polyEdges.Add(leftStartEdge);
                double distPivotVToCurve = IwMath.BigDouble;
                IwPolyVertex minVertex = null;
                double tvcurvesnap = 0;
                foreach (IwPolyEdge poly in polyEdges)
                {
                    if (!poly.IsManifold())
                    {
                        IwVector3d tempV = poly.GetEndPoint();
                        // Vertices that belong to the stroke's final edge are skipped, so the
                        // chain does not snap onto the edge the stroke ends on.
                        if (finalEdge != null && (poly.EndVertex == finalEdge.StartVertex || poly.EndVertex == finalEdge.EndVertex))
                            continue;
                        sketchCurve.GlobalPointSolve(curveIvl, IwSolverOperationType.SnapPoint, tempV,
                            IwMath.EffectiveZeroSquareRoot, null, facePlaneNormal,
                            IwSolutionRequestedType.AllSolutions, solutions);
                        // Edges whose end vertex has no projection onto the curve are skipped.
                        if (solutions.Size == 0) continue;
                        double distTempVToCurve = solutions[0].m_vStart.m_dSolutionValue;
                        IwSolutionEnd solEnd = solutions[0].m_vStart;
                        double tvcurve = solEnd[0];
                        // Besides being nearer than the best so far, the projection must lie
                        // strictly inside the range, so a vertex that projects onto either end of
                        // the remaining curve is never taken.
                        if (distTempVToCurve < distPivotVToCurve &&
                            tvcurve < curveIvl.Max - IwMath.EffectiveZeroSquareRoot && tvcurve > curveIvl.Min + IwMath.EffectiveZeroSquareRoot)
                        {
                            IwVector3d curveP1, curveP2;
                            sketchCurve.EvaluatePoint(curveIvl.GetMin(), out curveP1);
                            sketchCurve.EvaluatePoint(tvcurve, out curveP2);
                            IwVector3d temp_v1 = curveP2 - curveP1;
                            IwVector3d temp_v3 = poly.GetCCWVector();
                            temp_v1 = temp_v1.ProjectToPlane(facePlaneNormal);
                            temp_v3 = temp_v3.ProjectToPlane(facePlaneNormal);
                            if (temp_v3.LengthSquared() <= IwMath.EffectiveZeroSquared || temp_v1.LengthSquared() <= IwMath.EffectiveZeroSquared)
                                continue;
                            // The candidate edge has to point roughly along the curve from the
                            // range start to the projection, within the snapping angle, measured
                            // in the face plane.
                            double temp_angle = temp_v3.AngleBetweenInDegrees(temp_v1);

                            if (temp_angle < snappingAngle)
                            {
                                double minAngleAround = IwMath.BigDouble;
                                polyEdges1.ReSet();
                                poly.GetEndVertex().GetStartingPolyEdges(polyEdges1);
                                for (int i = 0; i < polyEdges1.Size; i++)
                                {
                                    IwPolyEdge mpoly = polyEdges1[i];
                                    IwVector3d attachedEdgeV = mpoly.GetCCWVector();
                                    IwVector3d connectedEdgeV = curveP2 - tempV;
                                    if (attachedEdgeV.LengthSquared() <= IwMath.EffectiveZeroSquared || connectedEdgeV.LengthSquared() <= IwMath.EffectiveZeroSquared)
                                        continue;
                                    double Angle2d = attachedEdgeV.AngleBetweenInDegrees(connectedEdgeV);
                                    if (Angle2d < minAngleAround)
                                        minAngleAround = Angle2d;
                                }
                                // Rejects a vertex when any edge already leaving it is within the
                                // snapping angle of the link from the vertex to the curve. Joining
                                // there would lie almost on top of an existing edge.
                                if (minAngleAround > snappingAngle)
                                {
                                    distPivotVToCurve = distTempVToCurve;
                                    tvcurvesnap = tvcurve;
                                    minVertex = poly.GetEndVertex();
                                }
                                else
                                    System.Console.WriteLine("MinAngle < snapping Angle");

                            }
                        }
                    }
                }
                if (minVertex != null)
                {
                    IwVector3d curveP1, curveP2;
                    sketchCurve.EvaluatePoint(curveIvl.GetMin(), out curveP1);
                    sketchCurve.EvaluatePoint(tvcurvesnap, out curveP2);
                    double lengthBelow = sketchCurve.ApproximateLength(new IwExtent1d(curveIvl.GetMin(), tvcurvesnap), 10);
                    double distPivotToLastP = curveP1.DistanceBetween(faceBuilder.left.StartPoint);
                    double distPivotToEndP = curveP1.DistanceBetween(faceBuilder.left.EndPoint);
                    double distTempVToCurve = curveP2.DistanceBetween(minVertex.Point);
                    double distTempVToLast = minVertex.Point.DistanceBetween(faceBuilder.left.StartPoint);
                    distTempVToLast = Math.Max(distTempVToLast, faceBuilder.left.StartPoint.DistanceBetween(faceBuilder.left.EndPoint));
                    // Guards against jumping too far along the curve. The curve length up to the
                    // snap must be less than twice the larger of the vertex's distance from the
                    // left start and the left edge's length. For example, with a left edge of
                    // length 2, the snap is allowed only within 4 of curve length.
                    if (lengthBelow < 2 * distTempVToLast)
                    {
                        IwVector3d upVector = curveP2 - minVertex.Point;
                        if (upVector.LengthSquared() > IwMath.EffectiveZeroSquared)
                        {
                            upVector.Unitize();
                            // Scales the height above the curve by the vertex's offset from the
                            // curve relative to the left start's offset from the curve start.
                            double upLength = distPivotToEndP * distTempVToCurve / distPivotToLastP;
                            newEdgeBuilder.End.Vertex = minVertex.UniqueId;
                            newEdgeBuilder.End.Point = minVertex.Point;
                            // Averages the scaled height with the left end's offset counted twice.
                            // For example, an upLength of 3 and an offset of 1.5 give (3 + 1.5 +
                            // 1.5) / 3 = 2.
                            double lengthAbove = (upLength + distPivotToEndP + distPivotToEndP) / 3;
                            newEdgeBuilder.Start.Point = curveP2 + lengthAbove * upVector;
                            // Moving the range start past the snap makes the next call search only
                            // the curve beyond this vertex.
                            curveIvl2.Min = tvcurvesnap;
                            weHadChanged = true;

                        }
                    }
                }
            }
            // Second side: the same search from the left edge's end vertex or end edge, anchoring
            // the right edge's start at the vertex found.
            if (verR != null || leftEndEdge != null)//snap to Second way
            {
                // polyEdges is cleared after the first side, so this list holds only the edges
                // gathered for the second side.
                polyEdges.ReSet();
                if (verR != null)
                    verR.GetStartingPolyEdges(polyEdges);
                else
                    polyEdges.Add(leftEndEdge);
                double distPivotVToCurve = IwMath.BigDouble;
                IwPolyVertex minVertex = null;
                double tvcurvesnap = 0;
                foreach (IwPolyEdge poly in polyEdges)
                {
                    if (!poly.IsManifold())
                    {
                        if (finalEdge != null && (poly.EndVertex == finalEdge.StartVertex || poly.EndVertex == finalEdge.EndVertex))
                            continue;
                        IwVector3d tempV = poly.GetEndPoint();
                        sketchCurve.GlobalPointSolve(curveIvl, IwSolverOperationType.SnapPoint, tempV,
                            IwMath.EffectiveZeroSquareRoot, null, facePlaneNormal,
                            IwSolutionRequestedType.AllSolutions, solutions);
                        if (solutions.Size == 0) continue;
                        double distTempVToCurve = solutions[0].m_vStart.m_dSolutionValue;
                        IwSolutionEnd solEnd = solutions[0].m_vStart;
                        double tvcurve = solEnd[0];
                        if (distTempVToCurve < distPivotVToCurve &&
                            tvcurve < curveIvl.Max - IwMath.EffectiveZeroSquareRoot && tvcurve > curveIvl.Min + IwMath.EffectiveZeroSquareRoot)
                        {
                            IwVector3d curveP1, curveP2;
                            sketchCurve.EvaluatePoint(curveIvl.GetMin(), out curveP1);
                            sketchCurve.EvaluatePoint(tvcurve, out curveP2);
                            IwVector3d temp_v1 = curveP2 - curveP1;
                            IwVector3d temp_v3 = poly.GetCCWVector();
                            temp_v1 = temp_v1.ProjectToPlane(facePlaneNormal);
                            temp_v3 = temp_v3.ProjectToPlane(facePlaneNormal);
                            if (temp_v3.LengthSquared() <= IwMath.EffectiveZeroSquared || temp_v1.LengthSquared() <= IwMath.EffectiveZeroSquared)
                                continue;
                            double temp_angle = temp_v3.AngleBetweenInDegrees(temp_v1);

                            if (temp_angle < snappingAngle)
                            {
                                double minAngleAround = IwMath.BigDouble;
                                polyEdges1.ReSet();
                                poly.GetEndVertex().GetStartingPolyEdges(polyEdges1);
                                for (int i = 0; i < polyEdges1.Size; i++)
                                {
                                    IwPolyEdge mpoly = polyEdges1[i];
                                    IwVector3d attachedEdgeV = mpoly.GetCCWVector();
                                    IwVector3d connectedEdgeV = curveP2 - tempV;
                                    if (attachedEdgeV.LengthSquared() <= IwMath.EffectiveZeroSquared || connectedEdgeV.LengthSquared() <= IwMath.EffectiveZeroSquared)
                                        continue;
                                    double Angle2d = attachedEdgeV.AngleBetweenInDegrees(connectedEdgeV);
                                    if (Angle2d < minAngleAround)
                                        minAngleAround = Angle2d;
                                }
                                if (minAngleAround > snappingAngle)
                                {
                                    distPivotVToCurve = distTempVToCurve;
                                    tvcurvesnap = tvcurve;
                                    minVertex = poly.GetEndVertex();
                                }
                                else
                                    System.Console.WriteLine("MinAngle < snapping Angle");
                            }
                        }
                    }
                }
                if (minVertex != null)
                {
                    IwVector3d curveP1, curveP2;
                    sketchCurve.EvaluatePoint(curveIvl.GetMin(), out curveP1);
                    sketchCurve.EvaluatePoint(tvcurvesnap, out curveP2);
                    double lengthBelow = sketchCurve.ApproximateLength(new IwExtent1d(curveIvl.GetMin(), tvcurvesnap), 10);
                    double distPivotToEndP = curveP1.DistanceBetween(faceBuilder.left.StartPoint);
                    double distTempVToCurve = curveP2.DistanceBetween(minVertex.Point);
                    double distTempVToLast = minVertex.Point.DistanceBetween(faceBuilder.left.StartPoint);
                    distTempVToLast = Math.Max(distTempVToLast, faceBuilder.left.StartPoint.DistanceBetween(faceBuilder.left.EndPoint));
                    if (lengthBelow < 2 * distTempVToLast)
                    {
                        IwVector3d upVector = curveP2 - minVertex.Point;
                        if (upVector.LengthSquared() > IwMath.EffectiveZero)
                        {
                            upVector.Unitize();
                            newEdgeBuilder.Start.Vertex = minVertex.UniqueId;
                            newEdgeBuilder.Start.Point = minVertex.Point;
                            double lengthAbove = (distTempVToCurve + distPivotToEndP + distPivotToEndP) / 3;
                            newEdgeBuilder.End.Point = curveP2 + lengthAbove * upVector;
                            curveIvl2.Min = tvcurvesnap;
                            weHadChanged = true;
                        }
                    }
                }
            }
            // The builder is replaced only when a snap happened, so a false return leaves
            // faceBuilder.right as it was.
            if (weHadChanged) faceBuilder.right = newEdgeBuilder;
            return weHadChanged;
        }

        /// <summary>
        /// Pulls the edge builder's two ends toward the reference geometry while keeping their
        /// distances from the spine point: each end is projected onto the reference, re-extended
        /// from the spine along that direction to its original length, then projected and
        /// re-extended once more. For example, LengthBelow 2 puts the start 2 from the spine in the
        /// direction of its projection. Ends already snapped to mesh topology are left unchanged,
        /// and nothing changes without reference geometry.
        /// </summary>
        public void SnapEdgeBuilderToReferenceGeometry(ref IwEdgeBuildDescriptor edgeBuilder)
        {
            IwReferenceGeometryContainer rf = this.SubDObject.SubDExec.ReferenceGeometry;
            if (rf == null) return;
            IwVector3d p1 = edgeBuilder.StartPoint;
            IwVector3d p2 = edgeBuilder.EndPoint;
            IwVector3d pOnReference1, pOnReference2;
            double closestDistance;
            // BigDouble as the search limit means any closest point on the reference is accepted,
            // however far away.
            if (rf.ClosestPoint(p1, IwMath.BigDouble, out closestDistance, out pOnReference1))
            {
                p1 = pOnReference1;
                IwVector3d dirToProjection = p1 - edgeBuilder.SpinePoint;
                // When the projection lands on the spine point there is no direction, and the end
                // stays at the projected point.
                if (dirToProjection.LengthSquared() > IwMath.EffectiveZeroSquared)
                {
                    dirToProjection.Unitize();
                    p1 = edgeBuilder.SpinePoint + edgeBuilder.LengthBelow * dirToProjection;
                    if (rf.ClosestPoint(p1, IwMath.BigDouble, out closestDistance, out pOnReference1))
                    {
                        p1 = pOnReference1;
                        dirToProjection = p1 - edgeBuilder.SpinePoint;
                        if (dirToProjection.LengthSquared() > IwMath.EffectiveZeroSquared)
                        {
                            dirToProjection.Unitize();
                            p1 = edgeBuilder.SpinePoint + edgeBuilder.LengthBelow * dirToProjection;
                        }
                    }
                }
            }
            if (rf.ClosestPoint(p2, IwMath.BigDouble, out closestDistance, out pOnReference2))
            {
                p2 = pOnReference2;
                IwVector3d dirToProjection = p2 - edgeBuilder.SpinePoint;
                if (dirToProjection.LengthSquared() > IwMath.EffectiveZeroSquared)
                {
                    dirToProjection.Unitize();
                    p2 = edgeBuilder.SpinePoint + edgeBuilder.LengthAbove * dirToProjection;
                    if (rf.ClosestPoint(p2, IwMath.BigDouble, out closestDistance, out pOnReference2))
                    {
                        p2 = pOnReference2;
                        dirToProjection = p2 - edgeBuilder.SpinePoint;
                        if (dirToProjection.LengthSquared() > IwMath.EffectiveZeroSquared)
                        {
                            dirToProjection.Unitize();
                            p2 = edgeBuilder.SpinePoint + edgeBuilder.LengthAbove * dirToProjection;
                        }
                    }
                }
            }
            // The ends are written only after both are computed, and only for unsnapped ends, so
            // snapped vertex or edge positions are never overwritten.
            if (!edgeBuilder.Start.IsSnapped())
                edgeBuilder.Start.Point = p1;
            if (!edgeBuilder.End.IsSnapped())
                edgeBuilder.End.Point = p2;

        }
        /// <summary>
        /// Drives the stroke on every mouse move. It appends or updates points, trims the stroke to
        /// the boundary at both ends, fits the sketch curve, and rebuilds the face builders from
        /// scratch, then smooths the builders and repaints. In move mode it delegates to
        /// ProcessMouseMoveInMoveMode instead.
        /// </summary>
        public override void MouseMove(Object platformData)
        {
            TeltaZo.SubdivisionLibrary.GlobalFramework.UICallback.DisableSWSelection();
            IwMouseData data = platformData as IwMouseData;
            IwSelectionType sltype = IwSelectionType.Window;
            if (SubDObject.ReferenceGeometry != null)
                sltype = IwSelectionType.Complete;
            IwProjectionPlaneType planeType = IwProjectionPlaneType.Model;
            if (this.createPolyFaceCommand.SketchInViewPlane)
            {
                planeType = IwProjectionPlaneType.View;
            }
            if (this.s_InMoveMode == true)
            {
                this.ProcessMouseMoveInMoveMode(data);
                return;
            }
            else
            {
                IwSelectedPoint point2;
                Global.ClearSelectionHits();
                Selection sl = new Selection(data.X, data.Y, planeType, sltype, Global.ActiveViewport);
                sl.SubObjPickingFilter = GetSubObjectFilter();
                point2 = sl.PickAndSnap(SubDObject.SnappingParameters, SelectedPoints);
                // A move over empty space changes nothing and returns before the builders are
                // smoothed or the views repainted.
                if (point2.objectHit == null)
                {
                    ClearAlternateSelections(SubDObject);
                    return;
                }
                // An empty list or the lone MouseDown point gets a new entry, so from then on the
                // last entry is the live cursor position.
                if (this.SelectedPoints.GetSize() == 0)
                {
                    SelectedPoints.Add(point2);
                }
                else if (this.SelectedPoints.Size == 1 && !FirstPoint)
                {
                    SelectedPoints.Add(point2);
                }
                else if ((data.Event != null && data.Event.LeftButton == MouseButtonState.Pressed) || data.LeftButton)
                {
                    if (this.SelectedPoints.Size > 1)
                    {
                        // Points are spaced by Manhattan screen distance from the next-to-last
                        // point. From (100,100), a cursor at (130,125) gives 30 + 25 = 55 > 50 and
                        // a new point is added, while (120,120) gives 40 and just replaces the
                        // live last point.
                        int screenDisance = Math.Abs(point2.screenX - SelectedPoints.GetNextToLast().screenX) + Math.Abs(point2.screenY - SelectedPoints.GetNextToLast().screenY);
                        if (this.SelectedPoints.Size > 2 && screenDisance > 50)
                        {
                            SelectedPoints.Add(point2);
                        }
                        else if (this.SelectedPoints.Size <= 2 && screenDisance > 50)
                        {
                            // Passing the spacing with two or fewer points is what marks the drag
                            // as started. Draw and Render use DraggingMouse to hide the
                            // three-point pending segment.
                            SelectedPoints.Add(point2);
                            DraggingMouse = true;
                        }
                        else
                        {
                            SelectedPoints[SelectedPoints.GetSize() - 1] = point2;
                        }
                    }
                }
                else
                {
                    // Without the left button the cursor only updates the live last point, so
                    // hovering does not add to the stroke.
                    SelectedPoints[SelectedPoints.GetSize() - 1] = point2;
                }
            }

            if (SelectedPoints.Size > 1)
            {
                if ((data.Event != null && data.Event.LeftButton == MouseButtonState.Pressed) || data.LeftButton)
                {
                    double tstart;
                    int foutIndex = 1;
                    IwPolyEdge foutPolyEdge;
                    // Trims the start: when the stroke leaves the mesh over a boundary, points
                    // before the crossing are dropped and the first point is moved onto the
                    // crossing on the boundary edge. FindCrossingEdge may itself shrink the list
                    // to one point.
                    if (this.FindCrossingEdge(0, true, out foutIndex, out foutPolyEdge, out tstart))
                    {
                        if (foutIndex > 1) SelectedPoints.RemoveAt(0, foutIndex - 1);
                        SelectedPoints[0].point = foutPolyEdge.Evaluate(tstart);
                        SelectedPoints[0].subObjectHit = foutPolyEdge;
                        System.Console.WriteLine("FindCrossingEdge for Start");
                    }
                    else
                        System.Console.WriteLine("No start crossing edge found");
                    // Trims the end the same way, walking backwards from the last point and
                    // truncating the list after the last inside point.
                    if (this.FindCrossingEdge(this.SelectedPoints.Size - 1, false, out foutIndex, out foutPolyEdge, out tstart))
                    {
                        if (foutIndex < this.SelectedPoints.Size - 1) SelectedPoints.SetSize(foutIndex + 1);
                        SelectedPoints[this.SelectedPoints.Size - 1].point = foutPolyEdge.Evaluate(tstart);
                        SelectedPoints[this.SelectedPoints.Size - 1].subObjectHit = foutPolyEdge;
                        System.Console.WriteLine("FindCrossingEdge for End");
                    }
                    else
                        System.Console.WriteLine("No end crossing edge found");
                }
            }

            if (SelectedPoints.Size > 1)
            {
                if ((data.Event != null && data.Event.LeftButton == MouseButtonState.Pressed) || data.LeftButton)
                {
                    // Default 0.5 puts the first point at the middle of the left edge when it is
                    // not on an existing edge. Otherwise t is its parameter on that edge.
                    double t = 0.5;
                    IwPolyEdge Edge = SelectedPoints[0].subObjectHit as IwPolyEdge;
                    double tm;
                    if (Edge != null)
                    {
                        Edge.DropPoint(SelectedPoints[0].point, out t, out tm);
                    }
                    double Ratio = this.createPolyFaceCommand.LengthWidthRatio;
                    if (this.createPolyFaceCommand.ImplyLengthWidthRatio && Edge != null)
                    {
                        IwPolyEdge crossLamina = null;
                        if (Edge.IsLamina())
                        {
                            crossLamina = Edge;
                        }
                        if (Edge.Radial != null && Edge.Radial.IsLamina())
                        {
                            crossLamina = Edge.Radial;
                        }
                        // Infers the ratio from the boundary edge the stroke starts on: its length
                        // over the mean length of its two neighbours. A lamina edge of length 2
                        // with neighbours of lengths 1 and 3 gives 2 / 2 = 1.
                        if (crossLamina != null)
                        {
                            double toLength = crossLamina.Length();
                            double widthSnapped = (crossLamina.CCWPolyEdge.Length() + crossLamina.CWPolyEdge.Length()) / 2;
                            Ratio = toLength / widthSnapped;
                        }
                    }

                    double t1 = 0.5;
                    // With exactly three points the last one is the pending extra pick from
                    // MouseUp, so the stroke is treated as ending at the next-to-last point.
                    IwSelectedPoint lastPnt = SelectedPoints.GetLast();
                    if (SelectedPoints.Size == 3)
                        lastPnt = SelectedPoints.GetNextToLast();
                    IwPolyEdge Edge1 = null;
                    double tm1;
                    if (lastPnt.IsOnThisMesh(SubDObject.SubDExec.ControlMesh))
                    {
                        Edge1 = lastPnt.subObjectHit as IwPolyEdge;
                        if (Edge1 != null)
                        {
                            Edge1.DropPoint(lastPnt.point, out t1, out tm1);
                        }
                    }
                    // Consecutive points closer than the tolerance are merged, so the curve fit
                    // does not see duplicate points.
                    IwTArray<IwVector3d> clearedPnts = new IwTArray<IwVector3d>();
                    foreach (IwSelectedPoint sp in this.SelectedPoints)
                    {
                        if (clearedPnts.Size > 0)
                        {
                            double distTwoPoints = clearedPnts.GetLast().DistanceBetween(sp.point);
                            if (distTwoPoints < IwMath.EffectiveZeroSquareRoot)
                                continue;
                        }
                        clearedPnts.Add(sp.point);
                    }
                    if (this.sketchCurve != null) { this.sketchCurve.Dispose(); this.sketchCurve = null; }
                    // More than six points are approximated with 4 + n/3 control points, so nine
                    // points give 7, while three to six points are interpolated exactly. With two
                    // or fewer points no curve is made and sketchCurve stays null.
                    if (clearedPnts.Size > 2)
                    {
                        IwBSplineCurve bs1;
                        if (clearedPnts.Size > 6)
                            IwBSplineCurve.CreateApproximatingCurve(4 + (clearedPnts.Size / 3),
                                IwCurveParameterizationType.Knot, 3, 3, clearedPnts, null, null, null, out bs1, false);
                        else if (clearedPnts.Size > 2)
                            IwBSplineCurve.CreateInterpolatingCurve(
                                IwCurveParameterizationType.Knot, 3, 3, clearedPnts, null, null, true, out bs1);
                        else
                            IwBSplineCurve.CreateLineSegment(3, clearedPnts[0], clearedPnts[1], out bs1);
                        this.sketchCurve = bs1;
                    }
                    double lengthAtReference = clearedPnts[0].DistanceBetween(lastPnt.point);
                    // The chord from the first cleaned point to the stroke end sets the default
                    // edge sizes. A zero-length stroke leaves the builders from the previous move.
                    if (lengthAtReference > IwMath.EffectiveZero)
                    {
                        IwVector3d pstart = this.SelectedPoints[0].point;
                        IwVector3d firstHandle = new IwVector3d(0, 0, 0);
                        IwVector3d secondpoint = new IwVector3d(0, 0, 0);
                        IwVector3d secondHandle = new IwVector3d(0, 0, 0);
                        secondHandle = clearedPnts.GetLast() - clearedPnts.GetNextToLast();
                        if (this.sketchCurve != null)
                        {
                            this.sketchCurve.Evaluate1st(this.sketchCurve.NaturalInterval.Min, true, out pstart, out firstHandle);
                            this.sketchCurve.Evaluate1st(this.sketchCurve.NaturalInterval.Max, true, out secondpoint, out secondHandle);
                        }
                        // temp0 and temp1 are the directions along which the first left edge and
                        // the final right edge are laid, built from the first and last stroke
                        // segments and the first point's view ray.
                        firstHandle = clearedPnts[1] - clearedPnts[0];
                        IwVector3d temp0 = firstHandle * this.SelectedPoints[0].rayVector;
                        secondpoint = lastPnt.point;
                        IwVector3d temp1 = secondHandle * this.SelectedPoints[0].rayVector;
                        // The end direction is flipped when it opposes the start direction, so
                        // both edges run the same way and the strip does not twist.
                        if (temp0.Dot(temp1) < 0)
                            temp1 = -temp1;
                        // Without existing edges, each edge extends half the chord on each side of
                        // the stroke. A chord of 4 gives 2 on each side.
                        double lengthFirstBelow = lengthAtReference / 2;
                        double lengthFirstAbove = lengthAtReference / 2;
                        double lengthSeconBelow = lengthAtReference / 2;
                        double lengthSecondAbove = lengthAtReference / 2;
                        // Starting on an edge splits that edge's length at t. For an edge of
                        // length 3 with t = 0.25 the two parts are 0.75 and 2.25, and the view ray
                        // decides which part is above. The end defaults to the same split.
                        if (Edge != null)
                        {
                            double edgeLength = Edge.Length();
                            IwVector3d ogtemp0 = Edge.GetCCWVector() * firstHandle;
                            if (ogtemp0.Dot(this.SelectedPoints[0].rayVector) > 0)
                            {
                                lengthFirstAbove = edgeLength * t;
                                lengthFirstBelow = edgeLength * (1 - t);
                                lengthSecondAbove = lengthFirstAbove;
                                lengthSeconBelow = lengthFirstBelow;
                            }
                            else
                            {
                                lengthFirstAbove = edgeLength * (1 - t);
                                lengthFirstBelow = edgeLength * t;
                                lengthSecondAbove = lengthFirstAbove;
                                lengthSeconBelow = lengthFirstBelow;
                            }
                        }
                        if (Edge1 != null)
                        {
                            double edgeLength = Edge1.Length();
                            IwVector3d ogtemp0 = Edge1.GetCCWVector() * secondHandle;
                            if (ogtemp0.Dot(this.SelectedPoints[0].rayVector) > 0)
                            {
                                lengthSecondAbove = edgeLength * t1;
                                lengthSeconBelow = edgeLength * (1 - t1);
                            }
                            else
                            {
                                lengthSecondAbove = edgeLength * (1 - t1);
                                lengthSeconBelow = edgeLength * t1;
                            }
                        }
                        // Builder 0 is reused and all later builders are dropped, so every move
                        // rebuilds the strip from the start.
                        if (this.createPolyFaceCommand.faceBuilders.Size == 0)
                        {
                            IwFaceBuildDescriptor FaceBuilder = new IwFaceBuildDescriptor();
                            this.createPolyFaceCommand.faceBuilders.Add(FaceBuilder);
                        }
                        else
                        {
                            this.createPolyFaceCommand.faceBuilders.SetSize(1);
                        }
                        IwFaceBuildDescriptor faceBuilder = this.createPolyFaceCommand.faceBuilders[0];
                        faceBuilder.Reset();
                        // The face plane normal faces the viewer, the opposite of the first
                        // point's pick ray. The projections in the snapping methods use this
                        // normal.
                        faceBuilder.ReferenceSurfaceNormal = -this.SelectedPoints[0].rayVector;
                        faceBuilder.left.SetExistingEdge(Edge);
                        if (temp0.LengthSquared() > IwMath.EffectiveZeroSquared)
                            temp0.Unitize();
                        // A stroke starting inside a face gets a free left edge centred on the
                        // curve start, or on the first point without a curve, and pulled onto the
                        // reference geometry.
                        if (Edge == null)
                        {
                            faceBuilder.left.SpinePoint = pstart;
                            faceBuilder.left.LengthBelow = lengthFirstBelow;
                            faceBuilder.left.LengthAbove = lengthFirstAbove;
                            faceBuilder.left.Start.Point = pstart - temp0 * lengthFirstBelow;
                            faceBuilder.left.End.Point = pstart + temp0 * lengthFirstAbove;
                            SnapEdgeBuilderToReferenceGeometry(ref faceBuilder.left);
                        }
                        bool changedSubpoint = false;
                        if (this.sketchCurve != null)
                        {
                            IwExtent1d range = this.sketchCurve.NaturalInterval;
                            IwExtent1d rangeUpdate;
                            // Each vertex snap closes the current face at that vertex, starts a
                            // new builder whose left edge is the previous right edge, and narrows
                            // the range so the next search starts after the snap.
                            while (SnapVerticesToCurvePerpendicular(range, this.sketchCurve, faceBuilder, Edge1, out rangeUpdate))
                            {
                                changedSubpoint = true;
                                range = rangeUpdate;
                                IwFaceBuildDescriptor nfb = new IwFaceBuildDescriptor();
                                nfb.ReferenceSurfaceNormal = -this.SelectedPoints[0].rayVector;
                                nfb.left = faceBuilder.right;
                                this.createPolyFaceCommand.faceBuilders.Add(nfb);
                                faceBuilder = nfb;
                            }

                            IwTArray<IwVector3d> clearedPntsN = new IwTArray<IwVector3d>();
                            IwTArray<double> clearedPntsT = new IwTArray<double>();
                            double expectedLength = lengthFirstBelow + lengthFirstAbove;
                            double actualLength = this.sketchCurve.ApproximateLength(range, 30);
                            // Each face is about as long as the left edge's width divided by
                            // Ratio. With a width of 2, a Ratio of 1 and 7 of curve remaining, 7 /
                            // 2 = 3.5 gives numDivide = 1 + (int)3.0 = 4. Only values above 1
                            // divide the curve.
                            double divideLength = expectedLength / Ratio;
                            if (actualLength > divideLength)
                            {
                                int numDivide = 1 + (int)((actualLength / divideLength) - 0.5);
                                if (numDivide > 1)
                                    this.sketchCurve.EquallySpacedPoints(range.Min, range.Max, numDivide,
                                        actualLength / 1000, clearedPntsN, clearedPntsT);
                            }
                            if (clearedPntsT.Size > 2)
                            {
                                // The end samples are skipped because the range ends already have
                                // edges. Each interior sample becomes one right edge and starts
                                // the next builder.
                                for (int i = 1; i < clearedPntsT.Size - 1; i++)
                                {
                                    IwVector3d spnt, pvector;
                                    this.sketchCurve.Evaluate1st(clearedPntsT[i], true, out spnt, out pvector);
                                    IwVector3d texRayV = pvector * this.SelectedPoints[0].rayVector;
                                    if (texRayV.LengthSquared() > IwMath.EffectiveZeroSquared)
                                        texRayV.Unitize();
                                    // Keeps each intermediate edge pointing the same way as the
                                    // first left edge.
                                    if (texRayV.Dot(temp0) < 0) texRayV = -texRayV;
                                    double tr;
                                    range.Inversion(clearedPntsT[i], out tr);
                                    // Blends the two end edge sizes by normalized curve position:
                                    // halfway (tr = 0.5) between 1 and 3 gives 2.
                                    double snappedLeftBelow = lengthFirstAbove * (1 - tr) + lengthSecondAbove * tr;
                                    double snappedLeftAbove = lengthFirstBelow * (1 - tr) + lengthSeconBelow * tr;
                                    faceBuilder.right.SpinePoint = spnt;
                                    faceBuilder.right.LengthBelow = snappedLeftBelow;
                                    faceBuilder.right.LengthAbove = snappedLeftAbove;
                                    faceBuilder.right.Start.Point = spnt - texRayV * snappedLeftBelow;
                                    faceBuilder.right.End.Point = spnt + texRayV * snappedLeftAbove;
                                    faceBuilder.ReferenceSurfaceNormal = -this.SelectedPoints[0].rayVector;
                                    SnapEdgeBuilderToReferenceGeometry(ref faceBuilder.right);
                                    // Snapping onto adjacent boundary edges is done only when no
                                    // vertex snap chain was made, which keeps it from undoing a
                                    // vertex anchor.
                                    if (!changedSubpoint)
                                    {
                                        faceBuilder.FixOrientationsAndValidate(SubDObject.SubDExec.ControlMesh);
                                        SnapRightOntoAdjacentEdges(SubDObject.SubDExec.ControlMesh, faceBuilder, spnt);
                                    }
                                    IwFaceBuildDescriptor nfb = new IwFaceBuildDescriptor();
                                    nfb.ReferenceSurfaceNormal = -this.SelectedPoints[0].rayVector;
                                    nfb.left = faceBuilder.right;
                                    this.createPolyFaceCommand.faceBuilders.Add(nfb);
                                    faceBuilder = nfb;
                                }
                            }
                        }
                        // The last builder gets the stroke's end edge: either the existing edge
                        // under the end point, or a free edge laid along temp1.
                        faceBuilder = this.createPolyFaceCommand.faceBuilders.GetLast();
                        faceBuilder.right.SetExistingEdge(Edge1);

                        if (temp1.LengthSquared() > IwMath.EffectiveZeroSquared)
                            temp1.Unitize();
                        if (Edge1 == null)
                        {
                            faceBuilder.right.SpinePoint = lastPnt.point;
                            faceBuilder.right.LengthBelow = lengthSecondAbove;
                            faceBuilder.right.LengthAbove = lengthSeconBelow;
                            faceBuilder.right.Start.Point = lastPnt.point - temp1 * lengthSecondAbove;
                            faceBuilder.right.End.Point = lastPnt.point + temp1 * lengthSeconBelow;
                            faceBuilder.ReferenceSurfaceNormal = -this.SelectedPoints[0].rayVector;
                            SnapEdgeBuilderToReferenceGeometry(ref faceBuilder.right);
                            faceBuilder.FixOrientationsAndValidate(SubDObject.SubDExec.ControlMesh);
                            // After a vertex snap chain, a free final edge that snapped at neither
                            // end is discarded along with its builder.
                            if (!changedSubpoint)
                                SnapRightOntoAdjacentEdges(SubDObject.SubDExec.ControlMesh, faceBuilder, lastPnt.point);
                            else if (!faceBuilder.right.Start.IsSnapped() && !faceBuilder.right.End.IsSnapped())
                                this.createPolyFaceCommand.faceBuilders.RemoveLast();
                        }
                        else
                            faceBuilder.right.SetExistingEdge(Edge1);
                        faceBuilder.ReferenceSurfaceNormal = -this.SelectedPoints[0].rayVector;
                        faceBuilder.FixOrientationsAndValidate(SubDObject.SubDExec.ControlMesh);
                    }
                }
            }
            // Smoothing and repaint run on every move that reaches here, including moves that
            // built nothing.
            this.createPolyFaceCommand.SmoothFaceBuilders();
            ClearAlternateSelections(SubDObject);
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Prepares the mode: it creates the working command if needed and shows it in the property
        /// grid. It either continues from a CreatePolyEdgeCmd or clears the stroke, then restores
        /// default edge and face snapping and sets the sub-object type to polygon edges.
        /// </summary>
        public override void BeginMode(AbstractCommand workingCommand)
        {
            this.DraggingMouse = false;
            if (this.SubDObject != null)
                this.SubDObject.CanBePicked = true;
            if (this.CurrentCommand == null)
            {
                this.CurrentCommand = new CreatePolyFaceCmd(SubDExec);
            }
            TeltaZo.SubdivisionLibrary.GlobalFramework.UICallback.SetPropertyGridObject(this.CurrentCommand, null, false);

            CreatePolyEdgeCmd edgeCmd = workingCommand as CreatePolyEdgeCmd;
            // Coming from edge creation with points already collected, the first point is moved
            // onto that command's end vertex, so the paint continues from where the edge ended.
            if (edgeCmd != null)
            {
                if (this.SelectedPoints.Size > 0)
                {
                    SelectedPoints[0].point = edgeCmd.EndPoint;
                    SelectedPoints[0].subObjectHit = edgeCmd.EndVertex;
                }
            }
            else
            {
                this.SelectedPoints.ReSet();
                // A fresh start sets FirstPoint, so MouseMove keeps replacing the live point until
                // MouseDown clears it.
                this.FirstPoint = true;
            }
            this.createPolyFaceCommand.VertexSnapping = false;
            this.createPolyFaceCommand.EdgeSnapping = true;
            this.createPolyFaceCommand.FaceSnapping = true;
            Global.CurrentSubObjectType = SubObjectType.POLYEDGE;
            Global.RepaintAllViews();

        }
        /// <summary>
        /// Leaves the object pickable and takes the command off the property grid.
        /// </summary>
        public override void EndMode()
        {
            this.SubDObject.CanBePicked = true;
            TeltaZo.SubdivisionLibrary.GlobalFramework.UICallback.SetPropertyGridObject(null, null, false);
        }

        public override void PauseMode()
        {
        }
    }
}
