/*
 * Selects and transforms subobjects of the edited object. Each mouse handler picks an element with
 * PickElement, widens it with WidenPick, and passes it to SelectElements, which applies the edge
 * filter and the modifier keys. The handlers share the press flags (LeftMouseIsDown, BoxSelection,
 * InQuickMoveMode, m_justDidDoubleClick), so a press decides what the following moves and release
 * do. The gizmos and the selection listener are set up by the first Render after an executive
 * exists. From then on, SnapGizmoPlacementToSelection puts them back on the selection whenever it
 * or an option changes. Gizmo drags and quick moves both edit the geometry through a
 * BeginTransform, UpdateTransform, EndTransform sequence.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Input;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using TeltaZo.Power.WindowsInterface;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    /// <summary>
    /// The bottom mode of an edited object: picks vertices, edges and faces, and moves, turns and
    /// scales the selection with its transform gizmo. A click selects (Shift adds, Ctrl toggles),
    /// a drag over empty space selects within a box, the wheel grows or shrinks the selection.
    /// Loop and ring options and Connected mode widen a picked element into a loop, a ring or
    /// the connected faces. Soft selection and partial crease each add a wheel gizmo. With the
    /// object's paint selection on, a drag from a picked element adds what it passes over.
    /// </summary>
    public class VPGASubObjectSelectionCmdMode : SelectionCommandMode
    {
        #region Fields

        /// <summary>Called when the executive's selection changes.</summary>
        public Action selectionAction;

        /// <summary>Preview of the loop or ring under the cursor: point pairs in object space.</summary>
        protected IwTArray<IwVector3d> m_TemporaryLines = new IwTArray<IwVector3d>();

        /// <summary>
        /// Starts at ToGeometry, so the gizmo takes its axes from the selection's own transform;
        /// setting Orientation re-places the gizmo at once.
        /// </summary>
        private GizmoOrientation m_orientation = GizmoOrientation.ToGeometry;
        /// <summary>
        /// Kept in the mode rather than only in the gizmo, because CreateGizmos makes a new gizmo
        /// and copies this value into it.
        /// </summary>
        private double m_rotationLockDivide;
        /// <summary>
        /// None sends PassesEdgeFilter to its default branch, so every picked edge is kept.
        /// </summary>
        private EdgeSelectionFilter m_edgeFilter = EdgeSelectionFilter.None;
        private bool m_quickMoveEnabled;
        private bool m_partialCreaseEnabled;

        /// <summary>The executive whose selection changes the mode listens to.</summary>
        private AbstractExecutive m_listenedExecutive;
        /// <summary>
        /// True from the first gizmo callback of a drag until OnTransformGizmoEnd or a one-off
        /// change ends it; it stops a second BeginTransform from opening while one is still open.
        /// </summary>
        private bool m_transformStarted;
        /// <summary>
        /// The crease command sent by the first wheel step; MouseUp sets it back to null, so the
        /// next drag sends a new command instead of updating this one.
        /// </summary>
        private SetEdgeAttributeCmd m_creaseCommand;
        /// <summary>
        /// The point hit by the press that started a quick move; every QuickMove step measures
        /// motion on a plane through this point.
        /// </summary>
        private IwVector3d m_quickMovePoint;
        /// <summary>
        /// The last element found under the cursor; HoverAt skips its work while this stays the
        /// same, and EndMode clears it.
        /// </summary>
        private IIdentifiable m_hoverObject;

        /// <summary>A double click selected a loop or ring, which the press that follows keeps.</summary>
        private bool m_justDidDoubleClick;

        #endregion

        #region Properties

        /// <summary>
        /// Read from Global on every access, so it is null whenever no object is being edited; most
        /// handlers return early in that case.
        /// </summary>
        [Browsable(false)]
        public AbstractGeomObject GeomObject
        {
            get { return Global.GetEditObject(); }
        }

        /// <summary>
        /// Null until CreateGizmos runs and again after DeleteGizmos, which is why most gizmo code
        /// checks it first.
        /// </summary>
        [Browsable(false)]
        public TransformGizmo XFormGizmo { get; private set; }

        /// <summary>
        /// Its EditValue is the soft selection ring count; UpdateRingExpandGizmo keeps it at 1 or
        /// more.
        /// </summary>
        [Browsable(false)]
        public MouseWheelGizmo RingExpandSoftSelGizmo { get; private set; }

        [Browsable(false)]
        public MouseWheelGizmo CreaseStrengthGizmo { get; private set; }

        /// <summary>
        /// Screen pixels of the last left press; one corner of the selection box and the reference
        /// point for the drag threshold.
        /// </summary>
        [Browsable(false)]
        public IwVector2d MouseDownPt { get; protected set; }

        /// <summary>
        /// Replaced on every move; the other corner of the box and the end point of each quick move
        /// step.
        /// </summary>
        [Browsable(false)]
        public IwVector2d LastMouseDragPoint { get; protected set; }

        [Browsable(false)]
        public bool LeftMouseIsDown { get; protected set; }

        /// <summary>
        /// Set and cleared together with LeftMouseIsDown in this class; Render reads it to switch
        /// the gizmo handles.
        /// </summary>
        [Browsable(false)]
        public bool MouseIsDown { get; protected set; }

        /// <summary>The left button went down and the mouse has moved since.</summary>
        [Browsable(false)]
        public bool DraggingWithLMBDown { get; protected set; }

        /// <summary>The left button went down on empty space, so a drag selects within a box.</summary>
        [Browsable(false)]
        public bool BoxSelection { get; protected set; }

        /// <summary>A quick move drag is running.</summary>
        [Browsable(false)]
        public bool InQuickMoveMode { get; protected set; }

        [Browsable(false)]
        public GizmoOrientation Orientation
        {
            get { return m_orientation; }
            set
            {
                m_orientation = value;
                // Passing false for both keep flags lets the new axes replace the gizmo's current
                // ones.
                SnapGizmoPlacementToSelection(false, false);
                NotifyPropertyChanged();
            }
        }

        /// <summary>The step in degrees that gizmo rotations snap to; 0 for none.</summary>
        [Browsable(false)]
        public double RotationLockDivide
        {
            get { return m_rotationLockDivide; }
            set
            {
                m_rotationLockDivide = value;
                // Before the gizmos exist there is nothing to update; CreateGizmos copies the
                // stored value in later.
                if (XFormGizmo != null)
                {
                    XFormGizmo.AngleLockDivide = value;
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>Which picked edges are kept.</summary>
        [DisplayName("Edge Filter"), Description("Which picked edges are selected"), Category("Selection")]
        public EdgeSelectionFilter EdgeFilter
        {
            get { return m_edgeFilter; }
            set
            {
                m_edgeFilter = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>A picked face selects every face connected to it.</summary>
        [DisplayName("Select Connected"), Description("Select all faces connected to the picked face"), Category("Selection")]
        public bool ConnectedMode
        {
            // Stores the value in the inherited ConnectedSelectionOption and only adds the change
            // notification.
            get { return ConnectedSelectionOption; }
            set
            {
                ConnectedSelectionOption = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>Dragging a picked element moves the selection in the screen plane, without the gizmo.</summary>
        [DisplayName("Quick Move"), Description("Drag picked elements to move them"), Category("Selection")]
        public bool QuickMoveEnabled
        {
            get { return m_quickMoveEnabled; }
            set
            {
                m_quickMoveEnabled = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>Shows the crease strength wheel on selected edges.</summary>
        [DisplayName("Partial Crease"), Description("Edit the crease strength of the selected edges"), Category("Crease")]
        public bool PartialCreaseEnabled
        {
            get { return m_partialCreaseEnabled; }
            set
            {
                m_partialCreaseEnabled = value;
                // Re-placing shows or hides the crease wheel at once, because SetGizmoVisibility
                // reads this flag.
                SnapGizmoPlacementToSelection(false, false);
                NotifyPropertyChanged();
            }
        }

        #endregion

        #region Mode life cycle

        /// <summary>
        /// Only the press state is reset here, so a button held in the previous mode is not treated
        /// as held now.
        /// </summary>
        public override void BeginMode(AbstractCommand workingCommand)
        {
            LeftMouseIsDown = false;
            MouseIsDown = false;
            InQuickMoveMode = false;
        }

        /// <summary>
        /// Makes the gizmos, listens to the executive's selection and shows the mode's panel once
        /// the object is the edited object. The distributor begins this mode before Edit names the
        /// object, so until then there is no executive; the first redraw of the mode does it.
        /// </summary>
        private void StartListening()
        {
            // Once an executive has been stored, the call from every Render returns at once. While
            // Executive is still null nothing is stored, so a later frame tries again.
            if (m_listenedExecutive != null || Executive == null)
            {
                return;
            }
            CreateGizmos();
            // The same delegate instance is reused, so the -= in EndMode removes exactly the
            // handler that was added.
            if (selectionAction == null)
            {
                selectionAction = new Action(UpdateSelectionWindowStatus);
            }
            m_listenedExecutive = Executive;
            m_listenedExecutive.SelectionChanged += selectionAction;
            // Puts the gizmo on any selection that already exists when listening starts.
            SnapGizmoPlacementToSelection(false, false);
            GlobalFramework.UICallback.SetPropertyGridObject(this, "Selected Object Options", false);
        }

        public override void EndMode()
        {
            // Unsubscribes from the executive stored at subscribe time, which may no longer be the
            // current Executive.
            if (m_listenedExecutive != null)
            {
                m_listenedExecutive.SelectionChanged -= selectionAction;
                m_listenedExecutive = null;
            }
            if (GeomObject != null)
            {
                GeomObject.ClearSubObjectsUnderCursor();
            }
            m_hoverObject = null;
            m_TemporaryLines.ReSet();
            // The gizmos go before the property grid is cleared; StartListening makes new ones
            // when the mode starts again.
            DeleteGizmos();
            GlobalFramework.UICallback.SetPropertyGridObject(null, null, false);
        }

        /// <summary>Another mode goes on top: the gizmos make way for its own.</summary>
        public override void PauseMode()
        {
            // RestartMode re-places the gizmos, which shows them again if something is selected.
            SetGizmoVisibility(false);
        }

        public override void RestartMode()
        {
            SnapGizmoPlacementToSelection(false, false);
            GlobalFramework.UICallback.SetPropertyGridObject(this, "Selected Object Options", false);
        }

        public override void Excape()
        {
            ClearSelection();
            Global.RepaintAllViews();
        }

        /// <summary>Shows the size of the selection and puts the gizmo on it.</summary>
        public void UpdateSelectionWindowStatus()
        {
            // Executive can be null before the object is edited, so a null executive counts as
            // nothing selected.
            int count = Executive == null ? 0 : Executive.GetSelectionCount();
            GlobalFramework.UICallback.SetSelectionViewerStatus(count == 0 ? "Nothing Selected" : count + " Selected");
            GlobalFramework.UICallback.RefreshSelectionInformation();
            SnapGizmoPlacementToSelection(false, false);
        }

        #endregion

        #region Gizmos

        public void CreateGizmos()
        {
            // Deleting first means a second call replaces the gizmos instead of leaving the
            // earlier ones behind.
            DeleteGizmos();
            // UpdateTransformGizmo receives each change and OnTransformGizmoEnd the release; the
            // gizmo starts hidden until SnapGizmoPlacementToSelection shows it.
            XFormGizmo = new TransformGizmo("SelectionTransform", Global.OpenContext.GizmoObjContainer, GeomObject,
                UpdateTransformGizmo, OnTransformGizmoEnd);
            XFormGizmo.AngleLockDivide = m_rotationLockDivide;
            XFormGizmo.IsVisible = false;

            // Both wheel gizmos are created hidden; they appear only through SetGizmoVisibility.
            RingExpandSoftSelGizmo = new MouseWheelGizmo("SoftSelectionRings", Global.OpenContext.GizmoObjContainer,
                GeomObject, 20, UpdateRingExpandGizmo);
            RingExpandSoftSelGizmo.IsVisible = false;

            CreaseStrengthGizmo = new MouseWheelGizmo("CreaseStrength", Global.OpenContext.GizmoObjContainer,
                GeomObject, 5, UpdateCreaseStrengthGizmo);
            CreaseStrengthGizmo.IsVisible = false;
        }

        public override void DeleteGizmos()
        {
            if (XFormGizmo != null)
            {
                XFormGizmo.Dispose();
                XFormGizmo = null;
            }
            if (RingExpandSoftSelGizmo != null)
            {
                RingExpandSoftSelGizmo.Dispose();
                RingExpandSoftSelGizmo = null;
            }
            if (CreaseStrengthGizmo != null)
            {
                CreaseStrengthGizmo.Dispose();
                CreaseStrengthGizmo = null;
            }
        }

        /// <summary>
        /// Shows or hides the transform gizmo; the soft selection and crease wheels show with it
        /// only while their option is on.
        /// </summary>
        public void SetGizmoVisibility(bool visible)
        {
            if (XFormGizmo != null)
            {
                XFormGizmo.IsVisible = visible;
            }
            if (RingExpandSoftSelGizmo != null)
            {
                // The soft selection wheel shows only while soft selection is on, even when the
                // transform gizmo is shown.
                RingExpandSoftSelGizmo.IsVisible = visible && SoftSelectionEnabled;
            }
            if (CreaseStrengthGizmo != null)
            {
                // SelectedPolyEdges is empty for vertex or face selections, so the crease wheel
                // shows only for an edge selection with Partial Crease on.
                CreaseStrengthGizmo.IsVisible = visible && PartialCreaseEnabled && SelectedPolyEdges().Size > 0;
            }
        }

        /// <summary>
        /// Puts the gizmos on the selection, with axes from Orientation, and shows them when
        /// anything is selected. keepOrientation and keepOrigin keep the gizmo's own axes or origin.
        /// </summary>
        public void SnapGizmoPlacementToSelection(bool keepOrientation, bool keepOrigin)
        {
            // This check also covers a missing object or gizmo; in every such case the gizmos are
            // hidden and nothing is placed.
            if (XFormGizmo == null || GeomObject == null || !IsAnythingSelected())
            {
                SetGizmoVisibility(false);
                return;
            }

            int dimension;
            IwVector3d dimensionVector;
            // The returned placement is relative to the object node: it is combined with
            // NodePlacement below to reach world space.
            IwAxis2Placement local = Executive.CurrentSelection.GetSelectionTransform(out dimension, out dimensionVector);
            IwAxis2Placement node = GeomObject.NodePlacement;
            // For the other orientations a world frame is built at the selection's origin with
            // axes from the screen or from the placement made with false. Transforming it by the
            // node's inverse brings it back into the node's space, so the gizmo keeps its position
            // but turns its axes.
            if (Orientation != GizmoOrientation.ToGeometry)
            {
                IwAxis2Placement axes = Orientation == GizmoOrientation.Screen
                    ? Global.ActiveViewport.CreateScreenSpacePlacement(0, 0)
                    : new IwAxis2Placement(false);
                IwAxis2Placement world = new IwAxis2Placement(node.TransformPoint(local.Origin), axes.XAxis, axes.YAxis);
                local = world.TransformAxis2Placement(node.Invert());
            }
            // Read before the new placement is written, so the keep flags can copy the old axes or
            // origin from it.
            IwAxis2Placement old = XFormGizmo.LocalPlacement;
            if (keepOrientation)
            {
                // Keeps the gizmo's previous axes while its origin follows the selection.
                local = new IwAxis2Placement(local.Origin, old.XAxis, old.YAxis);
            }
            if (keepOrigin)
            {
                local.Origin = old.Origin;
            }

            // All three gizmos get the same node and local placement, so they sit together on the
            // selection.
            XFormGizmo.NodePlacement = node;
            XFormGizmo.LocalPlacement = local;
            XFormGizmo.SetDimension(dimension, dimensionVector);

            RingExpandSoftSelGizmo.NodePlacement = node;
            RingExpandSoftSelGizmo.LocalPlacement = local;
            // The offsets 3 and 4 place the two wheels at different distances along the gizmo's Z
            // axis, so they do not overlap.
            RingExpandSoftSelGizmo.OffsetAlongZAxisRelativeToGizmoSize = 3;
            // Both wheels start from the current values: the ring count, and the sharpness of the
            // first crease edge in the selection.
            RingExpandSoftSelGizmo.EditValue = SoftSelectionRings;

            CreaseStrengthGizmo.NodePlacement = node;
            CreaseStrengthGizmo.LocalPlacement = local;
            CreaseStrengthGizmo.OffsetAlongZAxisRelativeToGizmoSize = 4;
            CreaseStrengthGizmo.EditValue = SelectedCreaseSharpness();

            SetGizmoVisibility(true);
        }

        /// <summary>
        /// The transform gizmo's callback: a drag sends one transform command and updates it on
        /// every step; a one-off change sends a command of its own.
        /// </summary>
        public void UpdateTransformGizmo(IwObjectInWorld node, TransformGizmo gizmo, bool sendNewCommand)
        {
            if (Executive == null)
            {
                return;
            }
            // The first callback of a drag opens the transform; a one-off change opens a fresh one
            // even if the flag is still set.
            if (sendNewCommand || !m_transformStarted)
            {
                BeginTransform();
                m_transformStarted = true;
            }
            UpdateTransform(gizmo.DeltaLocalPlacement, gizmo.LocalPlacement);
            // A one-off change is closed straight away, so the flag is false again and
            // OnTransformGizmoEnd does nothing for it.
            if (sendNewCommand)
            {
                EndTransform();
                m_transformStarted = false;
            }
            GeomObject.Invalidate(ValidationTypes.Geometry);
            Global.RepaintAllViews();
        }

        private void OnTransformGizmoEnd(Gizmo gizmo)
        {
            // Only a drag that opened a transform closes one. The gizmo is then re-placed so it
            // fits the moved selection.
            if (m_transformStarted)
            {
                EndTransform();
                m_transformStarted = false;
                SnapGizmoPlacementToSelection(false, false);
            }
        }

        public void UpdateRingExpandGizmo(IwObjectInWorld node, MouseWheelGizmo gizmo)
        {
            // Values below 1 are written back as 1, so the wheel also shows the clamped count; for
            // example, rolling down to 0 shows and sets 1.
            if (gizmo.EditValue < 1)
            {
                gizmo.EditValue = 1;
            }
            SoftSelectionRings = (float)gizmo.EditValue;
            GlobalFramework.UICallback.RefreshPropertyGrid();
        }

        /// <summary>
        /// Sets the crease strength (0 to 100) of the selected edges: the first step of a drag
        /// sends the command, the later steps update it.
        /// </summary>
        public void UpdateCreaseStrengthGizmo(IwObjectInWorld node, MouseWheelGizmo gizmo)
        {
            if (SubDExec == null)
            {
                return;
            }
            // Clamped before use and written back, so rolling to 130 sets and shows 100, and
            // rolling to -5 sets 0.
            gizmo.EditValue = Math.Max(0.0, Math.Min(100.0, gizmo.EditValue));
            // Null on the first step of a drag because MouseUp clears it; the whole drag then
            // changes one command instead of sending one per step.
            if (m_creaseCommand == null)
            {
                m_creaseCommand = new SetEdgeAttributeCmd(SubDExec);
                m_creaseCommand.EdgeAttribute.Style = EdgeSubDStyle.eCrease;
                m_creaseCommand.EdgeAttribute.Sharpness = gizmo.EditValue;
                m_creaseCommand.Send();
            }
            else
            {
                m_creaseCommand.EdgeAttribute.Sharpness = gizmo.EditValue;
                m_creaseCommand.Update();
            }
            GeomObject.Invalidate(ValidationTypes.Geometry);
            Global.RepaintAllViews();
        }

        private IwTArray<IwPolyEdge> SelectedPolyEdges()
        {
            // The as cast gives null for vertex or face selections, which then yield an empty
            // array instead of failing.
            PolyEdgeSelection edgeSelection = Executive == null ? null : Executive.CurrentSelection as PolyEdgeSelection;
            return edgeSelection == null ? new IwTArray<IwPolyEdge>() : edgeSelection.GetSelectedEdges(false);
        }

        /// <summary>The crease strength of the first selected crease edge, 0 when there is none.</summary>
        private double SelectedCreaseSharpness()
        {
            foreach (IwPolyEdge edge in SelectedPolyEdges())
            {
                double sharpness = 0.0;
                // IsSubDCrease writes the strength through the ref argument; the loop returns the
                // first crease edge found in selection order.
                if (edge.IsSubDCrease(ref sharpness))
                {
                    return sharpness;
                }
            }
            return 0.0;
        }

        #endregion

        #region Selection commands

        /// <summary>Adds the elements next to the selection.</summary>
        public void ExpandSelection()
        {
            if (Executive == null || Executive.CurrentSelection == null)
            {
                return;
            }
            // The growth is applied to a copy, and SendSelection then hands the whole result to
            // the executive at once.
            AbstractTopologySelection selection = Executive.CurrentSelection.Copy();
            foreach (IIdentifiable element in selection.GetTopologyForSelectionGrow())
            {
                selection.Add(element);
            }
            SendSelection(selection);
        }

        /// <summary>Removes the elements at the border of the selection.</summary>
        public void ShrinkSelection()
        {
            if (Executive == null || Executive.CurrentSelection == null)
            {
                return;
            }
            AbstractTopologySelection selection = Executive.CurrentSelection.Copy();
            // Removal is by UniqueId, for each element the shrink query returns from the copy.
            foreach (IIdentifiable element in selection.GetTopologyForSelectionShrink())
            {
                selection.Remove(element.UniqueId);
            }
            SendSelection(selection);
        }

        /// <summary>Selects the given elements: Ctrl toggles them, Shift adds them, otherwise they replace the selection.</summary>
        private void SelectElements(IwTArray<IIdentifiable> elements)
        {
            // Only edges go through the edge filter; vertices and faces always pass.
            IwTArray<int> ids = new IwTArray<int>();
            foreach (IIdentifiable element in elements)
            {
                IwPolyEdge edge = element as IwPolyEdge;
                if (edge == null || PassesEdgeFilter(edge))
                {
                    ids.Add(element.UniqueId);
                }
            }
            // Ctrl is tested before Shift, so pressing both toggles.
            if (NativeMethods.IsKeyDown(WindowsKey.ControlKey))
            {
                ToggleSelection(ids);
            }
            else if (NativeMethods.IsKeyDown(WindowsKey.ShiftKey))
            {
                AddToSelection(ids);
            }
            else
            {
                SelectList(ids, true);
            }
        }

        private bool PassesEdgeFilter(IwPolyEdge edge)
        {
            // sharpness is only meaningful when crease is true. For example, a crease with
            // strength 40 passes KeepPartialCreaseEdges, and one with 100 passes
            // KeepFullCreaseEdges.
            double sharpness = 0.0;
            bool crease = edge.IsSubDCrease(ref sharpness);
            switch (EdgeFilter)
            {
                case EdgeSelectionFilter.KeepCoplanarEdges:
                    return IsCoplanar(edge);
                case EdgeSelectionFilter.RemoveCoplanarEdges:
                    return !IsCoplanar(edge);
                case EdgeSelectionFilter.KeepAllCreaseEdges:
                    return crease;
                case EdgeSelectionFilter.KeepFullCreaseEdges:
                    return crease && sharpness >= 100;
                case EdgeSelectionFilter.KeepPartialCreaseEdges:
                    return crease && sharpness < 100;
                default:
                    return true;
            }
        }

        /// <summary>Both faces of the edge lie in one plane (within a degree).</summary>
        private static bool IsCoplanar(IwPolyEdge edge)
        {
            // A border edge has no face on its other side, so KeepCoplanarEdges drops it and
            // RemoveCoplanarEdges keeps it.
            if (edge.PolyFace == null || edge.Radial == null || edge.Radial.PolyFace == null)
            {
                return false;
            }
            // The normals must differ by less than 1 degree.
            return edge.PolyFace.GetNormal().AngleBetweenInDegrees(edge.Radial.PolyFace.GetNormal()) < 1.0;
        }

        /// <summary>
        /// The elements one pick stands for: with the Loop or Ring option, or Connected mode, the
        /// loop, ring or connected faces through it; at the ends of an edge a double click asks
        /// for the loop, elsewhere for the ring.
        /// </summary>
        private IwTArray<IIdentifiable> WidenPick(IIdentifiable element, SubObjectOptions options)
        {
            IwTArray<IIdentifiable> result = new IwTArray<IIdentifiable>();
            IwPolyEdge edge = element as IwPolyEdge;
            IwPolyFace face = element as IwPolyFace;
            // Loop applies only to edges. A face with Loop set falls through to the Connected
            // test, or else to the single face.
            if (edge != null && options == SubObjectOptions.Loop)
            {
                foreach (IwPolyEdge loopEdge in EdgeLoop(edge))
                {
                    result.Add(loopEdge);
                }
            }
            else if (edge != null && options == SubObjectOptions.Ring)
            {
                foreach (IwPolyEdge ringEdge in EdgeRing(edge))
                {
                    result.Add(ringEdge);
                }
            }
            else if (face != null && options == SubObjectOptions.Ring)
            {
                // A face ring follows the ring of the face's first edge and collects the face on
                // each ring edge's own side. Neighbouring ring edges often share a face, so the
                // contains check keeps each face only once.
                foreach (IwPolyEdge ringEdge in EdgeRing(FirstEdge(face)))
                {
                    if (ringEdge.PolyFace != null && !result.DoesContainElement(ringEdge.PolyFace))
                    {
                        result.Add(ringEdge.PolyFace);
                    }
                }
            }
            else if (face != null && ConnectedMode)
            {
                foreach (IwPolyFace connected in ConnectedFaces(face))
                {
                    result.Add(connected);
                }
            }
            else
            {
                result.Add(element);
            }
            return result;
        }

        private static IwPolyEdge FirstEdge(IwPolyFace face)
        {
            IwTArray<IwPolyEdge> edges = new IwTArray<IwPolyEdge>();
            face.GetPolyEdges(edges);
            // Takes the first edge that GetPolyEdges fills in; the code expects a face to have at
            // least one edge.
            return edges[0];
        }

        /// <summary>The edge across the quad of the edge, or null when its face is not a quad.</summary>
        private static IwPolyEdge OppositeEdge(IwPolyEdge edge)
        {
            if (edge == null || edge.PolyFace == null)
            {
                return null;
            }
            IwTArray<IwPolyEdge> edges = new IwTArray<IwPolyEdge>();
            edge.PolyFace.GetPolyEdges(edges);
            // In a quad with edges a, b, c, d in counterclockwise order, stepping twice from a
            // reaches c. A face with any other edge count gives null, which ends a ring walk.
            return edges.Size == 4 ? edge.CCWPolyEdge.CCWPolyEdge : null;
        }

        /// <summary>The edges across a strip of quads, both ways from the edge.</summary>
        private static List<IwPolyEdge> EdgeRing(IwPolyEdge start)
        {
            // The ring is walked from both sides of the start edge. On a border, start.Radial is
            // null and OppositeEdge returns null, so that side adds nothing.
            List<IwPolyEdge> ring = new List<IwPolyEdge> { start };
            foreach (IwPolyEdge side in new[] { start, start.Radial })
            {
                IwPolyEdge next = OppositeEdge(side);
                // The walk stops on leaving quads, on reaching a border, or when a closed ring
                // comes back to an edge it already holds, in either direction.
                while (next != null && !ring.Contains(next) && (next.Radial == null || !ring.Contains(next.Radial)))
                {
                    ring.Add(next);
                    // The step through next.Radial gives the same edge as seen from the
                    // neighbouring face, and its opposite edge continues the strip.
                    next = OppositeEdge(next.Radial);
                }
            }
            return ring;
        }

        /// <summary>The edges that continue the edge straight through vertices of valence 4, both ways.</summary>
        private static List<IwPolyEdge> EdgeLoop(IwPolyEdge start)
        {
            // The two half-edges, start and start.Radial, point in opposite directions, so walking
            // forward from each end vertex covers both ends of the loop.
            List<IwPolyEdge> loop = new List<IwPolyEdge> { start };
            foreach (IwPolyEdge side in new[] { start, start.Radial })
            {
                IwPolyEdge edge = side;
                // The walk only crosses vertices of valence 4; any other valence, or a border
                // where the next edge has no radial, ends that direction.
                while (edge != null && edge.EndVertex.ComputeValence() == 4 && edge.CCWPolyEdge.Radial != null)
                {
                    // Around a valence 4 vertex V: the next edge leaves V, its radial is in the
                    // neighbouring face, and the next edge in that face leaves V opposite the
                    // incoming edge. That opposite edge is the straight continuation.
                    IwPolyEdge next = edge.CCWPolyEdge.Radial.CCWPolyEdge;
                    // On a closed loop the walk comes back to an edge already held, directly or
                    // through its radial, and stops there.
                    if (loop.Contains(next) || (next.Radial != null && loop.Contains(next.Radial)))
                    {
                        break;
                    }
                    loop.Add(next);
                    edge = next;
                }
            }
            return loop;
        }

        /// <summary>All faces reached from the face across its edges.</summary>
        private static List<IwPolyFace> ConnectedFaces(IwPolyFace start)
        {
            List<IwPolyFace> faces = new List<IwPolyFace> { start };
            // A breadth-first walk that uses the list as its queue. The set makes each face enter
            // only once, and the for loop reads Count again as faces are added.
            HashSet<IwPolyFace> seen = new HashSet<IwPolyFace> { start };
            for (int i = 0; i < faces.Count; i++)
            {
                IwTArray<IwPolyEdge> edges = new IwTArray<IwPolyEdge>();
                faces[i].GetPolyEdges(edges);
                foreach (IwPolyEdge edge in edges)
                {
                    IwPolyFace other = edge.Radial == null ? null : edge.Radial.PolyFace;
                    if (other != null && seen.Add(other))
                    {
                        faces.Add(other);
                    }
                }
            }
            return faces;
        }

        #endregion

        #region Picking

        /// <summary>
        /// Anything that is neither a vertex type nor an edge type counts as a face.
        /// </summary>
        private static SubObjectType TypeOf(IIdentifiable element)
        {
            if (element is IwVertex || element is IwSketchVertex)
            {
                return SubObjectType.Vertex;
            }
            if (element is IwPolyEdge || element is IwEdge || element is IwSketchEdge)
            {
                return SubObjectType.Edge;
            }
            return SubObjectType.Face;
        }

        /// <summary>
        /// The element under the cursor, of the selection mode's type. With all types allowed,
        /// the type of the picked element becomes the current type.
        /// </summary>
        private IIdentifiable PickElement(int x, int y, out IwVector3d hitPoint, bool setType)
        {
            hitPoint = IwVector3d.Zero;
            // A selection type other than Vertex, Edge or Face means every type may be picked.
            bool anyType = SubObjectSelectionModeType != SubObjectType.Vertex &&
                SubObjectSelectionModeType != SubObjectType.Edge && SubObjectSelectionModeType != SubObjectType.Face;
            IwSubObjectFilterType filter = IwSubObjectFilterType.None;
            if (anyType || SubObjectSelectionModeType == SubObjectType.Vertex)
            {
                filter |= IwSubObjectFilterType.ControlGeometry;
            }
            if (anyType || SubObjectSelectionModeType == SubObjectType.Edge)
            {
                filter |= IwSubObjectFilterType.EdgeGeometry;
            }
            if (anyType || SubObjectSelectionModeType == SubObjectType.Face)
            {
                filter |= IwSubObjectFilterType.PolyFace;
            }

            // Hits from earlier picks are cleared first, so the closest hit comes from this pick
            // only.
            Global.ClearSelectionHits();
            if (!GeomObject.Pick(filter, x, y))
            {
                return null;
            }
            SelectionHit hit = Global.GetClosestSelectionHit();
            // The cached hit is converted before hitEntity is read as an IIdentifiable.
            hit.ConvertCacheToIIdentifiable();
            IIdentifiable element = hit.hitEntity as IIdentifiable;
            if (element == null)
            {
                return null;
            }
            hitPoint = hit.GetHitPoint();
            // Only MouseDown and MouseDoubleClick pass setType true; hover and paint pass false,
            // so moving the cursor never changes the current type.
            if (anyType && setType)
            {
                CurrentSubObjectType = TypeOf(element);
            }
            return element;
        }

        /// <summary>Highlights the element under the cursor, with the loop or ring it would select.</summary>
        private void HoverAt(int x, int y)
        {
            IwVector3d hitPoint;
            IIdentifiable element = PickElement(x, y, out hitPoint, false);
            // Also true when the cursor stays over empty space, since null equals null, so
            // repeated moves there do nothing.
            if (element == m_hoverObject)
            {
                return;
            }
            m_hoverObject = element;
            m_TemporaryLines.ReSet();
            GeomObject.ClearSubObjectsUnderCursor();
            if (element != null)
            {
                GeomObject.SetSubObjectUnderCursor(element);
                // Only edges get a preview. Widening an edge gives edges only, so the cast in the
                // loop holds.
                if (element is IwPolyEdge && CurrentSubObjectOptions != SubObjectOptions.None)
                {
                    foreach (IIdentifiable widened in WidenPick(element, CurrentSubObjectOptions))
                    {
                        IwPolyEdge edge = (IwPolyEdge)widened;
                        m_TemporaryLines.Add(edge.StartPoint);
                        m_TemporaryLines.Add(edge.EndPoint);
                    }
                }
            }
            GeomObject.SetAllMeshesAttributes(true);
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Paint selection: adds the element under the cursor to the selection when it is of the
        /// selection's type and passes the edge filter.
        /// </summary>
        private void PaintAt(int x, int y)
        {
            IwVector3d hitPoint;
            IIdentifiable element = PickElement(x, y, out hitPoint, false);
            IwPolyEdge edge = element as IwPolyEdge;
            // Paint keeps to the type fixed at the press; an element of another type, or an edge
            // that fails the filter, is skipped.
            if (element == null || TypeOf(element) != CurrentSubObjectType || (edge != null && !PassesEdgeFilter(edge)))
            {
                return;
            }
            // Elements already selected are skipped, so crossing the same element several times
            // during one drag adds it only once.
            if (Executive.CurrentSelection == null || !Executive.CurrentSelection.IsSelected(element.UniqueId))
            {
                AddToSelection(element.UniqueId);
            }
        }

        /// <summary>
        /// Selects the elements within the screen box: all of an element's vertices must be
        /// inside when the box was dragged to the right, any one of them when dragged to the left.
        /// </summary>
        private void SelectWithinBox()
        {
            if (SubDExec == null || SubDExec.ControlMesh == null)
            {
                return;
            }
            // Sorts the corners, so a box dragged in any direction gives the same bounds.
            double minX = Math.Min(MouseDownPt.x, LastMouseDragPoint.x), maxX = Math.Max(MouseDownPt.x, LastMouseDragPoint.x);
            double minY = Math.Min(MouseDownPt.y, LastMouseDragPoint.y), maxY = Math.Max(MouseDownPt.y, LastMouseDragPoint.y);
            // Pressing at x 100 and releasing at x 300 requires every point inside. Releasing at x
            // 100 after pressing at 300 accepts any point inside. Equal x values also take the
            // any-point rule.
            bool allInside = MouseDownPt.x < LastMouseDragPoint.x;

            IwTArray<IIdentifiable> candidates = new IwTArray<IIdentifiable>();
            // Only the current type's elements of the control mesh are tested.
            if (CurrentSubObjectType == SubObjectType.Vertex)
            {
                foreach (IwPolyVertex vertex in SubDExec.ControlMesh.GetPolyVertices())
                {
                    candidates.Add(vertex);
                }
            }
            else if (CurrentSubObjectType == SubObjectType.Edge)
            {
                foreach (IwPolyEdge edge in SubDExec.ControlMesh.GetPolyEdges())
                {
                    candidates.Add(edge);
                }
            }
            else if (CurrentSubObjectType == SubObjectType.Face)
            {
                foreach (IwPolyFace face in SubDExec.ControlMesh.GetPolyFaces())
                {
                    candidates.Add(face);
                }
            }

            IwTArray<IIdentifiable> inside = new IwTArray<IIdentifiable>();
            foreach (IIdentifiable element in candidates)
            {
                IwTArray<IwVector3d> points = new IwTArray<IwVector3d>();
                if (element is IwPolyVertex)
                {
                    points.Add(((IwPolyVertex)element).Point);
                }
                else if (element is IwPolyEdge)
                {
                    points.Add(((IwPolyEdge)element).StartPoint);
                    points.Add(((IwPolyEdge)element).EndPoint);
                }
                else
                {
                    IwTArray<IwPolyVertex> vertices = new IwTArray<IwPolyVertex>();
                    ((IwPolyFace)element).GetPolyVertices(vertices);
                    foreach (IwPolyVertex vertex in vertices)
                    {
                        points.Add(vertex.Point);
                    }
                }

                int insideCount = 0;
                foreach (IwVector3d point in points)
                {
                    int sx, sy;
                    double depth;
                    // Points are in object space, so each goes to world space and then to screen
                    // pixels. The depth is not used, so elements hidden behind others can be boxed
                    // too.
                    Global.ActiveViewport.WorldToScreen(GeomObject.PointInWorldSpace(point), out sx, out sy, out depth);
                    if (sx >= minX && sx <= maxX && sy >= minY && sy <= maxY)
                    {
                        insideCount++;
                    }
                }
                // The Size check stops an element with no points from passing the all-inside test
                // with 0 of 0.
                if (points.Size > 0 && (allInside ? insideCount == points.Size : insideCount > 0))
                {
                    inside.Add(element);
                }
            }
            // The boxed elements go through SelectElements, so the edge filter and Shift or Ctrl
            // behave as they do for a click.
            SelectElements(inside);
        }

        #endregion

        #region Mouse

        public override void MouseDown(object platformData)
        {
            // Only the one press right after a double click is skipped, and that press also clears
            // the flag.
            if (m_justDidDoubleClick)
            {
                m_justDidDoubleClick = false;
                return;
            }
            IwMouseData mouseData = platformData as IwMouseData;
            // While a gizmo is being dragged, the press belongs to the gizmo and the mode ignores
            // it.
            if (mouseData == null || GeomObject == null || GizmoContainer.DraggingGizmo)
            {
                return;
            }
            if (mouseData.RightButton)
            {
                // A right press only opens the context menu and leaves the press state untouched.
                GeomObject.LoadSubObjectContextMenu(mouseData.X, mouseData.Y);
                return;
            }
            if (!mouseData.LeftButton)
            {
                return;
            }

            LeftMouseIsDown = true;
            MouseIsDown = true;
            DraggingWithLMBDown = false;
            MouseDownPt = new IwVector2d(mouseData.X, mouseData.Y);
            LastMouseDragPoint = MouseDownPt;

            IwVector3d hitPoint;
            IIdentifiable element = PickElement(mouseData.X, mouseData.Y, out hitPoint, true);
            // A press on empty space may become a box; MouseUp decides between a box selection and
            // clearing.
            BoxSelection = element == null;
            if (element == null)
            {
                return;
            }

            // With Quick Move on, pressing an unselected element selects it, widened, before
            // moving. Pressing a selected element keeps the whole selection and moves it. MouseUp
            // closes the transform opened here.
            if (QuickMoveEnabled)
            {
                if (Executive.CurrentSelection == null || !Executive.CurrentSelection.IsSelected(element.UniqueId))
                {
                    SelectElements(WidenPick(element, CurrentSubObjectOptions));
                }
                InQuickMoveMode = true;
                m_quickMovePoint = hitPoint;
                BeginTransform();
                return;
            }
            SelectElements(WidenPick(element, CurrentSubObjectOptions));
            Global.RepaintAllViews();
        }

        public override void MouseMove(object platformData)
        {
            IwMouseData mouseData = platformData as IwMouseData;
            if (mouseData == null || GeomObject == null || GizmoContainer.DraggingGizmo)
            {
                return;
            }
            // The previous point is kept, so each QuickMove step moves by the motion since the
            // last move, not since the press.
            IwVector2d last = LastMouseDragPoint;
            LastMouseDragPoint = new IwVector2d(mouseData.X, mouseData.Y);

            if (InQuickMoveMode)
            {
                QuickMove(last, LastMouseDragPoint);
                return;
            }
            if (LeftMouseIsDown)
            {
                // Motion of up to 2 pixels on both axes still counts as a click: from (100,100),
                // (102,101) is not a drag and (103,100) is.
                if (Math.Abs(mouseData.X - MouseDownPt.x) > 2 || Math.Abs(mouseData.Y - MouseDownPt.y) > 2)
                {
                    DraggingWithLMBDown = true;
                }
                // Painting needs a press that hit an element, since BoxSelection is false only
                // then.
                if (!BoxSelection && GeomObject.UsePaintSelection)
                {
                    PaintAt(mouseData.X, mouseData.Y);
                }
                Global.RepaintAllViews();
                return;
            }
            // Hover highlighting runs only while the left button is up.
            HoverAt(mouseData.X, mouseData.Y);
        }

        public override void MouseUp(object platformData)
        {
            if (GeomObject == null)
            {
                return;
            }
            // Any release ends the current crease wheel drag, so the next one sends a new command.
            m_creaseCommand = null;
            if (InQuickMoveMode)
            {
                // Closes the transform opened in MouseDown and re-places the gizmo on the moved
                // selection.
                EndTransform();
                InQuickMoveMode = false;
                SnapGizmoPlacementToSelection(false, false);
            }
            else if (LeftMouseIsDown && BoxSelection)
            {
                if (DraggingWithLMBDown)
                {
                    SelectWithinBox();
                }
                else if (!NativeMethods.IsKeyDown(WindowsKey.ShiftKey) && !NativeMethods.IsKeyDown(WindowsKey.ControlKey))
                {
                    ClearSelection();
                }
            }
            LeftMouseIsDown = false;
            MouseIsDown = false;
            DraggingWithLMBDown = false;
            BoxSelection = false;
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Double clicking an edge with the left button selects its loop near its ends and its ring
        /// in the middle; a face, its ring.
        /// </summary>
        public override void MouseDoubleClick(object platformData)
        {
            IwMouseData mouseData = platformData as IwMouseData;
            if (mouseData == null || !mouseData.LeftButton || GeomObject == null)
            {
                return;
            }
            IwVector3d hitPoint;
            IIdentifiable element = PickElement(mouseData.X, mouseData.Y, out hitPoint, true);
            IwPolyEdge edge = element as IwPolyEdge;
            // Ring is the default, so faces and clicks near the middle of an edge select a ring.
            SubObjectOptions options = SubObjectOptions.Ring;
            if (edge != null)
            {
                double param;
                // The hit point is moved into object space to match the edge's points. Since the
                // direction is the whole edge vector, param is taken as the fraction along the
                // edge: 0.1 gives a loop, 0.5 a ring.
                IwGU.LineClosestPoint(edge.StartPoint, edge.EndPoint - edge.StartPoint,
                    GeomObject.NodePlacement.InvertPoint3d(hitPoint), out param);
                if (param < 0.25 || param > 0.75)
                {
                    options = SubObjectOptions.Loop;
                }
            }
            // Vertices are ignored, so double clicking a vertex changes nothing and sets no flag.
            if (element is IwPolyEdge || element is IwPolyFace)
            {
                SelectElements(WidenPick(element, options));
                // Makes MouseDown skip the press that follows, so the widened selection is not
                // replaced by the single element.
                m_justDidDoubleClick = true;
                Global.RepaintAllViews();
            }
        }

        /// <summary>The wheel grows the selection forwards and shrinks it backwards.</summary>
        public override void MouseWheel(object platformData)
        {
            IwMouseData mouseData = platformData as IwMouseData;
            if (mouseData == null || mouseData.wheelEvent == null || GeomObject == null)
            {
                return;
            }
            // A delta of 0 falls to the shrink branch.
            if (mouseData.wheelEvent.Delta > 0)
            {
                ExpandSelection();
            }
            else
            {
                ShrinkSelection();
            }
            GeomObject.Invalidate(ValidationTypes.Selection);
            Global.RepaintAllViews();
        }

        /// <summary>Moves the selection in the screen plane through the picked point.</summary>
        private void QuickMove(IwVector2d from, IwVector2d to)
        {
            IwVector3d p0, d0, p1, d1;
            // Rays through the previous and current pixels in world space.
            Global.ActiveViewport.CreateWorldSpaceRay64((int)from.x, (int)from.y, out p0, out d0);
            Global.ActiveViewport.CreateWorldSpaceRay64((int)to.x, (int)to.y, out p1, out d1);
            double t0, t1;
            bool parallel;
            // Both rays meet one plane: it goes through the quick move point and faces the earlier
            // ray, so the motion stays in a view-facing plane. If either intersection fails, the
            // step is dropped.
            if (!IwGU.LinePlaneIntersect(p0, d0, m_quickMovePoint, d0, out t0, out parallel) ||
                !IwGU.LinePlaneIntersect(p1, d1, m_quickMovePoint, d0, out t1, out parallel))
            {
                return;
            }
            IwAxis2Placement node = GeomObject.NodePlacement;
            // Each point is moved into object space before subtracting, so the node's translation
            // cancels and only the object-space step is left.
            IwVector3d step = node.InvertPoint3d(p1 + t1 * d1) - node.InvertPoint3d(p0 + t0 * d0);
            // The gizmo's local placement is used as the frame when it exists; otherwise the
            // placement made with false is used.
            IwAxis2Placement frame = XFormGizmo != null ? XFormGizmo.LocalPlacement : new IwAxis2Placement(false);
            UpdateTransform(new IwAxis2Placement(step), frame);
            GeomObject.Invalidate(ValidationTypes.Geometry);
            Global.RepaintAllViews();
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Draws the selection box and the loop or ring preview, and keeps the gizmo handles to the
        /// one being dragged while the mouse is down.
        /// </summary>
        public override void Render(object platformData)
        {
            Viewport viewport = platformData as Viewport;
            // Only the active viewport draws the box and the preview; other viewports draw nothing
            // here.
            if (viewport != Global.ActiveViewport || GeomObject == null)
            {
                return;
            }
            // Called each frame, but it does work only until an executive is first stored.
            StartListening();

            if (DraggingWithLMBDown && BoxSelection)
            {
                // Rightward boxes are yellow and leftward boxes purple, matching the all-inside
                // and any-inside rules in SelectWithinBox.
                Color boxColor = MouseDownPt.x > LastMouseDragPoint.x ? Color.Purple : Color.Yellow;
                IwVector2d a = MouseDownPt;
                IwVector2d c = LastMouseDragPoint;
                // a, b, c and d run around the box in order, so the four lines close it.
                IwVector2d b = new IwVector2d(c.x, a.y);
                IwVector2d d = new IwVector2d(a.x, c.y);
                viewport.DrawScreenSpaceLine(a, b, boxColor);
                viewport.DrawScreenSpaceLine(b, c, boxColor);
                viewport.DrawScreenSpaceLine(c, d, boxColor);
                viewport.DrawScreenSpaceLine(d, a, boxColor);
            }

            if (m_TemporaryLines.Size > 0)
            {
                IwTArray<IwVector3d> starts = new IwTArray<IwVector3d>();
                IwTArray<IwVector3d> ends = new IwTArray<IwVector3d>();
                // Points are read in pairs; a trailing odd point would be ignored.
                for (int i = 0; i + 1 < m_TemporaryLines.Size; i += 2)
                {
                    starts.Add(GeomObject.PointInWorldSpace(m_TemporaryLines[i]));
                    ends.Add(GeomObject.PointInWorldSpace(m_TemporaryLines[i + 1]));
                }
                viewport.DrawScreenSpaceLines(starts, ends, Global.PlatformSettings.EdgeThickness + 2,
                    Global.PlatformSettings.HoverHighlightColor, true);
            }

            if (XFormGizmo != null && XFormGizmo.IsVisible)
            {
                XFormGizmo.softSelectionEnabled = SoftSelectionEnabled;
                bool mouseIsDown = MouseIsDown || GizmoContainer.DraggingGizmo;
                XFormGizmo.SetComponentVisibility(mouseIsDown);
                // Each frame this sets the soft selection wheel's visibility from the option
                // again, whatever SetGizmoVisibility last set.
                RingExpandSoftSelGizmo.IsVisible = SoftSelectionEnabled;
                RingExpandSoftSelGizmo.SetComponentVisibility(mouseIsDown);
                CreaseStrengthGizmo.SetComponentVisibility(mouseIsDown);
            }
        }

        #endregion
    }
}
