/*
 * Implements a drag handle that moves an object along its local Z axis only, for extrusion.
 * OnBegin stores the start placement and mouse position and selects the arrow when the closest
 * selection hit is sub-cache 0. Each OnMove turns the previous and current mouse positions into
 * world rays, finds where each comes closest to the Z axis, applies the difference to the local
 * placement, and keeps a signed running distance that the optional callback may replace. SetValue
 * applies a typed amount the same way. Render resizes the arrow to the screen, rebuilds it when
 * needed, refreshes the pick cache, and draws it; OnEnd clears the selection and the running
 * distance.
 */
using System;
using System.Windows;
using Colors = System.Windows.Media.Colors;
using SlimDX;
using SlimDX.Direct3D9;
using TeltaZo.Power;
using TeltaZo.Power.WindowsInterface;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.SubdivisionLibrary.GlobalFramework;
using ND = TeltaZo.SubdivisionLibrary.NativeDelegates;

namespace TeltaZo.Platform{
    public class ExtrudeGizmo : Gizmo
    {
        /// <summary>
        /// The single value 0 indexes both DisplayFlags and the one pickable primitive built in
        /// Render, so the two must stay in the same order.
        /// </summary>
        public enum DisplaySubGizmoIndex
        {
            DisplayTransZ
        } ;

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

        /// <summary>
        /// The returned double replaces the running distance shown to the user, unless it equals
        /// IwMath.BigDouble, which leaves the gizmo's own total in place.
        /// </summary>
        public delegate double UpdateExtrudeGizmoCallback(IwObjectInWorld node, ExtrudeGizmo gizmo);

        public UpdateExtrudeGizmoCallback UpdateExtrudeGizmoEvent;

        private IwAxis2Placement m_offset = new IwAxis2Placement(false);
        IwVector3d m_scale = new IwVector3d(1.0, 1.0, 1.0);

        public bool NeedsUpdate
        {
            get { return needsUpdate; }
            set { needsUpdate = value; }
        }

        private bool needsUpdate;

        /// <summary>
        /// Holds one flag, for the Z arrow. ValidateGizmoDisplay rewrites it on every render, and
        /// Render copies it into the pickable list.
        /// </summary>
        public IwTArray<bool> DisplayFlags = new IwTArray<bool>(1, 1);

        public double Radius
        {
            get
            {
                return radius;
            }
            set
            {
                // Only a changed value sets needsUpdate, so assigning the same radius never forces
                // a mesh rebuild.
                if (value != radius)
                {
                    needsUpdate = true;
                }
                radius = value;
            }
        }

        /// <summary>
        /// Set to 3 and (1,1,1) by the constructor and replaceable through SetDimension.
        /// </summary>
        private int Dimension
        {
            get;
            set;
        }

        private IwVector3d DimensionVector
        {
            get;
            set;
        }

        /// <summary>
        /// Screen position of the last mouse event. OnBegin seeds it and OnMove overwrites it after
        /// each step, so every move measures only the increment since the previous event. Render
        /// also casts its view ray from here.
        /// </summary>
        private int lastMouseX;
        private int lastMouseY;

        private AbsScreenSpaceEdgeGCM zTrans;

        private double radius;

        /// <summary>
        /// Set in OnBegin when the arrow is hit, cleared in OnEnd. It is the only input to
        /// NumberSelectedAxes, the arrow color and AnythingSelected.
        /// </summary>
        public bool zTransformSelected;

        public bool displayTranslate = true;

        /// <summary>
        /// Signed distance dragged along the axis since the drag began, shown in the number window.
        /// OnEnd resets it to zero.
        /// </summary>
        private double totalAxisMove = 0.0;

