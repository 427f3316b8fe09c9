/*
 * Edits a number by vertical mouse drag and shows either a wheel of two circles or a ball at the
 * gizmo. OnBegin saves EditValue as a baseline and arms editing when the closest selection hit has
 * sub-cache index 0 or 1. OnMove turns the vertical pixel motion into units through
 * PixelsPerOneUnit and adds it to valueDelta. It sets EditValue to baseline plus delta, notifies
 * UpdateEditValueEvent and shows the integer in the number window. Render draws the wheel or ball,
 * plus arrows while editing. UpdateGraphicCache builds matching pick polylines, and OnEnd makes
 * the current value the next baseline.
 */
using System;
using System.Text;
using System.Windows.Controls;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary.GlobalFramework;
using SlimDX.Direct3D9;
using TeltaZo.SubdivisionLibrary;
using Color = SlimDX.Color4;
using Cursor = System.Windows.Input.Cursor;


namespace TeltaZo.Platform {
    public class MouseWheelGizmo : Gizmo {
        // **************************************************************************

        private double editValue = 1;
        /// <summary>
        /// When true, every value assigned to EditValue is cut down to an integer.
        /// </summary>
        public bool isIntegerValue = true;
        /// <summary>
        /// Integer mode truncates toward zero, so 2.7 becomes 2 and -2.7 becomes -2.
        /// </summary>
        public double EditValue { get { return editValue; } set { if(isIntegerValue) editValue = (int)value; else editValue = value; } }

        /// <summary>
        /// Drag total since the baseline, kept unrounded. Truncating EditValue therefore never
        /// loses part of a slow drag.
        /// </summary>
        private double valueDelta;
        private double originalEditValue;

        /// <summary>
        /// Set by OnBegin when the wheel is hit. It gates value changes in OnMove and arrow drawing
        /// in Render.
        /// </summary>
        bool displayUpDownArrows = false;

        public bool wheelSelected = false;
        private double radius = 0;
        private bool needsUpdate;

        private int lastMouseX;
        private int lastMouseY;
        /// <summary>
        /// Chooses the look: false shows the wheel circles and true shows the ball. It is set once
        /// from the constructor argument.
        /// </summary>
        public bool ToggleBall = false;

        private AbsScreenSpaceEdgeGCM wheel;
        private AbsScreenSpaceEdgeGCM upArrow;
        private AbsScreenSpaceEdgeGCM downArrow;
        private AbsScreenSpacePointGCM ball;

        /// <summary>
        /// Vertical pixels of drag that change the value by one unit.
        /// </summary>
        public int PixelsPerOneUnit;


        /// <summary>
        /// Height of the first wheel circle along local Z, in multiples of the gizmo size in
        /// pixels.
        /// </summary>
        public double OffsetAlongZAxisRelativeToGizmoSize{get; set;}

        public bool NeedsUpdate {
            get { return needsUpdate; }
            set { needsUpdate = value; }
        }
        public double Radius {
            get {
                return radius;
            }
            set {
                // needsUpdate is set only on a real change, so Render rebuilds the mesh only then.
                if (value != radius) {
                    needsUpdate = true;
                }
                radius = value;
            }
        }

        // **************************************************************************
        public MouseWheelGizmo (
			String gizmoName,
            Node owner,
			IwObjectInWorld nodeToEdit,
            int pixelsPerOneUnit, 
            UpdatedCallback gizmoCallback = null, bool toggleBall = false )
            : base (gizmoName, owner, nodeToEdit) {
            // All numeric editing gizmo must have an updated callback                

            this.UpdateEditValueEvent = gizmoCallback;            
            m_localPlacement.Translate(new IwVector3d(0, 0, 0));
            this.OffsetAlongZAxisRelativeToGizmoSize = 0;
            this.LocalPlacement = new IwAxis2Placement();
            // Radius uses the same one-third-of-gizmo-size rule as ValidateScreenSize, so the
            // first resize doesn't change the scale.
            this.Radius = OnePixelSize * Global.PlatformSettings.GizmoSize / 3;
            this.ToggleBall = toggleBall;
            this.PixelsPerOneUnit = pixelsPerOneUnit;
			// Separate meshes are made for the wheel, the two arrows and the ball. The ToggleBall
			// and mouse state choose which ones are drawn.
			this.wheel = AbsScreenSpaceEdgeGCM.CreateInFactory(System.Windows.Media.Colors.Yellow, GraphicsCacheObjType.Gizmo, true);
			this.upArrow = AbsScreenSpaceEdgeGCM.CreateInFactory(System.Windows.Media.Colors.Yellow, GraphicsCacheObjType.Gizmo, true);
			this.downArrow = AbsScreenSpaceEdgeGCM.CreateInFactory(System.Windows.Media.Colors.Yellow, GraphicsCacheObjType.Gizmo, true);
            this.ball = AbsScreenSpacePointGCM.CreateInFactory(System.Windows.Media.Colors.Yellow, GraphicsCacheObjType.Gizmo);
        } // MouseWheelGizmo ( owner, queryCallback, gizmoCallback )


