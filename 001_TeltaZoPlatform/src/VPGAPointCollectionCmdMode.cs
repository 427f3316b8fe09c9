/*
 * An abstract command mode that gathers picked points on a subdivision object, draws prompts,
 * picked points and highlights for them, and offers quick edits while a modifier key is held.
 * SelectedPoints is the state shared by every method: BeginMode empties it, Render reads it on
 * every paint, and the key and move handlers act on its last entry. Holding Shift in
 * ProcessControlKeys selects the last point's subobject and sends an identity
 * TransformSelectedCmd. Later calls to ProcessMouseMoveInMoveMode rely on that command and update
 * it as the mouse moves. Alt and Ctrl select the subobject and then remove or delete it. Each edit
 * ends with the same steps: invalidate the object, force a full view update without rebuilding the
 * subdivision meshes, then repaint.
 */
using System.Linq;
using System.Text;
using System.Windows.Input;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using TeltaZo.Power.WindowsInterface;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Derived modes supply SendCommand and use the point list, prompts and quick-edit helpers
    /// below. HasCommandFocusLocked returns true, so this mode keeps command focus.
    /// </summary>
    public abstract class VPGAPointCollectionCmdMode : AbstractCommandMode
    {
        /// <summary>
        /// The prompts shown depending on the number of selected points.
        /// </summary>
        public string zeroSelectedPointsPrompt;
        /// <summary>
        /// Drawn next to the last point only when exactly one point is picked. A null value
        /// suppresses it. A non-null zeroSelectedPointsPrompt is what turns on the three
        /// modifier-key help lines, whatever the point count.
        /// </summary>
        public string oneSelectedPointsPrompt;
        /// <summary>
        /// Drawn when exactly two points are picked and command mode text is on, followed by any
        /// typed keyboard value.
        /// </summary>
        public string twoSelectedPointsPrompt;
        /// <summary>
        /// Drawn when two or more points are picked. With exactly two points, both this prompt and
        /// the two-point prompt are drawn at the same screen spot.
        /// </summary>
        public string moreThanTwoSelectedPointsPrompt;

        protected AbsScreenSpaceEdgeGCM gcmEdges { get; set; }
        protected AbsScreenSpacePointGCM gcmPoints { get; set; }

        #region Public Properties
        /// <summary>
        /// When true, Render draws a cyan line from the first to the last drawn picked point, on
        /// top of the red connection line.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool AxisSnapped { get; set; }

        [System.ComponentModel.Browsable(false)]
        public IwPolyEdge AngleSnapEdge { get; set; }

        [System.ComponentModel.Browsable(false)]
        public IwPolyEdge ParallelSnapEdge { get; set; }

        [System.ComponentModel.Browsable(false)]
        public bool ParallelAndPurpendicular { get; set; }

        [System.ComponentModel.Browsable(false)]
        public IwVector3d ParallelPurpLineStart { get; set; }

        [System.ComponentModel.Browsable(false)]
        public IwVector3d ParallelPurpLineEnd { get; set; }

        /// <summary>
        /// Render starts from this value, but ignores it while Shift, Alt or Ctrl is down or when
        /// no points are picked.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool SkipDrawingSelectedPoints { get; set; }

        [System.ComponentModel.Browsable(false)]
        public bool DraggingMouse { get; set; }

        /// <summary>
        /// Gets or sets the required topology selection types.
        /// </summary>
        /// <value>The required topology selection types.</value>
        protected bool RequirePickVertices { get; set; }
        /// <summary>
        /// Render checks these in the order edges, faces, vertices. Each point whose hit does not
        /// match sets the No cursor and is left out of the connection line. Because the cursor is
        /// set once per point, the last point decides the final cursor.
        /// </summary>
        protected bool RequirePickEdges { get; set; }
        protected bool RequirePickFaces { get; set; }

        /// <summary>
        /// The Points picked together they make up the selection points
        /// </summary>
        private IwTArray<IwSelectedPoint> selectedPoints = new IwTArray<IwSelectedPoint>();

        /// <summary>
        /// The full gets, resets, and then sets the selectedPoints
        /// </summary>
        /// <value>The selected points.</value>
        [System.ComponentModel.Browsable(false)]
        public IwTArray<IwSelectedPoint> SelectedPoints
        {
            // Returns the live list, not a copy, so callers that add or clear entries change what
            // Render and the key handlers see.
            get { return selectedPoints; }

            // Replaces the list object. BeginMode later clears whichever list is current at that
            // time.
            set { selectedPoints = value; }
        }

        /// <summary>
        /// Handles the first point case if true.
        /// </summary>
        /// <value>The first point.</value>
        [System.ComponentModel.Browsable(false)]
        public bool FirstPoint { get; set; }

        /// <summary>
        /// The mouse is down state.
        /// </summary>
        private bool mouseIsDown = false;

        /// <summary>
        /// Gets or sets a value indicating whether [mouse is down].
        /// </summary>
        /// <value><c>true</c> if [mouse is down]; otherwise, <c>false</c>.</value>
        [System.ComponentModel.Browsable(false)]
        public bool MouseIsDown
        {
            get { return mouseIsDown; }
            set { mouseIsDown = value; }
        }
        /// <summary>
        /// The object selection state.
        /// </summary>
        private bool objectSelection = true;

        /// <summary>
        /// Gets or sets a value indicating whether [object selection].
        /// </summary>
        /// <value><c>true</c> if [object selection]; otherwise, <c>false</c>.</value>
        [System.ComponentModel.Browsable(false)]
        public bool ObjectSelection
        {
            get { return objectSelection; }
            set { objectSelection = value; }
        }

        /// <summary>
        /// The temp point for movement during "Move Mode".
        /// </summary>
        protected IwSelectedPoint s_TempMovePoint;

        /// <summary>
        /// The Transformation command pointer.
        /// </summary>
        protected TransformSelectedCmd s_TransformCommand;

        /// <summary>
        /// In "Move Mode" a setting for whether the user is moving.
        /// </summary>
        protected bool s_InMoveMode;

        /// <summary>
        /// World-space length of one screen pixel, measured at the middle of the object's local
        /// bounding box. Render recomputes it before drawing dotted auxiliary geometry.
        /// </summary>
        protected double dOnePixelDistance;

        private IwExtent3d bBox;

        #endregion

        #region Public Functions

        /// <summary>
        /// Initializes a new instance of the <see cref="VPGAPointCollectionCmdMode"/> class.
        /// </summary>
        public VPGAPointCollectionCmdMode()
        {
            // Starts in the first-point state.
            FirstPoint = true;

            // When no object is present at construction, bBox and dOnePixelDistance keep their
            // defaults until Render recomputes them.
            if (SubDObject != null)
            {
                bBox = SubDObject.LocalBoundingBox;
                // Evaluating the box at 0.5 on each axis gives its middle, where the pixel size is
                // measured.
                dOnePixelDistance = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(bBox.Evaluate(0.5, 0.5, 0.5));
            }
        }

        /// <summary>
        /// Begins the mode.
        /// </summary>
        /// <param name="workingCommand">The working command.</param>
        public override void BeginMode(AbstractCommand workingCommand)
        {
            // Each activation starts with no picked points. The existing list object is reused,
            // not replaced.
            selectedPoints.Clear();
        }

        /// <summary>
        /// Excapes this this mode and goes back to a none command mode.
        /// </summary>
        public override void Excape()
        {
            // Pops this mode off the manager, then repaints so the prompts and points drawn by
            // Render disappear.
            CmdModeManager.PopCommandMode();
            Global.RepaintAllViews();
        }
        /// <summary>
        /// Sends the int the command to the servec.
        /// </summary>
        public abstract void SendCommand();

        /// <summary>
        /// Moves each picked point from the displayed subdivided mesh onto the matching spot of the
        /// control polygon, chosen by the kind of subobject hit. Points without an edge, face or
        /// vertex hit keep their coordinates. Nothing happens while the cage itself is displayed.
        /// </summary>
        public void ConvertSelectedPointsToControlPolygon()
        {
            if (SubDObject.DisplayMode == DisplayMode.SubDCage)
                return;

            // convert all mesh subobjects to control net subobjects
            foreach (IwSelectedPoint pt in SelectedPoints)
            {
                // convert edge
                IwPolyEdge edge = pt.subObjectHit as IwPolyEdge;
                if (edge != null)
                {
                    if (SubDObject.DisplayMode == DisplayMode.SubDCage)
                        return;

                    // Both ends are read at their subdivided positions, so the ratio is measured
                    // on the same surface the pick was made on.
                    IwVector3d PointA = SubDObject.GetSubDVertexPoint(edge.StartVertex.UniqueId);
                    IwVector3d PointB = SubDObject.GetSubDVertexPoint(edge.EndVertex.UniqueId);
                    // The ratio is the pick's distance from the start over the edge length. For
                    // example, ends 10 apart with the pick 4 from the start give 0.4. The edge is
                    // then evaluated at 0.4 on the control net.
                    double ratio = PointA.DistanceBetween(pt.point) / PointA.DistanceBetween(PointB);
                    if (ratio < 0.0)
                        ratio = 0;
                    if (ratio > 1.0)
                        ratio = 1;
                    IwVector3d tempPoint = edge.Evaluate(ratio);
                    // The edge and vertex positions are local to the object, so the result is
                    // mapped back into world space.
                    pt.point = SubDObject.PointInWorldSpace(tempPoint);
                }

                // convert face
                IwPolyFace face = pt.subObjectHit as IwPolyFace;
                if (face != null)
                {
                    IwTArray<IwPolyEdge> faceEdges = new IwTArray<IwPolyEdge>();
                    face.GetPolyEdges(faceEdges);
                    IwTArray<IwVector3d> controlPnts = new IwTArray<IwVector3d>();
                    IwTArray<IwVector3d> unconvertedPts = new IwTArray<IwVector3d>();
                    // Both arrays are filled in the same loop, so index i in each holds the same
                    // corner: the start vertex of each edge, in subdivided and in control
                    // positions.
                    foreach (IwPolyEdge edge1 in faceEdges)
                    {
                        IwVector3d tempPoint = SubDObject.GetSubDVertexPoint(edge1.StartVertex.UniqueId);
                        controlPnts.Add(tempPoint);
                        unconvertedPts.Add(edge1.StartPoint);
                    }
                    IwTArray<double> weights = new IwTArray<double>();
                    // The weights of the pick are taken relative to the subdivided corners and
                    // then applied to the control corners. This carries the point over to the same
                    // relative spot on the control face.
                    IwGU.ComputeBaryCentricWeights(pt.point, controlPnts, weights);
                    IwVector3d newPoint = IwGU.ComputeBaryCentricCoordinate(unconvertedPts, weights);
                    pt.point = SubDObject.PointInWorldSpace(newPoint);
                }

                // convert vertex
                IwPolyVertex vert = pt.subObjectHit as IwPolyVertex;
                if (vert != null)
                {

                    // A vertex hit snaps straight to the control vertex position, in world space.
                    pt.point = SubDObject.PointInWorldSpace(vert.Point);
                }
            }
        }

        /// <summary>
        /// Drops the hit references of every point that hit an object other than objectToKeep,
        /// while keeping its coordinates. Points with no hit are left alone. Passing null clears
        /// every hit.
        /// </summary>
        public void ClearAlternateSelections(object objectToKeep)
        {
            foreach (IwSelectedPoint pt in SelectedPoints)
            {
                if (pt.objectHit != null && pt.objectHit != objectToKeep)
                {
                    pt.objectHit = null;
                    pt.subObjectHit = null;
                }
            }
        }

        #endregion

        public override bool HasCommandFocusLocked()
        {
            return true;
        }

        /// <summary>
        /// Sends a SnapEdgesCmd that snaps edgeToModify onto snapEdge. The pairing of ends is
        /// chosen by comparing the summed end-to-end distances of the two possible pairings.
        /// </summary>
        public void SendSnapEdgeToEdgeCommand(IwPolyEdge edgeToModify, IwPolyEdge snapEdge)
        {
            double originalDistance = edgeToModify.StartPoint.DistanceBetween(snapEdge.StartPoint)
                + edgeToModify.EndPoint.DistanceBetween(snapEdge.EndPoint);

            double swappedDistance = edgeToModify.StartPoint.DistanceBetween(snapEdge.EndPoint)
                + edgeToModify.EndPoint.DistanceBetween(snapEdge.StartPoint);

            bool endSame = true;
            // Example: an edge from (0,0,0) to (10,0,0) and a snap edge from (10,1,0) to (0,1,0).
            // The straight pairing sums to about 20.1 and the swapped one to 2, so endSame becomes
            // false. A tie keeps endSame true.
            if (originalDistance > swappedDistance)
                endSame = false;

            SubDExecutive exec = SubDObject.SubDExec;
            SnapEdgesCmd snapCommand = new SnapEdgesCmd(exec, edgeToModify, snapEdge, endSame);
            // The snap command is sent directly, so it does not depend on any transform command.
            snapCommand.Send();

            // The same refresh sequence follows every edit in this class. A full update is forced,
            // while UpdateSubdivisionMeshes is false, so the subdivision meshes are not rebuilt.
            SubDObject.Invalidate(ValidationTypes.SubDMesh); // forces a resend of mesh and control net geom 

            SubDModelViewManager.MeshUpdateOptions options = new SubDModelViewManager.MeshUpdateOptions();
            options.ForceFullUpdate = true;
            options.UpdateSubdivisionMeshes = false;
            SubDObject.SubDModelViewManager.UpdateMeshes(options);

            Global.RepaintAllViews();
        }
        /// <summary>
        /// Processes the mouse move in move mode, causing the currently selected points to follow the current mouse position on the screen.
        /// </summary>
        /// <param name="e">The mouse data.</param>
        public void ProcessMouseMoveInMoveMode(IwMouseData e)
        {
            // Picking is limited to subdivision geometry unless reference geometry exists, in
            // which case every selectable type is allowed.
            IwSelectionType selectionMask = IwSelectionType.AllSubD;
            if (SubDObject.ReferenceGeometry != null)
                selectionMask = IwSelectionType.SelectAll;

            IwProjectionPlaneType projectionPlane = IwProjectionPlaneType.Camera;

            IwTArray<IwPolyFace> noSnapFaceArray = null;
            IwTArray<IwPolyEdge> noSnapEdgeArray = null;
            IwTArray<IwPolyVertex> noSnapVertexArray = null;

            // The last point supplies its no-snap subobjects, and these are made unpickable so the
            // pick cannot land on them.
            if (SelectedPoints.Size > 0)
            {
                SelectedPoints.GetLast().SetNoSnapArrays(
                    ref noSnapVertexArray, ref noSnapEdgeArray, ref noSnapFaceArray);

                IwSelectedPoint.MakeSnapArraysNotSelectable(
                    noSnapVertexArray, noSnapEdgeArray, noSnapFaceArray);
            }

            try
            {
                Global.ClearSelectionHits();
                Selection selection = new Selection(e.X, e.Y, projectionPlane, selectionMask,
                                                    Global.ActiveViewport);
                s_TempMovePoint = selection.PickAndSnap(SubDObject.SnappingParameters,
                                                                SelectedPoints);
            }
            finally
            {
                // Runs even if picking throws, so those subobjects never stay unpickable.
                IwSelectedPoint.MakeSnapArraysSelectable(
                    noSnapVertexArray, noSnapEdgeArray, noSnapFaceArray);
            }

            // Requires the transform command from the Shift branch of ProcessControlKeys and at
            // least one picked point. From here on, the last point is read without a size check.
            IwAxis2Placement moveTransform = new IwAxis2Placement(false);

            // record the real move in world distance
            double blockFactor;
            // The code treats blockFactor as the parameter, along the last point's ray, of the
            // spot closest to the new pick. For example, a point (0,0,0), a ray (0,0,1) and a pick
            // (3,0,5) give the plane point (0,0,5) and a move of (3,0,0).
            IwGU.LineClosestPoint(SelectedPoints.GetLast().point, SelectedPoints.GetLast().rayVector,
                                  s_TempMovePoint.point, out blockFactor);

            IwVector3d selectedPlanePoint = SelectedPoints.GetLast().point +
                                            blockFactor*SelectedPoints.GetLast().rayVector;

            // When the new pick snapped to a subobject, the move is measured straight from the
            // last picked point to the snapped point.
            if (s_TempMovePoint.subObjectHit != null)
                selectedPlanePoint = SelectedPoints.GetLast().point;

            // The vector is measured from the last selected point, which this method does not
            // move. Each call therefore sets a translation from that fixed start rather than from
            // the previous mouse position.
            IwVector3d vectorMoved = s_TempMovePoint.point - selectedPlanePoint;

            moveTransform.Translate(vectorMoved);

            //apply the incremental move transformation command
            s_TransformCommand.Transform = moveTransform;
            s_TransformCommand.Update();
            // Unlike the other edits here, this step invalidates only the cosmetic subobjects
            // before the views update.
            SubDObject.Invalidate(ValidationTypes.AllSubDCosmeticSubobject); //forces a resend of mesh and control net geom
            //tells editor to refresh every thing, ideally only what changed would be updated
            
            SubDModelViewManager.MeshUpdateOptions options = new SubDModelViewManager.MeshUpdateOptions();
            options.ForceFullUpdate = true;
            options.UpdateSubdivisionMeshes = false;
            SubDObject.SubDModelViewManager.UpdateMeshes(options);

            Global.RepaintAllViews();
        }

        /// <summary>
        /// Forwards the cursor position and a blend-derived scale value to the gizmo container.
        /// Returns true when a gizmo ends up hovered or active.
        /// </summary>
        public bool HitGizmoOnMove(int X, int Y)
        {
            int xPos = X;
            int yPos = Y;
            double scaleBlockingType = 1.0f;
            scaleBlockingType = 1.0f - IwMath.ComputeBlend(scaleBlockingType, 2, 1.0f, 1.0f);
            Global.OpenContext.GizmoObjContainer.OnMove(xPos, yPos, scaleBlockingType);

            if (Global.OpenContext.GizmoObjContainer.HoverGizmo != null || Global.OpenContext.GizmoObjContainer.ActiveGizmo != null)
                return true;

            return false;
        }

        /// <summary>
        /// Key precedence is Shift, then Alt, then Ctrl. The method returns true whenever one of
        /// these keys is down and a point is picked, even if the last point did not hit a subobject
        /// of this object and nothing was done.
        /// </summary>
        public bool ProcessControlKeys(bool mouseDown)
        {
            if ((NativeMethods.IsKeyDown(WindowsKey.ShiftKey)) && SelectedPoints.Size > 0)
            {
                if (SelectedPoints.GetLast().objectHit == SubDObject && SelectedPoints.GetLast().subObjectHit != null)
                {
                    // set to move mode
                    s_InMoveMode = true;
                    // The temp move point starts as a copy of the last picked point.
                    s_TempMovePoint = new IwSelectedPoint(SelectedPoints.GetLast());

                    // select the subobjects under the last selected point
                    SubDExecutive exec = SubDObject.SubDExec;
                    // The last point's subobject becomes the current selection, so the transform
                    // command sent next acts on it.
                    AbstractPolySelection polySelection = AbstractPolySelection.CreateSelection(exec, SelectedPoints.GetLast().subObjectHit as IIdentifiable);
                    SelectionCmd selectionCommand = new SelectionCmd(exec, polySelection);
                    selectionCommand.Send();

                    s_TransformCommand = new TransformSelectedCmd(exec);
                    // An identity transform is sent first. ProcessMouseMoveInMoveMode later
                    // replaces it and calls Update on this same command.
                    IwAxis2Placement transform = new IwAxis2Placement(false);
                    s_TransformCommand.Transform = transform;
                    s_TransformCommand.Send();

                    SubDObject.Invalidate(ValidationTypes.SubDMesh); //forces a resend of mesh and control net geom

                    SubDModelViewManager.MeshUpdateOptions options = new SubDModelViewManager.MeshUpdateOptions();
                    options.ForceFullUpdate = true;
                    options.UpdateSubdivisionMeshes = false;
                    SubDObject.SubDModelViewManager.UpdateMeshes(options);

                    Global.RepaintAllViews();
                }
                return true;
            }
            else if ((NativeMethods.IsKeyDown(WindowsKey.AltKey)) && SelectedPoints.Size > 0)
            {
                if (SelectedPoints.GetLast().objectHit == SubDObject && SelectedPoints.GetLast().subObjectHit != null)
                {
                    // enter a remove vertex mode
                    SubDExecutive exec = SubDObject.SubDExec;
                    AbstractPolySelection polySelection = AbstractPolySelection.CreateSelection(exec, SelectedPoints.GetLast().subObjectHit as IIdentifiable);
                    // The hit is cleared after the selection is built. Render then no longer
                    // highlights it, and a second Alt or Ctrl press does nothing until a new
                    // subobject is picked.
                    SelectedPoints.GetLast().subObjectHit = null;
                    SelectionCmd selectionCommand = new SelectionCmd(exec, polySelection);
                    selectionCommand.Send();

                    // Alt sends a topology remove, while the Ctrl branch below sends a topology
                    // delete. Otherwise the two branches match.
                    TopoRemoveCmd removeCommand = new TopoRemoveCmd(exec);
                    removeCommand.Send();

                    SubDObject.Invalidate(ValidationTypes.SubDMesh); //forces a resend of mesh and control net geom

                    SubDModelViewManager.MeshUpdateOptions options = new SubDModelViewManager.MeshUpdateOptions();
                    options.ForceFullUpdate = true;
                    options.UpdateSubdivisionMeshes = false;
                    SubDObject.SubDModelViewManager.UpdateMeshes(options);

                    Global.RepaintAllViews();
                }
                return true;
            }
            else if ((NativeMethods.IsKeyDown(WindowsKey.ControlKey)) && SelectedPoints.Size > 0)
            {
                if (SelectedPoints.GetLast().objectHit == SubDObject && SelectedPoints.GetLast().subObjectHit != null)
                {
                    // delete the subobjects under the last selected point
                    SubDExecutive exec = SubDObject.SubDExec;
                    AbstractPolySelection polySelection = AbstractPolySelection.CreateSelection(exec, SelectedPoints.GetLast().subObjectHit as IIdentifiable);
                    // Cleared for the same reason as in the Alt branch.
                    SelectedPoints.GetLast().subObjectHit = null;
                    SelectionCmd selectionCommand = new SelectionCmd(exec, polySelection);
                    selectionCommand.Send();

                    TopoDeleteCmd removeCommand = new TopoDeleteCmd(exec); ;
                    removeCommand.Send();

                    SubDObject.Invalidate(ValidationTypes.SubDMesh); //forces a resend of mesh and control net geom

                    SubDModelViewManager.MeshUpdateOptions options = new SubDModelViewManager.MeshUpdateOptions();
                    options.ForceFullUpdate = true;
                    options.UpdateSubdivisionMeshes = false;
                    SubDObject.SubDModelViewManager.UpdateMeshes(options);

                    Global.RepaintAllViews();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Renders the command specific aspects.
        /// </summary>
        public override void Render(object platformData)
        {
            // Prompts are drawn only in the active viewport. Point and highlight drawing below
            // runs for whichever viewport is passed in.
            Viewport viewport = platformData as Viewport;

            # region Render Command Text

            if (viewport == Global.ActiveViewport)
            {
                // The three help lines sit at fixed pixel positions in the top-left corner and do
                // not depend on the point count.
                if (Global.PlatformSettings.DisplayCommandModeText &&
                    zeroSelectedPointsPrompt != null)
                {
                    string textLineThree = "Shift - Quick Move Mode";
                    Global.DxFont.DrawString(null, textLineThree, 5, 25, Global.PlatformSettings.TextColor.ToSystemDrawing());

                    string textLineFour = "Alt - Quick Remove Mode";
                    Global.DxFont.DrawString(null, textLineFour, 5, 45, Global.PlatformSettings.TextColor.ToSystemDrawing());

                    string textLineFive = "Ctrl - Quick Delete Mode";
                    Global.DxFont.DrawString(null, textLineFive, 5, 65, Global.PlatformSettings.TextColor.ToSystemDrawing());
                }

                // Every prompt in this block is drawn 20 pixels right and 5 pixels down from the
                // last point's screen position. A held modifier key replaces the count-based
                // prompt, using the same key order as ProcessControlKeys.
                if (SelectedPoints.Size > 0)
                {
                    // if the mouse is moving render where we are about to point to
                    if (Global.PlatformSettings.DisplayCommandModePrompts &&
                        NativeMethods.IsKeyDown(WindowsKey.ShiftKey))
                    {
                        string textLineOne = "Pick and Hold to Move";
                        Global.DxFont.DrawString(null, textLineOne,
                                                 20 + SelectedPoints.GetLast().screenX,
                                                 5 + SelectedPoints.GetLast().screenY,
                                                 Global.PlatformSettings.TextColor.ToSystemDrawing());
                    }
                    else if (Global.PlatformSettings.DisplayCommandModePrompts &&
                             NativeMethods.IsKeyDown(WindowsKey.AltKey))
                    {
                        string textLineOne = "Pick to Remove";
                        Global.DxFont.DrawString(null, textLineOne,
                                                 20 + SelectedPoints.GetLast().screenX,
                                                 5 + SelectedPoints.GetLast().screenY,
                                                 Global.PlatformSettings.TextColor.ToSystemDrawing());
                    }
                    else if (Global.PlatformSettings.DisplayCommandModePrompts &&
                             NativeMethods.IsKeyDown(WindowsKey.ControlKey))
                    {
                        string textLineOne = "Pick to Delete";
                        Global.DxFont.DrawString(null, textLineOne,
                                                 20 + SelectedPoints.GetLast().screenX,
                                                 5 + SelectedPoints.GetLast().screenY,
                                                 Global.PlatformSettings.TextColor.ToSystemDrawing());
                    }
                    else if (Global.PlatformSettings.DisplayCommandModePrompts)
                    {
                        if (SelectedPoints.GetSize() == 1 &&
                            oneSelectedPointsPrompt != null)
                        {
                            string textLineOne = oneSelectedPointsPrompt;

                            Global.DxFont.DrawString(null, textLineOne,
                                                     20 + SelectedPoints.GetLast().screenX,
                                                     5 + SelectedPoints.GetLast().screenY,
                                                     Global.PlatformSettings.TextColor.ToSystemDrawing());
                        }

                        if (SelectedPoints.GetSize() == 2 &&
                            twoSelectedPointsPrompt != null &&
                            Global.PlatformSettings.DisplayCommandModeText)
                        {
                            StringBuilder textOne = new StringBuilder();
                            StringBuilder textTwo = new StringBuilder();

                            // Any typed keyboard value goes on its own line. For example, the
                            // prompt "Pick end" with the value 5 gives "Pick end", a newline, a
                            // space, a newline, then "Keyboard = 5".
                            if (keyboardString.Length > 0)
                            {
                                textTwo.AppendFormat("\nKeyboard = {0}", keyboardString);
                            }

                            string sTopOne = " ";
                            if (twoSelectedPointsPrompt != null)
                                sTopOne = twoSelectedPointsPrompt;

                            textOne.AppendFormat("{0}\n {1}", sTopOne, textTwo.ToString());

                            Global.DxFont.DrawString(null, textOne.ToString(),
                                               20 + SelectedPoints.GetLast().screenX,
                                               5 + SelectedPoints.GetLast().screenY,
                                               Global.PlatformSettings.TextColor.ToSystemDrawing());
                        }


                        if (SelectedPoints.GetSize() >= 2 &&
                            moreThanTwoSelectedPointsPrompt != null &&
                            Global.PlatformSettings.DisplayCommandModeText)
                        {
                            StringBuilder textOne = new StringBuilder();
                            StringBuilder textTwo = new StringBuilder();

                            if (keyboardString.Length > 0)
                            {
                                textTwo.AppendFormat("\nKeyboard = {0}", keyboardString);
                            }

                            string sTopOne = " ";
                            if (moreThanTwoSelectedPointsPrompt != null)
                                sTopOne = moreThanTwoSelectedPointsPrompt;

                            textOne.AppendFormat("{0}\n {1}", sTopOne, textTwo.ToString());

                            Global.DxFont.DrawString(null, textOne.ToString(),
                                               20 + SelectedPoints.GetLast().screenX,
                                               5 + SelectedPoints.GetLast().screenY,
                                               Global.PlatformSettings.TextColor.ToSystemDrawing());
                        }
                    }
                }
            }
            #endregion

            #region Render Picked Points

            // Point drawing is skipped only when the property asks for it, no modifier key is
            // down, and at least one point is picked.
            bool skipPtsRendering = SkipDrawingSelectedPoints;
            if (NativeMethods.IsKeyDown(WindowsKey.ShiftKey) ||
                NativeMethods.IsKeyDown(WindowsKey.AltKey) ||
                NativeMethods.IsKeyDown(WindowsKey.ControlKey))
            {
                skipPtsRendering = false;
            }

            if (SelectedPoints.Size == 0)
                skipPtsRendering = false;

            // While Shift or Alt is held, only the last point is drawn, as a grey and a white
            // point at the same spot, and only when more than one point is picked. Ctrl falls
            // through to the normal line drawing.
            if (NativeMethods.IsKeyDown(WindowsKey.ShiftKey) ||
                NativeMethods.IsKeyDown(WindowsKey.AltKey))
            {
                if (SelectedPoints.Size > 1)
                {
                    IwVector3d ptOne = SelectedPoints.GetLast().point;
                    IwgfxInterface.DrawStaticPoint(ptOne, new IwVector3d(0.4, 0.4, 0.4));
                    IwgfxInterface.DrawStaticPoint(ptOne, new IwVector3d(1.0, 1.0, 1.0));
                }
            }
            else
            {
                // draw a connection line between the last and first points if their are two points
                IwTArray<IwVector3d> pts = new IwTArray<IwVector3d>();
                if (!skipPtsRendering)
                {
                    foreach (IwSelectedPoint point in SelectedPoints)
                    {
                        if (RequirePickEdges && !(point.subObjectHit is IwPolyEdge) && !(point.subObjectHit is IwEdge))
                        {
                            GlobalFramework.UICallback.SetActiveViewportCursor(Cursors.No);
                        }
                        else if (RequirePickFaces && !(point.subObjectHit is IwPolyFace) && !(point.subObjectHit is IwFace))
                        {
                            GlobalFramework.UICallback.SetActiveViewportCursor(Cursors.No);
                        }
                        else if (RequirePickVertices && !(point.subObjectHit is IwPolyVertex) && !(point.subObjectHit is IwVertex))
                        {
                            GlobalFramework.UICallback.SetActiveViewportCursor(Cursors.No);
                        }
                        else
                        {
                            GlobalFramework.UICallback.SetActiveViewportCursor(Cursors.Arrow);

                            // default to point picked
                            IwVector3d pickPt = point.point;

                            // get the point from the vertex
                            IwPolyVertex polyVert = point.subObjectHit as IwPolyVertex;
                            // While the subdivided mesh is shown, a vertex hit on this object is
                            // drawn at the subdivided vertex position instead of the raw pick.
                            if (polyVert != null && SubDObject.DisplayMode == DisplayMode.SubDMesh && SubDObject == point.objectHit)
                            {
                                IwVector3d vertex = SubDObject.GetSubDVertexPoint(polyVert.UniqueId);
                                pickPt = SubDObject.PointInWorldSpace(vertex);
                            }

                            // get the point from the edge
                            IwPolyEdge polyEdge = point.subObjectHit as IwPolyEdge;
                            if (polyEdge != null && SubDObject.DisplayMode == DisplayMode.SubDMesh && SubDObject == point.objectHit)
                            {
                                double paramOne;
                                double paramTwo;

                                // An edge hit on this object is drawn at the closest point on the
                                // subdivided edge to the pick.
                                IwVector3d closestPt = SubDObject.ClosestPointToSubDEdge(polyEdge, point.point,
                                                                                  out paramTwo, out paramOne);
                                pickPt = SubDObject.PointInWorldSpace(closestPt);
                            }

                            pts.Add(pickPt);
                        }
                    }
                    if (pts.Size > 1)
                    {

                        // Only the first and last collected points are joined. Middle points add
                        // no segments.
                        IwgfxInterface.DrawStaticLine(pts.GetFirst(), pts.GetLast(), new IwVector3d(1.0, 0.0, 0.0));
                    }
                }

                // The line drawn here uses pts, which stays empty when point drawing is skipped.
                // It is drawn only when pts holds at least two points.
                if (AxisSnapped && pts.Size > 1)
                {
                    IwgfxInterface.DrawStaticLine(pts.GetFirst(), pts.GetLast(), new IwVector3d(0.0, 1.0, 1.0));
                }

            }

            #endregion

            # region Render Picked Highlights

            // Highlights follow the same skip rule as the point drawing above.
            if (SelectedPoints.Size > 0 && !skipPtsRendering)
            {
                foreach (IwSelectedPoint pt in SelectedPoints)
                {
                    // draw second hit (aux )
                    if (pt.auxGeometry != null)
                    {

                        // The pixel size is recomputed here so that the dotted auxiliary line uses
                        // values of two and three pixels in world units for the current view.
                        bBox = SubDObject.LocalBoundingBox;
                        dOnePixelDistance = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(bBox.Evaluate(0.5, 0.5, 0.5));
                        double pixelTwo = dOnePixelDistance * 2;
                        double pixelThree = dOnePixelDistance * 3;
                        viewport.DrawDottedLine(pt.auxGeometry, pixelTwo, pixelThree, .5,
                                                            System.Windows.Media.Colors.Blue);

                    }

                    // highlight any objects under the cursor
                    if (pt.subObjectHit != null && pt.objectHit is VPGASubDObject)
                    {
                        IwVector3d pickPt = pt.point;

                        // clear the current picked objects
                        SubDObject.ClearSubObjectsUnderCursor();

                        // trying to pick a vertex
                        IwPolyVertex vert = pt.subObjectHit as IwPolyVertex;
                        if (vert != null)
                        {
                            SubDObject.SetSubObjectUnderCursor(vert);
                            SubDObject.SetAllMeshesAttributes(true);

                            // True position of sundd vertex
                            if (SubDObject.DisplayMode == DisplayMode.SubDMesh && SubDObject == pt.objectHit)
                            {
                                IwVector3d vertex = SubDObject.GetSubDVertexPoint(vert.UniqueId);
                                pickPt = SubDObject.PointInWorldSpace(vertex);
                            }
                        }
                        else
                        {
                            // trying to pick a edge
                            IwPolyEdge edge = pt.subObjectHit as IwPolyEdge;
                            if (edge != null)
                            {
                                SubDObject.SetSubObjectUnderCursor(edge);
                                SubDObject.SetAllMeshesAttributes(true);

                                // Edge hits are marked green and face hits light green, both at
                                // the raw picked point.
                                IwgfxInterface.DrawStaticPoint(pickPt, new IwVector3d(0.0, 1.0, 0.0));
                            }

                            // trying to pick a face
                            IwPolyFace face = pt.subObjectHit as IwPolyFace;
                            if (face != null)
                            {
                                SubDObject.SetSubObjectUnderCursor(face);
                                SubDObject.SetAllMeshesAttributes(true);

                                IwgfxInterface.DrawStaticPoint(pickPt, new IwVector3d(0.7, 1.0, 0.7));
                            }
                        }
                    }
                }
            }
            #endregion
        }
    }
}
