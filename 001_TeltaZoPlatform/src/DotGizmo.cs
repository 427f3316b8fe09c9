/*
 * Draws one dot-shaped gizmo at a placement and lets the user drag it across a fixed plane. The
 * plane passes through the placement's origin and is normal to its Z axis. OnBegin records the
 * mouse position and selects the dot. Each OnMove casts world rays from the last and current mouse
 * positions and intersects both with the plane. It applies the difference as a translation to the
 * local placement, then reports through UpdateDotGizmoEvent. Render fits the size to the view,
 * rebuilds the mesh when a Radius change has set needsUpdate, colours the dot by selection and
 * refreshes the pick cache. OnEnd clears the selection.
 */
using System;
using System.Linq;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary.GlobalFramework;
using SlimDX.Direct3D9;
using Color = SlimDX.Color4;
using Cursor = System.Windows.Input.Cursor;

namespace TeltaZo.Platform {
    // **************************************************************************
    public class DotGizmo : Gizmo {
        /// <summary>
        /// Signature of the listener told after each drag step or SetValue, given DisplayNode and
        /// this gizmo.
        /// </summary>
        public delegate void UpdateDotGizmoCallback(IwObjectInWorld node, DotGizmo gizmo);
        public UpdateDotGizmoCallback UpdateDotGizmoEvent;

        /// <summary>
        /// One display flag per pickable primitive; Render reads only index 0 into the primitive
        /// list's PickablePrimitives.
        /// </summary>
        public IwTArray<bool> DisplayFlags = new IwTArray<bool>(1, 1);

        private double radius = 0;
        private bool needsUpdate;

        private int lastMouseX;
        private int lastMouseY;

        /// <summary>
        /// Screen-space point mesh that draws the dot; built in CreateGizmoMesh and coloured in
        /// SetMeshColor.
        /// </summary>
        private AbsScreenSpacePointGCM dotGizmo;
        private bool dotSelected;

        /// <summary>
        /// Drag plane, fixed at construction. Every movement lies in this plane, so later drags
        /// stay in the same plane even though the placement has moved.
        /// </summary>
        IwVector3d planePoint;
        IwVector3d planeNormal;

        public bool NeedsUpdate {
            get { return needsUpdate; }
            set { needsUpdate = value; }
        }
        public double Radius {
            get {
                return radius;
            }
            set {
                // needsUpdate is set only when the value really changes, so Render rebuilds the
                // mesh only after a real resize.
                if (value != radius) {
                    needsUpdate = true;
                }
                radius = value;
            }
        }

        public bool displayScale = true;

        // **************************************************************************
        public DotGizmo ( 
			String gizmoName,	
                Node owner, 
				IwObjectInWorld nodeToEdit,
                IwAxis2Placement gizmoPlacement,
                UpdateDotGizmoCallback gizmoCallback = null )
            : base (gizmoName, owner, nodeToEdit) {                
            this.ObjectColor = System.Windows.Media.Colors.White;
            this.UpdateDotGizmoEvent = gizmoCallback;
            m_localPlacement = gizmoPlacement;
            this.planePoint = gizmoPlacement.Origin;
            this.planeNormal = gizmoPlacement.ZAxis;
            // The starting size is the world size of one pixel times the configured gizmo size in
            // pixels, the same rule ValidateGizmoDisplay applies on each render.
            this.Radius = OnePixelSize * Global.PlatformSettings.GizmoSize;
            this.dotGizmo = AbsScreenSpacePointGCM.CreateInFactory(System.Windows.Media.Colors.Yellow, GraphicsCacheObjType.Gizmo);
        } // DotGizmo ( gizmoName, Owner )

        public bool ForceOriginVisible;

        // **************************************************************************
        public override void ReleaseDeviceMemory () {
            // The mesh's device state is released before the base, which frees the gizmo's own
            // device resources.
            if (dotGizmo != null) dotGizmo.ReleaseStateBlocks();
            base.ReleaseDeviceMemory ();
        }

        // **************************************************************************
        protected override void Dispose ( bool disposing ) {
            if (disposing) {
                if (dotGizmo != null) dotGizmo.Dispose();
                // Dropping the callback means a disposed gizmo holds no reference to its listener.
                UpdateDotGizmoEvent = null;
            }
            base.Dispose ( disposing );
        } // Dispose ( disposing )

