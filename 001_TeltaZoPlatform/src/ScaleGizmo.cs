/*
 * Draws and drives a drag handle that changes a radius value: two arc handles with arrowheads,
 * centred on the gizmo origin in its local XY plane. OnBegin uses the closest selection hit to
 * decide whether a handle was grabbed. OnMove turns each mouse step into a radius change by
 * intersecting view rays with the gizmo plane, and OnEnd clears the selection. Render refreshes
 * the graphics cache (arc polylines plus a base-to-tip line per arrow), draws it, rebuilds the two
 * edge meshes when needsUpdate is set, and then draws the meshes. Radius, needsUpdate and
 * zScaleSelected are the shared state linking input handling to drawing.
 */
using System;
using TeltaZo.IwGeometry;
using SlimDX;
using System.Windows;
using System.Windows.Media;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;
using G = TeltaZo.Platform.Global;
using GlobalFramework = TeltaZo.SubdivisionLibrary.GlobalFramework;
using ScreenApprox = TeltaZo.SubdivisionLibrary.ScreenApprox;


namespace TeltaZo.Platform
{
    public class ScaleGizmo : Gizmo
    {
        /// <summary>
        /// Called from OnMove with the display node and this gizmo; the double it returns is shown
        /// in a floating number window at the cursor.
        /// </summary>
        public delegate double UpdateScaleGizmoCallback(IwObjectInWorld node, ScaleGizmo gizmo);
        /// <summary>
        /// Set by the constructor and cleared in Dispose; while it is null OnMove shows no number
        /// window.
        /// </summary>
        public UpdateScaleGizmoCallback UpdateScaleGizmoEvent = null;

        private IwAxis2Placement m_offset = new IwAxis2Placement(false);
        public IwAxis2Placement NodesObjectOffset
        {
            get { return m_offset; }
            set { m_offset = value; }
        }

        private IwVector3d m_scale = new IwVector3d(1.0, 1.0, 1.0);
        public IwVector3d Scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }

        // mouse move variables
        private int m_lastScreenX;
        /// <summary>
        /// Previous mouse position, seeded in OnBegin and overwritten on every OnMove after its ray
        /// is cast, so each move measures only the step since the last event.
        /// </summary>
        private int m_lastScreenY;

