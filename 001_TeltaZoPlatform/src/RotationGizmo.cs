/*
 * Draws and drives an interactive rotation handle made of two arcs, A and B, of a circle whose
 * radius is Radius plus a small screen-scaled margin. The arcs are held twice: as polylines in the
 * graphics cache, rebuilt by UpdateGraphicCache when invalidated, and as two arrow meshes, rebuilt
 * by CreateGizmoMesh after Radius changes. OnBegin records the start placement and marks the
 * handle selected from the closest selection hit. OnMove invalidates the caches and shows a
 * numeric window fed by the callback, and OnEnd clears the selection and closes that window.
 * Selection switches both drawings to yellow, and they are green otherwise.
 */
using System;
using System.Windows.Media;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.SubdivisionLibrary.GlobalFramework;

namespace TeltaZo.Platform
{
    public class RotationGizmo : Gizmo
    {
        /// <summary>
        /// Called on each move while the gizmo is visible; its return value is the number shown in
        /// the window at the cursor.
        /// </summary>
        public delegate double UpdateRotationGizmoCallback(IwObjectInWorld node, RotationGizmo gizmo);

        public UpdateRotationGizmoCallback UpdateRotationGizmoEvent;

        public AbsScreenSpaceEdgeGCM meshA;
        public AbsScreenSpaceEdgeGCM meshB;

        private IwAxis2Placement m_offset = new IwAxis2Placement(false);
        private IwVector3d m_scale = new IwVector3d(1.0, 1.0, 1.0);

        private IwAxis2Placement m_originalOffset;

        /// <summary>
        /// Only the Radius setter sets this, and only when the value changes; Render clears it
        /// after CreateGizmoMesh, so the meshes stay empty until Radius first moves away from its
        /// initial 0.
        /// </summary>
        public bool needsUpdate = false;

        /// <summary>
        /// True when the drag began on sub-cache index 0 or 1; Render and UpdateGraphicCache both
        /// read it to pick the highlight colour.
        /// </summary>
        public bool zRotateSelected = false;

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

        private double radius;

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

        public RotationGizmo(string gizmoName, Node owner, IwObjectInWorld nodeToEdit, UpdateRotationGizmoCallback gizmoCallback)
            : base(gizmoName, owner, nodeToEdit)
        {
            UpdateRotationGizmoEvent = gizmoCallback;

            // Shifts the initial local placement 10 along z.
            m_localPlacement.Translate(new IwVector3d(0, 0, 10));

            // Both meshes start yellow, but Render sets their colour again on every frame from
            // zRotateSelected.
            meshA = AbsScreenSpaceEdgeGCM.CreateInFactory(Colors.Yellow, GraphicsCacheObjType.Gizmo, true);
            meshB = AbsScreenSpaceEdgeGCM.CreateInFactory(Colors.Yellow, GraphicsCacheObjType.Gizmo, true);
        }

