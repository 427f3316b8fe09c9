using System;
using Colors = System.Windows.Media.Colors;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.SubdivisionLibrary.GlobalFramework;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Gizmo with a move arrow, a rotation ring and a scale block for each of its local X, Y and Z
    /// axes. A drag changes LocalPlacement and leaves the step in DeltaLocalPlacement: a
    /// translation or rotation since the last move, or for scaling the total scale since the drag
    /// (or ResetLastScale) began. The update callback is called after every step.
    /// </summary>
    public class TransformGizmo : Gizmo
    {
        /// <summary>
        /// Called after each change of the gizmo. executeTransform is true for a one-off change,
        /// such as a typed value, and false for the steps of a drag.
        /// </summary>
        public delegate void UpdateTransformGizmoCallback(IwObjectInWorld node, TransformGizmo gizmo, bool executeTransform);

        /// <summary>A move step, in the frame of LocalPlacement's parent.</summary>
        public delegate void UpdateGizmoTranslationCallback(IwObjectInWorld node, IwVector3d movement);

        /// <summary>A rotation step about the line through origin along axis.</summary>
        public delegate void UpdateGizmoRotationCallback(IwObjectInWorld node, IwVector3d origin, IwVector3d axis, double angleDeg);

        /// <summary>Handles that can be left out of the gizmo.</summary>
        [Flags]
        public enum SuppressSubGizmoFlags
        {
            None = 0,
            /// <summary>Only the X and Y move arrows are shown.</summary>
            Move2dOnlyXY = 1
        }

        /// <summary>The handles, in the order of their pick primitives.</summary>
        private enum Part
        {
            MoveX, MoveY, MoveZ, RotateX, RotateY, RotateZ, ScaleX, ScaleY, ScaleZ
        }

        private const int PartCount = 9;

        public UpdateTransformGizmoCallback UpdateTransformGizmoEvent;
        public UpdateGizmoTranslationCallback UpdateGizmoTranslationEvent;
        public UpdateGizmoRotationCallback UpdateGizmoRotationEvent;

        /// <summary>Whether the scale blocks are shown.</summary>
        public bool displayScale = true;

        /// <summary>Set by the sub-object selection mode from its soft selection option.</summary>
        public bool softSelectionEnabled;

        /// <summary>
        /// The rotation applied in the current drag. With AngleLockDivide above zero it is kept
        /// to multiples of that angle.
        /// </summary>
        public double lockedTotalAngle;

        public SuppressSubGizmoFlags ComponentSuppressionFlags { get; set; }

        public double Radius { get; private set; }

        private readonly AbsScreenSpaceEdgeGCM[] m_meshes = new AbsScreenSpaceEdgeGCM[PartCount];
        private readonly bool[] m_displayed = new bool[PartCount];
        private readonly bool[] m_selected = new bool[PartCount];

        /// <summary>+1 or -1 per axis, to turn the handles towards the viewer.</summary>
        private readonly double[] m_axisSigns = { 1.0, 1.0, 1.0 };

        private bool m_needsUpdate = true;
        private bool m_onlySelectedVisible;
        private int m_lastMouseX;
        private int m_lastMouseY;
        private double m_rawTotalAngle;
        private double m_scaleStartParam;
        private IwVector3d m_currentScale = new IwVector3d(1.0, 1.0, 1.0);
        private int m_dimension = 3;

        public TransformGizmo(string gizmoName, Node owner, IwObjectInWorld nodeToEdit,
            UpdateTransformGizmoCallback gizmoCallback, GizmoOnEndCallback onEndCallback = null)
            : base(gizmoName, owner, nodeToEdit)
        {
            UpdateTransformGizmoEvent = gizmoCallback;
            GizmoOnEndEvent = onEndCallback;
            AngleLockDivide = 0.0;
            Radius = OnePixelSize * Global.PlatformSettings.GizmoSize;

            for (int i = 0; i < PartCount; i++)
            {
                m_meshes[i] = AbsScreenSpaceEdgeGCM.CreateInFactory(Colors.Yellow, GraphicsCacheObjType.Gizmo, true);
            }
        }

        #region Queries

        public override bool AnythingSelected()
        {
            for (int i = 0; i < PartCount; i++)
            {
                if (m_selected[i])
                {
                    return true;
                }
            }
            return false;
        }

        private static int AxisOf(Part part)
        {
            return (int)part % 3;
        }

        /// <summary>The handle's axis in the frame of LocalPlacement's parent.</summary>
        private IwVector3d LocalAxis(int axis)
        {
            IwVector3d v = axis == 0 ? LocalPlacement.XAxis : (axis == 1 ? LocalPlacement.YAxis : LocalPlacement.ZAxis);
            return m_axisSigns[axis] * v;
        }

        private IwVector3d WorldAxis(int axis)
        {
            IwAxis2Placement world = GetWorldPlacement();
            IwVector3d v = axis == 0 ? world.XAxis : (axis == 1 ? world.YAxis : world.ZAxis);
            return m_axisSigns[axis] * v;
        }

        private static IwVector3d UnitAxis(int axis)
        {
            return axis == 0 ? IwVector3d.UnitX : (axis == 1 ? IwVector3d.UnitY : IwVector3d.UnitZ);
        }

        private bool IsSuppressed(Part part)
        {
            if ((ComponentSuppressionFlags & SuppressSubGizmoFlags.Move2dOnlyXY) != 0)
            {
                return part != Part.MoveX && part != Part.MoveY;
            }
            if (part >= Part.ScaleX && !displayScale)
            {
                return true;
            }
            // A single point cannot be turned or scaled about itself.
            return m_dimension == 0 && part >= Part.RotateX;
        }

        #endregion

        #region Settings

        /// <summary>The dimension of what the gizmo edits: 0 for a point, up to 3 for a solid.</summary>
        public void SetDimension(int dimension, IwVector3d dimensionVector)
        {
            if (m_dimension != dimension)
            {
                m_needsUpdate = true;
            }
            m_dimension = dimension;
        }

        /// <summary>
        /// Turns each axis's handles to the side facing the viewer: an axis is flipped when the view
        /// looks along it.
        /// </summary>
        public void SetOptimalViewingOrientation(bool sideOn, bool topOn, bool frontFacing)
        {
            m_axisSigns[0] = sideOn ? -1.0 : 1.0;
            m_axisSigns[1] = topOn ? -1.0 : 1.0;
            m_axisSigns[2] = frontFacing ? -1.0 : 1.0;
            m_needsUpdate = true;
            Invalidate(ValidationTypes.ScreenSize);
        }

        /// <summary>While the mouse is down only the selected handles are shown.</summary>
        public void SetComponentVisibility(bool mouseIsDown)
        {
            m_onlySelectedVisible = mouseIsDown;
        }

        /// <summary>The next scale step starts again from a scale of 1.</summary>
        public void ResetLastScale()
        {
            m_currentScale = new IwVector3d(1.0, 1.0, 1.0);
        }

        #endregion

        #region Transform steps

        /// <summary>
        /// Moves LocalPlacement by the vector (in the frame of LocalPlacement's parent) and makes
        /// the move the delta.
        /// </summary>
        private void Translate(IwVector3d movement)
        {
            IwAxis2Placement step = new IwAxis2Placement(movement);
            m_localPlacement = m_localPlacement.TransformAxis2Placement(step);
            m_deltaLocalPlacement = step;
            if (UpdateGizmoTranslationEvent != null)
            {
                UpdateGizmoTranslationEvent(DisplayNode, movement);
            }
        }

        /// <summary>
        /// Turns LocalPlacement about the line through origin along axis, both in the frame of
        /// LocalPlacement's parent, and makes the turn the delta.
        /// </summary>
        public void RotateAboutAxis(double angleDeg, IwVector3d origin, IwVector3d axis)
        {
            IwAxis2Placement step = new IwAxis2Placement(false);
            step.RotateAboutAxisAtPointDegrees(angleDeg, origin, axis);
            m_localPlacement = m_localPlacement.TransformAxis2Placement(step);
            m_deltaLocalPlacement = step;
            if (UpdateGizmoRotationEvent != null)
            {
                UpdateGizmoRotationEvent(DisplayNode, origin, axis, angleDeg);
            }
        }

        /// <summary>Sets the scale along one axis, relative to the start of the scaling.</summary>
        private void ScaleAxis(int axis, double factor)
        {
            m_currentScale[axis] = factor;
            IwAxis2Placement step = new IwAxis2Placement(false);
            step.Scale = m_currentScale;
            m_deltaLocalPlacement = step;
        }

        private void CallUpdate(bool executeTransform)
        {
            if (UpdateTransformGizmoEvent != null)
            {
                UpdateTransformGizmoEvent(DisplayNode, this, executeTransform);
            }
        }

        /// <summary>
        /// A typed value for the selected handle: a distance, an angle in degrees or a scale
        /// factor. It is applied once.
        /// </summary>
        public override void SetValue(double val)
        {
            for (int i = 0; i < PartCount; i++)
            {
                if (!m_selected[i])
                {
                    continue;
                }
                Part part = (Part)i;
                int axis = AxisOf(part);
                if (part <= Part.MoveZ)
                {
                    IwVector3d dir = LocalAxis(axis);
                    dir.Unitize();
                    Translate(val * dir);
                }
                else if (part <= Part.RotateZ)
                {
                    RotateAboutAxis(val, LocalPlacement.Origin, LocalAxis(axis));
                }
                else
                {
                    ResetLastScale();
                    ScaleAxis(axis, val);
                }
                CallUpdate(true);
            }
            Invalidate(ValidationTypes.GizmoContainer);
        }

        #endregion

        #region Dragging

        public override void OnBegin(int x, int y)
        {
            base.OnBegin(x, y);
            m_originalPlacement = m_localPlacement;
            m_lastMouseX = x;
            m_lastMouseY = y;

            for (int i = 0; i < PartCount; i++)
            {
                m_selected[i] = false;
            }
            SelectionHit hit = Global.GetClosestSelectionHit();
            if (hit.hitNode == this && hit.subCacheIndex >= 0 && hit.subCacheIndex < PartCount)
            {
                m_selected[hit.subCacheIndex] = true;
                Part part = (Part)hit.subCacheIndex;
                if (part >= Part.RotateX && part <= Part.RotateZ)
                {
                    m_rawTotalAngle = 0.0;
                    lockedTotalAngle = 0.0;
                }
                else if (part >= Part.ScaleX)
                {
                    ResetLastScale();
                    m_scaleStartParam = AxisParameter(AxisOf(part), x, y);
                }
            }
            Invalidate(ValidationTypes.ScreenSize);
        }

        public override void OnEnd()
        {
            base.OnEnd();
            if (m_hasBegun)
            {
                UICallback.CloseNumberWindow();
            }
            m_hasBegun = false;
            for (int i = 0; i < PartCount; i++)
            {
                m_selected[i] = false;
            }
            Invalidate(ValidationTypes.ScreenSize);
        }

        /// <summary>Where the mouse ray passes closest to the axis line, as a distance along it.</summary>
        private double AxisParameter(int axis, int x, int y)
        {
            IwVector3d rayStart, rayDir;
            Global.ActiveViewport.CreateWorldSpaceRay64(x, y, out rayStart, out rayDir);
            IwVector3d dir = WorldAxis(axis);
            dir.Unitize();
            double param, rayParam;
            IwGU.LineLineClosestPoint(GetWorldPlacement().Origin, dir, rayStart, rayDir, out param, out rayParam);
            return param;
        }

        public override void OnMove(int x, int y, double t)
        {
            base.OnMove(x, y, t);
            GizmoContainer.Acceleration = 1.0;
            GizmoContainer.EditOffset = false;

            for (int i = 0; i < PartCount; i++)
            {
                if (!m_selected[i])
                {
                    continue;
                }
                Part part = (Part)i;
                int axis = AxisOf(part);
                double shown;
                UICallbackClass.UnitType units = GizmoUnits;

                if (part <= Part.MoveZ)
                {
                    double step = AxisParameter(axis, x, y) - AxisParameter(axis, m_lastMouseX, m_lastMouseY);
                    IwVector3d dir = LocalAxis(axis);
                    dir.Unitize();
                    Translate(step * dir);
                    shown = LocalPlacement.Origin.DistanceBetween(m_originalPlacement.Origin);
                }
                else if (part <= Part.RotateZ)
                {
                    double angle = DragAngle(axis, x, y);
                    m_rawTotalAngle += angle;
                    double target = m_rawTotalAngle;
                    if (AngleLockDivide > IwMath.EffectiveZero)
                    {
                        target = Math.Round(m_rawTotalAngle / AngleLockDivide) * AngleLockDivide;
                    }
                    double delta = target - lockedTotalAngle;
                    lockedTotalAngle = target;
                    RotateAboutAxis(delta, LocalPlacement.Origin, LocalAxis(axis));
                    shown = lockedTotalAngle;
                    units = UICallbackClass.UnitType.DecimalValue;
                }
                else
                {
                    double current = AxisParameter(axis, x, y);
                    double factor = Math.Abs(m_scaleStartParam) > IwMath.EffectiveZero ? current / m_scaleStartParam : 1.0;
                    ScaleAxis(axis, factor);
                    shown = factor;
                    units = UICallbackClass.UnitType.DecimalValue;
                }

                CallUpdate(false);
                if (IsVisible)
                {
                    UICallback.LoadDoubleWindow(shown, x, y, units, true);
                }
            }

            m_lastMouseX = x;
            m_lastMouseY = y;
            Invalidate(ValidationTypes.ScreenSize);
        }

        /// <summary>
        /// The angle swept about the world axis between the last and the current mouse rays, where
        /// they cut the plane of the ring. Zero when the view is edge-on to the ring.
        /// </summary>
        private double DragAngle(int axis, int x, int y)
        {
            IwVector3d origin = GetWorldPlacement().Origin;
            IwVector3d normal = WorldAxis(axis);
            IwVector3d p0, d0, p1, d1;
            Global.ActiveViewport.CreateWorldSpaceRay64(m_lastMouseX, m_lastMouseY, out p0, out d0);
            Global.ActiveViewport.CreateWorldSpaceRay64(x, y, out p1, out d1);
            double t0, t1;
            bool parallel;
            if (!IwGU.LinePlaneIntersect(p0, d0, origin, normal, out t0, out parallel) ||
                !IwGU.LinePlaneIntersect(p1, d1, origin, normal, out t1, out parallel))
            {
                return 0.0;
            }
            IwVector3d from = (p0 + t0 * d0) - origin;
            IwVector3d to = (p1 + t1 * d1) - origin;
            if (from.IsZeroVector() || to.IsZeroVector())
            {
                return 0.0;
            }
            return normal.CCWAngleBetweenInDegrees(from, to);
        }

        #endregion

        #region Display

        public override void ValidateScreenSize(Viewport viewport)
        {
            double pixelSize = viewport.GetOnePixelSizeInWorldSpace(GetWorldPlacement().Origin);
            if (Math.Abs(pixelSize - OnePixelSize) / OnePixelSize > 0.1)
            {
                OnePixelSize = pixelSize;
                Radius = OnePixelSize * Global.PlatformSettings.GizmoSize;
                m_needsUpdate = true;
                Invalidate(ValidationTypes.ScreenSize);
            }
        }

        /// <summary>The handles are drawn the same way in every drawing mode.</summary>
        public override void Render(Viewport viewport, DrawingMode drawingMode)
        {
            Render(viewport);
        }

        public override void Render(Viewport viewport)
        {
            if (!IsVisible || !GizmoCommandMode.DisplayTransformGizmos)
            {
                return;
            }
            if (GizmoContainer.DraggingGizmo && Global.OpenContext.GizmoObjContainer.ActiveGizmo != this)
            {
                return;
            }

            ValidateScreenSize(viewport);
            if (m_needsUpdate)
            {
                CreateGizmoMesh();
                m_needsUpdate = false;
            }

            bool anySelected = AnythingSelected();
            for (int i = 0; i < PartCount; i++)
            {
                m_displayed[i] = !IsSuppressed((Part)i) && (!m_onlySelectedVisible || !anySelected || m_selected[i]);
            }

            IwMatrix mat = WorldTransformMatrix;
            try
            {
                Global.SetCurrentWorldTransform(mat);
                UpdateGraphicCache();

                AbsGraphicsCachePrimitiveList list = GraphicCache.GetPrimitiveList(0);
                if (list.PickablePrimitives == null)
                {
                    list.PickablePrimitives = new IwTArray<bool>();
                }
                list.PickablePrimitives.ReSet();
                for (int i = 0; i < PartCount; i++)
                {
                    list.PickablePrimitives.Add(m_displayed[i]);
                }

                for (int i = 0; i < PartCount; i++)
                {
                    if (m_displayed[i])
                    {
                        m_meshes[i].BaseColor = m_selected[i] ? Colors.Yellow : AxisColor(AxisOf((Part)i));
                        viewport.DrawMesh(m_meshes[i], mat, true, true);
                    }
                }
            }
            finally
            {
                Global.SetCurrentWorldTransform(mat);
            }
        }

        private static System.Windows.Media.Color AxisColor(int axis)
        {
            return axis == 0 ? Colors.Red : (axis == 1 ? Colors.LimeGreen : Colors.Blue);
        }

        /// <summary>
        /// The handle shapes in gizmo space: arrows from 0.3 to 2 radii, rings of 1.3 radii and
        /// scale blocks at 2.25 to 2.5 radii.
        /// </summary>
        private IwTArray<IwVector3d> PartPolyline(Part part)
        {
            int axis = AxisOf(part);
            IwVector3d dir = m_axisSigns[axis] * UnitAxis(axis);
            IwTArray<IwVector3d> points = new IwTArray<IwVector3d>();
            if (part <= Part.MoveZ)
            {
                points.Add(dir * (Radius * 0.3));
                points.Add(dir * (Radius * 2.0));
            }
            else if (part <= Part.RotateZ)
            {
                IwVector3d u = UnitAxis((axis + 1) % 3);
                IwVector3d v = UnitAxis((axis + 2) % 3);
                const int segments = 48;
                for (int k = 0; k <= segments; k++)
                {
                    double a = 2.0 * Math.PI * k / segments;
                    points.Add((Radius * 1.3) * (Math.Cos(a) * u + Math.Sin(a) * v));
                }
            }
            else
            {
                points.Add(dir * (Radius * 2.25));
                points.Add(dir * (Radius * 2.5));
            }
            return points;
        }

        private void CreateGizmoMesh()
        {
            float width = Global.PlatformSettings.GizmoRadius;
            for (int i = 0; i < PartCount; i++)
            {
                Part part = (Part)i;
                AbsScreenSpaceEdgeGCM mesh = m_meshes[i];
                mesh.Points.ReSet();
                mesh.Scales.ReSet();
                if (part <= Part.MoveZ)
                {
                    int axis = AxisOf(part);
                    mesh.Add3DVector(IwVector3d.Zero, m_axisSigns[axis] * UnitAxis(axis), Radius * 1.6, width, Radius * 0.4, width + width);
                    mesh.DrawAsArrows(false);
                    continue;
                }
                float partWidth = part >= Part.ScaleX ? width * 4.0f : width;
                IwTArray<IwVector3d> points = PartPolyline(part);
                for (int k = 1; k < points.Size; k++)
                {
                    mesh.Points.Add(points[k - 1]);
                    mesh.Scales.Add(partWidth);
                    mesh.Points.Add(points[k]);
                    mesh.Scales.Add(partWidth);
                }
                mesh.GenerateMesh(null);
            }
        }

        /// <summary>
        /// Hidden pick primitives, one per handle in Part order, so a hit's sub-cache index is the
        /// handle.
        /// </summary>
        public override void UpdateGraphicCache()
        {
            if (GraphicCache == null)
            {
                GraphicCache = new GraphicsCache();
                Invalidate(ValidationTypes.All);
            }

            AbsGraphicsCachePrimitiveList list;
            if (!IsValid(ValidationTypes.ScreenSize) && Radius != 0.0)
            {
                GraphicCache.ClearPrimitives(true);
                list = GraphicCache.GetPrimitiveList(0);
                list.Hidden = true;
                for (int i = 0; i < PartCount; i++)
                {
                    list.AddPolyLine(PartPolyline((Part)i));
                }
                Validate(ValidationTypes.ScreenSize);
            }
            list = GraphicCache.GetPrimitiveList(0);
            list.SetModelViewMatrix(WorldTransformMatrix);
        }

        public override void ReleaseDeviceMemory()
        {
            foreach (AbsScreenSpaceEdgeGCM mesh in m_meshes)
            {
                if (mesh != null)
                {
                    mesh.ReleaseStateBlocks();
                }
            }
            base.ReleaseDeviceMemory();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (AbsScreenSpaceEdgeGCM mesh in m_meshes)
                {
                    if (mesh != null)
                    {
                        mesh.Dispose();
                    }
                }
                UpdateTransformGizmoEvent = null;
                UpdateGizmoTranslationEvent = null;
                UpdateGizmoRotationEvent = null;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
