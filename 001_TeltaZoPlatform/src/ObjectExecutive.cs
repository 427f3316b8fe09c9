using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.Power.WindowsInterface;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    /// <summary>
    /// A serializable executive that manages the selection of objects at the object level.
    /// </summary>
    [Serializable]
    public class ObjectExecutive : AbstractExecutive
    {
        /// <summary>
        /// Gets the top level visualization object that holds this executive.
        /// </summary>
        /// <returns>Returns NULL, because this is the top level.</returns>
        public override IwAObject GetTopLevelObject()
        {
            return null;
        }

        /// <summary>
        /// Contructor that takes in a parent 
        /// </summary>
        /// <param name="owner"></param>
        public ObjectExecutive(Node owner)
            : base(owner)
        {
            // Until the first selection call, the selection stays null. The selection methods
            // below create it on demand and the queries treat null as nothing selected.
            CurrentSelection = null;
        }

        /// <summary>
        /// The objects that currently are selected in the executive.
        /// </summary>
        public ObjectSelection CurrentObjectSelection
        {
            // The `as` casts turn a selection of another type into null instead of throwing.
            get { return CurrentSelection as ObjectSelection; }
            set { CurrentSelection = value as AbstractTopologySelection; }
        }

        /// <summary>
        /// Clears the user selection.
        /// </summary>
        public override void ClearSelection()
        {
            // get the selected graphic nodes...
            IwTArray<GraphicNode> nodes = GetSelectedGraphicNodes();

            // deselect everything!
            base.ClearSelection();

            // now flash them to redraw into grey...
            if (nodes != null)
            {
                foreach (GraphicNode node in nodes)
                {
                    var graphicObject = node as GraphicObject;
                    if (graphicObject != null)
                    {
                        graphicObject.SetAllMeshesAttributes(true);
                    }
                }
            }

            ClearTransformGizmo();
        }

        /// <summary>
        /// Resets the current selection, does not send notifications.
        /// </summary>
        public void ResetSelection()
        {
            // The hover object is cleared and a fresh empty selection replaces the old one
            // directly, so no selection-changed notification is raised.
            Global.ObjectUnderMouse = null;
            IwTArray<GraphicNode> nodes = GetSelectedGraphicNodes();
            CurrentSelection = new ObjectSelection(this);

            if (nodes != null)
            {
                foreach (GraphicNode node in nodes)
                {
                    var graphicObject = node as GraphicObject;
                    if (graphicObject != null)
                    {
                        graphicObject.SetAllMeshesAttributes(true);
                    }
                }
            }

            ClearTransformGizmo();
        }

        /// <summary>
        /// Adds a new graphic node. (Does not use a callback).
        /// </summary>
        public void Select(GraphicNode node, SelectAction action)
        {
            // The gizmo is removed first and rebuilt at the end, so it matches the selection that
            // results.
            ClearTransformGizmo();

            if (action == SelectAction.PrimaryAction)
            {
                ResetSelection();
            }

            if (CurrentSelection == null)
            {
                CurrentSelection = new ObjectSelection(this);
            }

            if (node != null)
            {
                // The node itself adds itself to the selection through SelectionOn. Passing null
                // just rebuilds the gizmo for the current selection.
                node.SelectionOn(action);
            }

            SetTransformGizmo();
        }

        /// <summary>
        /// Select all of the available graphic nodes.
        /// </summary>
        public void SelectAll()
        {
            ClearTransformGizmo();

            if (CurrentSelection == null)
            {
                CurrentSelection = new ObjectSelection(this);
            }

            // ResetSelection replaces the selection created just above, so the null check here has
            // no effect on the result.
            ResetSelection();
            var nodes = Global.OpenContext.GraphicObjContainer.GetAllObjects();
            foreach (GraphicNode node in nodes)
            {
                node.SelectionOn(SelectAction.AddToSelectionList);
            }

            SetTransformGizmo();
        }

        /// <summary>
        /// Invert the current selection.
        /// </summary>
        public void InvertSelection()
        {
            var nodes = Global.OpenContext.GraphicObjContainer.GetAllObjects();

            foreach (GraphicNode node in nodes)
            {
                // With no selection yet, nothing counts as selected. Hidden nodes are never added,
                // but hidden selected nodes are still deselected. The gizmo is not rebuilt here.
                if (IsSelected(node))
                {
                    node.SelectionOff();
                }
                else if (node.IsVisible)
                {
                    node.SelectionOn(SelectAction.AddToSelectionList);
                }
            }
        }

        /// <summary>
        /// Hides the selection.
        /// </summary>
        public void HideSelection()
        {
            // The result is null when there has never been a selection; nothing is hidden then.
            IwTArray<GraphicNode> nodes = GetSelectedGraphicNodes();
            if (nodes == null)
            {
                return;
            }

            foreach (GraphicNode node in nodes)
            {
                node.IsVisible = false;
                node.SelectionOff();
            }
        }

        /// <summary>
        /// Unhide all objects.
        /// </summary>
        public void UnhideAll()
        {
            var nodes = Global.OpenContext.GraphicObjContainer.GetAllObjects();

            foreach (GraphicNode node in nodes)
            {
                node.IsVisible = true;
            }
        }

        /// <summary>
        /// Adds an object to the selection, and updates the UI.
        /// </summary>
        public void SelectCallbackAddObject(GraphicNode node, SelectAction action)
        {
            ClearTransformGizmo();

            if (action == SelectAction.PrimaryAction)
            {
                ResetSelection();
            }

            if (CurrentSelection == null)
            {
                CurrentSelection = new ObjectSelection(this);
            }

            if (node != null)
            {
                // Unlike Select, this puts the id straight into the selection and tells the UI,
                // instead of calling SelectionOn on the node.
                CurrentSelection.Add(node.UniqueId);
            }

            SetTransformGizmo();

            GlobalFramework.UICallback.LoadObjectLevelSelection(node, action);
            GlobalFramework.UICallback.UpdateSelectionUI();
        }

        /// <summary>
        /// Removes an object from the selection and updates the UI.
        /// </summary>
        public void SelectCallbackRemoveObject(GraphicNode node)
        {
            if ((null != node) && (null != CurrentSelection))
            {
                CurrentSelection.Remove(node.UniqueId);
            }

            // The gizmo is cleared before it is rebuilt because SetTransformGizmo returns early
            // when an ObjectGizmo already exists.
            ClearTransformGizmo();
            SetTransformGizmo();

            GlobalFramework.UICallback.UpdateSelectionUI();
        }

        /// <summary>
        /// Determines of an object is selected based on the unique Id.
        /// </summary>
        public bool IsSelected(int UniqueId)
        {
            if (CurrentSelection == null)
            {
                return false;
            }

            return CurrentSelection.IsSelected(UniqueId);
        }

        /// <summary>
        /// Determines if an object is selected based on graphic node.
        /// </summary>
        public bool IsSelected(GraphicNode node)
        {
            if (CurrentSelection == null)
            {
                return false;
            }

            // The node must not be null when a selection exists.
            return CurrentSelection.IsSelected(node.UniqueId);
        }

        /// <summary>
        /// Get the current array of selected nodes.
        /// </summary>
        public IwTArray<GraphicNode> GetSelectedGraphicNodes()
        {
            if (CurrentSelection == null)
            {
                return null;
            }

            return (CurrentSelection as ObjectSelection).GetSelectedGraphicNodes();
        }

        /// <summary>
        /// Get the SubD object from the current selection.
        /// </summary>
        /// <returns>NULL if not a single selected SubD object.</returns>
        public VPGASubDObject GetSingleSelectedSubDObject()
        {
            // This reads the executive held by the open context, not necessarily this instance.
            IwTArray<GraphicNode> nodes = Global.OpenContext.ObjectExec.GetSelectedGraphicNodes();
            
            if ((nodes == null) || (nodes.Size != 1))
            {
                return null;
            }

            var subd = nodes[0] as VPGASubDObject;
            if (subd == null)
            {
                return null;
            }

            return subd;
        }

        /// <summary>
        /// Get the BREP object from the current selection
        /// </summary>
        /// <returns>NULL if not a single selected BREP object.</returns>
        public VPGABrepObject GetSingleSelectedBrepObject()
        {
            IwTArray<GraphicNode> nodes = Global.OpenContext.ObjectExec.GetSelectedGraphicNodes();

            if ((nodes == null) || (nodes.Size != 1))
            {
                return null;
            }

            var brep = nodes[0] as VPGABrepObject;
            if (brep == null)
            {
                return null;
            }

            return brep;
        }

        /// <summary>
        /// Get the Sketch object from the current selection.
        /// </summary>
        /// <returns>NULL if a single sketch object is not selected.</returns>
        public VPGASketchObject GetSingleSelectedSketchObject()
        {
            IwTArray<GraphicNode> nodes = Global.OpenContext.ObjectExec.GetSelectedGraphicNodes();

            if ((nodes == null) || (nodes.Size != 1))
            {
                return null;
            }

            var sketch = nodes[0] as VPGASketchObject;
            if (sketch == null)
            {
                return null;
            }

            return sketch;
        }

        /// <summary>
        /// Get a generic single selected node from the current selection.
        /// </summary>
        public T GetSingleSelectedObject<T>() where T : GraphicNode
        {
            T selectedNode = null;
            IwTArray<GraphicNode> nodes = GetSelectedGraphicNodes();
            if ((nodes != null) && (nodes.Size == 1))
            {
                selectedNode = nodes[0] as T;
            }
            
            return selectedNode;
        }

        /// <summary>
        /// Gets all the selection of a specific time types from the current selection
        /// </summary>
        /// <param name="getAnyInList">If true, will get all other objects in the list if they are selected, default false.</param>
        /// <returns>An array element that can be empty.  Can not be null.</returns>
        public IwTArray<T> GetSingleTypeSelection<T>(bool getAnyInList) where T : GraphicNode
        {
            // With getAnyInList false, a single node of another type empties the result, so the
            // result is non-empty only when every selected node is a T. With true, only the nodes
            // that are a T are kept.
            IwTArray<T> result = new IwTArray<T>();
            IwTArray<GraphicNode> nodes = GetSelectedGraphicNodes();

            if (nodes != null)
            {
                foreach (GraphicNode node in nodes)
                {
                    T targetNode = node as T;

                    if (targetNode != null)
                    {
                        result.Add(targetNode);
                    }
                    else
                    {
                        if (getAnyInList == false)
                        {
                            result.Clear();
                            return result;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Disposes the executive object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (m_gizmos != null)
                    {
                        // Only the reference is dropped here. The gizmo nodes are not disposed.
                        m_gizmos = null;
                    }
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The number of gizmos attached to this object executive.
        /// </summary>
        public int GizmoCount
        {
            get
            {
                return m_gizmos == null ? 0 : m_gizmos.Count;
            }
        }

        /// <summary>
        /// Gets a gizmo based on a given name.
        /// </summary>
        public Gizmo GetGizmo(string gizmoName)
        {
            if (m_gizmos == null) return null;
            if (!m_gizmos.ContainsKey(gizmoName)) return null;
            return m_gizmos[gizmoName];
        }

        /// <summary>
        /// The orientation of the gizmo.
        /// </summary>
        public GizmoOrientation Orientation
        {
            get
            {
                return m_orientation;
            }

            set
            {
                m_orientation = value;

                // Changing the orientation rebuilds the gizmo, because the orientation is applied
                // only when a gizmo is created.
                ClearTransformGizmo();
                SetTransformGizmo();
            }
        }

        /// <summary>
        /// Orients the gizmo to global space
        /// </summary>
        /// <param name="gizmo"></param>
        private void OrientGizmoToWorld(Gizmo gizmo)
        {
            gizmo.LocalPlacement = new IwAxis2Placement(gizmo.LocalPlacement.Origin,
                                                        IwVector3d.UnitX, IwVector3d.UnitY);
        }

        /// <summary>
        /// Orients the gizmo to screen space
        /// </summary>
        /// <param name="gizmo"></param>
        private void OrientGizmoToScreen(Gizmo gizmo)
        {
            IwAxis2Placement screenPlacement = Global.ActiveViewport.CreateScreenSpacePlacement(0, 0);

            gizmo.LocalPlacement = new IwAxis2Placement(gizmo.LocalPlacement.Origin,
                                                        screenPlacement.XAxis, screenPlacement.YAxis);
        }

        /// <summary>
        /// Sets up the transform gizmo.
        /// </summary>
        private void SetTransformGizmo()
        {
            TransformGizmo gizmo = null;
            // When an ObjectGizmo already exists it is kept as is, so callers must clear it first
            // to rebuild it.
            if ((m_gizmos != null) && (m_gizmos.ContainsKey("ObjectGizmo")))
            {
                gizmo = GetGizmo("ObjectGizmo") as TransformGizmo;
                return;
            }

            IwTArray<GraphicNode> selectedNodes = GetSelectedGraphicNodes();
            if ((selectedNodes != null) && (selectedNodes.GetSize() > 0))
            {
                IwAxis2Placement gizmoPlacement;
                // One selected node puts the gizmo at its pivot in world space. With several nodes
                // it goes to the centre of the combined world bounding box, e.g. boxes spanning x
                // 0..2 and 4..10 give a centre x of 5, moved by this executive's placement.
                if (selectedNodes.Size == 1)
                {
                    GraphicNode uniqueNode = selectedNodes.First();
                    IwAxis2Placement localPlacement = uniqueNode.NodePivotPlacement;
                    gizmoPlacement = localPlacement.TransformAxis2Placement(uniqueNode.NodePlacement);
                }
                else
                {
                    IwExtent3d objectSpaceExtent = new IwExtent3d();
                    // Init resets the extent to empty, so that the first AddPoint3d sets its
                    // bounds.
                    objectSpaceExtent.Init();

                    // Calculate the bbox of the group
                    foreach (GraphicNode gNode in selectedNodes)
                    {
                        IwExtent3d worldSpaceBBox = gNode.WorldSpaceBoundingBox;
                        objectSpaceExtent.AddPoint3d(worldSpaceBBox.GetMin());
                        objectSpaceExtent.AddPoint3d(gNode.WorldSpaceBoundingBox.GetMax());
                    }

                    gizmoPlacement = new IwAxis2Placement(objectSpaceExtent.Center()).TransformAxis2Placement(NodePlacement);
                }

                gizmo = new TransformGizmo("ObjectGizmo", Global.OpenContext.GizmoObjContainer, this, UpdateTransformGizmo, null);
                gizmo.GizmoOnBeginEvent += BeginTransformEvent;
                gizmo.LocalPlacement = gizmoPlacement;
                // The gizmo's own node placement is set to identity, so its world pose comes from
                // LocalPlacement alone.
                gizmo.NodePlacement = new IwAxis2Placement(false);
                gizmo.displayScale = true;

                AddGizmo("ObjectGizmo", gizmo);

                if (Orientation == GizmoOrientation.World)
                {
                    OrientGizmoToWorld(gizmo);
                }
                else if (Orientation == GizmoOrientation.Screen)
                {
                    OrientGizmoToScreen(gizmo);
                }
            }
        }

        /// <summary>
        /// Event handler for when the transform starts.
        /// </summary>
        public void BeginTransformEvent(Gizmo gizmo, int x, int y)
        {
            // This marks the start of a drag, so the next update records each node's starting
            // scale.
            s_firstTransform = true;
        }

        /// <summary>
        /// Clears out the transform gizmo from the executive.
        /// </summary>
        private void ClearTransformGizmo()
        {
            if (m_gizmos != null)
            {
                // The gizmos are copied out before disposing so the dictionary is not changed
                // while it is being enumerated.
                var gizmosToDelete = new IwTArray<Gizmo>();
                foreach (KeyValuePair<string, Gizmo> keyValuePair in m_gizmos)
                {
                    gizmosToDelete.Add(keyValuePair.Value);
                }

                foreach (Gizmo gizmo in gizmosToDelete)
                {
                    ((Node)gizmo).Dispose();
                }

                m_gizmos.Clear();
            }

            m_gizmos = null;
        }
        /// <summary>
        /// Updates the transform of the gizmo.
        /// </summary>
        public static void UpdateTransformGizmo(IwObjectInWorld node, TransformGizmo gizmo, bool executeTransform)
        {
            var objectExecutive = node as ObjectExecutive;
            // The indexer throws if there is no ObjectGizmo, and node must be an ObjectExecutive.
            if (gizmo == objectExecutive.m_gizmos["ObjectGizmo"])
            {

                TransformGizmo transformGizmo = gizmo as TransformGizmo;
                if (transformGizmo != null)
                {
                    var nodes = new IwTArray<GraphicNode>();
                    nodes = objectExecutive.GetSelectedGraphicNodes();

                    foreach (GraphicNode node2 in nodes)
                    {
                        IwAxis2Placement temp = node2.NodePlacement;
                        // The flag is static and is cleared after all nodes, so each selected node
                        // gets its scale saved when a drag starts.
                        if (s_firstTransform)
                        {
                            node2.OldNodeScale = node2.NodePlacement.Scale;
                        }
                        // Restoring the saved scale before applying the delta keeps repeated
                        // updates during one drag from compounding the scale.
                        temp.Scale = node2.OldNodeScale;
                        
                        node2.NodePlacement = temp.TransformAxis2Placement(transformGizmo.DeltaLocalPlacement);
                    }
                    s_firstTransform = false;

                    GlobalFramework.UICallback.RefreshSelectionInformation();
                }
            }
        }
        /// <summary>
        /// Update the gizmo from a given node.
        /// </summary>
        public static void UpdateGizmoFromNode(IwObjectInWorld node, TransformGizmo gizmo)
        {
            // This looks up the gizmo through the open context's executive and throws when no
            // ObjectGizmo is registered.
            if (gizmo == Global.OpenContext.ObjectExec.m_gizmos["ObjectGizmo"])
            {
                TransformGizmo transformGizmo = gizmo as TransformGizmo;
                if (transformGizmo != null)
                {
                    transformGizmo.LocalPlacement = node.NodePivotPlacement.TransformAxis2Placement(node.NodePlacement);
                    transformGizmo.NodePlacement = new IwAxis2Placement(false);

                    transformGizmo.Invalidate((ValidationTypes)16351);
                }
            }
        }

        /// <summary>
        /// Adds a new gizmo, and gives it a name
        /// </summary>
        public void AddGizmo(string gizmoName, Gizmo gizmo)
        {
            if (m_gizmos == null)
            {
                m_gizmos = new Dictionary<string,Gizmo>();
            }

            // Dictionary.Add throws on a name that is already used, so callers must remove or
            // clear the existing entry first.
            m_gizmos.Add(gizmoName, gizmo);
        }

        /// <summary>
        /// Remove a gizmo given the gizmo name.
        /// </summary>
        public void RemoveGizmo(string gizmoName)
        {
            if (m_gizmos != null)
            {
                if (gizmoName != null)
                {
                    if (m_gizmos.ContainsKey(gizmoName))
                    {
                        m_gizmos.Remove(gizmoName);
                    }
                }
            }
        }

        /// <summary>
        /// Get the identifiable object container for this executive.
        /// </summary>
        public override IIdentifiableContainer IdObjectContainer
        {
            get { return Global.OpenContext.GraphicObjContainer; }
        }

        /// <summary>
        /// The gizmos are not serialized. After deserialization m_gizmos is null, and the code
        /// treats null as having no gizmos.
        /// </summary>
        [NonSerialized]
        protected Dictionary<string, Gizmo> m_gizmos;

        /// <summary>
        /// The flag is static, so it is shared by all executives.
        /// </summary>
        protected static bool s_firstTransform = true;

        /// <summary>
        /// The field is optional so data saved without it still loads; it then defaults to the
        /// first enum value.
        /// </summary>
        [OptionalField(VersionAdded = 2)]
        private GizmoOrientation m_orientation;



    }
}