        Cursor myCursor = null;

        public override System.Windows.Input.Cursor GetGizmoCursor() {
            // The cursor is converted from a file path once and cached. If the conversion does not
            // give a Cursor, the as cast leaves null and the next call tries again.
            if (myCursor == null) {

                System.Windows.Input.CursorConverter converter = new System.Windows.Input.CursorConverter();
                myCursor =  converter.ConvertFromString("C:\\Windows\\Cursors\\aero_ns_l.cur") as Cursor;
            }
            return myCursor;
        }

        // **************************************************************************
        public override void ReleaseDeviceMemory () {
            // Each mesh's device state is released before the base releases its own.
            if(wheel != null) wheel.ReleaseStateBlocks();
            if(upArrow != null) upArrow.ReleaseStateBlocks();
            if(downArrow != null) downArrow.ReleaseStateBlocks();
            if(ball != null) ball.ReleaseStateBlocks();
            base.ReleaseDeviceMemory ();
        }
         // ReleaseDeviceMemory 

        // **************************************************************************
        /// Clean up any resources
        protected override void Dispose ( bool disposing ) {
            // reset the input state
            if (disposing) {
                if(wheel != null)wheel.Dispose();
                if(upArrow != null)upArrow.Dispose();
                if(downArrow != null)downArrow.Dispose();
                if(ball != null)ball.Dispose();
                // Both callbacks are dropped so a disposed gizmo keeps no listener alive.
                this.UpdateEditValueEvent = null;
                this.QueryObjectEvent = null;
            }
            base.Dispose ( disposing );
        } // Dispose ( disposing )

        // **************************************************************************
        public delegate void QueryDataCallback ( Gizmo gizmo, out double editValue, ref IwAxis2Placement basePositionInNodeSpace );
        public QueryDataCallback QueryObjectEvent;

        // **************************************************************************
        public delegate void UpdatedCallback ( IwObjectInWorld graphicObject, MouseWheelGizmo wheelGizmo );
        public UpdatedCallback UpdateEditValueEvent;

        // **************************************************************************
        /// <summary>
        /// Free up the selection information for this gizmo.  Reset any
        /// temporary data and inform the underlying command of the end
        /// of a possibly modification operation.
        /// </summary>
        public override void OnEnd () {
            displayUpDownArrows = false;
            wheelSelected = false;
            UICallback.ResetOverrideCursor();
            // The finished value becomes the baseline and the delta resets, so the next drag
            // continues from where this one ended.
            originalEditValue = EditValue;
            valueDelta = 0;
            // The number window stays open while the active viewport shows curvature.
            if (!Global.ActiveViewport.CurvatureDisplay) {
                UICallback.CloseNumberWindow();
            }
            m_hasBegun = false;
            base.OnEnd ();
        } // OnEnd ()

        // **************************************************************************
        /// Set the current editing value for the gizmo
        public override void SetValue ( double val ) {
            // An outside value resets both the baseline and the delta, so a drag already under way
            // continues from the new value.
            this.originalEditValue = val;
            this.valueDelta = 0;
            this.EditValue = val;
            Invalidate ( ValidationTypes.EdgeValidation );
            if (UpdateEditValueEvent != null) UpdateEditValueEvent(DisplayNode, this);
        } // SetValue ( val )

        // **************************************************************************
        /// Module interface for the beginning of an input operation
        public override void OnBegin ( int x, int y ) {
            // The baseline is taken before the base OnBegin runs, from whatever EditValue holds
            // now.
            this.originalEditValue = this.EditValue;
            this.valueDelta = 0;
            base.OnBegin ( x, y );
            m_originalPlacement = m_localPlacement;

            displayUpDownArrows = false;
            wheelSelected = false;

            UICallback.SetUpDownArrowCursor ();

            lastMouseX = x;
            lastMouseY = y;

            // determine which object or which part of the object is selected for mouse wheel interaction
            SelectionHit hit = Global.GetClosestSelectionHit();
            // Only hits on sub-cache index 0 or 1 arm editing. Any other hit leaves the gizmo idle
            // for the whole drag.
            if (hit.subCacheIndex == 0 || hit.subCacheIndex == 1) {
                displayUpDownArrows = true;
                wheelSelected = true;
            }
        } // OnBegin ( x, y )

