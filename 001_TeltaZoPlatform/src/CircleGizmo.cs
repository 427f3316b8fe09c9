/*
 * Lets a user drag on screen to change a circle's radius and draws that circle as a blue
 * screen-space edge mesh. OnBegin pulls the current radius, angle span and placement through
 * QueryObjectEvent and records the radius and placement as the drag's baseline. OnMove projects
 * the press point and the current mouse point onto the gizmo's XY plane and shifts the radius by
 * the change in their distance from the origin. Each radius change sets needsUpdate and reports
 * through UpdatedEvent. The next Render then rebuilds circleMesh from NodePlacement before drawing
 * it, while the graphics cache holds only a hidden, empty primitive list.
 */
using System;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using System.Windows.Media;
using System.Windows.Forms;
using System.ComponentModel;
using TeltaZo.Power.WindowsInterface;
using System.Xml.Serialization;

namespace TeltaZo.Platform
{
    public class CircleGizmo : NodeSpaceGizmo
    {
        #region Delegate type definitions
        /// <summary>
        /// Supplies the gizmo's current radius, angle span in degrees and placement; QueryAndUpdate
        /// passes in a fresh placement by ref for the callback to fill or replace.
        /// </summary>
        public delegate void QueryDataCallback(Gizmo gizmo, out double radius, out double startAngleDeg, out double endAngleDeg, ref IwAxis2Placement placement);
        /// <summary>
        /// Receives the display node and this gizmo after every radius change, so the owner can
        /// apply the new Radius.
        /// </summary>
        public delegate void UpdatedCallback(IwObjectInWorld displayNode, CircleGizmo gizmo);
        #endregion

        // members
        private double m_radius;
        /// <summary>
        /// Radius captured in OnBegin. OnMove adds the drag's distance delta to this value, not to
        /// the current radius, so the result depends only on where the drag started and where the
        /// mouse is now.
        /// </summary>
        private double m_originalRadius;

        /// <summary>
        /// Defaults give a full 0 to 360 degree span until QueryAndUpdate or the properties set
        /// other values.
        /// </summary>
        private double endAngleDeg = 360.0;
        private double startAngleDeg = 0.0;

        /// <summary>
        /// Set by the Radius setter and read by Render, which rebuilds circleMesh once and then
        /// clears it.
        /// </summary>
        public bool needsUpdate = false;

        public UpdatedCallback UpdatedEvent;
        public AbsScreenSpaceEdgeGCM circleMesh;
        public QueryDataCallback QueryObjectEvent;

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

        [Category("Editing Data"),
        Description("Radius to Edit")]
        public double Radius
        {
            get { return m_radius; }
            set
            {
                // Only a real change marks the mesh stale and fires Updated, so assigning an equal
                // value causes no callback.
                if (m_radius != value)
                {
                    m_radius = value;
                    needsUpdate = true;

                    Updated();
                }
            }
        }

        /// <summary>
        /// A null radius falls back to 10.0. The final Invalidate makes the first Render build
        /// everything from scratch.
        /// </summary>
        public CircleGizmo(string gizmoName, Node owner, GraphicObject displayNode, QueryDataCallback queryCallback, UpdatedCallback updateCallback, double? radius)
            : base(gizmoName, owner, displayNode)
        {
            UpdatedEvent = updateCallback;
            QueryObjectEvent = queryCallback;


            m_dScreenThickness = 2.0;

            if (radius != null)
            {
                m_radius = radius.Value;
            }
            else
            {
                m_radius = 10.0;
            }

            // Created once and reused; CreateGizmoMesh resets its points and scales before each
            // rebuild.
            circleMesh = AbsScreenSpaceEdgeGCM.CreateInFactory(Colors.Blue,
                GraphicsCacheObjType.Gizmo, true);

            Invalidate(ValidationTypes.All);
        }

        /// <summary>
        /// Frees the mesh's device state blocks before the base class frees its own.
        /// </summary>
        public override void ReleaseDeviceMemory()
        {
            if (circleMesh != null)
            {
                circleMesh.ReleaseStateBlocks();
            }

            base.ReleaseDeviceMemory();
        }

