/*
 * Turns mouse drags into snapped rotations about the gizmo's local Y axis, and draws that axis as
 * a curved arrow. OnBegin records where the mouse ray meets the plane through RotationOrigin whose
 * normal is the local Y axis. Each OnMove measures the counter-clockwise angle from the previous
 * hit to the new one and snaps the running total. It then hands only the snapped increment to
 * RotateAboutAxis, which rotates m_localPlacement and notifies UpdateCurvedArrowGizmoEvent. Render
 * sizes the arrow from the world size of one pixel and rebuilds the yRot mesh after Radius
 * changes. It also refreshes the pick polyline in the graphics cache and hides the arrow when the
 * view ray is nearly edge-on to the rotation plane.
 */
using System;
using System.Windows;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary.GlobalFramework;
using Colors = System.Windows.Media.Colors;

namespace TeltaZo.Platform
{
    public class CurvedArrowGizmo : Gizmo
    {
        /// <summary>
        /// Indexes the sub-gizmos in DisplayFlags and in the pickable primitive list; the Y
        /// rotation arrow is its only entry.
        /// </summary>
        public enum DisplaySubGizmoIndex
        {
            DisplayRotY = 0
        }

        public IwAxis2Placement NodesObjectOffset
        {
            get { return m_offset; }
            set { m_offset = value; }
        }

        public IwVector3d Scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }

        public bool NeedsUpdate
        {
            get { return needsUpdate; }
            set { needsUpdate = value; }
        }

        public delegate void UpdateCurvedArrowGizmoCallback(IwObjectInWorld node, CurvedArrowGizmo gizmo);

        public UpdateCurvedArrowGizmoCallback UpdateCurvedArrowGizmoEvent;

        /// <summary>
        /// needsUpdate is raised only when the value really changes, so Render rebuilds the arrow
        /// mesh only after a resize; assigning the same radius leaves the flag as it was.
        /// </summary>
        public double Radius
        {
            get { return radius; }
            set
            {
                if (value != radius)
                {
                    needsUpdate = true;
                }
                radius = value;
            }
        }

        public IwVector3d RotationOrigin { get; set; }
        public double RotationAngle { get; set; }
        private int Dimension { get; set; }
        private IwVector3d DimensionVector { get; set; }
        private IwAxis2Placement m_offset = new IwAxis2Placement(false);
        private IwVector3d m_scale = new IwVector3d(1.0, 1.0, 1.0);
        /// <summary>
        /// Holds one visibility flag per DisplaySubGizmoIndex entry; ValidateGizmoDisplay rewrites
        /// it on every render, and Render copies it into the pickable list.
        /// </summary>
        public IwTArray<bool> DisplayFlags = new IwTArray<bool>(1, 1);

        private double radius;
        private bool needsUpdate;

        /// <summary>
        /// Running sum of every raw per-move angle in degrees, while snappedRotationAngle sums only
        /// the increments actually applied; their difference is the part of the drag the snap has
        /// not released yet. OnBegin resets neither of them.
        /// </summary>
        public double totalAngleRotated;
        public double snappedRotationAngle;

        /// <summary>
        /// Mouse position after the last completed move; OnMove casts its start ray from here, and
        /// Render anchors the label text to it.
        /// </summary>
        private int lastMouseX;
        private int lastMouseY;

        /// <summary>
        /// Last hit on the rotation plane; each OnMove measures its angle from this point to the
        /// new hit and then replaces it.
        /// </summary>
        private IwVector3d lastRotPoint;

        /// <summary>
        /// Screen-space edge mesh that draws the arrow; CreateGizmoMesh refills it, and
        /// SetMeshColor recolours it each frame.
        /// </summary>
        private AbsScreenSpaceEdgeGCM yRot;
        public bool yRotateSelected;
        public bool displayRotation = true;

