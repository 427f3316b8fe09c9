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
	/// This class implements a display for a straight linear transformation,
	/// it does not scale or rotate.  It simply draws a arrow straight up in its
	/// local axis. THis editor never modifies the local placement, only the edit
	/// value.  
	/// 
	/// The display node is a sphere.  When OnMove is invoked the edit value is
	/// updated.  
	/// </summary>
	public class PushPullGizmo : NodeSpaceGizmo
    {
        #region Global property
        /// <summary>
        /// The Linear editor is used to adjust a value independent of rotation.
        /// </summary>
		[Category("Editing Data"), ParamAttribute(Title = "Edit Value"),
        Description("Push Pull Gizmo Edit Value")]
        public double EditValue
        {
            get { return editValue; }
            set { editValue = value; }
        }
        private double editValue = 10;
        #endregion // Global properties

        /// <summary>
        /// We use this callback to simply tell us that our profile has been changed.  We
        /// will squelch notification if this has happened.
        /// </summary>
		public delegate void UpdatedCallback(IwObjectInWorld graphicObject, PushPullGizmo pushPullGizmo);

        public UpdatedCallback UpdateEditValueEvent;

        /// <summary>
        /// We use this callback to tell OnBegin and OnMove the original positions of the selected end/end points
        /// </summary>
		public delegate void QueryDataCallback(Gizmo gizmo, out double editValue, ref IwAxis2Placement basePositionInNodeSpace);

        public QueryDataCallback QueryObjectEvent;

        private double originalEditValue;

        private bool zTransformSelected;


        /// <summary>
        /// Constructor for the Linear Editor
        /// </summary>
        /// <param name="gizmoName">String name passed to crate Gizmo</param>
        /// <param name="owner">Owner of this editor</param>
        /// <param name="graphicNode">Graphic object to draw - sphere</param>
        /// <param name="queryCallback">Required delegate (query up data): called on mouse down and inference engine - gives values & placement back</param>
        /// <param name="editCallback">Required delegate(Update Edit Value): called when edit value is changed - does DAG work</param>
        public PushPullGizmo(string gizmoName, Node owner, GraphicObject graphicNode,
            QueryDataCallback queryCallback,
            UpdatedCallback editCallback)
            : base(gizmoName, owner, graphicNode)
        {
            // Both callbacks are required. The constructor calls the query callback right away to
            // seed editValue and placement.
            if (editCallback == null)
                throw new ArgumentNullException("");
            if (queryCallback == null)
                throw new ArgumentNullException("");

            this.UpdateEditValueEvent = editCallback;
            this.QueryObjectEvent = queryCallback;

            IwAxis2Placement lPlacement = new IwAxis2Placement();
            QueryObjectEvent(this, out this.editValue, ref lPlacement);

            this.LocalPlacement = lPlacement;
        }

        /// <summary>
        /// Called when button 1 is released and a drag is in progress, also
        /// called when we cancel a drag by pressing Esc.
        /// </summary>
        public override void OnEnd()
        {
            base.OnEnd();
            this.zTransformSelected = false;
        }

        /// <summary>
        /// Allows direct keyboard entry of values via MFC or similar.
        /// </summary>
        /// <param name="doubleValue">A double value.</param>
        public override void SetKeyboardDouble(double doubleValue)
        {
            // Keyboard entry is taken as is, with no acceleration or inferencing, and the owner is
            // told even if the value did not change.
            this.editValue = doubleValue;

            this.Invalidate(ValidationTypes.Transform);
            this.Invalidate(ValidationTypes.Geometry);

            if (UpdateEditValueEvent != null)
                UpdateEditValueEvent(DisplayNode, this);
        }

        /// <summary>
        /// Queries the object to determine its edit value and placement.
        /// If they have changed, the gizmo is invalidated and the new
        /// values are stored.
        /// </summary>
        public override void QueryAndUpdate()
        {
            double currentEditValue;

            // get current position
            IwAxis2Placement offsetPlacement = new IwAxis2Placement();

            // ask the parent for the current data
            QueryObjectEvent(this, out currentEditValue, ref offsetPlacement);

            // push pull value changed
            if (this.editValue != currentEditValue)
            {
                this.Invalidate(ValidationTypes.Geometry | 
                    ValidationTypes.Size | 
                    ValidationTypes.GraphicCacheDisplayNode);
                this.editValue = currentEditValue;
            }

            // placement changed
            if (!offsetPlacement.Equals(this.m_localPlacement))
            {
                this.Invalidate(ValidationTypes.Geometry | 
                    ValidationTypes.Size | 
                    ValidationTypes.GraphicCacheDisplayNode);
                this.m_localPlacement = offsetPlacement;
            }
        }

        /// <summary>
        /// Sets up the editor for the begin/end/move operations by recording the original placement
        /// and edit value and marking the gizmo as selected.
        /// </summary>
        /// <param name="x">The integral x position in screen space.</param>
        /// <param name="y">The integral y position in screen space.</param>
        public override void OnBegin(int x, int y)
        {
            base.OnBegin(x, y);

            this.m_originalPlacement = this.m_localPlacement;
            this.originalEditValue = this.editValue;

            SelectionHit sh = Global.GetClosestSelectionHit();
            // Any hit on this gizmo selects the single z handle; the selection hit is read but not
            // used.
            this.zTransformSelected = true;

            // Invalidate the visual cues for this gizmo.
            this.Invalidate(ValidationTypes.Geometry);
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
            //Accelerator on other operations set by user prefrence but does not exist on extrude gizmos
            GizmoContainer.Acceleration = 1;
            // Same modifier scaling as the angle gizmo: Shift 0.5, Ctrl 2, both 0.1.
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

            IwAxis2Placement placement = GetWorldPlacement();
            IwVector3d origin = placement.Origin;
            IwVector3d zAxis = placement.ZAxis;

            double par0;
            double par1;
            // Parameters along the z axis for the press ray and the current ray. Their difference
            // is the drag distance in axis units; par0 is discarded.
            IwGU.LineLineClosestPoint(origin, zAxis, start0, end0,
                out par1, out par0);

            double par2;
            IwGU.LineLineClosestPoint(origin, zAxis, start1, end1,
                out par2, out par0);
            double deltaZ = par2 - par1;

            deltaZ = deltaZ * GizmoContainer.Acceleration;

            // Check if we are intersecting topology so to help the user create interesting
            // objects we will inference existing topology.
            double deltaEditValue = originalEditValue + deltaZ - this.editValue;
            IwVector3d deltaPlanePoint = origin + deltaEditValue * zAxis;
            double parameter;
            
            // If a ray from the tentative tip along z hits existing geometry, the drag snaps by
            // the returned parameter so the value lands on that geometry.
            if (Global.InferencingEngine.InferenceRay(deltaPlanePoint, zAxis, 0.0, out parameter))
            {
                // Snap to distance between the drag ray and the closest intersection point
                deltaZ += parameter;
            }

            // A net zero drag leaves the value unchanged and sends no notification, so a click
            // without moving never calls the owner.
            if (deltaZ != 0)
            {
                this.editValue = this.originalEditValue + deltaZ;
                this.Invalidate(ValidationTypes.Transform);
                this.Invalidate(ValidationTypes.Geometry);
                if (UpdateEditValueEvent != null)
                    UpdateEditValueEvent(DisplayNode, this);
            }
        }

        public override void UpdateGraphicCache()
        {
            if (this.GraphicCache == null)
            {
                GraphicCache = new GraphicsCache(GraphicsCacheDisplayType.BothCurveAndMesh,
                    GraphicsCachePickingType.CurveOnly);
                this.Invalidate(ValidationTypes.All);
            }

            if (!IsValid(ValidationTypes.Geometry))
            {
                this.GraphicCache.ClearPrimitives(true);
                AbsGraphicsCachePrimitiveList primitiveList = this.GraphicCache.GetPrimitiveList(0);
                primitiveList.SetModelViewMatrix(this.WorldTransformMatrix);

                IwVector3d startVector = new IwVector3d(0, 0, 0);
                IwVector3d axis = new IwVector3d(0, 0, 1);
                float myEditValueRadius = (float)(m_dScreenSize * OnePixelSize);
                // Minimal mode shrinks the stem to three times the line thickness in pixels.
                if (GizmoCommandMode.MinimalEditingGizmos)
                    myEditValueRadius = (float)(3 * m_dScreenThickness * OnePixelSize);
                // A negative edit value flips the arrow so it points the way the extrusion goes.
                if (editValue < 0)
                    myEditValueRadius = -myEditValueRadius;
                // Draw a arrow in the direction of axis show edit value
                IwColor color = Global.PlatformSettings.GizmoColor;
                if (zTransformSelected == true)
                    color = Global.PlatformSettings.GizmoSelectionColor;

                Gfx.SetColor(color.ToSystemDrawing());

                primitiveList.AddPoint(startVector);
                primitiveList.AddLine(startVector, startVector + 1.5 * myEditValueRadius * axis);

                this.Validate(ValidationTypes.Geometry);
            }
            else
            {
                //draw the transform of the gizmo
                AbsGraphicsCachePrimitiveList primitiveList = this.GraphicCache.GetPrimitiveList(0);
                primitiveList.SetModelViewMatrix(this.WorldTransformMatrix);
            }

        }

        /// <summary>
        /// Draws the editor as a sphere with a cylinder stem pointing the direction of extrusion.
        /// When the editor has been selected, the edit value is shown as text.
        /// </summary>
        /// <param name="viewport"></param>
        public override void Render(Viewport viewport)
        {

            if (!GizmoCommandMode.DisplayEditingGizmos)
                return;

            if (GizmoContainer.DraggingGizmo)
                if (this != Global.OpenContext.GizmoObjContainer.ActiveGizmo)
                    return;

            ValidateScreenSize(viewport);

            // make sure the current position data
            QueryAndUpdate();


            // the thickness is used as the radius of the cylinder.
            float thickness = (float)(m_dScreenThickness * OnePixelSize);
            // All sizes are in pixels times OnePixelSize, so the arrow keeps its on-screen size at
            // any zoom. ValidateScreenSize above must run first.
            float myEditValueRadius = (float)(m_dScreenSize * OnePixelSize);
            if (editValue < 0)
                myEditValueRadius = -myEditValueRadius;
            // to draw the neck or stalk leading to the cone, we adjust the translation of the
            // sphere by exactly c, but adjust the cylinder up by d
            float c = myEditValueRadius / 2;

            float d = myEditValueRadius / 2;

            float coneRadius = thickness * 4;
            // The cone sits past the stem: stem length r plus half of d, where c and d are both
            // r/2. With r 60 pixels, the stem center is at 30 and the cone at 75.
            float myAxisLength = myEditValueRadius + .5f * d;

            SlimDX.Matrix parentAccumulatedAndDragMatrix = this.WorldTransformMatrix.GetSlimDXMatrix();


            if (m_eGizmoDisplay == GizmoDisplayType.Polygons || m_eGizmoDisplay == default(GizmoDisplayType))
            {

                Global.Device.SetTransform(TransformState.View, GetWorldPlacement().GetSlimDXMatrix());
                // Geometry is forced invalid on every render so the line arrow follows the current
                // edit value and color each frame.
                this.Invalidate(ValidationTypes.Geometry);
                UpdateGraphicCache();

                GraphicCache.Draw(viewport, this);

                //draw "keyboard" entered edit value text
                Global.Device.SetTransform(TransformState.View, SlimDX.Matrix.Translation(0, 0, c) * parentAccumulatedAndDragMatrix);

                if (this.zTransformSelected == true)
                {
                    StringBuilder sb = new StringBuilder();
                    sb = sb.AppendFormat("{0:F6}", editValue);
                    Global.DxFont.DrawString(null, sb.ToString(), CurrentX + 5, CurrentY + 5,
                       Global.PlatformSettings.TextColor.ToSystemDrawing());
                }

                IwColor color = Global.PlatformSettings.GizmoColor;
                if (zTransformSelected == true)
                    color = Global.PlatformSettings.GizmoSelectionColor;

                if (GizmoCommandMode.MinimalEditingGizmos == false)
                {
                    Global.Device.SetTransform(TransformState.View, SlimDX.Matrix.Translation(0, 0, c) * parentAccumulatedAndDragMatrix);
                    // D3DX cylinders are centered on their origin along z, so moving by c (half
                    // the length) makes the stem start at the gizmo origin. A negative length is
                    // made positive because the translation already carries the sign.
                    SlimDX.Direct3D9.Mesh myCylinderMesh = Mesh.CreateCylinder(Global.Device, thickness, thickness, Math.Abs(myEditValueRadius), 10, 1);
                    viewport.DrawMesh(Global.ActiveViewport.ScreenSpaceEffect, myCylinderMesh,
                        Global.Device.GetTransform(TransformState.View).GetIwMatrix(),
                        color);

                    Global.Device.SetTransform(TransformState.View, SlimDX.Matrix.Translation(0, 0, myAxisLength) * parentAccumulatedAndDragMatrix);
                    Mesh myConeMesh = null;
                    // A negative value swaps the cone's radii, so the point faces the negative
                    // direction.
                    if (editValue < 0)
                        myConeMesh = Mesh.CreateCylinder(Global.Device, (float)0, coneRadius, Math.Abs(d), 10, 1);
                    else
                        myConeMesh = Mesh.CreateCylinder(Global.Device, coneRadius, (float)0, Math.Abs(d), 10, 1);
                    
                    viewport.DrawMesh(Global.ActiveViewport.ScreenSpaceEffect, myConeMesh,
                        Global.Device.GetTransform(TransformState.View).GetIwMatrix(),
                        color);
                    // Meshes are created and disposed each frame, so nothing outlives this render
                    // call.
                    myConeMesh.Dispose();
                    myCylinderMesh.Dispose();
                }
                Mesh mySphere = Mesh.CreateSphere(Global.Device, coneRadius, 10, 10);
                Global.Device.SetTransform(TransformState.View, SlimDX.Matrix.Translation(0, 0, (float)0) * parentAccumulatedAndDragMatrix);

                viewport.DrawMesh(Global.ActiveViewport.ScreenSpaceEffect, mySphere,
                    Global.Device.GetTransform(TransformState.View).GetIwMatrix(),
                    color);

                mySphere.Dispose();
            }
            else // Otherwise, regenerate the wires
            {
                Global.Device.SetTransform(TransformState.View, GetWorldPlacement().GetSlimDXMatrix());
                this.Invalidate(ValidationTypes.Geometry);
                UpdateGraphicCache();

                GraphicCache.Draw(viewport, this);
            }


        }        
    }
}
