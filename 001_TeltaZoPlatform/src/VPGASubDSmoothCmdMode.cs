/*
 * Runs a brush-style smoothing mode: a circular gizmo follows the surface under the cursor, and
 * pressing or dragging selects every poly face touching a vertex inside the brush, then sends a
 * FaceSmoothCmd over that set at the current strength. BeginMode creates the command, sizes the
 * brush from the configured on-screen gizmo size, routes the command's PropertyChanged back into
 * brush radius and strength, and shows the command in the property grid; EndMode disposes the
 * brush and clears the grid. MouseMove orients the gizmo along the normal of the hit face, edge or
 * vertex. While dragging, it re-applies smoothing once the cursor has moved more than five pixels
 * since the previous move event. Each send clears the current selection afterwards, so every dab
 * builds its face set from scratch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    public class VPGASubDSmoothCmdMode : VPGAPointCollectionCmdMode
    {
        /// <summary>
        /// Copied into the command on every send; BeginMode sets it to 0.1 and property-grid edits
        /// overwrite it.
        /// </summary>
        public double strength;
        /// <summary>
        /// Starting value only; BeginMode replaces it with a radius derived from the viewport's
        /// pixel size.
        /// </summary>
        public double brushSize = 0.5;

        public CircleGizmo brush;
        public FaceSmoothCmd m_SmoothCmd;

        /// <summary>
        /// The object being edited in the UI, used as the gizmo's owner; it is null when that
        /// object is not an AbstractGeomObject.
        /// </summary>
        private AbstractGeomObject GeomObject
        {
            get { return GlobalFramework.UICallback.GetEditingObject() as AbstractGeomObject; }
        }

        /// <summary>
        /// Scales the gizmo size setting by the world size of one pixel at the parametric centre of
        /// the mesh's local box. For example, a setting of 20 with one pixel equal to 0.002 world
        /// units gives a radius of 0.04.
        /// </summary>
        public double RecomputeGizmoRadius()
        {
            var extent = SubDExec.LocalBoundingBox;
            var onePix = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(extent.Evaluate(0.5, 0.5, 0.5));

            var newRadius = Global.PlatformSettings.GizmoSize * onePix;
            return newRadius;
        }

        public override void SendCommand()
        {
            // Order matters: set the strength, have the command take the current face selection,
            // then send. The selection is cleared afterwards, so callers must rebuild it before
            // every call, as MouseDown and MouseMove do.
            m_SmoothCmd.Strength = strength;
            m_SmoothCmd.SetFaceSelection();
            m_SmoothCmd.Send();
            SubDExec.CurrentSelection.Clear();
            SubDObject.Invalidate(ValidationTypes.DisplayLists);
        }

        public override void EndMode()
        {
            // Stops any stroke in progress before the brush is disposed, so no further drag can
            // occur in this mode.
            DraggingMouse = false;
            brush.Dispose();
            GlobalFramework.UICallback.SetPropertyGridObject(null, null, false);
            base.EndMode();
        }

        public void OnCommandPropChange(Object sender, PropertyChangedEventArgs propChangeArg)
        {
            // Keeps the drawn circle in step with a radius edited in the property grid, so the
            // picked area matches what the user sees, and keeps the strength sent with each stroke.
            brush.Radius = m_SmoothCmd.Radius;
            strength = m_SmoothCmd.Strength;
        }

        public override void MouseUp(Object platformData)
        {
            DraggingMouse = false;
            base.MouseUp(platformData);
        }

        public override void MouseDown(Object platformData)
        {
            DraggingMouse = true;
            var mouseData = platformData as IwMouseData;
            if ((mouseData.Event != null && mouseData.Event.RightButton == MouseButtonState.Pressed) || mouseData.RightButton)
            {
                Excape();
                return;
            }
            Global.ClearSelectionHits();

            IwSelectedPoint point;
            IwSelectionType type = IwSelectionType.kLeftButtonDown;
            IwProjectionPlaneType view = IwProjectionPlaneType.kView;

            var pickregion = new Selection(mouseData.X, mouseData.Y, view, type, Global.ActiveViewport);
            // Any entity may be hit here; the closest hit supplies the entity and ray used to find
            // vertices under the brush.
            pickregion.SubObjPickingFilter = IwSubObjectFilterType.kPickAll;

            point = pickregion.PickAndSnap(SubDObject.SnappingParameters, SelectedPoints);
            var closestHit = Global.GetClosestSelectionHit();

            // With nothing under the cursor, only alternate selections are cleared and the view
            // redrawn; no smoothing happens.
            if (Global.SelectionHitCount() == 0)
            {
                ClearAlternateSelections(SubDObject);
                Global.RepaintAllViews();
                return;
            }

            var idHit = closestHit.hitEntity as IIdentifiable;
            if (idHit != null)
            {
                // select faces within brush radius
                var faces = GetPolyFacesWithinGizmo(closestHit, point.point);
                // An empty brush area returns before the existing selection is touched.
                if (faces.Size == 0) return;

                // A fresh selection is built, and the old one and the pick hits are cleared, so
                // the new set replaces rather than merges with earlier picks.
                var selection = new PolyFaceSelection(SubDExec, 0);
                selection.Clear();
                if (SubDExec.CurrentSelection != null)
                {
                    SubDExec.CurrentSelection.Clear();
                }
                Global.ClearSelectionHits();

                foreach (var face in faces)
                {
                    selection.Add(face.UniqueId);
                }
                SubDExec.CurrentSelection = selection;
                if (SubDExec.CurrentSelection.GetSelectionCount() == 0)
                    return;

                SendCommand();
            }
        }

        /// <summary>
        /// Asks the edited SubD object for vertices within the brush radius of the hit point along
        /// the hit ray, then gathers each vertex's faces. The hash set keeps a face shared by
        /// several vertices from being added twice, and the array keeps first-seen order; for
        /// example, two corners of one quad both yield that quad, which appears once.
        /// </summary>
        private IwTArray<IwPolyFace> GetPolyFacesWithinGizmo(SelectionHit objHit, IwVector3d centerPoint)
        {
            var faces = new IwTArray<IwPolyFace>();
            var hashSet = new HashSet<IwPolyFace>();

            var verts = new IwTArray<IwPolyVertex>();

            // Assumes the edit object is a VPGASubDObject.
            var headObjectInfo = Global.GetEditObject() as VPGASubDObject;
            verts = headObjectInfo.GetVerticesWithinRadius(objHit.hitEntity as IIdentifiable, centerPoint, objHit.rayVector, brush.Radius);

            var vertFaces = new IwTArray<IwPolyFace>();
            foreach (var vert in verts)
            {
                vert.GetPolyFaces(vertFaces);
                foreach (var face in vertFaces)
                {
                    if (!hashSet.Contains(face))
                    {
                        hashSet.Add(face);
                        faces.Add(face);
                    }
                }
            }

            return faces;
        }

        public override void MouseMove(Object platformData)
        {
            GlobalFramework.UICallback.DisableSWSelection();
            var mouseData = platformData as IwMouseData;

            IwProjectionPlaneType view = IwProjectionPlaneType.kAdaptive;

            view = IwProjectionPlaneType.kView;

            //Handle Move Mode
            if (s_InMoveMode)
            {
                ProcessMouseMoveInMoveMode(mouseData);
                return;
            }

            IwSelectedPoint selectedPoint;
            IwSelectionType type = IwSelectionType.kLeftButtonDown;
            Global.ClearSelectionHits();
            var pickRegion = new Selection(mouseData.X, mouseData.Y, view, type, Global.ActiveViewport);

            // Only faces are pickable here, although the edge and vertex branches below also
            // handle those hit types.
            pickRegion.SubObjPickingFilter = IwSubObjectFilterType.kPolyFaces;

            selectedPoint = pickRegion.PickAndSnap(SubDObject.SnappingParameters, SelectedPoints);
            var faceHit = selectedPoint.subObjectHit as IwPolyFace;
            var edgeHit = selectedPoint.subObjectHit as IwPolyEdge;
            var vertHit = selectedPoint.subObjectHit as IwPolyVertex;
            // The gizmo sits at the hit point facing along the local normal; if nothing is hit,
            // its placement stays where it was.
            if (faceHit != null)
            {
                brush.LocalPlacement = CreateAxisOnFaceFromSelectedFace(faceHit, selectedPoint.point);
            }
            else if (edgeHit != null)
            {
                brush.LocalPlacement = CreateAxisOnFaceFromSelectedEdge(edgeHit, selectedPoint.point);
            }
            else if (vertHit != null)
            {
                brush.LocalPlacement = CreateAxisOnFaceFromSelectedVert(vertHit, selectedPoint.point);
            }

            // mouse moved far enough and down, then update selection cmd.
            if (DraggingMouse)
            {
                // Manhattan distance from the last stored point. Moving 3 px in x and 3 in y gives
                // 6, which exceeds the 5 px cutoff and fires; moving 2 and 3 gives 5, which does
                // not.
                int xDist = Math.Abs(selectedPoint.screenX - SelectedPoints.GetLast().screenX);
                int yDist = Math.Abs(selectedPoint.screenY - SelectedPoints.GetLast().screenY);

                var pixelCutoff = 5;
                int totalDist = xDist + yDist;

                if (totalDist > pixelCutoff)
                {
                    SelectionHit closestHit = Global.GetClosestSelectionHit();

                    var idHit = closestHit.hitEntity as IIdentifiable;
                    if (idHit != null)
                    {
                        // select faces within brush radius
                        var faces = GetPolyFacesWithinGizmo(closestHit, selectedPoint.point);
                        // An empty set still continues; the empty selection then fails the count
                        // check below and returns before the stored point is updated.
                        if (faces.Size == 0)
                        {
                            ClearAlternateSelections(SubDObject);
                            Global.RepaintAllViews();
                        }

                        var selection = new PolyFaceSelection(SubDExec, 0);

                        selection.Clear();
                        if (SubDExec.CurrentSelection != null)
                        {
                            SubDExec.CurrentSelection.Clear();
                        }
                        Global.ClearSelectionHits();

                        foreach (var polyFace in faces)
                        {
                            selection.Add(polyFace.UniqueId);
                        }

                        SubDExec.CurrentSelection = selection;
                        if (SubDExec.CurrentSelection.GetSelectionCount() == 0)
                            return;

                        SendCommand();
                    }
                }
            }

            // The last stored point is replaced rather than appended on every move, so the drag
            // threshold above compares consecutive move events.
            if (SelectedPoints.GetSize() == 0)
                SelectedPoints.Add(selectedPoint);
            else
                SelectedPoints[SelectedPoints.GetSize() - 1] = selectedPoint;

            ClearAlternateSelections(SubDObject);
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Averages the normals of all faces around the vertex; for example, (0,0,1) and (1,0,0)
        /// give (0.5,0,0.5), without renormalising.
        /// </summary>
        private IwAxis2Placement CreateAxisOnFaceFromSelectedVert(IwPolyVertex vert, IwVector3d point)
        {
            IwAxis2Placement gizmoAxis;

            var faces = new IwTArray<IwPolyFace>();
            vert.GetPolyFaces(faces);
            int i = 0;
            var normalVec = new IwVector3d(0, 0, 0);
            foreach (var face in faces)
            {
                normalVec += face.GetNormal();
                i++;
            }
            normalVec /= i;

            gizmoAxis = new IwAxis2Placement(point, normalVec);

            return gizmoAxis;
        }

        /// <summary>
        /// An interior edge, which has a Radial, uses the mean of its two face normals; an edge
        /// without one falls back to its single face's normal.
        /// </summary>
        private IwAxis2Placement CreateAxisOnFaceFromSelectedEdge(IwPolyEdge edge, IwVector3d point)
        {
            IwAxis2Placement gizmoAxis;
            var face = edge.GetPolyFace();
            IwPolyFace radialFace = null;
            var avgNormal = new IwVector3d(0, 0, 0);
            if (edge.Radial != null)
            {
                radialFace = edge.Radial.GetPolyFace();
                var face1Normal = face.GetNormal();
                var face2Normal = radialFace.GetNormal();
                avgNormal = (face1Normal + face2Normal) / 2;
                gizmoAxis = new IwAxis2Placement(point, avgNormal);
            }
            else
            {
                gizmoAxis = CreateAxisOnFaceFromSelectedFace(face, point);
            }
            return gizmoAxis;
        }

        private IwAxis2Placement CreateAxisOnFaceFromSelectedFace(IwPolyFace face, IwVector3d point)
        {
            IwAxis2Placement gizmoAxis;
            // use face normal to orient gizmo
            var normalVec = face.GetNormal();

            gizmoAxis = new IwAxis2Placement(point, normalVec);

            return gizmoAxis;
        }

        public override void BeginMode(AbstractCommand workingCommand)
        {
            // The command must exist before the handler is attached and before the brush is
            // created. The brush radius is the pixel-derived radius plus 0.01 world units.
            m_SmoothCmd = new FaceSmoothCmd(SubDExec);

            brushSize = RecomputeGizmoRadius();
            brushSize += 0.01;
            m_SmoothCmd.PropertyChanged += OnCommandPropChange;
            strength = 0.1;
            brush = new CircleGizmo("SmoothPaintGizmo", Global.OpenContext.GizmoObjContainer, GeomObject, null, null, brushSize);
            brush.Radius = brushSize;
            brush.IsVisible = true;
            brush.needsUpdate = true;

            GlobalFramework.UICallback.SetPropertyGridObject(m_SmoothCmd, null, false);
            SubDExec.OnMeshModified(GeomOperationTypes.kPushPopAncestorDependencies |
                GeomOperationTypes.kPolyFacesModified |
                GeomOperationTypes.kPolyVerticesModified |
                GeomOperationTypes.kPolyEdgesModified);
            SubDObject.Invalidate(ValidationTypes.DisplayLists);
            GlobalFramework.UICallback.RepaintMainWindow();
        }
    }
}