        public CurvedArrowGizmo(string gizmoName, Node owner, IwObjectInWorld nodeToEdit, UpdateCurvedArrowGizmoCallback gizmoCallback = null)
            : base(gizmoName, owner, nodeToEdit)
        {
            Dimension = 3;
            DimensionVector = new IwVector3d(1.0, 1.0, 1.0);
            UpdateCurvedArrowGizmoEvent = gizmoCallback;
            m_localPlacement.Translate(new IwVector3d(0.0, 0.0, 0.0));
            // Radius starts at 0, so this assignment raises needsUpdate whenever the product is
            // non-zero, and the first Render then builds the mesh.
            Radius = OnePixelSize * Global.PlatformSettings.GizmoSize;
            yRot = AbsScreenSpaceEdgeGCM.CreateInFactory(Colors.Yellow, GraphicsCacheObjType.Gizmo, true);
        }

        /// <summary>
        /// Releases the arrow mesh's device state blocks before the base class releases its own.
        /// </summary>
        public override void ReleaseDeviceMemory()
        {
            if (yRot != null)
            {
                yRot.ReleaseStateBlocks();
            }
            base.ReleaseDeviceMemory();
        }

        /// <summary>
        /// On explicit disposal, frees the arrow mesh and drops the callback so the gizmo no longer
        /// references its listener.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (yRot != null)
                {
                    yRot.Dispose();
                }
                UpdateCurvedArrowGizmoEvent = null;
            }
            base.Dispose(disposing);
        }

        public override void OnEnd()
        {
            base.OnEnd();
            // Clearing the selection after the drag turns the arrow back to blue and makes
            // AnythingSelected return false.
            yRotateSelected = false;
        }

        public void SetDimension(int dimension, IwVector3d dimensionVector)
        {
            Dimension = dimension;
            DimensionVector = dimensionVector;
        }

        /// <summary>
        /// Rotates by val degrees about the local Y axis through LocalPlacement's origin rather
        /// than RotationOrigin. Listeners get the callback once inside RotateAboutAxis and once
        /// before and once after the bounding invalidation, so up to three calls per value.
        /// </summary>
        public override void SetValue(double val)
        {
            if(yRotateSelected)
            {
                IwAxis2Placement nodeRotate = LocalPlacement;
                RotateAboutAxis(val, nodeRotate.Origin, nodeRotate.YAxis);
            }
            if (UpdateCurvedArrowGizmoEvent != null)
            {
                UpdateCurvedArrowGizmoEvent(DisplayNode, this);
            }
            Invalidate(ValidationTypes.Bounding);
            if (UpdateCurvedArrowGizmoEvent != null)
            {
                UpdateCurvedArrowGizmoEvent(DisplayNode, this);
            }
        }

        /// <summary>
        /// Saves the current placement as m_originalPlacement, so RotateAboutAxis composes from the
        /// placement at the start of the drag. The selection is set from displayRotation alone.
        /// </summary>
        public override void OnBegin(int x, int y)
        {
            base.OnBegin(x, y);
            IwVector3d pt, vec;
            RotationAngle = 0.0;
            m_originalPlacement = m_localPlacement;
            yRotateSelected = false;
            lastMouseX = x;
            lastMouseY = y;
            Global.GetClosestSelectionHit();
            if (displayRotation)
            {
                yRotateSelected = true;
            }

            if (RotationAxisIsSelected())
            {
                IwBSCircle rotCircle = CreateSelectedRotationCircle();
                Global.ActiveViewport.CreateWorldSpaceRay64(x, y, out pt, out vec);
                double rayParam;
                bool onRay;
                // The drag's start point is where the mouse ray meets the plane through
                // RotationOrigin whose normal is the local Y axis; OnMove measures against the
                // same plane.
                if (!IwGU.LinePlaneIntersect(pt, vec, RotationOrigin, LocalPlacement.GetYAxis(), out rayParam, out onRay))
                {
                    IwAssert.Fails();
                }

                // Point on the ray at the intersection parameter; later moves measure their angles
                // from this point.
                IwVector3d rayPt = pt + vec*rayParam;
                lastRotPoint = rayPt;
                rotCircle.Dispose();
            }
        }

        public bool RotationAxisIsSelected()
        {
            if (yRotateSelected)
            {
                return true;
            }
            return false;
        }

        public void ClearSelections()
        {
            yRotateSelected = false;
        }

        public override bool AnythingSelected()
        {
            if (yRotateSelected)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds the arc in gizmo-local coordinates from Radius, so the arrow scales with the
        /// gizmo. With Radius 10, the centre is at (33, 0, 0) and the size argument is 35. The Y
        /// term is zero because offset stays 0. Any axis other than Y asserts and returns null.
        /// </summary>
        public IwBSCircle CreateRotationCircle(IwAxisType axis)
        {
            double offset = 0.0;
            if (axis == IwAxisType.IwAxis_Y)
            {
                IwBSCircle rotCircle = new IwBSCircle(IwVector3d.Zero + IwVector3d.UnitY * offset + IwVector3d.UnitX * Radius * 3.3, -IwVector3d.UnitX,
                                                       IwVector3d.UnitZ, new IwExtent1d(0.0, 40.0), Radius * 3.5);
                return rotCircle;
            }
            IwAssert.Fails();
            return null;
        }

        /// <summary>
        /// Returns a circle only while the Y arrow is selected; otherwise it asserts and returns
        /// null, so callers check RotationAxisIsSelected first.
        /// </summary>
        public IwBSCircle CreateSelectedRotationCircle()
        {
            if (yRotateSelected)
            {
                return CreateRotationCircle(IwAxisType.IwAxis_Y);
            }
            IwAssert.Fails();
            return null;
        }

        /// <summary>
        /// While the mouse is up the arrow is always shown; while it is down, only the selected
        /// arrow stays visible.
        /// </summary>
        public void SetComponentVisibility(bool mouseIsDown)
        {
            yRot.Visible = !mouseIsDown;

            if (mouseIsDown && yRotateSelected)
            {
                yRot.Visible = true;
            }
        }

        public override void OnMove(int x, int y, double t)
        {
            base.OnMove(x, y, t);
            GizmoContainer.Acceleration = 1;
            GizmoContainer.EditOffset = false;
            Viewport viewport = Global.ActiveViewport;
            IwVector3d startPt, startVec, endPt, endVec;
            viewport.CreateWorldSpaceRay64(lastMouseX, lastMouseY, out startPt, out startVec);
            viewport.CreateWorldSpaceRay64(x, y, out endPt, out endVec);
            IwAxis2Placement faceWorld;
            if (RotationAxisIsSelected())
            {
                IwBSCircle rotCircle = CreateSelectedRotationCircle();
                double rayParam;
                bool onRay;
                if (!IwGU.LinePlaneIntersect(endPt, endVec, RotationOrigin, LocalPlacement.GetYAxis(), out rayParam, out onRay))
                {
                    // If the ray runs parallel to the plane, the move is dropped and the last
                    // mouse position and last hit stay as they were.
                    return;
                }

                IwVector3d rayPt = endPt + endVec * rayParam;
                // Both vectors point from the hits to the origin, so the angle between them equals
                // the angle the cursor swept around RotationOrigin.
                IwVector3d rayVec = RotationOrigin - rayPt;
                IwVector3d rayOrigVec = RotationOrigin - lastRotPoint;
                lastRotPoint = rayPt;
                faceWorld = LocalPlacement;
                double angleDeg = faceWorld.GetYAxis().CCWAngleBetweenInDegrees(rayOrigVec, rayVec);
                // The 45-degree offset added before snapping is taken back out below. Suppose
                // SnapAngle returns 60 for an input of 62 while snappedRotationAngle is 0: then
                // angleDelta is 60 - 0 - 45 = 15.
                double snapAngle = SnapAngle(totalAngleRotated + angleDeg + 45.0, AngleLockDivide);
                double angleDelta = snapAngle - snappedRotationAngle - 45.0;
                totalAngleRotated += angleDeg;

                RotationAngle = angleDelta;
                // Small motions stop here with no rotation. lastRotPoint and totalAngleRotated
                // have already advanced, so the motions add up until they cross a snap step, but
                // the last mouse position is not updated.
                if (angleDelta == 0.0)
                {
                    return;
                }
                // The axis is read again from LocalPlacement, which the previous increments have
                // already rotated.
                RotateAboutAxis(angleDelta, RotationOrigin, LocalPlacement.GetYAxis());
                snappedRotationAngle += angleDelta;
                rotCircle.Dispose();
            }

            // Reached after a completed rotation or when nothing is selected; the next move's
            // start ray is then cast from here.
            lastMouseX = x;
            lastMouseY = y;
            Invalidate(ValidationTypes.Bounding);
        }

        /// <summary>
        /// Builds a pure rotation and calls the listener before applying it, so the listener sees
        /// the placement as it was before this increment. Copying the result back into
        /// m_originalPlacement makes successive calls compound. m_deltaLocalPlacement holds only
        /// the latest increment.
        /// </summary>
        public void RotateAboutAxis(double angleDeg, IwVector3d origin, IwVector3d axis)
        {
            IwAxis2Placement xform = new IwAxis2Placement(false);
            xform.RotateAboutAxisAtPointDegrees(angleDeg, origin, axis);

            if (UpdateCurvedArrowGizmoEvent != null)
            {
                UpdateCurvedArrowGizmoEvent(DisplayNode, this);
            }

            m_originalPlacement.TransformAxis2Placement(xform, ref m_localPlacement);
            m_originalPlacement = m_localPlacement;
            m_deltaLocalPlacement = xform;
        }

        /// <summary>
        /// Recomputes the world size of one pixel at the gizmo origin, but adopts it only if it
        /// differs from the cached value by more than 10 percent. Cached 0.010 and new 0.012 give a
        /// change of 0.2, so it updates. A 1000 by 600 window then gives Radius = 800 * 0.012 *
        /// 0.08 = 0.768. ValidateGizmoDisplay, called next in Render, sets Radius again from
        /// OnePixelSize times GizmoSize.
        /// </summary>
        public override void ValidateScreenSize(Viewport viewport)
        {
            IwVector3d pt = m_localPlacement.GetOrigin();
            double onePixel = viewport.GetOnePixelSizeInWorldSpace(pt);
            double relativeChange = Math.Abs(onePixel - OnePixelSize) / OnePixelSize;

            if (relativeChange > 0.1)
            {
                Invalidate(ValidationTypes.GPUPoints);
                OnePixelSize = onePixel;
                double width, height;
                UICallback.GetWindowSize(out width, out height);
                double avgSize = (width + height) / 2.0;
                Radius = avgSize * OnePixelSize * 0.08;
            }
        }

        /// <summary>
        /// Maps the drawing mode onto the display type for this one render; the finally block
        /// restores the previous type even if rendering throws, and other modes keep the current
        /// type.
        /// </summary>
        public override void Render(Viewport viewport, DrawingMode drawingMode)
        {
            if (!GizmoCommandMode.DisplayTransformGizmos) { return; }
            var savedGizmoDisplayType = m_eGizmoDisplay;
            if (drawingMode == DrawingMode.Wireframe)
            {
                m_eGizmoDisplay = GizmoDisplayType.Wireframe;
            }
            if (drawingMode == DrawingMode.Polygons)
            {
                m_eGizmoDisplay = GizmoDisplayType.Polygons;
            }
            try
            {
                Render(viewport);
            }
            finally
            {
                m_eGizmoDisplay = savedGizmoDisplayType;
            }
        }

        public override void Render(Viewport viewport)
        {
            if (!IsVisible) { return; }
            if (!GizmoCommandMode.DisplayTransformGizmos) { return; }

            // While another gizmo is being dragged, this one draws nothing.
            if (GizmoContainer.DraggingGizmo && Global.OpenContext.GizmoObjContainer.ActiveGizmo != this)
            {
                return;
            }
            string str = "";
            bool isVector = false;
            if (AnythingSelected())
            {
                if (RotationAxisIsSelected())
                {
                    str = "Rotate";
                }
            }
            else
            {
                KeyboardInput = "";
            }


            // The label is drawn only when something is selected and keyboard entry is enabled;
            // with nothing selected, the keyboard text is cleared instead.
            if (str.Length > 0 && Global.PlatformSettings.GizmoUseKeyboard)
            {
                Global.DxFont.DrawString(null, str, lastMouseX + 25, lastMouseY + 25, Global.PlatformSettings.MouseTextColor.ToSystemDrawing());
                if (!isVector)
                {
                    Global.DxFont.DrawString(null, "Value: " + KeyboardInput, lastMouseX + 25, lastMouseY + 40, Global.PlatformSettings.MouseTextColor.ToSystemDrawing());
                }
            }

            // Order matters: both validation steps can change Radius and so raise needsUpdate, so
            // they run before the mesh rebuild and the cache update, which then use the current
            // size.
            ValidateScreenSize(viewport);
            var savedMatrix = WorldTransformMatrix;
            try
            {
                IwVector3d pt, vec;
                viewport.CreateWorldSpaceRay64(lastMouseX, lastMouseY, out pt, out vec);
                ValidateGizmoDisplay(pt, vec);
                if (needsUpdate)
                {
                    CreateGizmoMesh();
                    needsUpdate = false;
                }

                SetMeshColor();
                Global.SetCurrentWorldTransform(savedMatrix);
                UpdateGraphicCache();

                var plist = GraphicCache.GetPrimitiveList(0);
                if (plist.PickablePrimitives == null)
                {
                    plist.PickablePrimitives = new IwTArray<bool>();
                }
                plist.PickablePrimitives.ReSet();
                // The pickable list is rebuilt each frame with one entry per sub-gizmo, mirroring
                // DisplayFlags, so an arrow hidden as edge-on also cannot be picked.
                for (int i = 0; i <= (int)DisplaySubGizmoIndex.DisplayRotY; i++)
                {
                    plist.PickablePrimitives.Add(DisplayFlags[i]);
                }
                plist.SetModelViewMatrix(savedMatrix);
                if (displayRotation && DisplayFlags[(int)DisplaySubGizmoIndex.DisplayRotY])
                {
                    viewport.DrawMesh(yRot, savedMatrix, true, true);
                }
            }
            finally
            {
                // Restores the world transform saved before rendering, even if a step above
                // throws.
                Global.SetCurrentWorldTransform(savedMatrix);
            }
        }

        /// <summary>
        /// Hides the arrow when the view ray makes an angle between 80 and 100 degrees with the
        /// gizmo's world Y axis, that is, when the rotation plane is seen nearly edge-on. An angle
        /// of 85 hides it; an angle of 60 shows it.
        /// </summary>
        public void ValidateGizmoDisplay(IwVector3d pt, IwVector3d vec)
        {
            double curSize = OnePixelSize * Global.PlatformSettings.GizmoSize;
            if (curSize != Radius)
            {
                Radius = curSize;
            }

            IwAxis2Placement localGizmo = GetWorldPlacement();
            double angleY = vec.AngleBetweenInDegrees(localGizmo.GetYAxis());
            if (angleY > 80.0 && angleY < 100.0)
            {
                DisplayFlags[(int)DisplaySubGizmoIndex.DisplayRotY] = false;
            }
            else
            {
                DisplayFlags[(int)DisplaySubGizmoIndex.DisplayRotY] = true;
            }
        }

        /// <summary>
        /// Invalidates GPUPoints so the next UpdateGraphicCache also rebuilds the pick polyline.
        /// Then the arrow mesh is cleared and refilled from the same circle that OnMove and picking
        /// use.
        /// </summary>
        public void CreateGizmoMesh()
        {
            Invalidate(ValidationTypes.GPUPoints);
            double curSize = OnePixelSize * Global.PlatformSettings.GizmoSize;
            if (curSize != Radius)
            {
                Radius = curSize;
            }

            InitMeshes();

            if (displayRotation)
            {
                IwBSCircle rotCircle = CreateRotationCircle(IwAxisType.IwAxis_Y);
                GetRotationMesh(yRot, rotCircle);
                rotCircle.Dispose();
                yRot.DrawAsArrows(false);
            }
        }

        /// <summary>
        /// Empties the point and scale arrays so that GetRotationMesh fills them afresh.
        /// </summary>
        public void InitMeshes()
        {
            yRot.Points.ReSet();
            yRot.Scales.ReSet();
        }

        /// <summary>
        /// Yellow marks the arrow being dragged; otherwise it is blue.
        /// </summary>
        public void SetMeshColor()
        {
            if (yRotateSelected)
            {
                yRot.BaseColor = Colors.Yellow;
                return;
            }
            yRot.BaseColor = Colors.Blue;
        }

        /// <summary>
        /// Creates the cache lazily and marks its dirty masks. Rebuilds the primitives only when
        /// GPUPoints is invalid and Radius is non-zero, storing the arc tessellation as a polyline
        /// in a list marked hidden. Validating at the end stops later frames from rebuilding until
        /// something invalidates GPUPoints again. Otherwise only the model-view matrix is
        /// refreshed.
        /// </summary>
        public override void UpdateGraphicCache()
        {
            if (GraphicCache == null)
            {
                GraphicCache = new GraphicsCache();
                Invalidate(ValidationTypes.DirtyMasks);
            }
            if (!IsValid(ValidationTypes.GPUPoints) && Radius != 0)
            {
                GraphicCache.ClearPrimitives(true);
                var plist = GraphicCache.GetPrimitiveList(0);
                plist.SetModelViewMatrix(WorldTransformMatrix);
                if (plist != null) plist.Hidden = true;
                if (displayRotation)
                {
                    IwBSCircle rotCircle = CreateRotationCircle(IwAxisType.IwAxis_Y);
                    IwTArray<IwVector3d> arrowHeadPoints = new IwTArray<IwVector3d>(0x40);

                    rotCircle.GetTessellatedPointsForDrawing(15, 0.0, arrowHeadPoints);
                    plist.AddPolyLine(arrowHeadPoints);
                    rotCircle.Dispose();
                }

                Validate(ValidationTypes.GPUPoints);
            }
            else
            {
                var plist = GraphicCache.GetPrimitiveList(0);
                plist.SetModelViewMatrix(WorldTransformMatrix);
            }
        }

        /// <summary>
        /// Replaces the contents of points with six points at plus and minus size along each world
        /// axis. For example, origin (0, 0, 0) and size 2 give (2, 0, 0), (-2, 0, 0), (0, 2, 0),
        /// (0, -2, 0), (0, 0, 2) and (0, 0, -2).
        /// </summary>
        public void LoadSphereSelectionPoints(IwVector3d origin, double size, IwTArray<IwVector3d> points)
        {
            points.ReSet();
            points.Add(origin + IwVector3d.UnitX * size);
            points.Add(origin - IwVector3d.UnitX * size);
            points.Add(origin + IwVector3d.UnitY * size);
            points.Add(origin - IwVector3d.UnitY * size);
            points.Add(origin + IwVector3d.UnitZ * size);
            points.Add(origin - IwVector3d.UnitZ * size);
        }
    }
}
