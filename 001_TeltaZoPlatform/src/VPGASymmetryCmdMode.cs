/*
 * Runs an interactive command mode that mirrors a subdivision mesh across a plane defined by the
 * user's edges or face. Mouse clicks toggle up to two non-wire edges or one face, and once enough
 * are chosen the mode selects them, sends the stored TopoSymmetryCmd and selects the resulting
 * plane vertices. After a symmetry succeeds, a transform gizmo is snapped to those vertices, and
 * dragging it undoes back through the symmetry, moves the plane vertices with a
 * TransformSelectedCmd, then reapplies the symmetry. Changing an option, clicking off the gizmo or
 * leaving the mode walks the shared command stack back by undo, so several methods rely on the
 * exact order in which commands were pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    /// <summary>
    /// The class keeps the mode's selections, option flags and sent transform commands between
    /// mouse events, and resets them in BeginMode, CheckForReset and EndMode.
    /// </summary>
    public class VPGASymmetryCmdMode : VPGAPointCollectionCmdMode
    {
        public VPGASymmetryCmdMode()
        {
            oneSelectedPointsPrompt = "Pick geometry to define a plane";
        }

        /// <summary>
        /// Either edges, a face, or the plane vertices are held at a time: adding to one list
        /// clears the others in the Check methods.
        /// </summary>
        IwTArray<IwPolyVertex> m_selectedVerts = new IwTArray<IwPolyVertex>();
        IwTArray<IwPolyEdge> m_selectedEdges = new IwTArray<IwPolyEdge>();
        IwTArray<IwPolyFace> m_selectedFaces = new IwTArray<IwPolyFace>();

        /// <summary>
        /// Created fresh in BeginMode and shown in the property grid; SendSymmetry copies the two
        /// option flags onto it before each send.
        /// </summary>
        public TopoSymmetryCmd SymmetryCommand;

        /// <summary>
        /// Both maps are created in BeginMode, so they are null until the mode has begun; they map
        /// node numbers to unique ids so the same elements can be reselected after the mesh is
        /// undone and rebuilt.
        /// </summary>
        private Dictionary<int, int> m_vertexNodeNumberToIdMap;
        private Dictionary<int, int> m_edgeNodeNumberToIdMap;

        /// <summary>
        /// True while a symmetry result sent by this mode is on the command stack; it decides
        /// whether clicks and option changes must undo first.
        /// </summary>
        private bool m_sentCommand = false;

        /// <summary>
        /// Set by InitGizmos and cleared by DeleteGizmos; mouse handlers only talk to the gizmo
        /// container while it is true.
        /// </summary>
        public bool gizmosInit;

        bool m_shouldKeepLarger = true;

        bool m_forceAxisAlignment = true;

        private TransformGizmo SymmetryPlaneGizmo { get; set; }

        /// <summary>
        /// Filled by SetCommandExecutionCount and reported through GetCommandExecuteCount.
        /// </summary>
        private int CommandExecutionCount { get; set; }

        public bool GetShouldKeepLarger()
        {
            return m_shouldKeepLarger;
        }

        public bool GetForceAxisAligned()
        {
            return m_forceAxisAlignment;
        }


        /// <summary>
        /// Sends a selection of the stored edges or faces and then the symmetry; edges take
        /// priority when both lists are non-empty, and if both are empty a SelectionCmd is built
        /// with a null selection.
        /// </summary>
        public override void SendCommand()
        {

            AbstractPolySelection polySelection = null;

            if (m_selectedEdges != null && m_selectedEdges.Size > 0)
            {
                polySelection = new PolyEdgeSelection(SubDObject.SubDExec);
                bool firstSelection = false;
                // An empty map means this is the first send for these edges, so ids are recorded;
                // on later sends (after the symmetry was undone and the mesh restored) the
                // recorded ids are used to select the same edges.
                if (m_edgeNodeNumberToIdMap.Count == 0)
                {
                    firstSelection = true;
                }
                for(int i=0; i<m_selectedEdges.Size; i++)
                {
                    if (firstSelection)
                    {
                        m_edgeNodeNumberToIdMap.Add(m_selectedEdges[i].NodeNumber, m_selectedEdges[i].UniqueId);
                        (polySelection as PolyEdgeSelection).Add(m_selectedEdges[i]);
                    }
                    else
                    {
                        // A node number not in the map falls back to id 0.
                        int uniqueid = 0;
                        if(m_edgeNodeNumberToIdMap.ContainsKey(m_selectedEdges[i].NodeNumber))
                        {
                            uniqueid = m_edgeNodeNumberToIdMap[m_selectedEdges[i].NodeNumber];
                        }
                        
                        polySelection.Add(uniqueid);
                    }
                }
            }
            else if (m_selectedFaces != null && m_selectedFaces.Size > 0)
            {
                polySelection = new PolyFaceSelection(SubDObject.SubDExec);
                for (int i=0; i< m_selectedFaces.Size; i++)
                {
                    if (m_selectedFaces[i].UniqueId == 0)
                    {
                        IwAssert.Fails();
                        IwAssert.Message("Symmetry Failure");
                    }
                    polySelection.Add(m_selectedFaces[i].UniqueId);
                }
            }

            // Events are suspended only around the selection send and the previous state is
            // restored, so a caller that had already suspended them stays suspended.
            bool suspended = SubDExec.EventsSuspended;
            SubDExec.EventsSuspended = true;
            SelectionCmd selCommand = new SelectionCmd(SubDObject.AbsExecutive, polySelection);
            selCommand.Send();

            SubDExec.EventsSuspended = suspended;

            SendSymmetry();
        }

        /// <summary>
        /// On failure CheckForReset undoes anything this mode applied earlier; on success the plane
        /// vertices are collected afresh and selected, which is the selection InitGizmos then snaps
        /// the gizmo to.
        /// </summary>
        public void SendSymmetry()
        {
            GlobalFramework.UICallback.CanAcceptCommand(true);
            SymmetryCommand.KeepLargerPortion = m_shouldKeepLarger;
            SymmetryCommand.ForceAxisAlignment = m_forceAxisAlignment;

            GeomOperationTypes returnCode = SymmetryCommand.Send();

            if (returnCode == GeomOperationTypes.Failure)
            {
                CheckForReset();
            }
            else
            {
                m_sentCommand = true;

                SelectSymmetryPlaneVertices(forceCollect: true);

                // The gizmo is created once per applied symmetry; DeleteGizmos clears the flag so
                // the next successful send recreates it.
                if (!gizmosInit)
                {
                    InitGizmos();
                }

                SubDObject.Invalidate(vt: ValidationTypes.Render);

                GlobalFramework.UICallback.RepaintMainWindow();
            }

            // Runs after both branches, so a failure that reset the state records a count of 0.
            SetCommandExecutionCount();

        }

        /// <summary>
        /// Leaves the mode by popping it from the command mode manager and redraws.
        /// </summary>
        public override void Excape()
        {
            SubDObject.CommandModeManager.PopCommandMode();
            SubDObject.Invalidate(vt: ValidationTypes.Render);
            GlobalFramework.UICallback.RepaintMainWindow();
        }

        public override bool IsStickyCommand()
        {
            return true;
        }

        public override bool HasGizmos()
        {
            return true;
        }

        TransformSelectedCmd SentTransformCommand { get; set; }

        TransformSelectedCmd FirstSentTransformCommand { get; set; }

        bool MouseButtonHeldOnGizmo { get; set; }

        /// <summary>
        /// Callback handed to the gizmo in InitGizmos; it is called while the gizmo is dragged.
        /// </summary>
        public void UpdateSymmetryPlaneGizmo(IwObjectInWorld node, TransformGizmo gizmo, bool executeTransform)
        {
            // The first callback of a drag, or one asking to execute, starts a new transform
            // command; later callbacks in the same drag update that command in place.
            if (!MouseButtonHeldOnGizmo || executeTransform)
            {
                BeginTransform();
                MouseButtonHeldOnGizmo = true;
            }

            UpdateTransform(gizmo.DeltaLocalPlacement, gizmo.LocalPlacement);

            // Reapplies the symmetry after the plane vertices have moved, so the mirrored half
            // follows the gizmo.
            SendCommand();

            SubDObject.Invalidate(vt: ValidationTypes.Render);
            GlobalFramework.UICallback.RefreshPropertyGrid();
        }
        
        /// <summary>
        /// Turns off the executive's reference constraint and symmetry while the plane vertices are
        /// moved, and drops the current transform command so UpdateTransform sends a new one.
        /// </summary>
        public void BeginTransform()
        {

            SubDExec.IsConstrainedToReferenceGeometry = false;
            SubDExec.UsingSymmetry = false;

            if (SentTransformCommand != null)
            {
                SentTransformCommand = null;
            }

            return;
        }

        /// <summary>
        /// Restores the constraint and symmetry flags when the mouse is released.
        /// </summary>
        public void EndTransform()
        {

            SubDExec.IsConstrainedToReferenceGeometry = true;
            SubDExec.UsingSymmetry = true;

            if (SentTransformCommand != null)
            {
                SentTransformCommand = null;
            }

            return;
        }

        /// <summary>
        /// Works with the stack left by SendCommand: edge or face selection, symmetry, plane-vertex
        /// selection, and below them any earlier transform.
        /// </summary>
        public void UpdateTransform(IwAxis2Placement deltaTransform, IwAxis2Placement totalOfDeltaTransforms)
        {
            // The static counter is only incremented here.
            count = count + 1;
            
            int undoCount = 0;
            if (SentTransformCommand != null)
            {
                if (!HasSymmetryCommand())
                {
                    IwAssert.Message("Error.  Symmetry failed.");
                    IwAssert.Fails();

                }
            }
            
            AbstractCommand currentCmd = SubDExec.CommandStack.CurrentCommand;


            // Start of a drag: undo up to and including the nearest TopoSymmetryCmd, which removes
            // the plane-vertex selection and the symmetry but keeps the edge or face selection
            // below it.
            if (SentTransformCommand == null)
            {
                // we need to PAUSE the symmetry command.
                bool stillLooking = true;
                while (stillLooking)
                {
                    if (SubDExec.CommandStack.CurrentCommand.GetType() == typeof(TopoSymmetryCmd))
                    {
                        stillLooking = false;
                    }
                    SubDExec.Undo();
                    undoCount++;
                }

                // Reselects the plane vertices recorded when the symmetry succeeded, by their
                // mapped ids, so the new transform moves exactly those vertices.
                SelectSymmetryPlaneVertices(false);

                TransformSelectedCmd transCmd = new TransformSelectedCmd(SubDObject.AbsExecutive);

                // A plain move or rotate uses the delta, while a scale uses the gizmo's total
                // placement together with the delta's scale value.
                IwAxis2Placement totalTransform = new IwAxis2Placement(deltaTransform);

                if (deltaTransform.IsScaling)
                {
                    totalTransform = totalOfDeltaTransforms;
                }
                SentTransformCommand = transCmd;
                // The earliest transform of this applied symmetry is kept so CheckForReset and the
                // option handlers can undo back past all of them.
                if(FirstSentTransformCommand == null)
                {
                    FirstSentTransformCommand = transCmd;
                }
                SentTransformCommand.Transform = totalTransform;

                if (deltaTransform.IsScaling)
                {
                    SentTransformCommand.Scale = deltaTransform.Scale;
                }

                transCmd.Send();

                return;
            }

            // Later in a drag: when the symmetry is current it is undone and then one more undo
            // removes the edge or face selection SendCommand pushed just before it, leaving this
            // drag's transform command on top.
            bool stillLooking2 = true;
            while (stillLooking2)
            {
                if (SubDExec.CommandStack.CurrentCommand.GetType() == typeof(TopoSymmetryCmd))
                {
                    stillLooking2 = false;
                    SubDExec.Undo();
                    undoCount++;
                }
                SubDExec.Undo();
                undoCount++;
            }

            // The stored transform is composed with the new delta; Update then changes the command
            // already on the stack instead of pushing another.
            IwAxis2Placement totalTransform2 = new IwAxis2Placement(false);
            SentTransformCommand.Transform.TransformAxis2Placement(deltaTransform, ref totalTransform2);

            if (deltaTransform.IsScaling)
            {
                totalTransform2 = totalOfDeltaTransforms;
                SentTransformCommand.Scale = deltaTransform.Scale;
            }

            SentTransformCommand.Transform = totalTransform2;
            
            SentTransformCommand.Update();
        }


        /// <summary>
        /// Static, so these out-values from GetSelectionTransform are shared by every instance of
        /// the mode.
        /// </summary>
        private static int selectionDimensionality = 3;
        private static IwVector3d dimensionVector = new IwVector3d(1.0, 1.0, 1.0);

        /// <summary>
        /// Creates the plane gizmo with UpdateSymmetryPlaneGizmo as its callback and places it on
        /// the current selection.
        /// </summary>
        public override void InitGizmos()
        {

            gizmosInit = true;
            SymmetryPlaneGizmo = new TransformGizmo("SymmetryPlane", Global.OpenContext.GizmoObjContainer, SubDObject, UpdateSymmetryPlaneGizmo);
            
            SnapGizmoToSymmetryPlane();

        }

        /// <summary>
        /// Does nothing when nothing is selected or no gizmo exists.
        /// </summary>
        public void SnapGizmoToSymmetryPlane()
        {
            if (SubDExec.GetSelectionCount() > 0)
            {
                if (SymmetryPlaneGizmo != null)
                {
                    IwAxis2Placement selectionTransform = SubDExec.CurrentSelection.GetSelectionTransform(out selectionDimensionality, out dimensionVector);

                    IwAxis2Placement nodePlacement = SubDObject.NodePlacement;

                    // The selection's placement is taken into world space through the object's
                    // node placement, then brought back into the node frame by the inverse, so the
                    // gizmo sits on the selection but is expressed relative to the object.
                    IwAxis2Placement finalTransform = selectionTransform.TransformAxis2Placement(nodePlacement);

                    SymmetryPlaneGizmo.NodePlacement = nodePlacement;
                    SymmetryPlaneGizmo.LocalPlacement = finalTransform.TransformAxis2Placement(nodePlacement.Invert());

                    SymmetryPlaneGizmo.SetDimension(selectionDimensionality, dimensionVector);

                }
            }
        }

        static int count = 0;

        /// <summary>
        /// Unless forced, at least three recorded plane vertices are reselected by their mapped
        /// ids; otherwise the records are rebuilt from every control-mesh vertex flagged as on the
        /// symmetry plane.
        /// </summary>
        public void SelectSymmetryPlaneVertices(bool forceCollect = false)
        {
            int selectedCount = 0;

            IwTArray<IwPolyVertex> selectedVerts = null;

            // Make the selection
            AbstractPolySelection newSelection = null;

            newSelection = new PolyVertexSelection(SubDExec);

            if (!forceCollect && m_selectedVerts != null && m_selectedVerts.GetSize() > 2)
            {
                selectedVerts = m_selectedVerts;
                foreach (IwPolyVertex vert in selectedVerts)
                {
                    int uniqueid = 0;
                    // A vertex whose node number was not recorded is selected with id 0 after the
                    // assert.
                    if(m_vertexNodeNumberToIdMap.ContainsKey(vert.NodeNumber))
                    {
                        uniqueid = m_vertexNodeNumberToIdMap[vert.NodeNumber];
                    }
                    else
                    {
                        IwAssert.Message("Error getting symmetry plane vertex.");
                        IwAssert.Fails();
                    }


                    newSelection.Add(uniqueid);


                    selectedCount++;

                }

            }
            else
            {
                m_selectedVerts.ReSet();
                m_vertexNodeNumberToIdMap.Clear();
                selectedVerts = SubDExec.ControlMesh.GetPolyVertices();

                foreach (IwPolyVertex vert in selectedVerts)
                {
                    if (vert.IsOnSymmetryPlane)
                    {
                        m_selectedVerts.Add(vert);
                        m_vertexNodeNumberToIdMap.Add(vert.NodeNumber, vert.UniqueId);

                        (newSelection as PolyVertexSelection).AddReference(vert);

                        selectedCount++;

                    }
                }
            }

            if (m_selectedVerts.GetSize() == 0)
            {
                IwAssert.Message("Error getting symmetry plane vertices.");
                IwAssert.Fails();
            }

            // Unlike SendCommand, events are switched back on unconditionally rather than restored
            // to a saved state.
            SubDExec.EventsSuspended = true;
            SelectionCmd selCommand = new SelectionCmd(SubDObject.AbsExecutive, newSelection);
            selCommand.Send();

            SubDExec.EventsSuspended = false;
        }

        /// <summary>
        /// Only the left button is handled; a press on the gizmo is left to the gizmo container and
        /// the gizmo callback.
        /// </summary>
        public override void MouseDown(object platformData)
        {
            IwMouseData mdata = platformData as IwMouseData;

            bool clickOnGizmo = false;

            if (mdata.LeftButton)
            {

                if (gizmosInit)
                {
                    Global.OpenContext.GizmoObjContainer.OnBegin(mdata.X, mdata.Y);
                    clickOnGizmo = SymmetryPlaneGizmo.AnythingSelected();
                }

                if (!clickOnGizmo)
                {
                    MouseButtonHeldOnGizmo = false;

                    // A click off the gizmo while a symmetry is applied undoes it and clears the
                    // picks, and that click selects nothing new.
                    if (!CheckForReset())
                    {
                        MouseIsDown = true;

                        if (SelectedPoints.GetSize() == 1)
                        {
                            // The edge check runs first and the face check only if it returns
                            // false; either returning true sends the symmetry at once.
                            if (CheckEdgeSelection() || CheckFaceSelection())
                            {
                                SendCommand();
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Returns true only when a symmetry from this mode was applied and has now been undone.
        /// </summary>
        bool CheckForReset(bool clearSelection = true)
        {
            if (m_sentCommand)
            {
                GlobalFramework.UICallback.CanAcceptCommand(false);

                m_sentCommand = false;
                bool stillLooking = true;

                // When this mode's first transform is still on the stack, undo runs down to and
                // including it, which also removes the symmetry above it; stillLooking becomes
                // false, so the next loop is skipped.
                if (FirstSentTransformCommand != null)
                {
                    if (SubDExec.CommandStack.Commands.Contains(FirstSentTransformCommand))
                    {
                        while (stillLooking)
                        {
                            if (SubDExec.CommandStack.CurrentCommand == FirstSentTransformCommand)
                            {
                                stillLooking = false;
                            }
                            SubDExec.Undo();
                        }
                    }
                }
                // With no transform on the stack, undo instead runs down to and including the
                // nearest TopoSymmetryCmd.
                while (stillLooking)
                {
                    if (SubDExec.CommandStack.CurrentCommand.GetType() == typeof(TopoSymmetryCmd))
                    {
                        stillLooking = false;
                    }
                    SubDExec.Undo();
                }

                // Redo entries are dropped so the undone symmetry and transforms cannot be brought
                // back.
                SubDExec.CommandStack.RemoveAllRedoCommands();

                DeleteGizmos();

                SentTransformCommand = null;
                FirstSentTransformCommand = null;
                CommandExecutionCount = 0;

                if (clearSelection)
                {
                    SubDExec.ClearSelection();

                    m_selectedVerts.ReSet();
                    m_selectedEdges.ReSet();
                    m_selectedFaces.ReSet();
                    m_vertexNodeNumberToIdMap.Clear();
                    m_edgeNodeNumberToIdMap.Clear();
                }

                SubDObject.Invalidate(vt: ValidationTypes.Render);
                GlobalFramework.UICallback.RepaintMainWindow();

                return true;
            }
            return false;
        }

        /// <summary>
        /// A single face defines the plane: a second different face is ignored and clicking the
        /// chosen face again removes it.
        /// </summary>
        bool CheckFaceSelection()
        {
            IwSelectedPoint selPt = SelectedPoints[0];
            if (selPt.objectHit != null)
            {
                IwPolyFace hitFace = selPt.subObjectHit as IwPolyFace;
                if (hitFace != null)
                {
                    if (!m_selectedFaces.Contains(hitFace))
                    {
                        if (m_selectedFaces.Size == 0)
                        {
                            m_selectedFaces.Add(hitFace);

                            m_selectedEdges.ReSet();
                            m_selectedVerts.ReSet();

                        }
                    }
                    else
                    {
                        m_selectedFaces.RemoveElement(hitFace);
                    }
                    // Returns true as long as one face is held, even when the click was ignored.
                    return m_selectedFaces.Size > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Adopts the faces already selected when the mode begins.
        /// </summary>
        void GetKnownFaceSelection()
        {
            PolyFaceSelection faceSelection = SubDExec.CurrentSelection as PolyFaceSelection;
            m_selectedFaces = faceSelection.GetSelectedFaces();
        }

        /// <summary>
        /// Up to two non-wire edges are kept; clicking a chosen edge removes it, and a third
        /// different edge is ignored.
        /// </summary>
        bool CheckEdgeSelection()
        {
            IwSelectedPoint selPt = SelectedPoints[0];
            if (selPt.objectHit != null)
            {
                IwPolyEdge hitEdge = selPt.subObjectHit as IwPolyEdge;
                if (hitEdge != null && !hitEdge.IsWire())
                {
                    if (!m_selectedEdges.Contains(hitEdge))
                    {
                        if (m_selectedEdges.Size < 2)
                        {
                            m_selectedEdges.Add(hitEdge);

                            m_selectedFaces.ReSet();
                            m_selectedVerts.ReSet();

                        }
                    }
                    else
                    {
                        m_selectedEdges.RemoveElement(hitEdge);
                    }
                    // The id map is cleared on every edge change, so the next SendCommand takes
                    // the first-send path and records ids for the current edges.
                    m_edgeNodeNumberToIdMap.Clear();
                    for (int i = m_selectedEdges.Size - 1; i >= 0; i--)
                    {
                        if (m_selectedEdges[i] == null || m_selectedEdges[i].IsWire())
                        {
                            m_selectedEdges.RemoveAt(i);
                        }
                    }

                    // For example, picking e1 returns false, picking e2 returns true and triggers
                    // the send, and picking e1 again drops back to one edge and returns false.
                    return m_selectedEdges.Size > 1;
                }
            }
            return false;
        }

        /// <summary>
        /// Adopts the edges already selected when the mode begins and records their ids, so a later
        /// SendCommand looks them up instead of recording them again.
        /// </summary>
        void GetKnownEdgeSelection()
        {
            PolyEdgeSelection edgeSelection = SubDExec.CurrentSelection as PolyEdgeSelection;
            m_selectedEdges = edgeSelection.GetSelectedEdges();
            foreach (IwPolyEdge edge in m_selectedEdges)
            {
                m_edgeNodeNumberToIdMap.Add(edge.NodeNumber, edge.UniqueId);
            }
        }

        /// <summary>
        /// Works like the edge check but allows three vertices and returns true only when exactly
        /// three are held.
        /// </summary>
        bool CheckVertexSelection()
        {
            IwSelectedPoint selPt = SelectedPoints[0];
            if (selPt.objectHit != null)
            {
                IwPolyVertex hitVert = selPt.subObjectHit as IwPolyVertex;
                if (hitVert != null)
                {
                    if (!m_selectedVerts.Contains(hitVert))
                    {
                        if (m_selectedVerts.Size < 3)
                        {
                            m_selectedVerts.Add(hitVert);

                            m_selectedEdges.ReSet();
                            m_selectedFaces.ReSet();

                        }
                    }
                    else
                    {
                        m_selectedVerts.RemoveElement(hitVert);
                    }
                    if (m_selectedVerts.Size == 3)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Ends any gizmo drag and restores the executive flags; picked points are cleared while a
        /// gizmo is active so the release does not leave a stale hit.
        /// </summary>
        public override void MouseUp(object platformData)
        {
            MouseButtonHeldOnGizmo = false;
            if (gizmosInit)
            {
                Global.OpenContext.GizmoObjContainer.OnEnd();

                EndTransform();

            }
            if (Global.OpenContext.GizmoObjContainer.ActiveGizmo != null)
            {
                SelectedPoints.ReSet();
            }
        }

        /// <summary>
        /// While the pointer is over a selected part of the gizmo, the picked point is cleared and
        /// nothing else is picked, so a later click is not treated as a surface click.
        /// </summary>
        public override void MouseMove(object platformData)
        {
            IwMouseData mdata = platformData as IwMouseData;

            if (gizmosInit)
            {
                double screenGizmoSize = 1.0;
                double gizmoSizeMultiplier = 1.0;
                gizmoSizeMultiplier = 1.0 - IwMath.ComputeBlend(screenGizmoSize, 2, 1.0, 1.0);


                Global.OpenContext.GizmoObjContainer.OnMove(mdata.X, mdata.Y, gizmoSizeMultiplier);

                if (SymmetryPlaneGizmo != null)
                {
                    if (SymmetryPlaneGizmo.AnythingSelected())
                    {
                        SelectedPoints.ReSet();
                        Global.RepaintAllViews();
                        
                        return;
                    }
                }
            }
            IwSubObjectFilterType filter = IwSubObjectFilterType.EdgeFlag_Wire | IwSubObjectFilterType.FaceFlag;
            IwSelectionType method = IwSelectionType.Surface;

            Global.ClearSelectionHits();
            // SelectedPoints is kept at exactly one entry, the latest hit, which the Check methods
            // read at index 0.
            IwSelectedPoint selPt = Selection.PickPoint(mdata.X, mdata.Y, filter, method, viewport: Global.ActiveViewport);
            if (SelectedPoints.GetSize() == 0)
            {
                SelectedPoints.Add(selPt);
            }
            else
            {
                SelectedPoints[0] = selPt;
            }

            Global.RepaintAllViews();
        }
        /// <summary>
        /// Stores the option and, if a symmetry is applied, undoes through the nearest
        /// TopoSymmetryCmd and resends it with the new setting.
        /// </summary>
        public void KeepLargerSection(bool shouldKeepLarger)
        {
            m_shouldKeepLarger = shouldKeepLarger;
            if (m_sentCommand)
            {
                int offset = 0;
                bool stillLooking = true;
                while (stillLooking)
                {
                    if (SubDExec.CommandStack.CurrentCommand.GetType() == typeof(TopoSymmetryCmd))
                    {
                        stillLooking = false;
                    }
                    SubDExec.Undo();
                    offset++;
                }
                // Without a surviving transform the gizmo is deleted and the sent flag cleared, so
                // SendSymmetry recreates and snaps the gizmo; with a transform on the stack the
                // existing gizmo is kept.
                if (FirstSentTransformCommand == null || !SubDExec.CommandStack.Commands.Contains(FirstSentTransformCommand))
                {
                    m_sentCommand = false;
                    DeleteGizmos();
                }
                SendCommand();
            }
        }

        /// <summary>
        /// Same pattern as KeepLargerSection for the axis-alignment option; BeginMode resets
        /// keep-larger to true but leaves this option as it was.
        /// </summary>
        public void ForceAxisAlignment(bool shouldForce)
        {
            m_forceAxisAlignment = shouldForce;
            if (m_sentCommand)
            {
                int offset = 0;
                bool stillLooking = true;
                while (stillLooking)
                {
                    if (SubDExec.CommandStack.CurrentCommand.GetType() == typeof(TopoSymmetryCmd))
                    {
                        stillLooking = false;
                    }
                    SubDExec.Undo();
                    offset++;
                }
                if (FirstSentTransformCommand == null || !SubDExec.CommandStack.Commands.Contains(FirstSentTransformCommand))
                {
                    m_sentCommand = false;
                    DeleteGizmos();
                }
                SendCommand();
            }
        }
        /// <summary>
        /// Resets all per-use state and creates the symmetry command before looking at the current
        /// selection.
        /// </summary>
        public override void BeginMode(AbstractCommand workingCommand)
        {
            GlobalFramework.UICallback.CanAcceptCommand(false);
            m_selectedVerts.ReSet();
            m_selectedEdges.ReSet();
            m_selectedFaces.ReSet();
            m_vertexNodeNumberToIdMap = new Dictionary<int, int>();
            m_edgeNodeNumberToIdMap = new Dictionary<int, int>();

            m_sentCommand = false;
            m_shouldKeepLarger = true;

            SentTransformCommand = null;
            FirstSentTransformCommand = null;
            CommandExecutionCount = 0;

            SymmetryCommand = new TopoSymmetryCmd(SubDExec);
            SubDObject.CanBePicked = true;

            GlobalFramework.UICallback.SetPropertyGridObject(SymmetryCommand, "Symmetry");

            // A selection of two or more edges, or at least one face, that exists on entry is
            // adopted and the symmetry is applied immediately without any clicks.
            if (SubDObject.AbsExecutive.CurrentSelection is PolyEdgeSelection && SubDObject.AbsExecutive.CurrentSelection.GetSelectionCount() > 1)
            {
                GetKnownEdgeSelection();
                SendSymmetry();
            }
            else if (SubDObject.AbsExecutive.CurrentSelection is PolyFaceSelection && SubDObject.AbsExecutive.CurrentSelection.GetSelectionCount() > 0)
            {
                GetKnownFaceSelection();
                SendSymmetry();
            }

            Global.RepaintAllViews();
        }

        /// <summary>
        /// Counts commands from the top of the stack down to and including this mode's first
        /// transform if it is still there, otherwise down to and including the nearest
        /// TopoSymmetryCmd; for example, with [other, selection, symmetry, plane selection] and no
        /// transform the count is 2.
        /// </summary>
        public void SetCommandExecutionCount()
        {
            int count = 0;
            // With no symmetry applied the count is 0; if no matching command is found the count
            // equals the whole stack size.
            if (m_sentCommand)
            {
                bool stillLooking = true;
                if (FirstSentTransformCommand != null)
                {
                    if (SubDExec.CommandStack.Commands.Contains(FirstSentTransformCommand))
                    {
                        for (int i = SubDExec.CommandStack.Commands.Count - 1; i >= 0; i--)
                        {
                            if (SubDExec.CommandStack.Commands.ElementAt(i) == FirstSentTransformCommand)
                            {
                                stillLooking = false;
                            }
                            count++;
                            if (!stillLooking)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = SubDExec.CommandStack.Commands.Count - 1; i >= 0; i--)
                        {
                            if (SubDExec.CommandStack.Commands.ElementAt(i).GetType() == typeof(TopoSymmetryCmd))
                            {
                                stillLooking = false;
                            }
                            count++;
                            if (!stillLooking)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    for (int i = SubDExec.CommandStack.Commands.Count - 1; i >= 0; i--)
                    {
                        if (SubDExec.CommandStack.Commands.ElementAt(i).GetType() == typeof(TopoSymmetryCmd))
                        {
                            stillLooking = false;
                        }
                        count++;
                        if (!stillLooking)
                        {
                            break;
                        }
                    }
                }
            }
            CommandExecutionCount = count;
        }

        /// <summary>
        /// Scans the whole stack, so a TopoSymmetryCmd pushed earlier by anything else also counts.
        /// </summary>
        public bool HasSymmetryCommand()
        {
            for (int i = SubDExec.CommandStack.Commands.Count - 1; i >= 0; i--)
            {
                if (SubDExec.CommandStack.Commands.ElementAt(i).GetType() == typeof(TopoSymmetryCmd))
                {
                    return true;
                }
            }
            return false;
        }

        public override int GetCommandExecuteCount()
        {
            return CommandExecutionCount;
        }

        /// <summary>
        /// Undoes down to but not including the nearest TopoSymmetryCmd, so the mirrored mesh stays
        /// while the plane-vertex selection and any transforms above the symmetry are removed.
        /// </summary>
        public void ClearSubDSelection()
        {
            bool stillLooking = true;
            int offset = 0;
            while (stillLooking)
            {
                if (SubDExec.CommandStack.CurrentCommand.GetType() == typeof(TopoSymmetryCmd))
                {
                    stillLooking = false;
                    break;
                }
                SubDExec.Undo();
                offset++;
            }
            SubDObject.Invalidate(vt: ValidationTypes.Render);
            SubDExec.CommandStack.RemoveAllRedoCommands();
        }

        
        /// <summary>
        /// On leaving, an applied symmetry is kept, its later commands undone and redo entries
        /// dropped, and then every per-use list, map and picked point is cleared.
        /// </summary>
        public override void EndMode()
        {

            DeleteGizmos();

            if(m_sentCommand)
            {
                ClearSubDSelection();
            }

            base.EndMode();
            SubDObject.CanBePicked = true;
            RequirePickEdges = true;
            SelectedPoints.ReSet();

            m_selectedVerts.ReSet();
            m_selectedEdges.ReSet();
            m_selectedFaces.ReSet();
            m_edgeNodeNumberToIdMap.Clear();
            m_vertexNodeNumberToIdMap.Clear();


            RemoveCurrentMode();
        }

        public override void PauseMode()
        {
            base.PauseMode();
        }

        /// <summary>
        /// Highlights the chosen edges and the boundary edges of the chosen face, skipping edges
        /// with a missing start or end vertex.
        /// </summary>
        public override void Render(object platformData)
        {
            base.Render(platformData);




            foreach (IwPolyEdge edge in m_selectedEdges)
            {
                if (edge != null && edge.StartVertex != null)
                {
                    IwPoint3d start = edge.StartPoint;
                    if (edge.EndVertex != null)
                    {
                        IwPoint3d end = edge.EndPoint;
                        IwgfxInterface.DrawStaticLine(edge.StartPoint, edge.EndPoint, Global.PlatformSettings.SubObjHighlightColor.ToVector3d());
                    }
                }
            }

            // One array is refilled by GetPolyEdges for each face rather than allocating a new one
            // per face.
            IwTArray<IwPolyEdge> edges = new IwTArray<IwPolyEdge>();
            foreach (IwPolyFace face in m_selectedFaces)
            {
                face.GetPolyEdges(edges);
                foreach (IwPolyEdge edge in edges)
                {
                    if (edge != null && edge.StartVertex != null)
                    {
                        IwPoint3d start = edge.StartPoint;
                        if (edge.EndVertex != null)
                        {
                            IwPoint3d end = edge.EndPoint;
                            IwgfxInterface.DrawStaticLine(edge.StartPoint, edge.EndPoint, Global.PlatformSettings.SubObjHighlightColor.ToVector3d());
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            return "Symmetry Command";
        }

        public override bool HasCommandFocusLocked()
        {
            return true;
        }

        /// <summary>
        /// Hide and show only change visibility; the gizmo and gizmosInit are unchanged.
        /// </summary>
        public override void HideGizmos()
        {
            if (SymmetryPlaneGizmo != null)
            {
                SymmetryPlaneGizmo.IsVisible = false;
            }
        }

        public override void ShowGizmos()
        {
            if (SymmetryPlaneGizmo != null)
            {
                SymmetryPlaneGizmo.IsVisible = true;
            }
        }

        /// <summary>
        /// Disposes the gizmo and clears gizmosInit, so mouse handlers stop forwarding to the gizmo
        /// container until InitGizmos runs again.
        /// </summary>
        public override void DeleteGizmos()
        {
            gizmosInit = false;
            if (SymmetryPlaneGizmo != null)
            {
                SymmetryPlaneGizmo.Dispose();
                SymmetryPlaneGizmo = null;
            }
        }
    }
}
