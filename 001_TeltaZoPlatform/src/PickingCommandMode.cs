/*
 * Turns mouse input in the active viewport into object selection. Mouse moves hit-test every
 * visible object in a copy of the open context's children and track the closest hit in
 * Global.ObjectUnderMouse and LastObjectUnderMouse for highlighting. A left mouse down selects the
 * closest hit, or the object that owns a hit reference geometry, and starts a box selection that
 * MouseUp resolves. A right mouse down opens a context menu instead. A double-click only arms a
 * flag, so the next mouse down edits the single selected object. Render draws the box and help
 * text from the shared box fields.
 */
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.Power.WindowsInterface;
using TeltaZo.SubdivisionLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Defines a PickingCommandMode class 
    /// </summary>
    public class PickingCommandMode : AbstractTopLevelCommandMode
    {
        #region Private Fields

        /// <summary>
        /// Optional callback from the constructor. When it is set, SelectInternal hands the chosen
        /// object to it instead of selecting the object and calling Edit.
        /// </summary>
        private EditGraphicObject m_editGraphicObject;
        /// <summary>
        /// When true, a left click on an object pops this command mode and sends the hit to
        /// SelectInternal. The double-click flag is then never consumed.
        /// </summary>
        private bool m_pickOnSingleClick = false;
        #endregion

        #region Public Methods
        /// <summary>
        /// Render method for object
        /// </summary>
        /// <param name="viewport">Viewport to render in</param>
        /// <param name="drawingMode">Drawing mode</param>
        public override void Render(Viewport viewport, DrawingMode drawingMode)
        {
            // Only the active viewport draws the box and help text, so other viewports render
            // nothing from this mode.
            if (viewport == Global.ActiveViewport)
            {
                // The box comes from m_selectionBoxStart and m_selectionBoxEnd, which
                // MouseMoveInternal keeps updating while IsBoxSelecting is true.
                if (IsBoxSelecting)
                {
                    DrawSelectionBox();
                }
                if (Global.PlatformSettings.DisplayCommandModeText == true)
                {
                    string text = "Selection Command Mode:\n" + "    Select: Left Click\n" + "    Add Selection: Hold Shift\n" + "    Invert Selection: Hold Ctrl\n" + "    Box Select: Left Click Drag\n" + "    Viewing Mode: Space or MMB\n" + "    Temp Viewing: Alt Key";
                    // Drawn at pixel offset 5,5 from the viewport's top-left corner, in the
                    // platform text color.
                    Global.DxFont.DrawString(null, text, 5, 5, Global.PlatformSettings.TextColor.ToSystemDrawing());
                }
            }
        }

        #endregion


        /// <summary>
        /// Both parameters are optional. With the defaults, a click selects and a double-click
        /// followed by a click calls Edit on the single selected node.
        /// </summary>
        public PickingCommandMode(bool pickOnSingleClick = false, EditGraphicObject editCallback = null)
        {
            m_editGraphicObject = editCallback;
            m_pickOnSingleClick = pickOnSingleClick;
        }

        [UICommand(UICommandType.Button, "Selection Tools", "Delete Selected", Key.Delete, "Delete Selected Object")]
        public void DeleteSelected()
        {

        }
        /// <summary>
        /// Call this method when the mode begins
        /// </summary>
        public override void BeginMode()
        {
            // Clear all auxillary command modes and pop on the gizmo command mode.
            // These commands will be popped when the default command mode is restored.
            if (Global.CommandModeController != null)
            {
                // Clearing first leaves exactly one GizmoCommandMode in the auxiliary list each
                // time the mode begins.
                Global.CommandModeController.ClearAuxillaryCommandModes();
                Global.CommandModeController.AddAuxillaryCommandMode(new GizmoCommandMode());
            }

            // Reset the object viewer
            if (GlobalFramework.UICallback != null)
            {
                GlobalFramework.UICallback.ResetObjectViewer();
            }
        }

        /// <summary>
        /// Call this method when the mode is resumed
        /// </summary>
        public override void RestartMode()
        {
            // Clear all auxillary command modes and pop on the gizmo command mode.
            // These commands will be popped when the default command mode is restored.
            if (Global.CommandModeController != null)
            {
                // Repeats BeginMode's steps, so a resumed mode ends up with the same single gizmo
                // auxiliary mode and a reset object viewer.
                Global.CommandModeController.ClearAuxillaryCommandModes();
                Global.CommandModeController.AddAuxillaryCommandMode(new GizmoCommandMode());
            }

            // Reset the object viewer
            if (GlobalFramework.UICallback != null)
            {
                GlobalFramework.UICallback.ResetObjectViewer();
            }
        }

        /// <summary>
        /// Call this method just before the command mode is replaced
        /// </summary>
        public override void PauseMode()
        {
            //We don't want the context menu to linger if they are picking
            if (GlobalFramework.UICallback != null)
            {
                // Only the context menu is cleared on pause. The auxiliary modes stay until
                // EndMode, BeginMode or RestartMode clears them.
                GlobalFramework.UICallback.ClearContextMenu(false);
            }
        }

        /// <summary>
        /// Call this method when the mode has ended
        /// </summary>
        public override void EndMode()
        {
            //We don't want the context menu to linger if they are picking
            if (GlobalFramework.UICallback != null)
            {
                GlobalFramework.UICallback.ClearContextMenu(false);
            }

            // Pop all auxillary command modes here.
            if (Global.CommandModeController != null)
            {
                Global.CommandModeController.ClearAuxillaryCommandModes();
            }
        }

        #region Keyboard Event Handlers
        public override void KeyDown(object sender, KeyEventArgs e)
        {
            base.KeyDown(sender, e);
        }
        #endregion

        #region Mouse Event Handlers

        // Mouse Down (left-button) event
        public override void MouseDown(int x, int y, bool leftClick = true, bool rightClick = false, bool middleClick = false)
        {
            Point pt = new Point(x, y);
            // Both MouseDown overloads reduce their input to a point and a right-button flag for
            // MouseDownInternal. This overload takes the flag directly from rightClick.
            MouseDownInternal(pt, rightClick);
        }

        public override void MouseDown(object sender, MouseEventArgs e)
        {
            IInputElement IInputElement = sender as IInputElement;
            Point pt = e.GetPosition(IInputElement);
            // rightClick is true whenever the right button is held during the event, whichever
            // button raised it.
            MouseDownInternal(pt, e.RightButton == MouseButtonState.Pressed);
        }

        private void MouseDownInternal(Point pt, bool rightClick)
        {
            // A double-click only sets the flag. The next mouse down consumes it here and edits
            // the selection instead of hit-testing.
            if (s_JustDidDoubleClick && !m_pickOnSingleClick)
            {
                s_JustDidDoubleClick = false;
                if (Global.OpenContext == null)
                {
                    return;
                }
                IwTArray<GraphicNode> existingSelection = Global.OpenContext.ObjectExec.GetSelectedGraphicNodes();
                // Editing happens only when exactly one node is selected. With zero or several
                // selected nodes, the click just repaints.
                if (existingSelection != null && existingSelection.GetSize() == 1)
                {
                    // A node that is not a GraphicObject becomes null, which SelectInternal
                    // ignores.
                    GraphicObject editNode = existingSelection[0] as GraphicObject;

                    SelectInternal(editNode);
                }
                Global.RepaintAllViews();

                return;
            }

            if (Global.OpenContext == null)
            {
                return;
            }

            // Pick calls add hits to a shared list in Global. Clearing it first makes
            // GetClosestSelectionHit reflect this click only.
            Global.ClearSelectionHits();

            // Create a copy of the graphic object container to perform the internal hit testing.
            ArrayList objectsToPick = Global.OpenContext.GraphicObjContainer.Children.Clone() as ArrayList;

            bool sortPickObjects = true;
            if (sortPickObjects)
            {
                // Reference geometries are moved behind every other object in the cloned list
                // before Pick runs on them; the container itself is not reordered.
                MoveReferenceNodesToEnd(objectsToPick);
            }

            Dictionary<GraphicObject, GraphicObject> RefToSubdMap = new Dictionary<GraphicObject, GraphicObject>();
            bool didHit = false;
            foreach (GraphicObject obj in objectsToPick)
            {
                // Each reference geometry of a hit object maps back to that object, so a hit on
                // the reference surface selects the object instead. A reference geometry shared by
                // two hit objects maps back to the first of them.
                if (obj.IsVisible && obj.Pick((int)pt.X, (int)pt.Y, obj))
                {
                    didHit = true;

                    if (obj.ReferenceGeometry != null && !RefToSubdMap.ContainsKey(obj.ReferenceGeometry))
                        RefToSubdMap.Add(obj.ReferenceGeometry, obj);
                }
            }
            // A right click still runs the hit test above but never changes the selection. It also
            // cancels any box selection.
            if (rightClick)
            {
                IwTArray<GraphicNode> existingSelection = Global.OpenContext.ObjectExec.GetSelectedGraphicNodes();
                if (existingSelection != null && existingSelection.GetSize() > 0)
                {
                    GraphicObject editNode = existingSelection[0] as GraphicObject;
                    // The check compares exact types, so only nodes whose type is exactly
                    // VPGABrepObject or VPGASubDObject load a node menu. Only the first selected
                    // node is considered.
                    if (editNode.GetType() == typeof(VPGABrepObject))
                    {
                        (editNode as VPGABrepObject).LoadNodeContextMenu(pt.X, pt.Y, null);
                    }
                    else if (editNode.GetType() == typeof(VPGASubDObject))
                    {
                        (editNode as VPGASubDObject).LoadNodeContextMenu(pt.X, pt.Y, null);
                    }
                }
                else
                {
                    // With nothing selected, the generic context menu is loaded at the click point
                    // with no node.
                    GlobalFramework.UICallback.LoadNodeContextMenu(null, pt.X, pt.Y);
                }
                IsBoxSelecting = false;
                return;
            }

            // Every left click starts a zero-size box at the click point. MouseUp only selects by
            // box if the mouse has since moved in both x and y.
            StartBoxSelecting(new IwVector2d(pt.X, pt.Y));

            if (!didHit)
            {
                GlobalFramework.UICallback.ClearContextMenu(false);
                // Selecting null with ClearSelectionListFirst empties the selection.
                Global.OpenContext.ObjectExec.Select(null, SelectAction.ClearSelectionListFirst);
                GlobalFramework.UICallback.SetSelectionViewerStatus("Nothing Selected");
                Global.RepaintAllViews();
                GlobalFramework.UICallback.RepaintMainWindow();
            }
            else
            {
                SelectAction selAct = SelectAction.ClearSelectionListFirst;
                // Holding Ctrl adds the hit to the selection list instead of replacing the list.
                if (NativeMethods.IsKeyDown(WindowsKey.ControlKey))
                {
                    selAct = SelectAction.AddToSelectionList;
                }

                // The closest hit is taken from all hits recorded by the Pick loop above.
                SelectionHit closestHit = Global.GetClosestSelectionHit();

                GraphicObject hitNode = closestHit.hitNode;

                // If the object under the mouse is a reference surface, use the subd instead
                if (hitNode != null && RefToSubdMap != null && RefToSubdMap.Count > 0 && RefToSubdMap.ContainsKey(hitNode))
                {
                    hitNode = RefToSubdMap[hitNode];
                }

                // The hover object is cleared on every click that hits something, while
                // LastObjectUnderMouse keeps its value.
                Global.ObjectUnderMouse = null;

                if (hitNode != null)
                {
                    if (m_pickOnSingleClick)
                    {
                        // The mode is popped before SelectInternal runs, so the callback or Edit
                        // executes after this mode has left the stack.
                        Global.CommandModeController.PopCommandMode(false);
                        SelectInternal(hitNode);
                    }
                    else
                    {
                        Global.OpenContext.ObjectExec.Select(hitNode, selAct);

                        // Makes the same SetAllMeshesAttributes(true) call that hover uses after a
                        // highlight change, here on the newly selected object.
                        hitNode.SetAllMeshesAttributes(true);
                    }
                }

                Global.RepaintAllViews();
                GlobalFramework.UICallback.RepaintMainWindow();
            }
        }

        /// <summary>
        /// A null node is ignored. Without a callback, the object becomes the only selected object
        /// before Edit is called on it.
        /// </summary>
        private void SelectInternal(GraphicObject editNode)
        {
            if (editNode != null)
            {
                if (m_editGraphicObject != null)
                {
                    m_editGraphicObject(editNode);
                }
                else
                {
                    Global.OpenContext.ObjectExec.Select(editNode, SelectAction.ClearSelectionListFirst);
                    editNode.Edit();
                }
            }
        }

        public override void MouseUp(object sender, MouseEventArgs e)
        {
            // SelectWithinBox always resets IsBoxSelecting, so a mouse up ends box selection even
            // when no real box was dragged.
            if (IsBoxSelecting)
            {
                SelectWithinBox();
                Global.RepaintAllViews();
            }
        }

        public override void MouseHover(object sender, EventArgs e)
        {
            return;
        }

        public override void MouseWheel(object sender, MouseWheelEventArgs e)
        {
            return;
        }

        /// <summary>
        /// Set by either MouseDoubleClick overload on a double-click without the right button.
        /// Consumed and reset by the next MouseDownInternal, unless m_pickOnSingleClick is set.
        /// </summary>
        private bool s_JustDidDoubleClick = false;

        public override void MouseClick(object sender, MouseEventArgs e)
        {
            return;
        }

        /// <summary>
        /// Used by MoveReferenceNodesToEnd to reorder the cloned list in place. Both indexes must
        /// be within the list.
        /// </summary>
        private static void SwapArrayElements(ArrayList array, int index1, int index2)
        {
            object obj = array[index1];

            array[index1] = array[index2];
            array[index2] = obj;
        }

        public override void MouseMove(int x, int y)
        {
            Point pt = new Point(x, y);
            MouseMoveInternal(pt);
        }

        public override void MouseMove(object sender, MouseEventArgs e)
        {
            IInputElement IInputElement = sender as IInputElement;
            Point pt = e.GetPosition(IInputElement);
            MouseMoveInternal(pt);
        }

        private void MouseMoveInternal(Point pt)
        {
            if (Global.OpenContext == null)
            {
                return;
            }

            // Hits are cleared so the closest hit comes from this move only.
            Global.ClearSelectionHits();
            bool didHit = false;

            // Create a copy of the graphic object container to perform the internal hit testing.
            ArrayList objectsToPick = Global.OpenContext.GraphicObjContainer.Children.Clone() as ArrayList;
            bool sortcustmesh = false;
            if (sortcustmesh)
            {

                MoveReferenceNodesToEnd(objectsToPick);
            }

            foreach (GraphicObject obj in objectsToPick)
            {
                // Unlike the click path, Pick gets null as its third argument here.
                if (obj.IsVisible && obj.Pick((int)pt.X, (int)pt.Y, null))
                {
                    didHit = true;

                    // The cursor becomes a cross as soon as any object is hit. It is set back to
                    // an arrow below only when nothing is hit.
                    GlobalFramework.UICallback.SetActiveViewportCursor(Cursors.Cross);
                }
            }

            bool needsRepaint = false;

            if (!didHit)
            {
                // Stop any object from displaying the highlight color.
                if (Global.ObjectUnderMouse != null)
                {
                    // With no hit, both hover fields are cleared and the old object gets
                    // SetAllMeshesAttributes(true), so the repaint drops its highlight.
                    GraphicObject graphObj = Global.ObjectUnderMouse;

                    Global.ObjectUnderMouse = null;
                    Global.LastObjectUnderMouse = null;

                    // Redraw the object

                    graphObj.SetAllMeshesAttributes(true);

                    needsRepaint = true;
                }

                GlobalFramework.UICallback.SetActiveViewportCursor(Cursors.Arrow);
            }
            else
            {
                // Retrieve a list of all objects that were hit.
                SelectionHit closestHit = Global.GetClosestSelectionHit();

                // Compare the closest hit object with the object currently under the mouse, if they are not equal
                // remove the handling of the older one (and revert the color).
                if (Global.ObjectUnderMouse != null && Global.ObjectUnderMouse != closestHit.hitNode)
                {
                    // The previous hover object is released before the new one is assigned, so at
                    // most one object holds the highlight.
                    GraphicObject graphObj = Global.ObjectUnderMouse;

                    Global.ObjectUnderMouse = null;
                    Global.LastObjectUnderMouse = null;

                    // Redraw the object

                    graphObj.SetAllMeshesAttributes(true);

                    needsRepaint = true;
                }

                // Assign the closest hit object to be the new selection

                if (closestHit.hitNode != null)
                {
                    // LastObjectUnderMouse stops the mesh update and repaint from repeating while
                    // the mouse stays on one object. For example, two moves over object A call
                    // SetAllMeshesAttributes only on the first move.
                    Global.ObjectUnderMouse = closestHit.hitNode;
                    if (Global.ObjectUnderMouse != Global.LastObjectUnderMouse)
                    {
                        Global.LastObjectUnderMouse = Global.ObjectUnderMouse;
                        Global.ObjectUnderMouse.SetAllMeshesAttributes(true);

                        needsRepaint = true;
                    }
                }
            }

            if (IsBoxSelecting)
            {
                // While box selecting, each move updates the far corner of the box and forces a
                // repaint, so Render redraws the box.
                m_selectionBoxEnd = new IwVector2d(pt.X, pt.Y);
                needsRepaint = true;
            }

            // Repainting happens only when the highlight or the box changed. Plain moves over the
            // same object cost only the hit test.
            if (needsRepaint) Global.RepaintAllViews();
        }


        // Sorts the passed list of GraphicObjects so that reference geometry nodes are at the end of the collection.
        static private void MoveReferenceNodesToEnd(ArrayList objectsToPick)
        {
            // Build a list of all reference geometry nodes.
            HashSet<GraphicObject> refGeoms = new HashSet<GraphicObject>();
            // The first pass collects the ReferenceGeometry of every VPGASubDObject in the list.
            // Objects of other types contribute nothing.
            for (int i = 0; i < objectsToPick.Count; i++)
            {
                VPGASubDObject subD = objectsToPick[i] as VPGASubDObject;
                if (subD != null)
                {
                    GraphicObject refGeom = subD.ReferenceGeometry;
                    if (refGeom != null)
                        refGeoms.Add(refGeom);
                }
            }

            int sortedRefGeomCount = 0;
            // The second pass walks backward and swaps each reference node into the next free slot
            // from the end. Example: [R1, A, R2, B] becomes [R1, A, B, R2] at j=2, then [B, A, R1,
            // R2] at j=0. Non-reference nodes can change order relative to each other.
            for (int j = objectsToPick.Count - 1; j >= 0; j--)
            {
                GraphicObject ithNode = objectsToPick[j] as GraphicObject;

                if (refGeoms.Contains(ithNode))
                {
                    SwapArrayElements(objectsToPick, j, objectsToPick.Count - (sortedRefGeomCount + 1));
                    sortedRefGeomCount++;
                }
            }

            bool doValidation = true;
            if (!doValidation) return;

            // Asserts that no non-reference node follows a reference node, which confirms the list
            // was split into two groups.
            for (int k = 1; k < objectsToPick.Count; k++)
            {
                GraphicObject ithNode = objectsToPick[k - 1] as GraphicObject;
                GraphicObject jthNode = objectsToPick[k] as GraphicObject;

                if (refGeoms.Contains(ithNode) && (!refGeoms.Contains(jthNode)))
                {
                    IwAssert.Fails();
                }
            }

            return;
        }

        public override void MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Only a double-click without the right button pressed arms the edit-on-next-click
            // flag.
            if (e.RightButton != MouseButtonState.Pressed)
            {
                s_JustDidDoubleClick = true;
            }
        }

        public override void MouseDoubleClick(int x, int y, bool leftClick = true, bool rightClick = false, bool middleClick = false)
        {
            if (!rightClick)
            {
                s_JustDidDoubleClick = true;
            }
        }

        public override void MouseEnter(object sender, EventArgs e)
        {
            return;
        }

        public override void MouseLeave(object sender, EventArgs e)
        {
            return;
        }
        #endregion

        #region Screen Selection

        /// <summary>
        /// Set to true by a left mouse down in MouseDownInternal. Set back to false by
        /// SelectWithinBox on mouse up, or by a right click.
        /// </summary>
        private bool IsBoxSelecting { get; set; }

        private void StartBoxSelecting(IwVector2d startPoint)
        {
            IsBoxSelecting = true;

            m_selectionBoxStart = startPoint;
            m_selectionBoxEnd = m_selectionBoxStart;
        }

        private IwVector2d m_selectionBoxStart;
        private IwVector2d m_selectionBoxEnd;

        private IwPseudoBox MakeScreenSpaceBox(IwVector2d corner1, IwVector2d corner2)
        {
            IwVector3d world_corner1, world_corner2, world_corner3, worldDir;
            // Casts rays through corner1, through (corner2.x, corner1.y) and through (corner1.x,
            // corner2.y). These rays give the box's x and y edges, and worldDir from the last ray
            // becomes its depth axis.
            Global.ActiveViewport.CreateWorldSpaceRay((int)corner1.x, (int)corner1.y, out world_corner1, out worldDir);
            Global.ActiveViewport.CreateWorldSpaceRay((int)corner2.x, (int)corner1.y, out world_corner2, out worldDir);
            Global.ActiveViewport.CreateWorldSpaceRay((int)corner1.x, (int)corner2.y, out world_corner3, out worldDir);

            worldDir.Unitize();

            IwPseudoBox screenSpaceBox = new IwPseudoBox();

            IwVector3d xVector3 = world_corner2 - world_corner1;
            // Each edge length is taken before its vector is unitized, so xDist and yDist keep the
            // world-space span of the drag.
            double xDist = xVector3.Length();
            xVector3.Unitize();

            IwVector3d yVector3 = world_corner3 - world_corner1;
            double yDist = yVector3.Length();
            yVector3.Unitize();

            // calculate a basis so we can be sure we are wrapping the geometry correctly.
            screenSpaceBox.SetBasis(xVector3, yVector3, worldDir);
            IwAxis2Placement axis2Placement = new IwAxis2Placement(IwVector3d.Zero, xVector3, yVector3);

            // corner1 is expressed in a frame at the origin whose axes run along the edges. The
            // intervals start at corner1's local coordinates and extend by the edge lengths. For
            // example, local (2,3) with edges 4 and 1 gives x [2,6] and y [3,4]. Depth is left
            // unbounded.
            IwVector3d temp = axis2Placement.InvertPoint3d(world_corner1);
            IwExtent1d xInterval = new IwExtent1d(temp.x, temp.x + xDist);
            IwExtent1d yInterval = new IwExtent1d(temp.y, temp.y + yDist);
            IwExtent1d zInterval = new IwExtent1d(double.MinValue, double.MaxValue);

            screenSpaceBox.SetIntervals(xInterval, yInterval, zInterval);

            return screenSpaceBox;
        }

        private void SelectWithinBox()
        {
            // Both coordinates must differ. A plain click, or a purely horizontal or vertical
            // drag, selects nothing but still ends box selecting.
            if (m_selectionBoxStart.x != m_selectionBoxEnd.x && m_selectionBoxStart.y != m_selectionBoxEnd.y)
            {
                IwPseudoBox screenspaceSelection = MakeScreenSpaceBox(m_selectionBoxStart, m_selectionBoxEnd);

                // The selection is reset first, so the box result replaces any earlier selection
                // whether or not Ctrl is held.
                Global.OpenContext.ObjectExec.ResetSelection();
                // A left-to-right drag passes true to IsInsideOf, and a right-to-left drag passes
                // false. DrawSelectionBox picks yellow or purple by the same comparison.
                bool bSelectInside = m_selectionBoxStart.x < m_selectionBoxEnd.x;

                foreach (GraphicObject graphObj in Global.OpenContext.GraphicObjContainer.GetAllObjects())
                {
                    IwVector3d bbCenter;
                    double bbRadius;

                    graphObj.WorldSpaceBoundingBox.ComputeSphereBound(out bbCenter, out bbRadius);

                    IwVector3d temp = new IwVector3d();

                    // Bounding-sphere cull: IsInsideOf runs only for objects whose sphere center
                    // lies closer to the box than the sphere's radius.
                    if (screenspaceSelection.DistanceToPoint(bbCenter, out temp) < bbRadius)
                    {
                        if (graphObj.IsInsideOf(screenspaceSelection, bSelectInside))
                        {
                            Global.OpenContext.ObjectExec.Select(graphObj, SelectAction.AddToSelectionList);
                        }
                    }
                }
            }

            IsBoxSelecting = false;
        }

        private IwTArray<IwVector2d> GetSelectionBoxCorners()
        {
            // The corners run around the rectangle in drawing order: start, (start.x, end.y), end,
            // (end.x, start.y). DrawSelectionBox joins consecutive corners and closes back to the
            // first.
            return new IwTArray<IwVector2d>() { 
                m_selectionBoxStart,
                new IwVector2d(m_selectionBoxStart.x, m_selectionBoxEnd.y),
                m_selectionBoxEnd,
                new IwVector2d(m_selectionBoxEnd.x, m_selectionBoxStart.y),
                 };
        }

        private void DrawSelectionBox()
        {
            IwTArray<IwVector2d> corners = GetSelectionBoxCorners();

            System.Drawing.Color yellow = (m_selectionBoxStart.x < m_selectionBoxEnd.x) ? System.Drawing.Color.Yellow : System.Drawing.Color.Purple;

            Global.ActiveViewport.DrawScreenSpaceLine(corners[0], corners[1], yellow);
            Global.ActiveViewport.DrawScreenSpaceLine(corners[1], corners[2], yellow);
            Global.ActiveViewport.DrawScreenSpaceLine(corners[2], corners[3], yellow);
            Global.ActiveViewport.DrawScreenSpaceLine(corners[3], corners[0], yellow);
        }

        /// <summary>
        /// Signature of the optional edit callback that the constructor stores and SelectInternal
        /// calls.
        /// </summary>
        public delegate void EditGraphicObject(GraphicObject graphObj);

        #endregion
    }
}