        public void SetComponentVisibility ( bool mouseIsDown ) {    
            // The wheel or the ball is shown depending on ToggleBall, and the arrows are shown
            // only while the mouse is down.
            if (!ToggleBall) {
                wheel.Visible = true;
            }
            if (ToggleBall) {
                ball.Visible = true;

            }
            upArrow.Visible = mouseIsDown;
            downArrow.Visible = mouseIsDown;
        } // SetComponentVisibility ( mouseIsDown )

        // **************************************************************************
        public override void OnMove ( int x, int y, double t ) {
            base.OnMove ( x, y, t );

            // Screen Y grows downward, so dragging up gives a positive difference and raises the
            // value.
            var diffY = (lastMouseY - (double)y);

            // setting the edited value according to the mouse wheel position.
            double deltaVal = diffY / PixelsPerOneUnit;
            if (displayUpDownArrows) valueDelta += deltaVal;

            if (displayUpDownArrows) EditValue = originalEditValue + valueDelta;

            if (displayUpDownArrows) {
                IwVector3d worldPosition = GetWorldPlacement().Origin;
                // While editing, the placement stays where it is; only the base placement is
                // refreshed from it.
                m_originalPlacement = m_localPlacement;
                if (UpdateEditValueEvent != null) UpdateEditValueEvent(DisplayNode, this);

                if (wheelSelected) {
                    UICallback.SetUpDownArrowCursor();
                }

                // The number window shows the value cut down to an integer and follows the mouse.
                UICallback.LoadIntegerWindow((int)EditValue, x, y, false);
                Console.WriteLine("EditVal: {0}", EditValue);

            }       

            // The mouse position advances on every move, so each step adds only the motion since
            // the last event.
            lastMouseX = x;
            lastMouseY = y;
        } // OnMove ( x, y, t )

        // **************************************************************************
        public override void ValidateScreenSize ( Viewport viewport ) {
            IwVector3d gizmoPos = m_localPlacement.GetOrigin();
            double oldSize = this.OnePixelSize;
            double newSize = viewport.GetOnePixelSizeInWorldSpace ( gizmoPos );
            // Relative change in world size per pixel. Only a change of more than 10% resizes the
            // gizmo; a change from 0.01 to 0.0105 (5%) is ignored.
            double delta = Math.Abs ( newSize - oldSize ) / oldSize;

            // all transform gizmos except for the base point mouse gizmo should support dynamic resizing
            if (delta > 0.1) {
                Invalidate ( ValidationTypes.GizmoMeshValidation );
                OnePixelSize = newSize;
                float scale = Global.PlatformSettings.GizmoRadius;

                // For example, a pixel size of 0.01 and a gizmo size of 60 give a Radius of 0.2.
                // Setting a different value flags the mesh for rebuild.
                double radius = OnePixelSize * Global.PlatformSettings.GizmoSize / 3;
                if (radius != Radius) {
                    Radius = radius;
                }
            }
        } // ValidateScreenSize ( viewport )    