        // **************************************************************************
        public override void OnEnd () {
            base.OnEnd ();
            ClearSelections ();
            // The number window is closed only if an edit was begun, and m_hasBegun is then reset
            // for the next edit.
            if (m_hasBegun) {
                UICallback.CloseNumberWindow ();
            }
            m_hasBegun = false;
        }

        // **************************************************************************
        public override void SetValue ( double val ) {
            if (dotSelected) {
                // A near-zero value (below 0.01 in size) while the dot is selected returns early,
                // with no invalidation and no callback.
                if (Math.Abs (val) < 0.01) return;

                // The stored delta becomes a placement built with false, replacing the translation
                // left by the last drag step.
                IwAxis2Placement delta = new IwAxis2Placement ( false );
                m_deltaLocalPlacement = delta;
            }

            Invalidate ( ValidationTypes.EdgeValidation );

            if (UpdateDotGizmoEvent != null) UpdateDotGizmoEvent(DisplayNode, this);
        }

        // **************************************************************************
        public override void OnBegin ( int x, int y ) {
            base.OnBegin ( x, y );
            // The current placement becomes the base that OnMove transforms on the first drag
            // step.
            m_originalPlacement = m_localPlacement;
            lastMouseX = x;
            lastMouseY = y;

            SelectionHit hit = Global.GetClosestSelectionHit();

            // Any press on this gizmo selects the dot, because it has only one part.
            dotSelected = true;
        } // OnBegin ( x, y )

        // **************************************************************************
        public void ClearSelections () {
            dotSelected = false;
        }

        // **************************************************************************
        public override bool AnythingSelected () {
            if (dotSelected)return true;
            return false;   // No gizmo piece is currently selected.
        }

        // **************************************************************************
        public void SetComponentVisibility ( bool mouseIsDown ) {
            // With the mouse up the dot shows. With it down the dot is hidden unless
            // ForceOriginVisible is set or the dot is the part being dragged.
            dotGizmo.Visible = (!mouseIsDown || ForceOriginVisible);

            if (mouseIsDown) {
                if (dotSelected) {
                    dotGizmo.Visible = true;
                }
            }
        }

        // **************************************************************************
        public override void OnMove ( int x, int y, double t ) {
            base.OnMove ( x, y, t );

            // Dragging uses no acceleration and no offset editing, so movement follows the mouse
            // one to one.
            GizmoContainer.Acceleration = 1;
            GizmoContainer.EditOffset = false;

            var viewport = Global.ActiveViewport;

            // compute new intersection point
            IwVector3d p1a, vec1a;
            IwVector3d p1b, vec1b;
            viewport.CreateWorldSpaceRay64 ( lastMouseX, lastMouseY, out p1a, out vec1a );
            viewport.CreateWorldSpaceRay64 ( x, y, out p1b, out vec1b );

            double dist;
            bool pnOn;
            IwVector3d posFromPt1;
            IwVector3d pos;

            // The angle between the current mouse ray and the plane normal decides whether the ray
            // is usable. With q = 10 the step is skipped for angles from 80 to 100 degrees,
            // because a ray that close to parallel meets the plane far away or not at all. For
            // example, 30 degrees is applied and 95 degrees is skipped.
            double a_1 = vec1b.AngleBetweenInDegrees ( planeNormal );
            double q = 10;
            q = Math.Abs ( q );
            if (a_1 < (90 - q) || a_1 > (90 + q)) {
                IwGU.LinePlaneIntersect ( p1a, vec1a, planePoint, planeNormal, out dist, out pnOn );
                posFromPt1 = p1a + dist * vec1a;
                IwGU.LinePlaneIntersect (p1b, vec1b, planePoint, planeNormal, out dist, out pnOn);
                pos = p1b + dist * vec1b;

                // Both rays are intersected with the same plane, so the difference between the two
                // hits is a translation that lies within the plane.
                IwVector3d movement = pos - posFromPt1;
                // get delta from movement along edit vector

                IwAxis2Placement delta = new IwAxis2Placement ( movement );
                // The step is applied to the previous placement, and that result becomes the new
                // base. Each move therefore adds only the motion since the last accepted mouse
                // position.
                m_originalPlacement.TransformAxis2Placement ( delta, ref m_localPlacement );
                m_originalPlacement = m_localPlacement;
                m_deltaLocalPlacement = delta;

                if (UpdateDotGizmoEvent != null) UpdateDotGizmoEvent(DisplayNode, this);

                // The last mouse position advances only when a step was applied, so a skipped move
                // is measured again from the last good point.
                lastMouseX = x;
                lastMouseY = y;

                // Both the mesh and the edges are invalidated so the pick cache and the drawn dot
                // follow the new placement.
                Invalidate ( ValidationTypes.GizmoMeshValidation );
                Invalidate ( ValidationTypes.EdgeValidation );
            } // if
        }

