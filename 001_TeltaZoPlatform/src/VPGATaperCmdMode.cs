/*
 * Runs an interactive taper deformation on the current subdivision object. BeginMode seeds a
 * vertical axis through the bottom centre of the object's local bounding box, creates three gizmos
 * and shows the mode in the property grid. Property setters and gizmo callbacks funnel into
 * SendCommand, which builds a new IwTaperDeformer from the shared axis, start and end points,
 * amount and curve values and sends it through the taper command. Only the first send is applied
 * directly; each later one first undoes the previous result, so edits replace the taper rather
 * than stacking. The isAxisToggled flag decides whether the axis comes from the bounding box or
 * from where the pivot gizmo was dragged.
 */
using System.Collections.Generic;
using System.Windows.Input;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    /// <summary>
    /// CmdMode that tapers the current subdivision object along a chosen axis
    /// </summary>
    public class VPGATaperCmdMode : VPGAPointCollectionCmdMode
    {
        /// <summary>
        /// Mouse-wheel gizmo whose EditValue becomes curveAmount; it is placed at the midpoint of
        /// the axis line.
        /// </summary>
        private MouseWheelGizmo curvatureGizmo { get; set; }
        /// <summary>
        /// Mouse-wheel gizmo whose EditValue becomes amount; it is placed at the end point of the
        /// axis line.
        /// </summary>
        private MouseWheelGizmo taperGizmo { get; set; }
        /// <summary>
        /// Transform gizmo at the axis start point; moving or rotating it redefines the axis
        /// through UpdateAxisGizmo, and its local axes are also the reference for the cross
        /// products that orient the two wheel gizmos.
        /// </summary>
        private TransformGizmo PivotPointGizmo { get; set; }
        /// <summary>
        /// Length of the bounding box along the chosen axis, written by
        /// CreateTaperDeformerAttributes; UpdateAxisGizmo reuses it so a rotated axis keeps the
        /// same length.
        /// </summary>
        private double height;

        #region public variables

        private double taperAmount;
        private double taperGizmoAmount;
        private double arcAmount;
        private double arcGizmoAmount;

        /// <summary>
        /// True once the pivot gizmo has been moved; while set, SendCommand and SnapGizmoPlacements
        /// keep the gizmo-defined axis instead of rebuilding it from the bounding box. Setting
        /// AxisToggle clears it.
        /// </summary>
        private bool isAxisToggled;

        private IwCurveType curve;

        [System.ComponentModel.Description("")]
        [Param(Title = "Taper Curve", Default = IwCurveType.Arc)]
        [System.ComponentModel.Category("Taper Parameters")]
        [System.ComponentModel.DisplayName("Curve")]
        public IwCurveType Curve
        {
            get
            {
                return curve;
            }
            set
            {
                curve = value;
                // Each change re-runs the deformation, which undoes the previous taper result
                // before sending the new one.
                SendCommand();
            }
        }

        private double curveAmount;
        [Param(Title = "Taper Curve", Default = 0.0)]
        [System.ComponentModel.Category("Taper Parameters")]
        [System.ComponentModel.DisplayName("Curve")]
        [System.ComponentModel.Description("")]
        public double CurveAmount
        {
            get
            {
                return curveAmount;
            }
            set
            {
                curveAmount = value;
                // Mirrored into the wheel gizmo so both controls show the same value.
                curvatureGizmo.EditValue = value;
                SendCommand();
            }
        }

        private double amount;
        [System.ComponentModel.Browsable(true)]
        [Param(Title = "Taper Amount", Default = 0.0)]
        [System.ComponentModel.Category("Taper Parameters")]
        [System.ComponentModel.DisplayName("Taper Amount")]
        [System.ComponentModel.Description("")]
        public double Amount
        {
            get
            {
                return amount;
            }
            set
            {
                amount = value;
                // Mirrored into the taper wheel gizmo so both controls show the same value.
                taperGizmo.EditValue = amount;
                SendCommand();
            }
        }

        private IwTaperAxisToggle axisToggle;
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Lets you select the gizmo axis around which to taper")]
        [Param(Title = "Taper Axis", Default = IwTaperAxisToggle.Z_zero)]
        [System.ComponentModel.Category("Taper Parameters")]
        [System.ComponentModel.DisplayName("Taper Axis")]
        public IwTaperAxisToggle AxisToggle
        {
            get
            {
                return axisToggle;
            }
            set
            {
                axisToggle = value;
                // Clearing the flag discards any axis set by dragging the pivot gizmo; the axis,
                // end points and gizmo placements are rebuilt from the bounding box for the new
                // choice before the deformation is resent.
                isAxisToggled = false;
                CreateTaperDeformerAttributes();

                SendCommand();
            }
        }

        /// <summary>
        /// Command that applies the taper to the object through SubDExec; SendCommand swaps in a
        /// fresh deformer before every send.
        /// </summary>
        public TaperSelectedCmd taperObject { get; set; }
        public IwTaperDeformer taperDeformer { get; set; }
        #endregion public variables
        #region private variables

        /// <summary>
        /// Start and end of the taper axis; endPoint is startPoint plus axis, with axis already
        /// scaled to the object's extent.
        /// </summary>
        private IwVector3d startPoint = new IwVector3d();
        private IwVector3d endPoint = new IwVector3d();
        /// <summary>
        /// Two-point copy of the axis ends that Render draws as a red line.
        /// </summary>
        private IwTArray<IwVector3d> longLine = new IwTArray<IwVector3d>();
        /// <summary>
        /// Axis base point, the centre of the bounding box face at the minimum of the chosen axis.
        /// </summary>
        private IwVector3d placement = new IwVector3d();
        private IwVector3d axis = new IwVector3d();
        /// <summary>
        /// Node placement of the object, refreshed on each Render and passed to the deformer.
        /// </summary>
        private IwAxis2Placement origin = new IwAxis2Placement();
        private IwAxis2Placement gizmoOrigin = new IwAxis2Placement();
        /// <summary>
        /// True until the first send of a session; tells SendCommand whether there is a previous
        /// result to undo.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        private bool firstDeform = true;
        private IwExtent3d bBox = new IwExtent3d();

        #endregion private variables
        #region constructor

        /// <summary>
        /// Starts on Z_zero with firstDeform set, so the first SendCommand sends without undoing.
        /// </summary>
        public VPGATaperCmdMode()
            : base()
        {
            firstDeform = true;
            taperObject = new TaperSelectedCmd(SubDExec);
            taperDeformer = new IwTaperDeformer();
            axisToggle = IwTaperAxisToggle.Z_zero;
        }

        #endregion constructor
        #region functions

        [System.ComponentModel.Browsable(false)]
        public BendSelectedCmd bendObject { get; set; }

        public override void SendCommand()
        {
            // Without a dragged axis, the axis is rebuilt from the current bounding box on every
            // send.
            if (!isAxisToggled)
            {
                CreateTaperDeformerAttributes();

                startPoint = placement;
                endPoint = startPoint + axis;

            }

            // The fourth argument is the axis midpoint; for start (0,0,-1) and end (0,0,3) it is
            // (0,0,-1) + 0.5*(0,0,4) = (0,0,1).
            taperDeformer = new IwTaperDeformer(origin, axis, gizmoOrigin, startPoint + .5 * (endPoint - startPoint), amount, curveAmount, axisToggle, curve);
            taperObject.taperDeformer = taperDeformer;

             // The first send adds a result to the undo history; each later send undoes that
             // result and sends again, so the object carries a single taper built from the latest
             // values.
             if (firstDeform)
             {
                 taperObject.Send();
                 firstDeform = !firstDeform;
             }
              else
              {
                  SubDExec.Undo();
                  taperObject.Send();
              }
        }

        public void CreateTaperDeformerAttributes()
        {
            // The axis runs from the centre of the box face at the minimum of the chosen axis to
            // the opposite face, so its length equals the box extent along that axis.
            bBox = SubDObject.LocalBoundingBox;
            TeltaZo.Poly.IwPolyBrep controlMesh = SubDExec.ControlMesh;
            IwTArray<TeltaZo.Poly.IwPolyVertex> vertices = controlMesh.GetPolyVertices();

            // The three X choices set identical geometry here, as do the three Y and the three Z
            // choices; the suffix reaches the deformer only through axisToggle. Example for box
            // min (0,0,0), max (2,4,6): placement (0,2,3), height 2, axis (2,0,0), end (2,2,3).
            if (axisToggle == IwTaperAxisToggle.minusX_zero)
            {
                axis = new IwVector3d(1, 0, 0);
                placement.x = bBox.Min.x; ;
                placement.y =   (bBox.Max.y + bBox.Min.y) / 2;
                placement.z = (bBox.Max.z + bBox.Min.z) / 2;
                height = bBox.Max.x - bBox.Min.x;
                axis *= height;
            }
            if (axisToggle == IwTaperAxisToggle.minusX_max)
            {
                axis = new IwVector3d(1, 0, 0);
                placement.x = bBox.Min.x; ;
                placement.y = (bBox.Max.y + bBox.Min.y) / 2;
                placement.z = (bBox.Max.z + bBox.Min.z) / 2;
                height = bBox.Max.x - bBox.Min.x;
                axis *= height;
            }
            if (axisToggle == IwTaperAxisToggle.minusX_min)
            {
                axis = new IwVector3d(1, 0, 0);
                placement.x = bBox.Min.x; ;
                placement.y = (bBox.Max.y + bBox.Min.y) / 2;
                placement.z = (bBox.Max.z + bBox.Min.z) / 2;
                height = bBox.Max.x - bBox.Min.x;
                axis *= height;
            }

            if (axisToggle == IwTaperAxisToggle.zero_minusY)
            {
                axis = new IwVector3d(0, 1, 0);
                placement.y = bBox.Min.y; ;
                placement.x = (bBox.Max.x + bBox.Min.x) / 2;
                placement.z = (bBox.Max.z + bBox.Min.z) / 2;
                height = bBox.Max.y - bBox.Min.y;
                axis *= height;
            }
            if (axisToggle == IwTaperAxisToggle.max_minusY)
            {
                axis = new IwVector3d(0, 1, 0);
                placement.y = bBox.Min.y; ;
                placement.x = (bBox.Max.x + bBox.Min.x) / 2;
                placement.z = (bBox.Max.z + bBox.Min.z) / 2;
                height = bBox.Max.y - bBox.Min.y;
                axis *= height;
            }
            if (axisToggle == IwTaperAxisToggle.min_minusY)
            {
                axis = new IwVector3d(0, 1, 0);
                placement.y = bBox.Min.y; ;
                placement.x = (bBox.Max.x + bBox.Min.x) / 2;
                placement.z = (bBox.Max.z + bBox.Min.z) / 2;
                height = bBox.Max.y - bBox.Min.y;
                axis *= height;
            }
            // Same box with Z_zero: placement (1,2,0), height 6, axis (0,0,6), end (1,2,6).
            if (axisToggle == IwTaperAxisToggle.Z_zero)
            {
                axis = new IwVector3d(0, 0, 1);
                placement.x = (bBox.Max.x + bBox.Min.x) / 2;
                placement.y = (bBox.Max.y + bBox.Min.y) / 2;
                placement.z = bBox.Min.z;
                height = bBox.Max.z - bBox.Min.z;
                axis *= height;
            }
            if (axisToggle == IwTaperAxisToggle.Z_max)
            {
                axis = new IwVector3d(0, 0, 1);
                placement.x = (bBox.Max.x + bBox.Min.x) / 2;
                placement.y = (bBox.Max.y + bBox.Min.y) / 2;
                placement.z = bBox.Min.z;
                height = bBox.Max.z - bBox.Min.z;
                axis *= height;
            }
            if (axisToggle == IwTaperAxisToggle.Z_min)
            {
                axis = new IwVector3d(0, 0, 1);
                placement.x = (bBox.Max.x + bBox.Min.x) / 2;
                placement.y = (bBox.Max.y + bBox.Min.y) / 2;
                placement.z = bBox.Min.z;
                height = bBox.Max.z - bBox.Min.z;
                axis *= height;
            }

            startPoint = placement;
            endPoint = startPoint + axis;

            // Rebuilt so Render draws the new axis.
            longLine.Clear();
            longLine.Add(startPoint);
            longLine.Add(endPoint);

            // The gizmo origin follows the axis base.
            gizmoOrigin.Origin = placement;

            // The snap methods read all three gizmos, so this method needs InitGizmos to have
            // created them; the pivot gizmo is placed first here, so the wheel gizmos are oriented
            // from its new axes.
            SnapAxisToggleGIzmoPlacement();
            SnapCurvatureGizmoPlacement();
            SnapTaperGizmoPlacement();
        }

        public override void Render(object platformData)
        {
            //Should only need to snap to a new location when the axis is toggled, or when the command mode starts
            SnapTaperGizmoPlacement();
            SnapCurvatureGizmoPlacement();

            // Draws the axis in red in screen space from the two ends held in longLine.
            Viewport view = platformData as Viewport;
                        view.DrawScreenSpaceLine(longLine[0], longLine[1], 1.0, System.Windows.Media.Colors.Red, false);
            // Marks the mesh as modified and invalidates render buffers so the latest taper result
            // is drawn.
            SubDExec.OnMeshModified(GeomOperationTypes.Unknown);
            SubDObject.Invalidate(ValidationTypes.RenderBuffers);

            // Captured after drawing, so the next SendCommand passes the object's current node
            // placement to the deformer.
            origin = SubDObject.NodePlacement;
        }

        /// <summary>
        /// Each gizmo is disposed and set to null, so repeated calls and ShowGizmos skip it.
        /// </summary>
        public override void DeleteGizmos()
        {
            if (taperGizmo != null)
            {
                taperGizmo.Dispose();
                taperGizmo = null;
            }

            if (PivotPointGizmo != null)
            {
                PivotPointGizmo.Dispose();
                PivotPointGizmo = null;
            }

            if (curvatureGizmo != null)
            {
                curvatureGizmo.Dispose();
                curvatureGizmo = null;
            }
        }

        public override void InitGizmos()
        {
            // With no current selection, ErrorStartingMode is set and no gizmos are created.
            if (SubDExec.CurrentSelection == null)
            {
                ErrorStartingMode = true;
            }
            else
            {
                // Its ScaleZ display is off; only position and orientation of this gizmo matter to
                // the axis.
                PivotPointGizmo = new TransformGizmo("PivotPointGizmo", Global.OpenContext.GizmoObjContainer, SubDObject, UpdateAxisGizmo, null);
                PivotPointGizmo.displayScale = false;

                curvatureGizmo = new MouseWheelGizmo("TwistAngleGizmo", Global.OpenContext.GizmoObjContainer, SubDObject, 100, UpdateCurvatureGizmo, true);
                // Non-integer editing lets amounts take fractional values.
                curvatureGizmo.isIntegerValue = false;
                curvatureGizmo.EditValue = 0.0;

                taperGizmo = new MouseWheelGizmo("TaperGizmo", Global.OpenContext.GizmoObjContainer, SubDObject, 100, UpdateTaperGizmo, true);
                taperGizmo.isIntegerValue = false;
                taperGizmo.EditValue = 0.0;

                // Unless the axis was toggled, this recomputes the axis from the bounding box
                // before placing all three gizmos.
                SnapGizmoPlacements();
            }
        }

        /// <summary>
        /// Takes the wheel value as the new curve amount, writing the field rather than the
        /// property so the value is not pushed back to the gizmo and SendCommand runs once; the
        /// grid refresh makes CurveAmount show the new value.
        /// </summary>
        public void UpdateCurvatureGizmo(IwObjectInWorld node, MouseWheelGizmo gizmo)
        {
            arcAmount = curveAmount;
            arcGizmoAmount = curvatureGizmo.EditValue;
            curveAmount = arcGizmoAmount;

            SendCommand();
            GlobalFramework.UICallback.RefreshPropertyGrid();
        }

        /// <summary>
        /// Same flow as UpdateCurvatureGizmo for the taper amount, but wheel changes are ignored
        /// while nothing is selected.
        /// </summary>
        public void UpdateTaperGizmo(IwObjectInWorld node, MouseWheelGizmo gizmo)
        {
            if (SubDExec.CurrentSelection == null)
            {
                return;
            }

            taperAmount = amount;
            taperGizmoAmount = taperGizmo.EditValue;
            amount = taperGizmoAmount;

            SendCommand();
            GlobalFramework.UICallback.RefreshPropertyGrid();
        }

        /// <summary>
        /// Rebuilds the taper axis from the pivot gizmo: its origin becomes the start point, and
        /// its local axis matching the chosen X, Y or Z family is unitized and scaled by height.
        /// Example: height 6 and a gizmo Z axis of (0,0,2) give axis (0,0,6) and end = start +
        /// (0,0,6).
        /// </summary>
        public void UpdateAxisGizmo(IwObjectInWorld node, TransformGizmo gizmo, bool executeTrans)
        {
            // From here on, SendCommand and SnapGizmoPlacements stop rebuilding the axis from the
            // bounding box until AxisToggle is set again.
            isAxisToggled = true;
            IwVector3d newAxis;
            IwVector3d newPlacement = gizmo.LocalPlacement.Origin;

            newAxis = new IwVector3d();

            if (axisToggle == IwTaperAxisToggle.Z_max ||
                axisToggle == IwTaperAxisToggle.Z_min ||
                axisToggle == IwTaperAxisToggle.Z_zero)
            {
                newAxis = gizmo.LocalPlacement.ZAxis;
            }
            if (axisToggle == IwTaperAxisToggle.minusX_min ||
                axisToggle == IwTaperAxisToggle.minusX_max ||
                axisToggle == IwTaperAxisToggle.minusX_zero)
            {
                newAxis = gizmo.LocalPlacement.XAxis;
            }

            if (axisToggle == IwTaperAxisToggle.zero_minusY ||
                axisToggle == IwTaperAxisToggle.max_minusY ||
                axisToggle == IwTaperAxisToggle.min_minusY)
            {
                newAxis = gizmo.LocalPlacement.YAxis;
            }

            startPoint = gizmo.LocalPlacement.Origin;

            // Unitizing first makes the axis length equal height whatever length the gizmo axis
            // has.
            newAxis.Unitize();

            axis = newAxis;
            placement = startPoint;

            axis *= height;
            endPoint = startPoint + (height * newAxis);

            longLine.Clear();
            longLine.Add(startPoint);
            longLine.Add(endPoint);

            gizmoOrigin.Origin = placement;

            // With isAxisToggled already set, this only re-places the gizmos around the new axis.
            SnapGizmoPlacements();

            SendCommand();
            GlobalFramework.UICallback.RefreshPropertyGrid();
        }

        /// <summary>
        /// Only invalidates render buffers; no deformation is sent.
        /// </summary>
        public void OnCommandPropChange(object sender, System.ComponentModel.PropertyChangedEventArgs propChangeArg)
        {
            SubDObject.Invalidate(ValidationTypes.RenderBuffers);
        }

        public override void ShowGizmos()
        {
            if (curvatureGizmo != null)
            {
                curvatureGizmo.IsVisible = true;
            }

            if (PivotPointGizmo != null)
            {
                PivotPointGizmo.IsVisible = true;
            }

            if (taperGizmo != null)
            {
                taperGizmo.IsVisible = true;
            }
        }

        /// <summary>
        /// Unless the pivot gizmo defined the axis, recomputes it from the bounding box, then
        /// places the taper gizmo at the end, the curvature gizmo at the midpoint and the pivot at
        /// the start. The pivot is placed last here, so the wheel gizmos are oriented from its
        /// previous axes.
        /// </summary>
        public override void SnapGizmoPlacements()
        {
            if (!isAxisToggled)
            {
                CreateTaperDeformerAttributes();
            }
            SnapTaperGizmoPlacement();
            SnapCurvatureGizmoPlacement();
            SnapAxisToggleGIzmoPlacement();
        }

        /// <summary>
        /// Places the taper wheel at the axis end, oriented from cross products of the axis with
        /// the pivot gizmo's local axes; if axisToggle matches none of the three families, a
        /// default placement is used.
        /// </summary>
        public void SnapTaperGizmoPlacement()
        {
            IwAxis2Placement gizmoPlacement = new IwAxis2Placement();

            if (axisToggle == IwTaperAxisToggle.Z_max ||
                axisToggle == IwTaperAxisToggle.Z_min ||
                axisToggle == IwTaperAxisToggle.Z_zero)
            {
                IwVector3d zAxis, yAxis;
                axis.CrossProduct(PivotPointGizmo.LocalPlacement.XAxis, out zAxis);
                axis.CrossProduct(PivotPointGizmo.LocalPlacement.YAxis, out yAxis);
                gizmoPlacement = new IwAxis2Placement(endPoint, yAxis, zAxis);
            }

            if (axisToggle == IwTaperAxisToggle.minusX_min ||
                axisToggle == IwTaperAxisToggle.minusX_max ||
                axisToggle == IwTaperAxisToggle.minusX_zero)
            {
                IwVector3d xAxis, zAxis;

                axis.CrossProduct(PivotPointGizmo.LocalPlacement.YAxis, out xAxis);
                axis.CrossProduct(PivotPointGizmo.LocalPlacement.ZAxis, out zAxis);

                gizmoPlacement = new IwAxis2Placement(endPoint, axis, zAxis);
            }

            if (axisToggle == IwTaperAxisToggle.zero_minusY ||
                axisToggle == IwTaperAxisToggle.max_minusY ||
                axisToggle == IwTaperAxisToggle.min_minusY)
            {
                IwVector3d xAxis, yAxis;

                axis.CrossProduct(PivotPointGizmo.LocalPlacement.ZAxis, out xAxis);
                gizmoPlacement = new IwAxis2Placement(endPoint, xAxis, axis);
            }
            taperGizmo.LocalPlacement = gizmoPlacement;
        }

        public void SnapCurvatureGizmoPlacement()
        {
            IwAxis2Placement gizmoPlacement = new IwAxis2Placement();
            // The axis midpoint, the same point SendCommand passes to the deformer.
            IwVector3d point = startPoint + (.5 * (endPoint - startPoint));

            if (axisToggle == IwTaperAxisToggle.Z_max ||
                axisToggle == IwTaperAxisToggle.Z_min ||
                axisToggle == IwTaperAxisToggle.Z_zero)
            {
                IwVector3d xAxis, yAxis, twzAxis;
                axis.CrossProduct(PivotPointGizmo.LocalPlacement.XAxis, out xAxis);
                PivotPointGizmo.LocalPlacement.YAxis.CrossProduct(axis, out yAxis);
                gizmoPlacement = new IwAxis2Placement(point, yAxis, xAxis);
            }

            if (axisToggle == IwTaperAxisToggle.minusX_min ||
                axisToggle == IwTaperAxisToggle.minusX_max ||
                axisToggle == IwTaperAxisToggle.minusX_zero)
            {
                IwVector3d xAxis, zAxis;

                axis.CrossProduct(PivotPointGizmo.LocalPlacement.YAxis, out xAxis);
                PivotPointGizmo.LocalPlacement.ZAxis.CrossProduct(axis, out zAxis);
                gizmoPlacement = new IwAxis2Placement(point, axis, zAxis);
            }

            if (axisToggle == IwTaperAxisToggle.zero_minusY ||
                axisToggle == IwTaperAxisToggle.max_minusY ||
                axisToggle == IwTaperAxisToggle.min_minusY)
            {
                IwVector3d xAxis, yAxis;

                axis.CrossProduct(PivotPointGizmo.LocalPlacement.ZAxis, out xAxis);
                gizmoPlacement = new IwAxis2Placement(point, xAxis, axis);
            }

            curvatureGizmo.LocalPlacement = gizmoPlacement;
        }

        /// <summary>
        /// Places the pivot gizmo at startPoint, so dragging it moves the axis base that
        /// UpdateAxisGizmo reads back.
        /// </summary>
        public void SnapAxisToggleGIzmoPlacement()
        {
            IwAxis2Placement gizmoPlacement = new IwAxis2Placement();

            if (axisToggle == IwTaperAxisToggle.Z_max ||
                axisToggle == IwTaperAxisToggle.Z_min ||
                axisToggle == IwTaperAxisToggle.Z_zero)
            {
                IwVector3d xAxis, yAxis;
                axis.CrossProduct(PivotPointGizmo.LocalPlacement.XAxis, out xAxis);
                PivotPointGizmo.LocalPlacement.YAxis.CrossProduct(axis, out yAxis);
                gizmoPlacement = new IwAxis2Placement(startPoint, yAxis, xAxis);
            }

            if (axisToggle == IwTaperAxisToggle.minusX_min ||
                 axisToggle == IwTaperAxisToggle.minusX_max ||
                 axisToggle == IwTaperAxisToggle.minusX_zero)
            {
                IwVector3d xAxis, zAxis;

                axis.CrossProduct(PivotPointGizmo.LocalPlacement.YAxis, out xAxis);
                PivotPointGizmo.LocalPlacement.ZAxis.CrossProduct(axis, out zAxis);

                gizmoPlacement = new IwAxis2Placement(startPoint, axis, zAxis);
            }

            if (axisToggle == IwTaperAxisToggle.zero_minusY ||
                axisToggle == IwTaperAxisToggle.max_minusY ||
                axisToggle == IwTaperAxisToggle.min_minusY)
            {
                IwVector3d xAxis, yAxis;

                axis.CrossProduct(PivotPointGizmo.LocalPlacement.ZAxis, out xAxis);
                gizmoPlacement = new IwAxis2Placement(startPoint, xAxis, axis);
            }

            PivotPointGizmo.LocalPlacement = gizmoPlacement;
        }

        #endregion functions

        #region command functions

        /// <summary>
        /// Forwards the cursor position and a blend value to the gizmo container.
        /// </summary>
        public override void MouseMove(object platformData)
        {
            IwMouseData mouse = platformData as IwMouseData;
            int x = mouse.X;
            int y = mouse.Y;
            double blend = 1.0;
            blend = 1.0 - IwMath.ComputeBlend(blend, 2, 1.0, 1.0);
            Global.OpenContext.GizmoObjContainer.OnMove(x, y, blend);
        }

        /// <summary>
        /// Resets amounts and the axis choice to Z_zero by writing fields directly, so no
        /// deformation is sent until the user edits something; the default vertical axis is built
        /// here, then the gizmos are created and shown.
        /// </summary>
        public override void BeginMode(AbstractCommand workingCommand)
        {
             bBox = SubDObject.LocalBoundingBox;

            amount = 0.0;
            curveAmount =  0.0;

            axisToggle = IwTaperAxisToggle.Z_zero;
            origin = SubDObject.NodePlacement;
            axis = new IwVector3d(0, 0, 1);
            placement.x = (bBox.Max.x + bBox.Min.x) / 2;
            placement.y = (bBox.Max.y + bBox.Min.y) / 2;
            placement.z = bBox.Min.z;

            gizmoOrigin = new IwAxis2Placement(placement);

            // This local shadows the height field; the field is set by
            // CreateTaperDeformerAttributes when InitGizmos snaps the gizmos with isAxisToggled
            // clear.
            double height = bBox.Max.z - bBox.Min.z;
            axis *= height;
            startPoint = placement;
            endPoint = startPoint + axis;

            longLine.Clear();
            longLine.Add(startPoint);
            longLine.Add(endPoint);

            InitGizmos();
            ShowGizmos();

            // Shows this mode's taper properties in the property grid.
            GlobalFramework.UICallback.SetPropertyGridObject(this, null, false);
            Global.RepaintAllViews();
        }


        /// <summary>
        /// When command gizmos are enabled, the gizmos are re-snapped after a drag before the
        /// container's interaction ends.
        /// </summary>
        public override void MouseUp(object platformData)
        {
            if (Global.PlatformSettings.CommandGizmoEnabled)
            {
                SnapGizmoPlacements();
            }
            Global.OpenContext.GizmoObjContainer.OnEnd();
        }

        public override void MouseDown(object platformData)
        {
            IwMouseData mouse = platformData as IwMouseData;
            bool cancel = false;

            // The WPF event is checked first; the RightButton flag is used when no event is
            // attached.
            if (mouse.Event != null && mouse.Event.RightButton == MouseButtonState.Pressed)
                cancel = true;
            if (mouse.Event == null && mouse.RightButton)
                cancel = true;

            if (cancel)
            {
                //popping the command mode causes this object to be deleted.
                Global.CommandModeController.PopCommandMode(true);
                Global.RepaintAllViews();
            }
            else
            {
                // Left-button presses start a gizmo interaction at the cursor.
                Global.OpenContext.GizmoObjContainer.OnBegin(mouse.X, mouse.Y);
            }
        }

        /// <summary>
        /// Removes the gizmos and axis line and sets firstDeform back to true, so the first
        /// SendCommand of a new session does not undo this session's result.
        /// </summary>
        public override void EndMode()
        {
            DeleteGizmos();
            longLine.Clear();
            taperAmount = 0.0;
            curveAmount = 0;
            firstDeform = true;
            RemoveCurrentMode();
        }

        public override string ToString()
        {
            return "Taper Command Mode";
        }
        #endregion command functions
    }
}
