using System;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.ComponentModel;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using SlimDX;
using SlimDX.Direct3D9;
using TeltaZo.Power.WindowsInterface;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Editing handle that drags a start angle and an end angle around a circle of Radius; each
    /// angle is drawn as a short line at that angle about the local z axis.
    /// </summary>
    public class TwoAngleGizmo : NodeSpaceGizmo
    {
        private double startAngleDeg;
        private double origStartAngleDeg;
        private double endAngleDeg;
        private double origEndAngleDeg;
        private double radius;
        public AbsScreenSpaceEdgeGCM mesh;
        private bool startAngleSelected;
        private bool endAngleSelected;

        #region Global property
        // These properties are global to the class, they are instance based.
        [Category("Editing Data"), Description("Start Angle of Two Angle Editor")]
        public double StartAngleDeg
        {
            get { return startAngleDeg; }
            set 
            {
                // Exact comparison: the owner is notified and views repainted only when the value
                // really changes, so setting the same value twice triggers nothing.
                if (startAngleDeg != value)
                {
                    startAngleDeg = value;
                    Updated();
                }
            }
        }

        [Category("Editing Data"), Description("End Angle of Two Angle Editor")]
        public double EndAngleDeg
        {
            get { return endAngleDeg; }
            set 
            {
                if (endAngleDeg != value)
                {
                    endAngleDeg = value; 
                    Updated();
                }
            }
        }
        /// <summary>
        /// Unlike the angle properties, setting Radius neither invalidates nor notifies; the new
        /// radius shows only after something else invalidates the geometry.
        /// </summary>
        public double Radius
        {
            get { return radius; }
            set { radius = value; }
        }
        #endregion // Global properties

        /// <summary>
        /// We use this callback to simply tell us that our profile has been changed.  We
        /// will squelch notification if this has happened.
        /// </summary>
		public delegate void UpdatedCallback( IwObjectInWorld displayNode, TwoAngleGizmo twoAngleGizmo );
        public UpdatedCallback UpdatedEvent;

        /// <summary>
        /// We use this callback to tell OnBegin and OnMove the original positions of the selected end/end points
        /// </summary>
		public delegate void QueryDataCallback(Gizmo gizmo, out double radius, out double startAngle, out double endAngle, ref IwAxis2Placement basePositionInNodeSpace);
        public QueryDataCallback QueryObjectEvent;

		public TwoAngleGizmo( string gizmoName, Node owner, GraphicObject displayNode,
			QueryDataCallback queryCallback, UpdatedCallback updatedCallback )
			: base( gizmoName, owner, displayNode )
        {
            m_dScreenThickness = 2.1;
            m_dScreenSize = 60;

			QueryObjectEvent = queryCallback;
			UpdatedEvent = updatedCallback;
        }

        
        /// <summary>
        /// Pulls radius, both angles and placement from the owner, and invalidates everything only
        /// if one of them differs from what is stored. No UpdatedEvent is raised here, so a value
        /// coming from the owner is never echoed back to it.
        /// </summary>
        public override void QueryAndUpdate()
        {
            double startAngleDeg;
            double endAngleDeg;
            double dRadius;

            // get current position
            IwAxis2Placement offsetPlacement = new IwAxis2Placement(false);

            // ask the parent for the current data
            QueryObjectEvent(this, out dRadius, out startAngleDeg, out endAngleDeg, ref offsetPlacement);

            // check if nothing has changed.
            if (!m_localPlacement.Equals(offsetPlacement) ||  // angle values changed or placement changed
                this.startAngleDeg != startAngleDeg ||
                this.endAngleDeg != endAngleDeg ||
                this.radius != dRadius
                )
            {
                // Invalidation happens before the fields are overwritten; the redraw reads the new
                // values later, in UpdateGraphicCache.
                this.Invalidate(ValidationTypes.All);
                this.radius = dRadius;
                this.startAngleDeg = startAngleDeg;
                this.endAngleDeg = endAngleDeg;
                this.m_localPlacement = offsetPlacement;
            }
        }

        /// <summary>
        /// Renders the editor.  When one of the angles has been selected, its value
        /// is shown as text.
        /// </summary>
        /// <param name="viewport"></param>
        public override void Render(Viewport viewport)
        {
            if (!GizmoCommandMode.DisplayEditingGizmos)
                return;

            // While any gizmo is being dragged, only the active one draws, so its value text is
            // the only one on screen.
            if (GizmoContainer.DraggingGizmo)
                if (this != Global.OpenContext.GizmoObjContainer.ActiveGizmo)
                    return;

            // make sure the current position data
            QueryAndUpdate();

            // Both labels are drawn at the same cursor offset, so the two flags are expected never
            // to be set together.
            if (startAngleSelected)
            {
                Font fText;
                // Display what the angle is
                fText = new Font(Global.Device, Global.ActiveFont);
                StringBuilder sb = new StringBuilder();
                sb = sb.AppendFormat("{0:F5} Degrees", startAngleDeg);
                fText.DrawString(null, sb.ToString(), CurrentX + 5, CurrentY + 5,
                   Global.PlatformSettings.TextColor.ToSystemDrawing());
                fText.Dispose();
            }
            if (endAngleSelected)
            {
                Font fText;
                // Display what the angle is
                fText = new Font(Global.Device, Global.ActiveFont);
                StringBuilder sb = new StringBuilder();
                sb = sb.AppendFormat("{0:F5} Degrees", endAngleDeg);
                fText.DrawString(null, sb.ToString(), CurrentX + 5, CurrentY + 5,
                   Global.PlatformSettings.TextColor.ToSystemDrawing());
                fText.Dispose();
            }
            base.Render(viewport);
        }

        #region Mouse movement methods
        /// <summary>
        /// Called when button 1 is released and a drag is in progress, also
        /// called when we cancel a drag by pressing Esc.
        /// </summary>
        public override void OnEnd()
        {
            base.OnEnd();

            // Selection flags are cleared and the handle redrawn only if a drag really began;
            // m_hasBegun is always reset so the next press starts clean.
            if (m_hasBegun == true)
            {
                startAngleSelected = false;
                endAngleSelected = false;
                this.Invalidate(ValidationTypes.Geometry | ValidationTypes.Size | ValidationTypes.GraphicCacheDisplayNode);
            }
            m_hasBegun = false;
        }
        /// <summary>
        /// Called when button 1 is pressed down.  After calling the base
        /// class to record the origin it calls the query callback to 
        /// ensure that we are up to date, and records the current position.
        /// </summary>
        /// <param name="x">The X position in screen space.</param>
        /// <param name="y">The Y position in screen space.</param>
        public override void OnBegin(int x, int y)
        {
            base.OnBegin(x, y);
            this.OriginalX = x;
            this.OriginalY = y;
            // Refresh from the owner before taking the snapshot, so the drag starts from the
            // owner's current values and not from stale ones.
            QueryAndUpdate();

            this.m_originalPlacement = this.m_localPlacement;

            this.origStartAngleDeg = this.StartAngleDeg;
            this.origEndAngleDeg = this.EndAngleDeg;
            SelectionHit hit = Global.GetClosestSelectionHit();
            // Sub-cache index 0 is the start-angle line and 1 the end-angle line, in the order
            // UpdateGraphicCache adds them; any other hit selects neither angle.
            if (hit.subCacheIndex == 0)
            {
                startAngleSelected = true;
            }
            if (hit.subCacheIndex == 1)
            {
                endAngleSelected = true;
            }
            
            // Invalidate the visual cues for this gizmo.
            this.Invalidate(ValidationTypes.Geometry | ValidationTypes.Size | ValidationTypes.GraphicCacheDisplayNode);


        }
        /// <summary>
        /// Executed when the mouse moves after begin.  It calculates the
        /// amount it has moved based on a ray from the origin position
        /// and a reference to the drag plane.
        /// </summary>
        /// <param name="x">The integral x position in screen space.</param>
        /// <param name="y">The integral y position in screen space.</param>
        /// <param name="t">The t value used in the selection sort routines.</param>
        public override void OnMove(int x, int y, double t)
        {
            base.OnMove(x, y, t);

            // Acceleration scales the drag: 1 by default, 0.5 with Shift, 2 with Ctrl, and 0.1
            // with both. The combined check comes last so it overrides the single-key cases.
            GizmoContainer.Acceleration = 1;
            GizmoContainer.EditOffset = false;

            if (NativeMethods.IsKeyDown(WindowsKey.ShiftKey))
                GizmoContainer.Acceleration = 0.5;
            if (NativeMethods.IsKeyDown(WindowsKey.ControlKey))
                GizmoContainer.Acceleration = 2;
            if (NativeMethods.IsKeyDown(WindowsKey.ShiftKey) && 
                NativeMethods.IsKeyDown(WindowsKey.ControlKey))
                GizmoContainer.Acceleration = 0.1;

            Viewport vp = Global.ActiveViewport;

            IwVector3d start0;
            IwVector3d end0;

            // unproject the original point to compute our ray
            vp.CreateWorldSpaceRay64(this.OriginalX, this.OriginalY, out start0, out end0);

            IwVector3d start1;
            IwVector3d end1;

            // unproject the current point we've moved to, this time 
            // its the second ray
            vp.CreateWorldSpaceRay64(x, y, out start1, out end1);

            IwLine circle = null;
            // When neither angle is selected, the end-angle line is used as the drag axis.
            if (startAngleSelected)
                circle = CreateLine( startAngleDeg, true);
            else
                circle = CreateLine( endAngleDeg, false);
            
            

            IwVector3d c0;
            IwVector3d c1;

            circle.GetEnds(out c0, out c1);
            circle.Dispose();

            
            // The drag is measured along the handle line (a straight tangent), not along the arc,
            // so a long drag only approximates an angle.
            IwVector3d axis = c1 - c0;

            double dOrigParameterOnRayInterpSpace;
            double dOrigParameterOnCircleInterpSpace;
            
            double dCurrentParameterOnRayInterpSpace;
            double dCurrentParameterOnCircleInterpSpace;

            IwGU.LineLineClosestPoint(c0, axis, start0, end0,
                out dOrigParameterOnRayInterpSpace, out dOrigParameterOnCircleInterpSpace);
            IwVector3d orignalPoint = start0 + dOrigParameterOnCircleInterpSpace * end0;
            
            IwGU.LineLineClosestPoint(c0, axis, start1, end1,
                out dCurrentParameterOnRayInterpSpace, out dCurrentParameterOnCircleInterpSpace);
            IwVector3d currentPoint = start1 + dCurrentParameterOnCircleInterpSpace * end1;
            
            // Figure out in what quadrant the two points are in  - this affects the distance
            // being counter clockwise.
            double dDegrees;
            bool clockWise = false;
            // The sign of the drag comes from whether the cursor point moved along or against the
            // handle line's direction.
            if(axis.Dot( currentPoint - orignalPoint) < 0 )
                clockWise = true;

            // Named dDegrees, but this holds a world-space distance until it is converted below.
            dDegrees = orignalPoint.DistanceBetween( currentPoint );

            // Convert distance to degrees
            double circumfrence = this.Radius*Math.PI*2;
            double percentage = dDegrees / circumfrence;
            double deltaAngle = percentage * 360;
            if(clockWise)
                deltaAngle = - deltaAngle;
            // The end-angle line points the other way (CreateLine flips it), so its delta is
            // negated to keep the drag direction consistent.
            if( endAngleSelected)
                deltaAngle = -deltaAngle;


            deltaAngle = deltaAngle * GizmoContainer.Acceleration;
            // Each angle is clamped to 0 to 360 with no wrap, then snapped. Both are computed from
            // the values saved in OnBegin, so errors do not build up between moves.
            IwExtent1d limits = new  IwExtent1d(0, 360);
            if (startAngleSelected)
                this.startAngleDeg = Global.AngleSnapping(limits.ClampValue(this.origStartAngleDeg + deltaAngle));
            if (endAngleSelected)
                this.endAngleDeg = Global.AngleSnapping(limits.ClampValue(this.origEndAngleDeg + deltaAngle));
            
            Updated();
        }

        /// <summary>
        /// Marks the transform and geometry dirty, tells the owner, and repaints all views. Setters
        /// and OnMove call this on every change.
        /// </summary>
        public void Updated()
        {
            this.Invalidate(ValidationTypes.Transform);
            this.Invalidate(ValidationTypes.Geometry | ValidationTypes.Size | ValidationTypes.GraphicCacheDisplayNode);
            if (UpdatedEvent != null)
                UpdatedEvent(this.DisplayNode, this);
            Global.RepaintAllViews();
        }


        /// <summary>
        /// Builds the handle line at angleDegree about the z axis. It starts at radius + 10 on the
        /// x axis and runs along y for the handle size plus half of it, so its length stays fixed
        /// in pixels. With counterClockWise false it runs toward negative y.
        /// </summary>
        public IwLine CreateLine(double angleDegree, bool counterClockWise)
        {
            // OnePixelSize comes from ValidateScreenSize; it must be current before this call, or
            // the length is wrong for the present zoom.
            float mySize = (float)(m_dScreenSize * OnePixelSize);
            float coneRadius = mySize / 2f;

            IwVector3d start = new IwVector3d(radius + 10, 0, 0);
            IwVector3d axis = new IwVector3d(0, mySize + coneRadius, 0);
            if (!counterClockWise)
                axis.y = -axis.y;

            IwLine line = new IwLine(start, axis, new IwExtent1d(0, 1), 1.0, 3);

            // Create line arround world z axis in direction angleDegree
            IwAxis2Placement worldPlacement = new IwAxis2Placement(false);
            worldPlacement.RotateAboutAxisDegrees(angleDegree, new IwVector3d(0, 0, 1));

            line.Transform(worldPlacement);
            return line;
        }


        #endregion

        public override void UpdateGraphicCache()
        {
            if (GraphicCache == null)
            {
                // A cache created for the first time is fully invalidated so the branch below
                // rebuilds it.
                GraphicCache = new GraphicsCache(GraphicsCacheDisplayType.BothCurveAndMesh,
                    GraphicsCachePickingType.CurveOnly);
                this.Invalidate(ValidationTypes.All);
            }

            IwLine profile = null;
            IwLine line1 = null;

            // make sure that the on pixel size is computed correctly.
            ValidateScreenSize(Global.ActiveViewport);
            try
            {
                if (!IsValid(ValidationTypes.Geometry))
                {
                    this.GraphicCache.ClearPrimitives(true);
                    AbsGraphicsCachePrimitiveList primitiveList = this.GraphicCache.GetPrimitiveList(0);
                    // The model-view matrix is set on both branches, so moving the placement only
                    // updates the transform without re-tessellating.
                    primitiveList.SetModelViewMatrix(this.WorldTransformMatrix);

                    IwColor color = Global.PlatformSettings.GizmoColor;
                    if (startAngleSelected)
                        color = Global.PlatformSettings.GizmoSelectionColor;

                    Gfx.SetColor(color.ToSystemDrawing());
                    profile = CreateLine(this.StartAngleDeg, true);
                    // The point array is reused for the second line. The second call is assumed to
                    // overwrite the array rather than append to it, so the end line carries no
                    // start-line points.
                    IwTArray<IwVector3d> ptArray = new IwTArray<IwVector3d>(300);

                    profile.GetTessellatedPointsForDrawing(ptArray);

                    // Add order fixes the picking indices: start line first (0), end line second
                    // (1), as OnBegin expects.
                    primitiveList.AddPolyLine(ptArray);

                    // Color is not reset between the lines, so with the start angle selected both
                    // lines take the selection color.
                    if (endAngleSelected)
                        color = Global.PlatformSettings.GizmoSelectionColor;

                    Gfx.SetColor(color.ToSystemDrawing());
                    line1 = CreateLine(this.EndAngleDeg, false);
                    line1.GetTessellatedPointsForDrawing(ptArray);

                    primitiveList.AddPolyLine(ptArray);
                    this.Validate(ValidationTypes.Geometry);
                }
                else
                {
                    AbsGraphicsCachePrimitiveList primitiveList = this.GraphicCache.GetPrimitiveList(0);
                    primitiveList.SetModelViewMatrix(this.WorldTransformMatrix);
                }

                if (!IsValid(ValidationTypes.Mesh))
                {
                    // The handle has no meshes; any cached meshes are cleared and the mesh state
                    // marked valid.
                    GraphicCache.ClearMeshes(true);
                    this.Validate(ValidationTypes.Mesh);
                }
            }
            finally
            {
                // The temporary lines are disposed even if tessellation throws, so native geometry
                // is not leaked.
                if (profile != null)
                    profile.Dispose();
                if (line1 != null)
                    line1.Dispose();
            }

        }
    }
}