        // **************************************************************************
        public override void ValidateScreenSize ( Viewport viewport ) {
            IwVector3d gizmoPos = m_localPlacement.GetOrigin();
            double oldSize = OnePixelSize;
            double newSize = viewport.GetOnePixelSizeInWorldSpace ( gizmoPos );
            // Relative change in world size per pixel. A change of more than 10% rebuilds the
            // gizmo; for example, from 0.02 to 0.025 gives 0.25 and triggers a rebuild.
            double delta = Math.Abs ( newSize - oldSize ) / oldSize;

            if (delta > 0.1) {
                Invalidate ( ValidationTypes.GizmoMeshValidation );
                OnePixelSize = newSize;
                double width, height;
                UICallback.GetWindowSize ( out width, out height );
                double average = (width + height) / 2;
                // Radius is 8% of the average window side in world units. An 800 by 600 window
                // with a pixel size of 0.025 gives 700 × 0.025 × 0.08 = 1.4.
                Radius = average * OnePixelSize * 0.08;
            }
        } // ValidateScreenSize ( viewport )    

        // **************************************************************************
        public override void Render(Viewport viewport, DrawingMode drawingMode ) {
            if (!GizmoCommandMode.DisplayTransformGizmos)
                return;

            // The drawing mode is mapped to a gizmo display type only for this draw. The finally
            // block restores the old type even if rendering throws.
            GizmoDisplayType prevTransformGizmoDisplayType = m_eGizmoDisplay;
            if (drawingMode == DrawingMode.Wireframe) {
                m_eGizmoDisplay = GizmoDisplayType.Wireframe;
            } // if
            if (drawingMode == DrawingMode.Shaded) {
                m_eGizmoDisplay = GizmoDisplayType.Polygons;
            } // if
            try {
                this.Render(viewport);
            } finally {
                // reset back to the state before this modification
                m_eGizmoDisplay = prevTransformGizmoDisplayType;
            }
        } 

        // **************************************************************************
        public override void Render(Viewport viewport) {
            if (!IsVisible) return;
            if (!GizmoCommandMode.DisplayTransformGizmos) return;

            // While a different gizmo is being dragged, this one is not drawn.
            if( GizmoContainer.DraggingGizmo && Global.OpenContext.GizmoObjContainer.ActiveGizmo != this) {
                return;
            }

            // Keyboard text is cleared whenever the dot is not selected.
            if(!dotSelected)
                KeyboardInput = "";

            // setup
            ValidateScreenSize ( viewport );
            IwMatrix transform = WorldTransformMatrix;
            try {
                IwVector3d pt;
                IwVector3d vec;
                viewport.CreateWorldSpaceRay64 ( lastMouseX, lastMouseY, out pt, out vec );
                ValidateGizmoDisplay ( pt, vec );
                // The mesh is rebuilt only when a Radius change has flagged it.
                if (needsUpdate) {
                    CreateGizmoMesh();                    
                    needsUpdate = false;
                }
                SetMeshColor();
                Global.SetCurrentWorldTransform ( transform );                

                // render
                UpdateGraphicCache ();
                var list = GraphicCache.GetPrimitiveList(0);
                // The pickable flags are rebuilt on every draw from DisplayFlags[0], so changes to
                // DisplayFlags take effect on the next render.
                if(list.PickablePrimitives == null)
                    list.PickablePrimitives = new IwTArray<bool>();
                list.PickablePrimitives.ReSet();

                for(int idx = 0; idx < 1; idx++)
                    list.PickablePrimitives.Add(DisplayFlags[idx]);

                list.SetModelViewMatrix(transform); 

                if (displayScale) {
                    viewport.DrawMesh(dotGizmo, transform, true, true);
                }

            } finally {
                // The finally block sets the world transform again even if drawing throws.
                Global.SetCurrentWorldTransform ( transform );
            } // try/finally for gizmos transform
        } // Render ( viewport )

