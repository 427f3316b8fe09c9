/*
 * Lets a user drag to change a radius and draws the result as a line-segment mesh: yellow while
 * selected, green otherwise. OnBegin records the starting radius and marks the gizmo selected when
 * the closest selection hit is in sub-cache 0 to 3. OnMove projects the press point and the
 * current mouse point onto the gizmo's XY plane and shifts the radius by the change in their
 * distance from the origin. Every radius change invalidates the gizmo, reports through
 * UpdateRadiusGizmoEvent and repaints all views. Each Render rebuilds meshA from
 * CreateRotationCircleA, and the graphics cache holds a hidden polyline of the same circle.
 */
using System;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using System.Windows.Media;
using TeltaZo.Power.WindowsInterface;
using System.Xml.Serialization;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Gizmo used to control the radius of a circle.
    /// </summary>
    public class RadiusGizmo : Gizmo
    {
        /// <summary>
        /// Receives the edited node and this gizmo after every radius change; Dispose clears the
        /// reference.
        /// </summary>
        public delegate void UpdateRadiusGizmoCallback(IwObjectInWorld node, RadiusGizmo gizmo);
        public UpdateRadiusGizmoCallback UpdateRadiusGizmoEvent;

        private double m_radius;
        private IwAxis2Placement m_offset = new IwAxis2Placement(false);
        /// <summary>
        /// Radius saved in OnBegin. OnMove adds the drag's distance delta to it, so repeated moves
        /// never compound.
        /// </summary>
        private double m_originalRadius;
        
        /// <summary>
        /// Defaults give a full 0 to 360 degree span; both CreateCircle and CreateRotationCircleA
        /// trim to this interval.
        /// </summary>
        private double endAngleDeg = 360.0;
        private double startAngleDeg = 0.0;

        public double StartAngleDeg
        {
            get { return startAngleDeg; }
            set { startAngleDeg = value; }
        }

        public double EndAngleDeg
        {
            get { return endAngleDeg; }
            set { endAngleDeg = value; }
        }
        /// <summary>
        /// Created yellow in the constructor and recoloured on every Render according to
        /// radiusSelected.
        /// </summary>
        public AbsScreenSpaceEdgeGCM meshA;

        public double Radius
        {
            get { return m_radius; }
            set
            {
                // Only a real change calls Updated, which also repaints all views.
                if (m_radius != value)
                {
                    m_radius = value;
                    Updated();
                }
            }
        }

        /// <summary>
        /// The local placement is moved 10 units along Z before meshA is created. Radius starts at
        /// 0 because m_radius is never assigned here.
        /// </summary>
        public RadiusGizmo(string gizmoName, Node owner, IwObjectInWorld nodeToEdit, UpdateRadiusGizmoCallback gizmoCallback)
            : base(gizmoName, owner, nodeToEdit)
        {
            UpdateRadiusGizmoEvent = gizmoCallback;
            this.m_localPlacement.Translate(new IwVector3d(0.0, 0.0, 10.0));
            

            meshA = AbsScreenSpaceEdgeGCM.CreateInFactory(Colors.Yellow,
                GraphicsCacheObjType.Gizmo, true);

        }

        public bool needsUpdate = false;

        /// <summary>
        /// Frees meshA's device state blocks before the base class frees its own.
        /// </summary>
        public override void ReleaseDeviceMemory()
        {
            

            if (meshA != null)
            {
                meshA.ReleaseStateBlocks();
            }

            base.ReleaseDeviceMemory();
        }

        /// <summary>
        /// Set by OnBegin from the selection hit and cleared by OnEnd; it drives both the colour
        /// and AnythingSelected.
        /// </summary>
        public bool radiusSelected = false;

        /// <summary>
        /// Determines whether any axes of this gizmo is selected.
        /// </summary>
        /// <returns>
        /// True if any axis has been selected, false if not.
        /// </returns>
        public override bool AnythingSelected()
        {
            
            if (radiusSelected)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a circle of the current Radius on a new default placement, trimmed to the angle
        /// span. The caller must dispose it, as OnMove does.
        /// </summary>
        public IwBSCircle CreateCircle()
        {
            IwAxis2Placement radiusPlacement = new IwAxis2Placement(false);

            IwBSCircle circle;
            IwBSCircle.CreateCanonical(radiusPlacement, Radius, out circle);

            IwExtent1d extent = new IwExtent1d(StartAngleDeg, EndAngleDeg);

            circle.AdjustSTEPInterval(extent);

            return circle;
        }

        /// <summary>
        /// Invalidates node-space data and everything else, notifies the owner if a callback is
        /// set, and then repaints all views so the change shows during the drag.
        /// </summary>
        public void Updated()
        {
            Invalidate(ValidationTypes.NodeSpaceData);
            Invalidate(ValidationTypes.All);
            if (this.UpdateRadiusGizmoEvent != null)
            {
                UpdateRadiusGizmoEvent(DisplayNode, this);
            }

            Global.RepaintAllViews();
        }

        /// <summary>
        /// On the managed path, disposes meshA and drops the callback so the owner is no longer
        /// notified.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (meshA != null)
                {
                    meshA.Dispose();
                }

                UpdateRadiusGizmoEvent = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Selection is cleared and the cache invalidated only if a drag had begun, so the colour
        /// returns to green on the next cache rebuild.
        /// </summary>
        public override void OnEnd()
        {
            base.OnEnd();
            if (m_hasBegun)
            {
                radiusSelected = false;

                Invalidate(ValidationTypes.GraphicsCache);
            }

            m_hasBegun = false;
        }

        /// <summary>
        /// Unlike a query-driven gizmo, this one takes its baseline from the current m_radius and
        /// placement without asking the owner.
        /// </summary>
        public override void OnBegin(int x, int y)
        {
            base.OnBegin(x, y);

            // save the coordinate system + radius
            m_originalPlacement = m_localPlacement;
            m_originalRadius = m_radius;


            radiusSelected = false;

            // A hit in sub-cache 0, 1, 2 or 3 selects the radius; any other index leaves it
            // unselected.
            SelectionHit hit = Global.GetClosestSelectionHit();
            if (hit.subCacheIndex == 0 || hit.subCacheIndex == 1)
            {
                radiusSelected = true;
            }
            if (hit.subCacheIndex == 2 || hit.subCacheIndex == 3)
            {
                radiusSelected = true;
            }

            Invalidate(ValidationTypes.GraphicsCache);
        }

        public bool RotationAxisIsSelected()
        {
            
            if (radiusSelected)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Builds the circle that is drawn: the current Radius plus one thousandth of a world-space
        /// pixel, on the XY plane, over the angle span. The circle made by CreateCanonical is
        /// disposed straight away and replaced.
        /// </summary>
        public IwBSCircle CreateRotationCircleA()
        {
            float onePixelSizeInWorldCoordinates = (float)(m_dScreenSize * OnePixelSize);
            float onePixelRadius = onePixelSizeInWorldCoordinates / 2f;

            // we just want to rotate about the x and the y
            IwAxis2Placement circlePlacement = new IwAxis2Placement(new IwVector3d(0.0, 0.0, 0.0),
                                                                    new IwVector3d(1.0, 0.0, 0.0),
                                                                    new IwVector3d(0.0, 1.0, 0.0));
            IwBSCircle radiusA;
            IwBSCircle.CreateCanonical(circlePlacement, onePixelSizeInWorldCoordinates / 1.3, out radiusA);
            radiusA.Dispose();

            // Example: with m_dScreenSize 100 and OnePixelSize 0.01, the world-space size is 1.0,
            // so the drawn radius is Radius + 0.001 on a degree-3 curve.
            radiusA = new IwBSCircle(new IwVector3d(0.0, 0.0, 0.0),
                                    IwVector3d.UnitX, IwVector3d.UnitY,
                                    new IwExtent1d(StartAngleDeg, EndAngleDeg),
                                    Radius + (onePixelSizeInWorldCoordinates / 1000.0), 3, null);

            return radiusA;
        }

        /// <summary>
        /// Called when the parent gizmo container moves.
        /// </summary>
        /// <param name="x">X coordinate of the mouse click.</param>
        /// <param name="y">Y coordinate of the mouse click.</param>
        public override void OnMove(int x, int y, double t)
        {

            base.OnMove(x, y, t);

            // Acceleration is reset on every move: Shift gives 0.5, Ctrl gives 2.0, and both give
            // 0.1 because that check runs last.
            GizmoContainer.Acceleration = 1.0;
            GizmoContainer.EditOffset = false;

            // mouse movement will make an axis move at a fine interval.
            if (NativeMethods.IsKeyDown(WindowsKey.ShiftKey))
            {
                GizmoContainer.Acceleration = 0.5;
            }

            // mouse movement will make an axis move at a coarse interval.
            if (NativeMethods.IsKeyDown(WindowsKey.ControlKey))
            {
                GizmoContainer.Acceleration = 2.0;
            }

            // mouse movement will make an axis move at a super fine interval.
            if (NativeMethods.IsKeyDown(WindowsKey.ShiftKey) && NativeMethods.IsKeyDown(WindowsKey.ControlKey))
            {
                GizmoContainer.Acceleration = 0.1;
            }


            Viewport activeViewport = Global.ActiveViewport;

            IwVector3d startPos;
            IwVector3d startDir;

            activeViewport.CreateWorldSpaceRay64(OriginalX, OriginalY, out startPos, out startDir);

            IwVector3d dragPos;
            IwVector3d dragDir;

            activeViewport.CreateWorldSpaceRay64(x, y, out dragPos, out dragDir);

            IwBSCircle radius = this.CreateCircle();

            IwAxis2Placement worldPlacement = this.GetWorldPlacement();
            double t0 = 0.0;
            double t1 = 0.0;
            bool parallel;

            // Both rays are cut with the plane through the gizmo's world origin, using its Z axis
            // as the normal. A miss or a parallel ray on either one ignores the move.
            if (IwGU.LinePlaneIntersect(startPos, startDir, worldPlacement.Origin, worldPlacement.ZAxis, out t0, out parallel) == false)
            {
                return;
            }

            if (parallel)
            {
                return;
            }

            if (IwGU.LinePlaneIntersect(dragPos, dragDir, worldPlacement.Origin, worldPlacement.ZAxis, out t1, out parallel) == false)
            {
                return;
            }

            if (parallel)
            {
                return;
            }

            IwVector3d v0 = startPos + (t0 * startDir);
            IwVector3d v1 = dragPos + (t1 * dragDir);

            double dist1;
            double dist2;

            dist1 = worldPlacement.Origin.DistanceBetween(v0);
            dist2 = worldPlacement.Origin.DistanceBetween(v1);



            // Example: an original radius of 5, a press at distance 3 and the mouse now at 6 give
            // 5 + 6 - 3 = 8. Dragging inward past the centre can go negative, and the check below
            // clamps that to 0.
            Radius = m_originalRadius + dist2 - dist1;

            if (Radius < 0.0)
            {
                Radius = 0.0;
            }

            radius.Dispose();
            Updated();

        }

        /// <summary>
        /// Measures pixel size at the local placement's origin and rebuilds only when it differs
        /// from the stored OnePixelSize by more than 10% of the stored value. For example, 0.010 to
        /// 0.0115 is 15% and rebuilds, while 0.010 to 0.0105 is 5% and keeps the cache. A stored
        /// size of zero with a non-zero new size gives an infinite ratio and also rebuilds.
        /// </summary>
        public override void ValidateScreenSize(Viewport viewport)
        {


            IwVector3d worldPosition = this.m_localPlacement.GetOrigin();

            double onePixelSize = viewport.GetOnePixelSizeInWorldSpace(worldPosition);

            double percentDifference = Math.Abs(onePixelSize - OnePixelSize) / OnePixelSize;
            if (percentDifference > .1)
            {
                Invalidate(ValidationTypes.GraphicsCache);
                OnePixelSize = onePixelSize;

            }
        }

        /// <summary>
        /// Does nothing when transform gizmos are hidden. Otherwise it maps the drawing mode to a
        /// display type for one render and restores the saved type in finally.
        /// </summary>
        public override void Render(Viewport viewport, DrawingMode drawingMode)
        {

            if (GizmoCommandMode.DisplayTransformGizmos == false)
            {
                return;
            }

            GizmoDisplayType save = m_eGizmoDisplay;
            if (drawingMode == DrawingMode.Wireframe)
            {
                m_eGizmoDisplay = GizmoDisplayType.Wireframe;
            }

            if (drawingMode == DrawingMode.Solid)
            {
                m_eGizmoDisplay = GizmoDisplayType.Polygons;
            }

            try
            {
                Render(viewport);
            }
            finally
            {
                m_eGizmoDisplay = save;
            }
        }
        /// <summary>
        /// Renders this <see cref="RadiusGizmo"/> using the specified <see cref="Viewport"/>.
        /// </summary>
        /// <param name="viewport"><see cref="Viewport"/> to use to perform the render operation.</param>
        public override void Render(Viewport viewport)
        {
            if (this.IsVisible == false)
            {
                return;
            }

            if (GizmoCommandMode.DisplayTransformGizmos == false)
            {
                return;
            }

            //if gizmo is down, are we the one being modified by the user
            if (GizmoContainer.DraggingGizmo && Global.OpenContext.GizmoObjContainer.ActiveGizmo != this)
            {
                return;
            }

            // Runs before the cache update so a zoom change takes effect in this same frame.
            ValidateScreenSize(viewport);

            if (m_originalPlacement.Equals(DisplayNode.NodePlacement) == false)
            {
                Invalidate(ValidationTypes.All);
            }

            IwMatrix worldMatrix = WorldTransformMatrix;

            try
            {
                Global.SetCurrentWorldTransform(worldMatrix);

                // The cache is updated before CreateGizmoMesh, so a cache rebuild here reads meshA
                // points left by the previous frame.
                UpdateGraphicCache();

                // meshA is rebuilt on every frame, whether or not anything changed.
                CreateGizmoMesh();

                if (radiusSelected)
                {
                    meshA.BaseColor = Colors.Yellow;
                }
                else
                {
                    meshA.BaseColor = Colors.Green;
                }

                viewport.DrawMesh(meshA, worldMatrix, false, false);
            }
            finally
            {
                Global.SetCurrentWorldTransform(worldMatrix);
            }
        }

        /// <summary>
        /// Turns the tessellated circle into separate segments, pushing each neighbouring pair of
        /// points with one thickness per point. Five tessellated points give 4 segments, or 8 mesh
        /// points, and fewer than two points give none. Thickness is 3 - 5 * OnePixelSize, so 0.02
        /// gives 2.9.
        /// </summary>
        private void CreateGizmoMesh()
        {

            float scaledGizmoThickness = Global.PlatformSettings.GizmoRadius;


            meshA.Points.ReSet();
            meshA.Scales.ReSet();

            IwBSCircle rotationCircle = CreateRotationCircleA();

            IwTArray<IwVector3d> tessellatedPts = new IwTArray<IwVector3d>(64);

            rotationCircle.Tessellate(rotationCircle.NaturalInterval, 0.0, 8.0, 1, null, tessellatedPts);
            rotationCircle.Dispose();

            float thickness = 3.0f - (float)(5.0 * OnePixelSize);
            for (int n = 1; n < tessellatedPts.GetSize(); n++)
            {
                meshA.Points.Add((IwVector3f)tessellatedPts[n - 1]);
                meshA.Scales.Add(thickness);
                meshA.Points.Add((IwVector3f)tessellatedPts[n]);
                meshA.Scales.Add(thickness);

            }


            meshA.DrawAsArrows(false);
        }

        public override void UpdateGraphicCache()
        {
            if (GraphicCache == null)
            {
                GraphicCache = new GraphicsCache();

                Invalidate(ValidationTypes.Everything);
            }

            // Rebuilds only when invalid, adding a hidden polyline of the circle tessellated at
            // 15.0 in the selection colour. Otherwise it only refreshes list 0's model-view
            // matrix.
            if (!IsValid(ValidationTypes.GraphicsCache))
            {
                GraphicCache.ClearPrimitives(true);


                AbsGraphicsCachePrimitiveList pLine = GraphicCache.GetPrimitiveList(0);
                pLine.SetModelViewMatrix(WorldTransformMatrix);

                GraphicCache.GetPrimitiveList(0).Hidden = true;

                IwColor mainColor = Colors.Green;
                if (radiusSelected)
                {
                    mainColor = Colors.Yellow;
                }

                Gfx.Red();
                Gfx.SetColor(mainColor.ToSystemDrawing());

                IwBSCircle circle = CreateRotationCircleA();
                IwTArray<IwVector3d> points = new IwTArray<IwVector3d>(64);

                circle.GetTessellatedPointsForDrawing(15.0, 0.0, points);
                pLine.AddPolyLine(points);
                circle.Dispose();
                // This needs more than four mesh points. For example, with 8 points it joins index
                // 4, the start of the next-to-last segment, to index 7, the end of the last
                // segment.
                if (meshA.Points.Size > 4)
                {
                    IwVector3f p1 = meshA.Points[meshA.Points.Size - 4];
                    IwVector3f p2 = meshA.Points.GetLast();
                    IwVector3d pp1 = new IwVector3d(p1.x, p1.y, p1.z);
                    IwVector3d pp2 = new IwVector3d(p2.x, p2.y, p2.z);
                    pLine.AddLine(pp1, pp2);
                }



                Validate(ValidationTypes.GraphicsCache);
            }
            else
            {
                AbsGraphicsCachePrimitiveList pLines = GraphicCache.GetPrimitiveList(0);
                pLines.SetModelViewMatrix(WorldTransformMatrix);
            }


        }
    }
}