        // **************************************************************************
        public override void Render(Viewport viewport, DrawingMode drawingMode ) {
            if (!GizmoCommandMode.DisplayTransformGizmos)
                return;

            // The drawing mode is mapped to a display type only for this draw, and the finally
            // block restores it even on an exception.
            GizmoDisplayType prevTransformGizmoDisplayType = this.m_eGizmoDisplay;
            if (drawingMode == DrawingMode.Wireframe) {
                this.m_eGizmoDisplay = GizmoDisplayType.Wireframe;
            } // if
            if (drawingMode == DrawingMode.Shaded) {
                this.m_eGizmoDisplay = GizmoDisplayType.Polygons;
            } // if
            try {
                this.Render(viewport);
            } finally {
                // reset back to the state before this modification
                this.m_eGizmoDisplay = prevTransformGizmoDisplayType;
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
            string titleToDisplay = "";
            bool paramList = false;

            System.Text.StringBuilder keyboardString;
            // While the wheel is selected, the current value is shown with two decimals, so 5
            // becomes "5.00".
            if (AnythingSelected()) {
                titleToDisplay = "Current Value:";
                keyboardString = new System.Text.StringBuilder();
                keyboardString.AppendFormat("{0:0.00}", editValue);
                KeyboardInput = keyboardString.ToString();
            }
            else {
                KeyboardInput = "";
            }

            // The value text is drawn 25 pixels right of and 40 pixels below the last mouse
            // position, and only when keyboard gizmo input is enabled.
            if (titleToDisplay.Length > 0 && Global.PlatformSettings.GizmoUseKeyboard && !paramList) {
                Global.DxFont.DrawString(null, "Value: " + KeyboardInput, lastMouseX + 25, lastMouseY + 40, Global.PlatformSettings.MouseTextColor.ToSystemDrawing());
            }

            // setup
            ValidateScreenSize ( viewport );
            IwMatrix transform = WorldTransformMatrix;
            try {
                // The mesh is rebuilt only after a Radius change has set needsUpdate.
                if (needsUpdate) {
                    CreateGizmoMesh();
                    needsUpdate = false;
                }
                SetMeshColor();
                Global.SetCurrentWorldTransform ( transform );
                

                // render
                UpdateGraphicCache ();

                if (!ToggleBall) {
                    viewport.DrawMesh(wheel, transform, true, true);
                }

                if (ToggleBall) {
                    viewport.DrawMesh(ball, transform, true, true);
                }


                // The arrows are drawn only while a drag has armed editing.
                if (displayUpDownArrows) {
                    viewport.DrawMesh(upArrow, transform, true, true);
                    viewport.DrawMesh(downArrow, transform, true, true);
                }
            } finally {
                Global.SetCurrentWorldTransform ( transform );
            } // try/finally for gizmos transform
        } // Render ( viewport )

        // **************************************************************************
        public void CreateGizmoMesh () {
                
            Transparency = 50;                


            Invalidate ( ValidationTypes.GizmoMeshValidation );


            InitMeshes ();

            if (ToggleBall) {
                // The ball is sized in pixel units, and both of its points sit at the local
                // origin.
                ball.SizeInPixelUnits = 10;
                ball.Points.ReSet();
                var points = new IwTArray<IwVector3f>();
                ball.Points.Add(new IwVector3f(0, 0, 0));
                ball.Points.Add(new IwVector3f(0, 0, 0));
                ball.UpdateVertexPositions();

                ball.GenerateMesh();
            }


            if (!ToggleBall) {
                    Invalidate(ValidationTypes.GizmoMeshValidation);

                // The pixel size is refreshed from the active viewport and the meshes are cleared
                // again, so the circle heights below use the current scale.
                ValidateScreenSize(Global.ActiveViewport);
                InitMeshes();
                // The first circle sits at gizmo size × the relative Z offset × pixel size, and
                // the second sits 2 × pixel size × GizmoRadius above it. For example, an offset of
                // 0, a pixel size of 0.01 and a GizmoRadius of 3 give heights of 0 and 0.06.
                double offsetAlongAxis = Global.PlatformSettings.GizmoSize * OffsetAlongZAxisRelativeToGizmoSize * OnePixelSize;
                double offsetAlongAxis2 = offsetAlongAxis + 2 * OnePixelSize * Global.PlatformSettings.GizmoRadius;


                var circle = CreateRotationCircle(1f, offsetAlongAxis);
                GetCircleMesh (wheel, circle, 25);
                // Each circle is tessellated into the wheel mesh and then disposed; the wheel
                // keeps only the tessellated points.
                circle.Dispose();



                circle = CreateRotationCircle(1, offsetAlongAxis2);
                GetCircleMesh (wheel, circle, 25);
                circle.Dispose();


                wheel.GenerateMesh ();
            }
        } 

        // **************************************************************************
        public override bool AnythingSelected () {
            if (wheelSelected)return true;
            return false;   // No gizmo piece is currently selected.
        } 

        // **************************************************************************
        public void InitMeshes () {
            // Only the meshes for the current ToggleBall mode are cleared.
            if (!ToggleBall) {
                wheel.Points.ReSet();
                upArrow.Points.ReSet();
                downArrow.Points.ReSet();
                wheel.Scales.ReSet();
                upArrow.Scales.ReSet();
                downArrow.Scales.ReSet();
            }
            if (ToggleBall) {
                ball.Points.ReSet();
 
            }
            
        }

        // **************************************************************************
        public void SetMeshColor() {

            // The active shape turns yellow while selected. Otherwise the wheel is red and the
            // ball is dark cyan.
            if (wheelSelected && !ToggleBall) {
                wheel.BaseColor = System.Windows.Media.Colors.Yellow;
            }
            else {
                wheel.BaseColor = System.Windows.Media.Colors.Red;
            }

            if (wheelSelected && ToggleBall) {
                ball.BaseColor = System.Windows.Media.Colors.Yellow;
                
            }
            else {
                ball.BaseColor = System.Windows.Media.Colors.DarkCyan;
            }
        } 

        // **************************************************************************
        public IwBSCircle CreateRotationCircle( double radiusScale, double Zoffset) {

            // A full 0 to 360 degree circle in the XY plane, centred on the Z axis at Zoffset,
            // with radius radiusScale × Radius.
            IwBSCircle ret = new IwBSCircle (new IwVector3d (0, 0, Zoffset), IwVector3d.UnitX, IwVector3d.UnitY,
				new IwExtent1d(0,360), radiusScale * Radius, 3, null);
            return ret;
        }
        
        public override void UpdateGraphicCache() {
	        if(GraphicCache == null)
	        {
		        GraphicCache = new GraphicsCache();
		        // A new cache invalidates everything except the local placement, so the rebuild
		        // branch below runs at once.
		        Invalidate(ValidationTypes.AllValidation - ValidationTypes.LocalPlacementValidation);
	        }

            IwMatrix world = WorldTransformMatrix;

            // The pick geometry is rebuilt only when the mesh is invalid and Radius is nonzero.
            // Otherwise only the model-view matrix follows the world transform.
            if (!IsValid(ValidationTypes.GizmoMeshValidation) && Radius != 0.0f) {
		        // need to update the gfx cache..this means that something has been
		        // changed..
		        GraphicCache.ClearPrimitives(true);
		        var list = GraphicCache.GetPrimitiveList ( (int)DisplayType.Surfaces ) ;
                list.SetModelViewMatrix(world);


                if (!ToggleBall) {

                    // The two pick circles use the same heights as the wheel mesh in
                    // CreateGizmoMesh, so picking lines up with the drawn circles.
                    double offsetAlongAxis = Global.PlatformSettings.GizmoSize * OffsetAlongZAxisRelativeToGizmoSize * OnePixelSize;
                    double offsetAlongAxis2 = offsetAlongAxis + 2 * OnePixelSize * Global.PlatformSettings.GizmoRadius;


                    var circle = CreateRotationCircle(1f, offsetAlongAxis);
                    var points = new IwTArray<IwVector3d>(64);
                    circle.GetTessellatedPointsForDrawing(25, 0, points);
                    list.AddPolyLine(points);
                    circle.Dispose();

                    circle = CreateRotationCircle(1, offsetAlongAxis2);
                    circle.GetTessellatedPointsForDrawing(25, 0, points);
                    list.AddPolyLine(points);
                    circle.Dispose();
                }

                if (ToggleBall) {
                    var ballPoints = new IwTArray<IwVector3d>();
                    // In ball mode, picking uses six points at half the Radius along both
                    // directions of each axis.
                    LoadSphereSelectionPoints(IwVector3d.Zero, (Radius*0.5f), ballPoints);
                    list.AddPolyLine(ballPoints);
                }

                // tell the graphics card about the stuff to show
                Validate ( ValidationTypes.GizmoMeshValidation );
            } else {
                // otherwise we need to make sure that the world transmatrix is updated
                var list = GraphicCache.GetPrimitiveList((int)DisplayType.Surfaces) ;
                list.SetModelViewMatrix(world);
            } // if
        } // UpdateGraphicCache ()

        public void LoadSphereSelectionPoints ( IwVector3d origin, double size, IwTArray<IwVector3d> points ) {
            // Clears the list first and then adds the six points, one at plus and one at minus
            // size along each axis; size 0.1 gives (0.1,0,0), (-0.1,0,0), and so on.
            points.ReSet ();
            points.Add(origin + IwVector3d.UnitX*size);
            points.Add(origin + (-IwVector3d.UnitX)*size);
            points.Add(origin + IwVector3d.UnitY*size);
            points.Add(origin + (-IwVector3d.UnitY)*size);
            points.Add(origin + (IwVector3d.UnitZ)*size);
            points.Add(origin + (-IwVector3d.UnitZ)*size);
	    } // LoadSphereSelectionPoints ( origin, size, points )
    }
}