        public ExtrudeGizmo(string gizmoName, Node owner, IwObjectInWorld nodeToEdit, UpdateExtrudeGizmoCallback gizmoCallback = null)
            : base(gizmoName, owner, nodeToEdit)
        {
            Dimension = 3;
            DimensionVector = new IwVector3d(1, 1, 1);

            UpdateExtrudeGizmoEvent = gizmoCallback;

            m_localPlacement.Translate(new IwVector3d(0, 0, 0));
            // Sizes the gizmo in pixels rather than world units: with 0.01 world units per pixel
            // and a GizmoSize of 100, Radius becomes 1.0.
            Radius = OnePixelSize * Global.PlatformSettings.GizmoSize;

            zTrans = AbsScreenSpaceEdgeGCM.CreateInFactory(Colors.Yellow, GraphicsCacheObjType.Gizmo, true);


        }

        /// <summary>
        /// Frees the arrow's device state blocks before the base class releases its own device
        /// memory.
        /// </summary>
        public override void ReleaseDeviceMemory()
        {
            if (zTrans != null)
            {
                zTrans.ReleaseStateBlocks();
            }

            base.ReleaseDeviceMemory();
        }


        /// <summary>
        ///	Overridden Dispose function handles the destruction of resources allocated by the gizmo.
        /// This function is called after the gizmo is removed as GizmoCommand object's ActiveGizmo.
        /// </summary>
        /// <param name="disposing">True, if Dispose function was called manually, false if the destructor does the call.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (zTrans != null)
                {
                    zTrans.Dispose();
                }
                // Dropping the callback stops a disposed gizmo from calling back into whoever
                // supplied it.
                UpdateExtrudeGizmoEvent = null;
            }