        public AbsScreenSpaceEdgeGCM meshA; // 3D graphic mesh
        public AbsScreenSpaceEdgeGCM meshB; // another 3D graphic mesh
        /// <summary>
        /// Handle radius in world units around the gizmo origin; it starts at 5 and changes only
        /// through the Radius setter.
        /// </summary>
        private double m_currentRadius = 5.0;
        /// <summary>
        /// Change made by the latest OnMove step, as old minus new: a move from 5 to 7 gives -2.
        /// </summary>
        public double RadiusDiff
        {
            get { return m_lastRadius - m_currentRadius; }
        }
        private IwAxis2Placement m_originalOffset; // original offset placement
        public double Radius
        {
            get
            { return m_currentRadius; }
            // Only a real change raises needsUpdate, so assigning an equal value does not rebuild
            // the meshes; the flag is cleared only by Render.
            set
            {
                if (value != m_currentRadius) // if step is different, update gizmo
                    needsUpdate = true;
                m_currentRadius = value;
            }
        }
        /// <summary>
        /// Radius before the latest OnMove step; both radii start at 5, so RadiusDiff is 0 until
        /// the first drag.
        /// </summary>
        private double m_lastRadius = 5.0;
        /// <summary>
        /// Starts true so the first Render builds the meshes; Render clears it after each rebuild.
        /// </summary>
        public bool needsUpdate = true; // check if gizmo needs update
        /// <summary>
        /// Set in OnBegin when one of the handle elements is hit and cleared in OnEnd; it drives
        /// the handle colours and AnythingSelected.
        /// </summary>
        public bool zScaleSelected; // if scale on z axis is selected

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="gizmoName"></param>
        /// <param name="owner"></param>
        /// <param name="nodeToEdit"></param>
        /// <param name="gizmoCallback"></param>
        public ScaleGizmo(string gizmoName, Node owner, IwObjectInWorld nodeToEdit, UpdateScaleGizmoCallback gizmoCallback)
            : base(gizmoName, owner, nodeToEdit)
        {
            UpdateScaleGizmoEvent = gizmoCallback;
            // Shifts the gizmo 10 units along its local z axis, so the placement captured in
            // OnBegin already includes this shift.
            m_localPlacement.Translate(new IwVector3d(0.0, 0.0, 10.0)); // translate gizmo by 10.0

            // init graphic cache
            // 3D meshes for drawing gimzo handles
            meshA = AbsScreenSpaceEdgeGCM.CreateInFactory(System.Windows.Media.Colors.Yellow, GraphicsCacheObjType.Gizmo, true);
            // Both meshes start empty; CreateGizmoMesh fills their points from Render, and their
            // colour is reset every frame.
            meshB = AbsScreenSpaceEdgeGCM.CreateInFactory(System.Windows.Media.Colors.Yellow, GraphicsCacheObjType.Gizmo, true);
        }
        /// <summary>
        /// ReleaseDeviceMemory
        /// </summary>
        public override void ReleaseDeviceMemory()
        {
            // Only the meshes' state blocks are released here; the mesh objects and their point
            // lists remain until Dispose.
            if (meshA != null)
            {
                meshA.ReleaseStateBlocks();
            }
            if (meshB != null)
            {
                meshB.ReleaseStateBlocks();
            }
            base.ReleaseDeviceMemory();
        }
        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Managed cleanup runs only when disposing: both meshes are disposed and the callback
            // is dropped. The base class runs in both cases.
            if (disposing)
            {
                if (meshA != null)
                    meshA.Dispose();
                if (meshB != null)
                    meshB.Dispose();
                UpdateScaleGizmoEvent = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// OnEnd
        /// </summary>
        public override void OnEnd()
        {
            base.OnEnd();
            // Cleanup runs only while m_hasBegun is set, and the flag is cleared afterwards in
            // every case. Invalidating the cache makes the next Render redraw the arc lines in
            // blue, and the number window opened by OnMove is closed.
            if (m_hasBegun)
            {
                zScaleSelected = false;
                Invalidate(ValidationTypes.GraphicCache);
                GlobalFramework.UICallback.CloseNumberWindow();
            }
            m_hasBegun = false;
        }
        /// <summary>
        /// OnBegin
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public override void OnBegin(int x, int y)
        {
            base.OnBegin(x, y);

            // used by mouse move method
            m_lastScreenX = x;
            m_lastScreenY = y;

            // Snapshot of the placement at drag start; Render compares it with the display node's
            // placement to decide whether everything must be revalidated.
            m_originalPlacement = m_localPlacement;

            // select the z-axis for scaling
            zScaleSelected = false;
            // Only the four handle element indices count as a grab, and any other hit leaves
            // zScaleSelected false. OnMove in this class does not check this flag.
            SelectionHit hit = G.GetClosestSelectionHit();
            if (hit.subCacheIndex == (int)GizmoDragElements.RotationZ_A ||
                hit.subCacheIndex == (int)GizmoDragElements.RotationZ_A_Super ||
                hit.subCacheIndex == (int)GizmoDragElements.RotationZ_B ||
                hit.subCacheIndex == (int)GizmoDragElements.RotationZ_B_Super) zScaleSelected = true; // select the z-axis for scaling

            // Rebuilds the cache so the arc lines switch to yellow when a handle was grabbed.
            Invalidate(ValidationTypes.GraphicCache);
        }

        /// <summary>
        /// RotationAxisIsSelected
        /// </summary>
        /// <returns></returns>
        public bool RotationAxisIsSelected()
        {
            if (zScaleSelected) return true;
            return false;
        }
        /// <summary>
        /// CreateRotationCircle
        /// </summary>
        /// <returns></returns>
        public IwBSCircle CreateRotationCircle() // create rotation circle
        {
            // Full circle centred at the local origin in the XY plane. Its radius is Radius plus a
            // thousandth of the screen size in world units: with a screen size of 100 and a pixel
            // size of 0.01, OneArc is 1, and a Radius of 5 gives 5.001.
            float OneArc = (float)(m_dScreenSize * OnePixelSize);
            float halfArc = OneArc / 2.0f;
            IwAxis2Placement circlePlace = new IwAxis2Placement(new IwVector3d(0, 0, 0), new IwVector3d(1, 0, 0), new IwVector3d(0, 1, 0)); // circle placement

            // create circle in canonical orientation
            IwBSCircle circle; // circle
            IwBSCircle.CreateCanonical(circlePlace, Radius + (OneArc / 1000.0), out circle); // circle

            return circle; // return circle
        }
        /// <summary>
        /// AnythingSelected
        /// </summary>
        /// <returns></returns>
        public override bool AnythingSelected()
        {
            // True only between a handle grab in OnBegin and the next OnEnd.
            if (zScaleSelected) return true;
            return false;
        }
        /// <summary>
        /// CreateRotationCircleA
        /// </summary>
        /// <returns></returns>
        public IwBSCircle CreateRotationCircleA() // create rotation circle A
        {
            // arc length
            float OneArc = (float)(m_dScreenSize * OnePixelSize);
            // Uses the same radius rule as CreateRotationCircle, but the arc is built directly
            // around the origin in the XY plane and trimmed to the parameter range 80 to 145.
            float halfArc = OneArc / 2.0f;

            // create circle placement
            IwAxis2Placement circlePlace = new IwAxis2Placement(new IwVector3d(0.0, 0.0, 0.0),
                new IwVector3d(1.0, 0.0, 0.0),
                new IwVector3d(0.0, 1.0, 0.0));

            // create a trimmed circle
            IwBSCircle circle = new IwBSCircle(new IwVector3d(0.0, 0.0, 0.0),
                    IwVector3d.UnitX, IwVector3d.UnitY,
                    new IwExtent1d(80.0, 145.0), Radius + (OneArc / 1000.0), 3, null); // circle trims

            return circle; // return circle
        }
        /// <summary>
        /// CreateRotationCircleB
        /// </summary>
        /// <returns></returns>
        public IwBSCircle CreateRotationCircleB() // create rotation circle B
        {
            // arc length
            float OneArc = (float)(m_dScreenSize * OnePixelSize);
            // Uses the range 260 to 325, which is arc A's range offset by 180; CreateGizmoMesh and
            // UpdateGraphicCache both draw the two arcs together.
            float halfArc = OneArc / 2.0f;

            // create circle placement
            IwAxis2Placement circlePlace = new IwAxis2Placement(new IwVector3d(0.0, 0.0, 0.0),
                new IwVector3d(1.0, 0.0, 0.0),
                new IwVector3d(0.0, 1.0, 0.0));

            // create a trimmed circle
            IwBSCircle circle = new IwBSCircle(new IwVector3d(0.0, 0.0, 0.0),
                    IwVector3d.UnitX, IwVector3d.UnitY,
                    new IwExtent1d(260.0, 325.0), Radius + (OneArc / 1000.0), 3, null); // circle trims

            return circle; // return circle
        }
        /// <summary>
        /// OnMove
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="t"></param>
        public override void OnMove(int x, int y, double t) // move based on input x, y coordinates
        {
            base.OnMove(x, y, t);

            // Both container settings are reset at the start of every move.
            GizmoContainer.Acceleration = 1.0; // acceleration
            GizmoContainer.EditOffset = false; // transform offset

            if (GizmoContainer.EditOffset == true)
            {
                m_offset = m_originalOffset.AdjustKinematic(m_originalPlacement, m_localPlacement);
            }

            // One ray goes through the new mouse position and one through the previous position;
            // the stored position is then advanced so the next move starts from here.
            Global.ActiveViewport.CreateWorldSpaceRay64(x, y, out IwVector3d startPoint, out IwVector3d direction);
            Global.ActiveViewport.CreateWorldSpaceRay64(m_lastScreenX, m_lastScreenY, out IwVector3d currentPoint, out IwVector3d currentDirection);
            m_lastScreenX = x;
            m_lastScreenY = y;

            IwAxis2Placement placement = LocalPlacement; // local placement
            IwVector3d origin = placement.GetOrigin(); // existing origin
            IwVector3d normal = LocalPlacement.GetZAxis(); // setup z-axis

            double rayT; // set rayT
            bool doesIntersect; // check if intersect
            // Both rays are intersected with the plane through the gizmo origin whose normal is
            // the local z axis, the plane the arcs lie in.
            if (!IwGU.LinePlaneIntersect(startPoint, direction, origin, normal, out rayT, out doesIntersect))
            {
                IwAssert.Fails();
            }

            IwVector3d intersection1 = startPoint + (direction * rayT);

            if (!IwGU.LinePlaneIntersect(currentPoint, currentDirection, origin, normal, out rayT, out doesIntersect))
            {
                IwAssert.Fails();
            }

            IwVector3d intersection2 = currentPoint + (currentDirection * rayT);

            // Only radial distance from the origin matters, so motion around the circle leaves the
            // radius unchanged.
            double initialDistance = origin.DistanceBetween(intersection1);
            double finalDistance = origin.DistanceBetween(intersection2);

            // finalDistance belongs to the previous position and initialDistance to the new one,
            // so subtracting offsetDistance grows Radius as the cursor moves outward. For example,
            // a previous hit 4 units out and a new hit 6 units out give an offsetDistance of -2,
            // and a Radius of 5 becomes 7.
            double offsetDistance = finalDistance - initialDistance;

            // Saved before the setter runs, so RadiusDiff reports only this step.
            m_lastRadius = m_currentRadius;
            Radius -= offsetDistance; // set radius

            // Invalidated so the new radius is picked up on the next Render.
            Invalidate(ValidationTypes.FamilyHierarchy);
            Invalidate(ValidationTypes.GraphicCache);

            // The callback result is shown at the cursor in inches; nothing is shown while the
            // gizmo is hidden or no callback is set.
            if (UpdateScaleGizmoEvent != null && IsVisible)
                GlobalFramework.UICallback.LoadDoubleWindow(UpdateScaleGizmoEvent(DisplayNode, this), x, y, UICallbackClass.UnitType.UT_INCH, false); // load floating window
        }
        /// <summary>
        /// ValidateScreenSize
        /// </summary>
        /// <param name="viewport"></param>
        public override void ValidateScreenSize(Viewport viewport) // validate screen size
        {
            IwVector3d origin = m_localPlacement.GetOrigin();
            double onePixelSize = viewport.GetOnePixelSizeInWorldSpace(origin);
            // Relative change of one pixel's world size at the origin; only a change above 10%
            // rebuilds the cache and stores the new size. Going from 0.01 to 0.0115 (15%) triggers
            // it, while 0.01 to 0.0105 does not. A stored size of 0 gives an infinite ratio for
            // any non-zero new size, and 0 against 0 gives NaN, which fails the test.
            double ratio = System.Math.Abs(onePixelSize - OnePixelSize) / OnePixelSize;

            if (ratio > 0.1)
            {
                Invalidate(ValidationTypes.GraphicCache);
                OnePixelSize = onePixelSize;
            }
        }
        /// <summary>
        /// Render
        /// </summary>
        /// <param name="viewport"></param>
        /// <param name="drawingMode"></param>
        public override void Render(Viewport viewport, DrawingMode drawingMode) // render viewport
        {
            if (GizmoCommandMode.DisplayTransformGizmos == false) return;

            // The display type is overridden only for the wireframe and polygon modes. It is
            // restored in finally even if drawing throws, so the override lasts for this one draw.
            GizmoDisplayType originalTransformType = m_eGizmoDisplay;

            if (drawingMode == DrawingMode.Wireframe) m_eGizmoDisplay = GizmoDisplayType.Wireframe;
            if (drawingMode == DrawingMode.Polygons) m_eGizmoDisplay = GizmoDisplayType.Polygons;
            try
            {
                Render(viewport);
            }
            finally
            {
                m_eGizmoDisplay = originalTransformType;
            }
        }
        /// <summary>
        /// Render
        /// </summary>
        /// <param name="viewport"></param>
        public override void Render(Viewport viewport) // render
        {
            if (IsVisible == false) return;
            if (GizmoCommandMode.DisplayTransformGizmos == false) return;

            // While any gizmo is being dragged, only the active one draws.
            if (GizmoContainer.DraggingGizmo == true && Global.OpenContext.GizmoObjContainer.ActiveGizmo != this)
                return;

            // check default screen size
            ValidateScreenSize(viewport);

            // When the node placement differs from the placement saved in OnBegin, every cached
            // part is marked invalid.
            if (m_originalPlacement.Equals(DisplayNode.NodePlacement) == false)
                Invalidate(ValidationTypes.ALL);

            IwMatrix dirtyMat = WorldTransformMatrix;

            try
            {
                // set world view
                G.SetCurrentWorldTransform(dirtyMat);
                // The cache is refreshed and drawn before the meshes are rebuilt, so the arrow
                // lines it copies from meshA and meshB come from the previous build. On the first
                // frame the meshes are still empty and those lines are skipped.
                UpdateGraphicCache(); // update graphic cache

                // draw gizmo 
                GraphicCache.Draw(viewport, this);

                // check if gizmo needs update
                if (needsUpdate)
                {
                    // Rebuilt after the cache draw on the first render and whenever the radius has
                    // changed. The flag is cleared so later frames reuse the mesh.
                    CreateGizmoMesh();
                    needsUpdate = false;
                }

                // highlight the handles when the z-axis is selected for scaling
                if (zScaleSelected)
                {
                    // Colours are set every frame rather than at rebuild time, so selection
                    // changes show without rebuilding the meshes.
                    meshA.BaseColor = Colors.Yellow;
                    meshB.BaseColor = Colors.Yellow;
                }
                else
                {
                    meshA.BaseColor = Colors.Indigo;
                    meshB.BaseColor = Colors.Indigo;
                }

                // draw 3D meshes
                viewport.DrawMesh(meshA, dirtyMat, false, false);
                viewport.DrawMesh(meshB, dirtyMat, false, false);
            }
            finally
            {
                // Sets the same matrix again on the way out, so it stays current even when drawing
                // throws.
                G.SetCurrentWorldTransform(dirtyMat);
            }
        }
        /// <summary>
        /// CreateGizmoMesh
        /// </summary>
        private void CreateGizmoMesh() // create gizmo mesh
        {
            // clear points and scales mesh graphics
            meshA.Points.ReSet();
            // Both meshes are emptied because each rebuild re-adds every point. Points and Scales
            // must stay the same length, since each point carries its own thickness.
            meshA.Scales.ReSet();

            // clear points and scales mesh graphics
            meshB.Points.ReSet();
            meshB.Scales.ReSet();

            // create A circle for mesh graphic
            IwBSCircle circle = CreateRotationCircleA();

            // add points to mesh graphic
            IwTArray<IwVector3d> tesslPtsA = new IwTArray<IwVector3d>(64); 
            // Tessellates arc A; the thickness computed next is 3 minus five pixel widths, so a
            // pixel size of 0.02 gives 2.9.
            circle.Tessellate(circle.NaturalInterval, 0.0, 8.0, 1, null, tesslPtsA);

            // handle thickness
            float thicknessA = 3.0f - (float)(5.0 * OnePixelSize);

            // set mesh coordinates and scaling
            for (int i = 1; i < tesslPtsA.GetSize(); ++i)
            {
                // Each segment is added as its own start and end pair, so n tessellated points
                // give 2(n-1) entries.
                meshA.Points.Add(tesslPtsA[i - 1]);
                meshA.Scales.Add(thicknessA);

                meshA.Points.Add(tesslPtsA[i]);
                meshA.Scales.Add(thicknessA);
            }

            // Chooses the arrow base near the arc's middle. With 9 points, halfPoint is 4 and the
            // middle point itself is used; with 10 points, halfPoint is 5 and the expression
            // reduces to tesslPtsA[4].
            int halfPoint = tesslPtsA.GetSize() / 2;
            IwVector3d ptAa = IwVector3d.Zero;
            if (tesslPtsA.GetSize() % 2 == 0)
                ptAa = tesslPtsA[halfPoint] - (tesslPtsA[halfPoint] - tesslPtsA[halfPoint - 1]);
            else
                ptAa = tesslPtsA[halfPoint];

            // Four more points form the arrow, pointing radially outward from the centre. The
            // shaft runs from the base to 1.2 times its distance, and the head runs from 1.2 to
            // 1.3 while its thickness tapers from thicknessA + 2 to 0. With a base 5 units out,
            // the shaft ends at 6 and the tip sits at 6.5.
            meshA.Points.Add(ptAa);
            meshA.Scales.Add(thicknessA);

            meshA.Points.Add(ptAa + (ptAa - IwVector3d.Zero) * 2.0 / 10.0);
            meshA.Scales.Add(thicknessA);

            meshA.Points.Add(ptAa + (ptAa - IwVector3d.Zero) * 2.0 / 10.0);
            meshA.Scales.Add(thicknessA + 2.0f);

            meshA.Points.Add(ptAa + (ptAa - IwVector3d.Zero) * 3.0 / 10.0);
            meshA.Scales.Add(0.0f);

            meshA.DrawAsArrows(false);

            // create B circle for mesh graphic
            circle.Dispose();
            // Circle A is disposed before the array is reset and reused for arc B.
            circle = CreateRotationCircleB();
            tesslPtsA.ReSet();
            circle.Tessellate(circle.NaturalInterval, 0.0, 8.0, 1, null, tesslPtsA);

            // set mesh coordinates and scaling
            for (int i = 1; i < tesslPtsA.GetSize(); ++i)
            {
                meshB.Points.Add(tesslPtsA[i - 1]);
                meshB.Scales.Add(thicknessA);

                meshB.Points.Add(tesslPtsA[i]);
                meshB.Scales.Add(thicknessA);
            }

            // For an even count, arc B's base steps one segment beyond the middle point: with 10
            // points it is tesslPtsA[5] plus (tesslPtsA[5] - tesslPtsA[4]).
            halfPoint = tesslPtsA.GetSize() / 2;
            ptAa = IwVector3d.Zero;
            if (tesslPtsA.GetSize() % 2 == 0)
                ptAa = tesslPtsA[halfPoint] + (tesslPtsA[halfPoint] - tesslPtsA[halfPoint - 1]);
            else
                ptAa = tesslPtsA[halfPoint];

            // Follows the same four-point shaft and head pattern as meshA, so UpdateGraphicCache
            // finds the arrow base four entries from the end.
            meshB.Points.Add(ptAa);
            meshB.Scales.Add(thicknessA);

            meshB.Points.Add(ptAa + (ptAa - IwVector3d.Zero) * 2.0 / 10.0);
            meshB.Scales.Add(thicknessA);

            meshB.Points.Add(ptAa + (ptAa - IwVector3d.Zero) * 2.0 / 10.0);
            meshB.Scales.Add(thicknessA + 2.0f);

            meshB.Points.Add(ptAa + (ptAa - IwVector3d.Zero) * 3.0 / 10.0);
            meshB.Scales.Add(0.0f);
            meshB.DrawAsArrows(false);

            circle.Dispose(); // dispose of circle
        }

        /// <summary>
        /// UpdateGraphicCache
        /// </summary>
        public override void UpdateGraphicCache()
        {
            // re-draw gizmo when data is dirty

            if (GraphicCache == null) // graphic cache - validate all if null
            {
                // A new cache has no content, so everything is marked invalid to force the rebuild
                // below.
                GraphicCache = new GraphicsCache(); // graphic cache
                Invalidate(ValidationTypes.ALL); // invalidate all
            }

            if (IsValid(ValidationTypes.GraphicCache) == false)
            {
                GraphicCache.ClearPrimitives(true);

                // All primitives go into list 0, whose matrix is the gizmo's world transform.
                AbsGraphicsCachePrimitiveList primitiveList = GraphicCache.GetPrimitiveList(0);

                primitiveList.SetModelViewMatrix(WorldTransformMatrix);
                GraphicCache.GetPrimitiveList(0).Hidden = true;

                // Arc lines are blue, or yellow while a handle is selected.
                IwColor colorLine = System.Windows.Media.Colors.Blue;
                if (zScaleSelected)
                    colorLine = System.Windows.Media.Colors.Yellow;
                
                Gfx.Red();
                Gfx.SetColor(colorLine.ToSystemDrawing());


                IwBSCircle circle = CreateRotationCircleA(); // create circle
                IwTArray<IwVector3d> tesslPts = new IwTArray<IwVector3d>(64); // tessellate points
                // Both arcs reuse tesslPts for their polylines and are tessellated with different
                // settings from the meshes.
                circle.GetTessellatedPointsForDrawing(15.0, 0.0, tesslPts);
                primitiveList.AddPolyLine(tesslPts);

                circle.Dispose();
                circle = CreateRotationCircleB(); // create circle b
                circle.GetTessellatedPointsForDrawing(15.0, 0.0, tesslPts);
                primitiveList.AddPolyLine(tesslPts);

                circle.Dispose(); // dispose of graphics

                {
                    // when active, 'block' the scales
                    if (meshA.Points.Size > 4)
                    {
                        var lineptA = meshA.Points[meshA.Points.Size - 4];
                        var lineptB = meshA.Points.GetLast();

                        IwVector3d lineptAA = new IwVector3d(lineptA.x, lineptA.y, lineptA.z);
                        IwVector3d lineptBB = new IwVector3d(lineptB.x, lineptB.y, lineptB.z);

                        primitiveList.AddLine(lineptAA, lineptBB);
                    }
                }

                {
                    // when active, 'block' the scales
                    if (meshB.Points.Size > 4)
                    {
                        var lineptA = meshB.Points[meshB.Points.Size - 4];
                        var lineptB = meshB.Points.GetLast();

                        IwVector3d lineptAA = new IwVector3d(lineptA.x, lineptA.y, lineptA.z);
                        IwVector3d lineptBB = new IwVector3d(lineptB.x, lineptB.y, lineptB.z);

                        primitiveList.AddLine(lineptAA, lineptBB);
                    }
                }

                // Marks the cache valid, so later frames only refresh its matrix.
                Validate(ValidationTypes.GraphicCache);
            }
            else
            {
                // With a valid cache only the matrix is updated, so the existing lines follow the
                // gizmo without a rebuild.
                AbsGraphicsCachePrimitiveList primitiveList = GraphicCache.GetPrimitiveList(0);
                primitiveList.SetModelViewMatrix(WorldTransformMatrix);
            }
        }
    }
}