        public override void ReleaseDeviceMemory()
        {
            if (this.meshA != null)
            {
                // Releases only the meshes' state blocks; the meshes themselves are kept until
                // Dispose.
                this.meshA.ReleaseStateBlocks();
            }
            if (this.meshB != null)
            {
                this.meshB.ReleaseStateBlocks();
            }
            base.ReleaseDeviceMemory();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.meshA != null)
                {
                    this.meshA.Dispose();
                }
                if (this.meshB != null)
                {
                    this.meshB.Dispose();
                }
                // With the callback cleared, a later OnMove skips the number window.
                UpdateRotationGizmoEvent = null;
            }
            base.Dispose(disposing);
        }

        public override void OnEnd()
        {
            base.OnEnd();
            // Cleanup runs only when m_hasBegun is set, and the flag is cleared either way, so a
            // repeated OnEnd does nothing.
            if (m_hasBegun)
            {
                zRotateSelected = false;

                Invalidate(ValidationTypes.GraphicCache);

                UICallback.CloseNumberWindow();
            }
            m_hasBegun = false;
        }

        public override void OnBegin(int x, int y)
        {
            base.OnBegin(x, y);

            // Render compares this copy with the node's placement and invalidates the motion,
            // definition and cache flags while the two differ.
            m_originalPlacement = m_localPlacement;

            zRotateSelected = false;


            SelectionHit sel = Global.GetClosestSelectionHit();
            // Any other sub-cache index leaves the handle unselected, so it is drawn green.
            if (sel.subCacheIndex == 0 || sel.subCacheIndex == 1)
            {
                zRotateSelected = true;
            }

            Invalidate(ValidationTypes.GraphicCache);
        }

        public bool RotationAxisIsSelected()
        {
            return zRotateSelected;
        }

        public IwBSCircle CreateRotationCircle()
        {
            // Worked example: m_dScreenSize 100 and OnePixelSize 0.01 give screenSize 1,
            // arrowThickness 0.5 and displayRadius 1.25, so the placement sits at z -0.5 and the
            // circle radius is Radius + 0.001.
            float screenSize = (float)(m_dScreenSize * OnePixelSize);
            float arrowThickness = screenSize / 2.0f;
            float displayRadius = screenSize + (0.5f * arrowThickness);
            IwAxis2Placement circlePlacement = new IwAxis2Placement(new IwVector3d(0, 0, displayRadius * -0.4), new IwVector3d(1, 0, 0), new IwVector3d(0, 1, 0));

            IwBSCircle xCirc;
            IwBSCircle.CreateCanonical(circlePlacement, Radius + (screenSize / 1000.0), out xCirc);

            return xCirc;
        }

        public IwBSCircle CreateRotationCircleA()
        {
            float screenSize = (float)(m_dScreenSize * OnePixelSize);
            float arrowThickness = screenSize / 2.0f;
            float displayRadius = screenSize + (0.5f * arrowThickness);
            new IwAxis2Placement(new IwVector3d(0, 0, displayRadius * -0.4), new IwVector3d(1, 0, 0), new IwVector3d(0, 1, 0));


            // Arc A is built about the origin with axes -UnitY and UnitX over interval 80 to 145;
            // arc B differs only in its axes and interval, and both use the same radius margin.
            IwBSCircle circ = new IwBSCircle(new IwVector3d(0, 0, 0), -IwVector3d.UnitY, IwVector3d.UnitX, new IwExtent1d(80, 145), Radius + (screenSize / 1000.0), 3, null);
            return circ;
        }

        public IwBSCircle CreateRotationCircleB()
        {
            float screenSize = (float)(m_dScreenSize * OnePixelSize);
            float arrowThickness = screenSize / 2.0f;
            float displayRadius = screenSize + (0.5f * arrowThickness);
            new IwAxis2Placement(new IwVector3d(0, 0, displayRadius * -0.4), new IwVector3d(1, 0, 0), new IwVector3d(0, 1, 0));

            IwBSCircle circ = new IwBSCircle(new IwVector3d(0, 0, 0), IwVector3d.UnitX, IwVector3d.UnitY, new IwExtent1d(170, 235), Radius + (screenSize / 1000.0), 3, null);
            return circ;
        }

        public override void OnMove(int x, int y, double t)
        {
            base.OnMove(x, y, t);

            GizmoContainer.Acceleration = 1;
            GizmoContainer.EditOffset = false;
            if (GizmoContainer.EditOffset == true)
            {
                m_offset = m_originalOffset.AdjustKinematic(m_originalPlacement, m_localPlacement);
            }
            // These two invalidations make the next Render refresh the motion and rebuild the
            // cached arcs.
            Invalidate(ValidationTypes.Motion);
            Invalidate(ValidationTypes.GraphicCache);



            // The window is filled only when a callback exists and the gizmo is visible, and it
            // opens at the cursor position.
            if ((UpdateRotationGizmoEvent != null) && IsVisible)
            {
                UICallback.LoadDoubleWindow(
                UpdateRotationGizmoEvent(DisplayNode, this),
                x,
                y,
                UICallbackClass.UnitType.DecimalValue,
                true);
            }
        }


        public override void ValidateScreenSize(Viewport viewport)
        {
            IwVector3d loc = m_localPlacement.GetOrigin();

            double dPixelSize = viewport.GetOnePixelSizeInWorldSpace(loc);
            // The stored pixel size is replaced only on a relative change above 10%: from 0.01, a
            // new size of 0.0115 gives 0.15 and triggers a rebuild, while 0.0105 gives 0.05 and is
            // ignored. When OnePixelSize is 0, any non-zero new size gives infinity and is taken.
            double increment = Math.Abs(dPixelSize - OnePixelSize) / OnePixelSize;
            if (increment > .1)
            {
                Invalidate(ValidationTypes.GraphicCache);
                OnePixelSize = dPixelSize;
            }
        }

        public override void Render(Viewport viewport, DrawingMode drawingMode)
        {
            if (!GizmoCommandMode.DisplayTransformGizmos) return;

            // The drawing mode overrides the display type only for this one draw; the finally
            // block restores it even if rendering throws.
            GizmoDisplayType oldDisplayType = m_eGizmoDisplay;
            if (drawingMode == DrawingMode.Wireframe) m_eGizmoDisplay = GizmoDisplayType.Wireframe;
            if (drawingMode == DrawingMode.HiddenLine) m_eGizmoDisplay = GizmoDisplayType.Polygons;

            try
            {
                Render(viewport);
            }
            finally
            {
                m_eGizmoDisplay = oldDisplayType;
            }

        }

        public override void Render(Viewport viewport)
        {
            if (!this.IsVisible) return;
            if (!GizmoCommandMode.DisplayTransformGizmos) return;
            // While another gizmo is being dragged, this one is not drawn.
            if (GizmoContainer.DraggingGizmo &&
                            Global.OpenContext.GizmoObjContainer.ActiveGizmo != this) return;

            ValidateScreenSize(viewport);

            if (!m_originalPlacement.Equals(DisplayNode.NodePlacement))
            {
                Invalidate(ValidationTypes.Motion | ValidationTypes.GeometricDefinition |
                           ValidationTypes.GraphicCache | ValidationTypes.Node |
                           ValidationTypes.GraphicCacheObject | ValidationTypes.GraphicCachePrimList);
            }

            IwMatrix worldTransform = WorldTransformMatrix;
            try
            {
                Global.SetCurrentWorldTransform(worldTransform);


                // The cache is updated before it is drawn, and the meshes are rebuilt afterwards
                // only when Radius has changed.
                UpdateGraphicCache();
                GraphicCache.Draw(viewport, this);

                if (needsUpdate)
                {
                    CreateGizmoMesh();
                    needsUpdate = false;
                }
                if (zRotateSelected)
                {
                    meshA.BaseColor = Colors.Yellow;
                    meshB.BaseColor = Colors.Yellow;
                }
                else
                {
                    meshA.BaseColor = Colors.LimeGreen;
                    meshB.BaseColor = Colors.LimeGreen;
                }

                viewport.DrawMesh(meshA, worldTransform, false, false);
                viewport.DrawMesh(meshB, worldTransform, false, false);
            }
            finally
            { Global.SetCurrentWorldTransform(worldTransform); };
        }

        /// <summary>
        /// Each tessellated segment adds both of its endpoints with the same scale, so Points and
        /// Scales grow in step and Scales[i] belongs to Points[i]. Each end then gets a duplicate
        /// point at scale + 2 and a point one segment further out at scale 0, which shape the
        /// arrowheads for DrawAsArrows. Example: 5 tessellated points give 8 segment points, and 12
        /// once both ends are added.
        /// </summary>
        public void CreateGizmoMesh()
        {
            meshA.Points.ReSet();
            meshA.Scales.ReSet();

            meshB.Points.ReSet();
            meshB.Scales.ReSet();



            IwBSCircle circA = CreateRotationCircleA();
            // Example: OnePixelSize 0.01 gives 3 - 0.05 = 2.95, so the arrow ends use 4.95 and
            // then 0.
            float scale = 3.0f - (float)(5.0f * OnePixelSize);

            IwTArray<IwVector3d> parms = new IwTArray<IwVector3d>(64);

            circA.Tessellate(circA.NaturalInterval, 0, 8, 1, null, parms);


            for (int i = 1; i < parms.GetSize(); i++)
            {
                meshA.Points.Add(parms[i - 1]);
                meshA.Scales.Add(scale);


                meshA.Points.Add(parms[i]);
                meshA.Scales.Add(scale);
            }
            // This needs at least one segment so that lastIndex and lastIndex - 1 exist; the new
            // tip extends the last segment by its own length.
            int lastIndex = meshA.Points.GetSize() - 1;
            meshA.Points.Add(meshA.Points[lastIndex]);
            meshA.Scales.Add(scale + 2.0f);
            meshA.Points.Add(meshA.Points[lastIndex] + (meshA.Points[lastIndex] - meshA.Points[lastIndex - 1]));
            meshA.Scales.Add(0.0f);
            meshA.Points.InsertAt(0, meshA.Points[0]);
            meshA.Scales.InsertAt(0, scale + 2.0f);
            // After the first insert, index 2 holds the original second point, so this tip extends
            // the first segment backwards by its own length.
            meshA.Points.InsertAt(0, meshA.Points[0] + (meshA.Points[0] - meshA.Points[2]));
            meshA.Scales.InsertAt(0, 0.0f);
            meshA.DrawAsArrows(true);


            circA.Dispose();
            circA = CreateRotationCircleB();

            // The same buffer is emptied and reused for arc B.
            parms.ReSet();
            circA.Tessellate(circA.NaturalInterval, 0, 8, 1, null, parms);

            for (int i = 1; i < parms.GetSize(); i++)
            {
                meshB.Points.Add(parms[i - 1]);
                meshB.Scales.Add(scale);


                meshB.Points.Add(parms[i]);
                meshB.Scales.Add(scale);
            }
            lastIndex = meshB.Points.GetSize() - 1;
            meshB.Points.Add(meshB.Points[lastIndex]);
            meshB.Scales.Add(scale + 2.0f);
            meshB.Points.Add(meshB.Points[lastIndex] + (meshB.Points[lastIndex] - meshB.Points[lastIndex - 1]));
            meshB.Scales.Add(0.0f);
            meshB.Points.InsertAt(0, meshB.Points[0]);
            meshB.Scales.InsertAt(0, scale + 2.0f);
            meshB.Points.InsertAt(0, meshB.Points[0] + (meshB.Points[0] - meshB.Points[2]));
            meshB.Scales.InsertAt(0, 0.0f);
            meshB.DrawAsArrows(true);

            // Disposes the circle for arc B; the circle for arc A was disposed before reuse.
            circA.Dispose();
        }

        public override void UpdateGraphicCache()
        {
            // Creating the cache also invalidates its layers, so the rebuild branch below runs for
            // it.
            if (GraphicCache == null)
            {
                GraphicCache = new GraphicsCache();
                Invalidate(ValidationTypes.GraphicCache | ValidationTypes.Node |
                    ValidationTypes.GraphicCacheObject | ValidationTypes.GraphicCachePrimList);
            }

            /* recompute the objects within the graphics cache */
            if (!IsValid(ValidationTypes.GraphicCache))
            {
                GraphicCache.ClearPrimitives(true);    /* delete all primitives, and reset the sub caches*/

                // Both arcs go into primitive list 0 under the current world transform, and that
                // list is marked hidden.
                AbsGraphicsCachePrimitiveList plist = GraphicCache.GetPrimitiveList(0);
                plist.SetModelViewMatrix(WorldTransformMatrix);
                GraphicCache.GetPrimitiveList(0).Hidden = true;

                System.Drawing.Color m_color = System.Drawing.Color.Green;


                //Set color to yellow if selected

                m_color = System.Drawing.Color.Green;
                if (zRotateSelected)
                {
                    m_color = System.Drawing.Color.Yellow;
                }



                Gfx.SetColor(m_color);
                IwBSCircle circ = CreateRotationCircleA();
                IwTArray<IwVector3d> tessellatedPolyline = new IwTArray<IwVector3d>(64);
                circ.GetTessellatedPointsForDrawing(15, 0, tessellatedPolyline);
                plist.AddPolyLine(tessellatedPolyline);
                circ.Dispose();
                circ = CreateRotationCircleB();
                // Arc B's points are written into the same array that was used for arc A.
                circ.GetTessellatedPointsForDrawing(15, 0, tessellatedPolyline);
                plist.AddPolyLine(tessellatedPolyline);
                circ.Dispose();
                Validate(ValidationTypes.GraphicCache);
            }
            else /* apply the new placement matrix */
            {
                // When the cache is valid, only the transform is refreshed, so moving the gizmo
                // causes no re-tessellation.
                AbsGraphicsCachePrimitiveList plist =
                    GraphicCache.GetPrimitiveList(0);
                plist.SetModelViewMatrix(WorldTransformMatrix);
            }
        }
    }
}