            base.Dispose(disposing);
        }
        public override void OnEnd()
        {
            base.OnEnd();
            // Clearing the selection and the total makes the next drag start unselected and count
            // from zero.
            zTransformSelected = false;
            totalAxisMove = 0.0;

            UICallback.CloseNumberWindow();

        }

        public void SetDimension(int dimension, IwVector3d dimensionVector)
        {
            Dimension = dimension;
            DimensionVector = dimensionVector;
        }

        /// <summary>
        ///	If a keyboard input is being used, this method is called when 
        /// the entry has been completed. The double given is the measurement
        /// based on the selected gizmo subcomponent.
        /// </summary>
        /// <param name="val">
        ///	The value from the keyboard field.
        /// </param>
        public override void SetValue(double val)
        {
            // Asserts unless exactly one axis is selected; with the Z arrow selected this is the
            // local Z axis, so a val of 2 with a unit axis gives a move of (0,0,2).
            IwVector3d selectedAxis = GetSelectedAxisInLocalSpace();

            IwVector3d newAxis = (selectedAxis * val);

            IwAxis2Placement axisPlacement = new IwAxis2Placement(newAxis);


            // The move is composed onto the stored placement, and the result becomes the new
            // stored placement so that the next step builds on this one. The step alone is kept in
            // m_deltaLocalPlacement.
            m_originalPlacement.TransformAxis2Placement(axisPlacement, ref m_localPlacement);
            m_originalPlacement = m_localPlacement;
            m_deltaLocalPlacement = axisPlacement;

            if (UpdateExtrudeGizmoEvent != null)
                UpdateExtrudeGizmoEvent(DisplayNode, this);

            // Marks the gizmo container invalid after the placement changes.
            Invalidate(ValidationTypes.GizmoContainer);
        }


        public override void OnBegin(int x, int y)
        {
            base.OnBegin(x, y);

            m_originalPlacement = m_localPlacement;

            lastMouseX = x;
            lastMouseY = y;

            SelectionHit hit = Global.GetClosestSelectionHit();

            // Without Ctrl held, the earlier selection is dropped first; with Ctrl held, it
            // survives even if the arrow is missed.
            if (!Power.WindowsInterface.NativeMethods.IsKeyDown(WindowsKey.ControlKey))
            {
                zTransformSelected = false;
            }

            // Sub-cache index 0 is the Z arrow's pick primitive built in UpdateGraphicCache.
            if (hit.subCacheIndex == 0)
            {
                zTransformSelected = true;
            }
        }


        /// <summary>
        ///	Returns the number of currently selected axes. 
        /// </summary>
        public int NumberSelectedAxes()
        {
            int count = 0;


            if (zTransformSelected)
                count++;

            return count;
        }

        /// <summary>
        ///	Gets the vector of the selected axis in world space.
        /// If there are more than one selected axes, the method
        /// will assert. 
        /// </summary>
        /// <returns>
        /// Currently selected axis.
        /// </returns>
        public IwVector3d GetSelectedAxisInWorldSpace()
        {
            // The count can only be 0 or 1 here, so the assert fires when nothing is selected, and
            // a zero vector is then returned.
            if (NumberSelectedAxes() != 1)
            {
                IwAssert.Fails();
            }

            if (zTransformSelected)
            {
                return GetWorldPlacement().GetZAxis();
            }
            return new IwVector3d();
        }

        /// <summary>
        ///	Gets the vector of the selected axis in local space.
        /// If there are more than one selected axes, the method
        /// will assert. 
        /// </summary>
        /// <returns>
        /// Currently selected axis.
        /// </returns>
        public IwVector3d GetSelectedAxisInLocalSpace()
        {
            // Same rule as the world-space version, but the axis comes from the local placement,
            // which is the frame OnMove and SetValue move in.
            if (NumberSelectedAxes() != 1)
            {
                IwAssert.Fails();
            }

            if (zTransformSelected)
            {
                return LocalPlacement.GetZAxis();
            }
            return new IwVector3d();
        }

        public override bool AnythingSelected()
        {
            if (zTransformSelected)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        ///	Toggles the visibility of the selected axes.
        /// When the gizmo is selected, the subsequently selected axes
        /// are revealed.
        /// </summary>
        /// <param name="mouseIsDown">
        ///	When the mouse is down, the state of the axes selection is
        /// inverted.
        /// </param>
        public void SetComponentVisibility(bool mouseIsDown)
        {

            // When the mouse is up the arrow is always shown; when it is down it stays visible
            // only if it is selected.
            zTrans.Visible = (!mouseIsDown);

            if (mouseIsDown)
            {
                if (zTransformSelected)
                    zTrans.Visible = true;
            }
        }

        public override void OnMove(int x, int y, double t)
        {
            base.OnMove(x, y, t);

            // Each drag step resets the container to normal acceleration and turns off offset
            // editing.
            GizmoContainer.Acceleration = 1.0; // Normal acceleration.
            GizmoContainer.EditOffset = false;

            Viewport activeViewport = Global.ActiveViewport;

            IwVector3d pt1;
            IwVector3d vec1;

            // Two rays, one from the previous mouse position and one from the current one, are
            // compared against the axis to get a single step.
            activeViewport.CreateWorldSpaceRay64(lastMouseX, lastMouseY, out pt1, out vec1);

            IwVector3d pt2;
            IwVector3d vec2;
            activeViewport.CreateWorldSpaceRay64(x, y, out pt2, out vec2);

            if (NumberSelectedAxes() == 1)
            {
                IwVector3d placementOrigin = GetWorldPlacement().Origin;
                IwVector3d selectedAxis = GetSelectedAxisInWorldSpace();
                IwVector3d axisInLocalSpace = GetSelectedAxisInLocalSpace();

                double param1;
                double param2;

                // LineLineClosestPoint gives the parameter along the axis line where each ray
                // passes closest; the second out value is discarded. With param1 = 1.0, param3 =
                // 1.5 and a unit axis, axisMove has length 0.5.
                IwGU.LineLineClosestPoint(placementOrigin, selectedAxis, pt1, vec1, out param1, out param2);
                double param3;
                IwGU.LineLineClosestPoint(placementOrigin, selectedAxis, pt2, vec2, out param3, out param2);

                // The world-space parameters are applied to the local axis, so the move can be
                // composed directly onto the local placement.
                IwVector3d pt1Offset = param1 * axisInLocalSpace;
                IwVector3d pt2Offset = param3 * axisInLocalSpace;

                IwVector3d axisMove = pt2Offset - pt1Offset;

                // The sign comes from comparing distances from the placement origin: moving from
                // an offset of 1.0 to 1.5 adds 0.5, and moving from 1.5 to 1.0 subtracts 0.5.
                if (pt1Offset.Length() > pt2Offset.Length())
                {
                    totalAxisMove -= axisMove.Length();
                }
                else
                {
                    totalAxisMove += axisMove.Length();
                }

                IwAxis2Placement axisPlacement = new IwAxis2Placement(axisMove);


                m_originalPlacement.TransformAxis2Placement(axisPlacement, ref m_localPlacement);
                m_originalPlacement = m_localPlacement;
                m_deltaLocalPlacement = axisPlacement;

                double temp;

                if (UpdateExtrudeGizmoEvent != null)
                {
                    temp = UpdateExtrudeGizmoEvent(DisplayNode, this);
                    // IwMath.BigDouble is the callback's way of saying it has no value of its own
                    // to show.
                    if (temp != IwMath.BigDouble)
                        totalAxisMove = temp;

                }

				// Shows the running total beside the cursor, in the gizmo's units.
				UICallback.LoadDoubleWindow(totalAxisMove, x, y, GizmoUnits, true);

                
            }

            // Updated even when no axis is selected, so a later selection does not jump by the
            // distance already travelled.
            lastMouseX = x;
            lastMouseY = y;

            // The placement changed, so the screen-size cache is rebuilt on the next render.
            Invalidate(ValidationTypes.ScreenSize);

        }

        
        public override void ValidateScreenSize(Viewport viewport)
        {
            IwVector3d pt = m_localPlacement.GetOrigin();


            double pixelScale;

            pixelScale = viewport.GetOnePixelSizeInWorldSpace(pt);

            double pixelChange;

            // The relative change in pixel size: going from 0.010 to 0.0115 gives 0.15, which is
            // above 0.1, so the size is refreshed. Smaller changes keep the old size to avoid
            // constant rebuilds.
            pixelChange = (Math.Abs(pixelScale - OnePixelSize) / OnePixelSize);

            if (pixelChange > 0.1)
            {
                Invalidate(ValidationTypes.ScreenSize);
                OnePixelSize = pixelScale;

                double width;
                double height;

                UICallback.GetWindowSize(out width, out height);

                double val = (width + height) / 2.0;

                // Uses the mean window dimension: a 1000 by 800 window with a pixel size of 0.01
                // gives 900 × 0.01 × 0.08 = 0.72. Render then calls ValidateGizmoDisplay, which
                // sets Radius back to OnePixelSize times GizmoSize.
                Radius = val * OnePixelSize * 0.08;
            }
        }

        /// <summary>
        ///	Renders the gizmo in the editor. Can render as polygons or wireframe lines.
        /// If the gizmo is to be rendered under wireframe, the main rendering process
        /// makes a call to this function with the "drawingMode" parameter set to
        /// DrawingMode.Wireframe.
        /// </summary>
        /// <param name="viewport">
        ///	The current viewport that the editor rendering loop is at.
        /// </param>
        /// <param name="drawingMode">
        ///	If the drawing mode is wireframe, the gizmo will be rendered as a wireframe only.
        /// In all other instances it will be rendered by the primitive type specified in the
        /// IwGizmo class.
        /// </param>
        public override void Render(Viewport viewport, DrawingMode drawingMode)
        {

            if (!GizmoCommandMode.DisplayTransformGizmos)
                return;

            // The display type is overridden only for this call, and the finally block restores it
            // even if rendering throws.
            GizmoDisplayType oldDisplayType = m_eGizmoDisplay;

            if (drawingMode == DrawingMode.Wireframe)
                m_eGizmoDisplay = GizmoDisplayType.Wireframe;
            if (drawingMode == DrawingMode.Solid)
                m_eGizmoDisplay = GizmoDisplayType.Polygons;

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
            if (!IsVisible)
                return;

            if (!GizmoCommandMode.DisplayTransformGizmos)
                return;

            // While a different gizmo is being dragged, this one is not drawn.
            if (GizmoContainer.DraggingGizmo && Global.OpenContext.GizmoObjContainer.ActiveGizmo != this)
                return;

            String textString = "";
            bool doMouseText = false;

            if ((textString.Length > 0) && Global.PlatformSettings.GizmoUseKeyboard)
            {
                Global.DxFont.DrawString(null, textString, lastMouseX + 25, lastMouseY + 25,
                                         Global.PlatformSettings.MouseTextColor.ToSystemDrawing());


                if (!doMouseText)
                {
                    Global.DxFont.DrawString(null, "Value: " + KeyboardInput, lastMouseX + 25, lastMouseY + 40,
                                             Global.PlatformSettings.MouseTextColor.ToSystemDrawing());
                }
            }


            // The order matters: refresh the pixel size, set the visibility flag from the view
            // ray, rebuild the mesh if needed, color it, then refresh the pick cache before
            // drawing.
            ValidateScreenSize(viewport);
            IwMatrix mat = WorldTransformMatrix;

            try
            {
                IwVector3d pt;
                IwVector3d vec;

                viewport.CreateWorldSpaceRay64(lastMouseX, lastMouseY, out pt, out vec);

                ValidateGizmoDisplay(pt, vec);

                // needsUpdate is set by the Radius setter, so the arrow is rebuilt only after its
                // size changes.
                if (needsUpdate)
                {
                    CreateGizmoMesh();
                    needsUpdate = false;
                }
                SetMeshColor();

                Global.SetCurrentWorldTransform(mat);
                UpdateGraphicCache();
                //
                // There is only one list in this cache. The DisplayFlags represent
                // each type of translation (z).
                AbsGraphicsCachePrimitiveList list = GraphicCache.GetPrimitiveList(0);
                // The pickable flags are rebuilt every frame from DisplayFlags, so a hidden arrow
                // also cannot be picked.
                if (list.PickablePrimitives == null)
                {
                    list.PickablePrimitives = new IwTArray<bool>();
                }
                list.PickablePrimitives.ReSet();
                for (int i = 0; i < 1; i++)
                {
                    list.PickablePrimitives.Add(DisplayFlags[i]);
                }
                //
                if (displayTranslate && DisplayFlags[(int)DisplaySubGizmoIndex.DisplayTransZ])
                {
                    viewport.DrawMesh(zTrans, mat, true, true);
                }

            }
            finally
            {
                // The world transform is reset to the gizmo's matrix on the way out, whether or
                // not drawing succeeded.
                Global.SetCurrentWorldTransform(mat);
            }

        }


        public void ValidateGizmoDisplay(IwVector3d pt, IwVector3d vec)
        {

            // Same pixel-based size as in the constructor; the setter only marks a rebuild when
            // the value differs.
            double realRadius = OnePixelSize * Global.PlatformSettings.GizmoSize;

            if (realRadius != Radius)
            {
                Radius = realRadius;
            }

            IwAxis2Placement placement = GetWorldPlacement();

            // dot vector with axes...
            double dot;

            // Only the last assignment, the angle to the Z axis, is used by the test below.
            dot = vec.AngleBetweenInDegrees(placement.GetXAxis());
            dot = vec.AngleBetweenInDegrees(placement.GetYAxis());
            dot = vec.AngleBetweenInDegrees(placement.GetZAxis());


            // An angle above 170 degrees means the view ray points almost directly against the
            // arrow, where it would shrink to a dot, so the arrow is hidden and not pickable.
            if (dot > 170)
            {
                DisplayFlags[(int)DisplaySubGizmoIndex.DisplayTransZ] = false;
                return;
            }
            DisplayFlags[(int)DisplaySubGizmoIndex.DisplayTransZ] = true;

        }


        /// <summary>
        ///	Constructs the gizmo mesh using the data that was set in the native libraries.
        /// </summary>
        public void CreateGizmoMesh()
        {
            // Rebuilding the mesh also invalidates the pick cache, so both are rebuilt at the same
            // size.
            Invalidate(ValidationTypes.ScreenSize);
            float pickRadius = Global.PlatformSettings.GizmoRadius;

            double realRadius = OnePixelSize * Global.PlatformSettings.GizmoSize;
            if (realRadius != Radius)
            {
                Radius = realRadius;
            }

            InitMeshes();

            // The shaft takes 1.6 × Radius and the head 0.4 × Radius, so Radius = 1 gives an arrow
            // 2.0 long. The settings' pick radius is the shaft thickness, and twice that value is
            // passed as charLen.
            double shaftLength = Radius * 0.8 * 2.0;
            double radius = pickRadius;
            double charLen = pickRadius + pickRadius;
            double arrowLen = Radius * 0.2 * 2.0;

            if (displayTranslate)
            {
                // The points are cleared by InitMeshes first, so the rebuilt arrow is not added on
                // top of the old one.
                zTrans.Add3DVector(IwVector3d.Zero, IwVector3d.UnitZ, shaftLength, radius, arrowLen, charLen);
                zTrans.DrawAsArrows(false);
            }
        }



        /// <summary>
        ///	Initializes all of the translation axes. This includes: z. 
        /// </summary>
        public void InitMeshes()
        {

            // Empties the arrow's point list so that CreateGizmoMesh can add it again at the new
            // size.
            zTrans.Points.ReSet();

        }


        public void SetMeshColor()
        {
            // Yellow marks the selected arrow and blue an unselected one.
            if (zTransformSelected)
            {
                zTrans.BaseColor = Colors.Yellow;
                return;
            }
            else
            {
                zTrans.BaseColor = Colors.Blue;
            }
        }

        public override void UpdateGraphicCache()
        {

            // The cache is created lazily, and everything is marked invalid so its contents are
            // built right away.
            if (GraphicCache == null)
            {
                GraphicCache = new GraphicsCache();
                Invalidate(ValidationTypes.All);
            }


            // The pick primitive is rebuilt only when the screen size is invalid and the radius is
            // known. The hidden line runs from 0.3 × Radius to 2 × Radius along local Z, so with
            // Radius 1 it spans z = 0.3 to 2.0.
            if (!IsValid(ValidationTypes.ScreenSize) && Radius != 0.0)
            {
                IwVector3d m_Zero = new IwVector3d(0.0, 0.0, 0.0);
                IwVector3d r = new IwVector3d(1.0, 0.0, 0.0);
                IwVector3d u = new IwVector3d(0.0, 1.0, 0.0);
                IwVector3d w = new IwVector3d(0.0, 0.0, 1.0);

                GraphicCache.ClearPrimitives(true);


                AbsGraphicsCachePrimitiveList list = GraphicCache.GetPrimitiveList(0);
                list.SetModelViewMatrix(WorldTransformMatrix);
                if (list != null)
                {
                    list.Hidden = true;
                }


                if (displayTranslate)
                {
                    list.AddLine(m_Zero + (w * Radius * 0.3), m_Zero + (Radius * 2.0 * w));
                }

                // Marking the size valid stops later frames from rebuilding the line until
                // something invalidates it again.
                Validate(ValidationTypes.ScreenSize);
            }
            else
            {
                // When nothing needs rebuilding, only the matrix is refreshed so the pick line
                // follows the moved placement.
                AbsGraphicsCachePrimitiveList list = GraphicCache.GetPrimitiveList(0);
                list.SetModelViewMatrix(WorldTransformMatrix);
            }
        }


        public void LoadSphereSelectionPoints(IwVector3d origin, double size, IwTArray<IwVector3d> points)
        {

            // The list is cleared first and then filled with six points at ±size along the world
            // X, Y and Z axes from origin; a size of 2 at the origin gives (±2,0,0), (0,±2,0) and
            // (0,0,±2).
            points.ReSet();
            points.Add(origin + (IwVector3d.UnitX) * size);
            points.Add(origin - (IwVector3d.UnitX) * size);
            points.Add(origin + (IwVector3d.UnitY) * size);
            points.Add(origin - (IwVector3d.UnitY) * size);
            points.Add(origin + (IwVector3d.UnitZ) * size);
            points.Add(origin - (IwVector3d.UnitZ) * size);


        }




    } //End class
}