        /// <summary>
        /// The mesh is disposed only on the managed path (disposing true); the base class is called
        /// in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (circleMesh != null)
                {
                    circleMesh.Dispose();
                }

            }

            base.Dispose(disposing);
        }



        /// <summary>
        /// Creating the cache for the first time invalidates everything, so the branch below runs
        /// at once. A rebuild needs an invalid cache and a non-zero Radius; it clears the
        /// primitives and leaves list 0 hidden and empty. Otherwise only list 0's model-view matrix
        /// is refreshed, so a moved node still draws in place.
        /// </summary>
        public override void UpdateGraphicCache()
        {

            if (GraphicCache == null)
            {
                GraphicCache = new GraphicsCache();

                Invalidate(ValidationTypes.Everything);
            }

            if (!IsValid(ValidationTypes.GraphicsCache) && Radius != 0)
            {
                IwVector3d pt = new IwVector3d(0, 0, 0);
                IwVector3d vec1 = new IwVector3d(1, 0, 0);
                IwVector3d vec2 = new IwVector3d(0, 1, 0);
                IwVector3d vec3 = new IwVector3d(0, 0, 1);

                GraphicCache.ClearPrimitives(true);

                AbsGraphicsCachePrimitiveList pLine = GraphicCache.GetPrimitiveList(0);
                pLine.SetModelViewMatrix(WorldTransformMatrix);

                if (pLine != null)
                {
                    pLine.Hidden = true;
                }


                Validate(ValidationTypes.GraphicsCache);
            }
            else
            {
                AbsGraphicsCachePrimitiveList pLines = GraphicCache.GetPrimitiveList(0);
                pLines.SetModelViewMatrix(WorldTransformMatrix);
            }
        }

        /// <summary>
        /// Maps Wireframe and Solid to a display type for this one render; any other mode keeps the
        /// current type. The finally block restores the saved type even if rendering throws.
        /// </summary>
        public override void Render(Viewport viewport, DrawingMode drawingMode)
        {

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
        /// Renders this <see cref="CircleGizmo"/> using the specified <see cref="Viewport"/>.
        /// </summary>
        /// <param name="viewport"><see cref="Viewport"/> to use to perform the render operation.</param>
        public override void Render(Viewport viewport)
        {
            if (this.IsVisible == false)
            {
                return;
            }

            if (GizmoCommandMode.DisplayEditingGizmos == false)
            {
                return;
            }

            //if gizmo is down, are we the one being modified by the user
            if (GizmoContainer.DraggingGizmo && Global.OpenContext.GizmoObjContainer.ActiveGizmo != this)
            {
                return;
            }

            // The node no longer matches the placement recorded at OnBegin, so all cached state is
            // rebuilt.
            if (m_originalPlacement.Equals(DisplayNode.NodePlacement) == false)
            {
                Invalidate(ValidationTypes.All);
            }

            IwMatrix worldMatrix = WorldTransformMatrix;

            try
            {
                Global.SetCurrentWorldTransform(worldMatrix);

                UpdateGraphicCache();

                GraphicCache.Draw(viewport, this);
                // The mesh rebuild is deferred to render time and happens once per radius change.
                // The following Invalidate makes the cache catch up on the next pass.
                if (needsUpdate)
                {
                    CreateGizmoMesh(this.NodePlacement);
                    needsUpdate = false;

                    Invalidate(ValidationTypes.Everything);
                }



                viewport.DrawMesh(circleMesh, worldMatrix, false, false);


            }
            finally
            {
                Global.SetCurrentWorldTransform(worldMatrix);
            }

            base.Render(viewport);
        }

        public void UpdateGizmo()
        {
        }


        /// <summary>
        /// Clears circleMesh's points and scales, builds a circle of the current Radius on the
        /// given placement, and lets GetCircleMesh fill the mesh from it with the value 8.0 before
        /// GenerateMesh. The temporary circle is disposed afterwards.
        /// </summary>
        public void CreateGizmoMesh(IwAxis2Placement nodePlacement)
        {


            float viewsize = (float)m_dScreenSize;
            float onePixelSize = (float)OnePixelSize;
            float scaledGizmoThickness = Global.PlatformSettings.GizmoRadius;


            circleMesh.Points.ReSet();
            circleMesh.Scales.ReSet();

            IwBSCircle roundCircle;
            IwBSCircle.CreateCanonical(nodePlacement, Radius, out roundCircle);
            
            GetCircleMesh(circleMesh, roundCircle, 8.0);

            circleMesh.GenerateMesh(null);

            roundCircle.Dispose();
        }


        /// <summary>
        /// Invalidation happens only if a drag had begun, but m_hasBegun is cleared either way.
        /// </summary>
        public override void OnEnd()
        {
            base.OnEnd();

            if (m_hasBegun)
            {
                Invalidate(ValidationTypes.All);
            }

            m_hasBegun = false;
        }

        /// <summary>
        /// If the callback reports any difference in placement, angles or radius, everything is
        /// invalidated before the new values are stored. Radius goes through its setter, so a
        /// changed radius also sets needsUpdate and fires UpdatedEvent; a change of angles or
        /// placement alone does not. With no callback, nothing changes.
        /// </summary>
        public override void QueryAndUpdate()
        {

            double query_radius;
            double query_startAngleDeg;
            double query_endAngleDeg;

            IwAxis2Placement query_placement = new IwAxis2Placement(false);

            //if gizmo has a owner, try querying for update
            if (QueryObjectEvent != null)
            {
                QueryObjectEvent(this, out query_radius, out query_startAngleDeg, out query_endAngleDeg, ref query_placement);

                if (m_localPlacement.Equals(query_placement) == false ||
                      startAngleDeg != query_startAngleDeg ||
                      endAngleDeg != query_endAngleDeg ||
                      Radius != query_radius)
                {
                    Invalidate(ValidationTypes.Everything);

                    Radius = query_radius;
                    startAngleDeg = query_startAngleDeg;
                    endAngleDeg = query_endAngleDeg;
                    m_localPlacement = query_placement;

                }

            }
        }

        public override void OnBegin(int x, int y)
        {
            base.OnBegin(x, y);

            // Querying first makes the saved baseline reflect the owner's current values, not
            // stale ones.
            QueryAndUpdate();

            //save the coordinate system + radius
            m_originalPlacement = m_localPlacement;
            m_originalRadius = m_radius;

            SelectionHit hit = Global.GetClosestSelectionHit();

            Invalidate(ValidationTypes.All);
        }

        /// <summary>
        /// Called when the parent gizmo container moves.
        /// </summary>
        /// <param name="x">X coordinate of the mouse click.</param>
        /// <param name="y">Y coordinate of the mouse click.</param>
        public override void OnMove(int x, int y, double t)
        {

            base.OnMove(x, y, t);


            // Acceleration is reset on every move, then set from the modifier keys: Shift gives
            // 0.5, Ctrl gives 2.0, and both give 0.1 because that check runs last.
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

            // One ray goes through the press point and one through the current mouse point.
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
            // as the normal. If either ray misses the plane or runs parallel to it, the move is
            // ignored and Radius is left unchanged.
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

            // Example: an original radius of 10, a press at distance 4 and the mouse now at 7 give
            // 10 + 7 - 4 = 13. With an original radius of 2 and the mouse at 1, the result is -1,
            // which the next check clamps to 0.
            Radius = m_originalRadius + dist2 - dist1;

            if (Radius < 0.0)
            {
                Radius = 0.0;
            }

            radius.Dispose();
            Updated();
        }


        /// <summary>
        /// Invalidates the node-space data and everything else, then hands DisplayNode and this
        /// gizmo to the owner's callback, if one is set.
        /// </summary>
        public void Updated()
        {
            Invalidate(ValidationTypes.NodeSpaceData);
            Invalidate(ValidationTypes.All);

            if (this.UpdatedEvent != null)
            {
                UpdatedEvent(this.DisplayNode, this);
            }

        }

        /// <summary>
        /// Builds a circle of the current Radius on a new default placement, trimmed to the
        /// StartAngleDeg..EndAngleDeg interval. The caller owns the result and must dispose it, as
        /// OnMove does.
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
    }
}