        // **************************************************************************
        public void ValidateGizmoDisplay ( IwVector3d pt, IwVector3d vec ) {
            
            // Radius follows the current pixel size. Assigning it only when the value differs
            // avoids setting needsUpdate for no reason.
            double newSize = OnePixelSize * Global.PlatformSettings.GizmoSize;
            if (newSize != Radius) {
                Radius = newSize;
            }

            IwAxis2Placement worldPlacement = GetWorldPlacement ();
        } // ValidateGizmoDisplay ()

        // **************************************************************************
        public void CreateGizmoMesh () {
                
            Transparency = 50;                

            Invalidate ( ValidationTypes.GizmoMeshValidation );
            float gizmoRadius = Global.PlatformSettings.GizmoRadius; // not used

            double newSize = OnePixelSize * Global.PlatformSettings.GizmoSize;
            if (newSize != Radius) {
                Radius = newSize;
            }

            InitMeshes();

            if (displayScale) {
                // The dot is sized in pixel units, and both of its points sit at the local origin.
                dotGizmo.SizeInPixelUnits = 10;
                dotGizmo.Points.ReSet();
                var points = new IwTArray<IwVector3f>();
                dotGizmo.Points.Add(new IwVector3f(0, 0, 0));
                dotGizmo.Points.Add(new IwVector3f(0, 0, 0));
                dotGizmo.UpdateVertexPositions();   


                dotGizmo.GenerateMesh();
            }
        } 

        // **************************************************************************
        public void InitMeshes () {
            // Clears the dot's points so CreateGizmoMesh starts from an empty list.
            dotGizmo.Points.ReSet();           
        }

        // **************************************************************************
        public void SetMeshColor() {

            // Yellow marks the selected dot and dark blue an idle one.
            if (dotSelected) {
                dotGizmo.BaseColor = System.Windows.Media.Colors.Yellow;
            } else {
                dotGizmo.BaseColor = System.Windows.Media.Colors.DarkBlue;
            }
        } 
        

        public override void UpdateGraphicCache() {
	        if(GraphicCache == null)
	        {
		        GraphicCache = new GraphicsCache();
		        // A new cache invalidates every validation except the local placement, so the mesh
		        // branch below runs at once.
		        Invalidate(ValidationTypes.AllValidation - ValidationTypes.LocalPlacementValidation);
	        }

            // The pick geometry is rebuilt only when the mesh is invalid and Radius is nonzero.
            // Otherwise only the model-view matrix is refreshed.
            if(!IsValid(ValidationTypes.GizmoMeshValidation) && Radius != 0.0f) {
		        // need to update the gfx cache..this means that something has been
		        // changed..
		        IwVector3d origin = new IwVector3d ( 0.0, 0.0, 0.0d );
                IwVector3d xvec = new IwVector3d(1.0f, 0.0f, 0.0f);
                IwVector3d yvec = new IwVector3d(0.0f, 1.0f, 0.0f);
                IwVector3d zvec = new IwVector3d(0.0f, 0.0f, 1.0f);

                GraphicCache.ClearPrimitives ( true );
                var list = GraphicCache.GetPrimitiveList ( (int)DisplayType.Surfaces );
                list.SetModelViewMatrix(WorldTransformMatrix);

                // The mesh is marked valid before the points are added, so the next render takes
                // the else branch unless something invalidates it again.
                Validate(ValidationTypes.GizmoMeshValidation);

                var selectionPoints = new IwTArray<IwVector3d>();
                // The pick polyline uses six points at 0.3 × Radius around the origin.
                LoadSphereSelectionPoints(origin, (Radius * 0.3), selectionPoints);
                list.AddPolyLine(selectionPoints);
	        }
            else { // otherwise we need to make sure that the world transmatrix is updated
                var list = GraphicCache.GetPrimitiveList ( (int)DisplayType.Surfaces );
	            list.SetModelViewMatrix(WorldTransformMatrix);
	        }
        }

        public void LoadSphereSelectionPoints(IwVector3d origin, double size, IwTArray<IwVector3d> points )
        {
            // Clears the list first and then adds six points, one at plus and one at minus size
            // along each axis. For example, size 2 gives (2,0,0), (-2,0,0), (0,2,0), and so on.
            points.ReSet();
            points.Add(origin + IwVector3d.UnitX * size);
            points.Add(origin + -IwVector3d.UnitX * size);
            points.Add(origin + IwVector3d.UnitY * size);
            points.Add(origin + -IwVector3d.UnitY * size);
            points.Add(origin + IwVector3d.UnitZ * size);
            points.Add(origin + -IwVector3d.UnitZ * size);
	    }
    }
}
