using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;
using IWPoint = TeltaZo.IwGeometry.IwPoint;

namespace TeltaZo.Platform
{
    [Serializable]
    public abstract class AbstractGeomObject : GraphicObject, IUIEventReceiver
    {
        // This member needs to be Serialized BinaryFormatter can be used for saving Platform Files.
        // For every version after 2 this NEEDS to be changed to OptionalField(VersionAdded).
        [Browsable(false)]

        [OptionalField(VersionAdded = 3)]
        private Dictionary<int, string> m_BoundaryToNameMap;

        public AbstractGeomObject(Node owner)
            : base(owner)
        {
        }

        public AbstractGeomObject(AbstractGeomObject source, CopyConstructorFlags flags)
            : base(source, flags)
        {
        }

        [OnDeserializing]
        void OnDeserializingInit(StreamingContext sc)
        {
            // Old files have no value for this field, so it is nulled before data is read. The
            // boundaryToNameMap getter then creates an empty map on first use.
            m_BoundaryToNameMap = null;
        }

        public Dictionary<int, string> boundaryToNameMap
        {
            get
            {
                if (m_BoundaryToNameMap == null)
                {
                    m_BoundaryToNameMap = new Dictionary<int, string>();
                }
                return m_BoundaryToNameMap;
            }
        }
        // For more information on UpdateGraphicsCallback:
        // http://msdn.microsoft.com/en-us/library/w5sd5f0z(v=vs.80).aspx
        public delegate void UpdateGraphicsCallback();
        public static UpdateGraphicsCallback UpdateGraphicsEvent;
        [OptionalField(VersionAdded = 3)]
        private Boolean m_usePaintSelection;

        [Browsable(false)]
        public Boolean UsePaintSelection
        {
            get
            {
                return m_usePaintSelection;
            }
            set
            {
                m_usePaintSelection = value;
            }
        }

        /// <summary>
        /// Specialized View Manager for handling scene transformations.
        /// </summary>
        [Browsable(false)]
        public AbstractMovelViewManager ModelViewManager { get; set; }

        [Browsable(false)]
        public AbstractExecutive AbsExecutive { get; set;  }

        [NonSerialized]
        [Browsable(false)]
        protected CommandModeManager m_commandModeManager;

        [Browsable(false)]
        public CommandModeManager CommandModeManager
        {
            get
            {
                if (m_commandModeManager == null)
                {
                    m_commandModeManager = new CommandModeManager(this);
                }

                return m_commandModeManager;
            }
        }

        [NonSerialized] private IwTArray<IIdentifiable> m_subObjectsUnderCursor;

        protected void InvalidateSubObjsUnderCursor()
        {
            // Every sub-object currently under the cursor is queued for redraw. The setters below
            // call this both before the reset and after the new contents are added, so the old and
            // the new items are both repainted.
            foreach (var obj in SubObjectsUnderCursor)
                AbsExecutive.IdsToUpdate.Add(obj.UniqueId);
        }

        [Browsable(false)]
        public IwTArray<IIdentifiable> SubObjectsUnderCursor
        {
            get
            {
                if (m_subObjectsUnderCursor == null)
                {
                    m_subObjectsUnderCursor = new IwTArray<IIdentifiable>();
                }
                return m_subObjectsUnderCursor;
            }
            set
            {
                m_subObjectsUnderCursor = value;
            }
        }

        protected override void Dispose(Boolean disposing)
        {
            //Check to see if Dispose has already been called. 
            if (!disposed)
            {
                // If disposing equals true, dispose all managed  
                // and unmanaged resources. 

                if (disposing)
                {
                    // Dispose managed resources. 
                    if (AbsExecutive != null)
                    {
                        AbsExecutive.Dispose();
                        AbsExecutive = null;
                    }
                    if (SubObjectsUnderCursor != null)
                    {
                        SubObjectsUnderCursor.Dispose();
                        SubObjectsUnderCursor = null;

                    }
                    if (ModelViewManager != null)
                    {
                        ModelViewManager.Dispose();
                        ModelViewManager = null;
                    }
                    if (m_commandModeManager != null)
                    {
                        m_commandModeManager.Dispose();
                        m_commandModeManager = null;
                    }

                    if (MeshContainers != null)
                    {
                        MeshContainers = null;
                    }
                }

                base.Dispose(disposing);
            }
        }
        /// <summary>
        /// Called when a command changes the object that affects any caches or the AABB of the object.
        /// Calls invalidate on all applicable commands in the Executive
        /// </summary>
        public override void Invalidate(ValidationTypes flagsToInvalidate)
        {
            // We might not have the ability to invalidate surface since we are  
            // base and might not know what our command/executive look like.
            if (AbsExecutive != null)
                AbsExecutive.Invalidate(flagsToInvalidate);
        }
        /// <summary>
        /// Validates specific validation types
        /// </summary>
        /// <param name="flagsToValidate">Validation Flags to validate</param>
        public override void Validate(ValidationTypes flagsToValidate)
        {
            // This might be a call in place of CLEAN.
            // Since we don't know what type of Executive our class has,
            // We can't do it ourselves and have to rely on the sub type to do it.
            if (AbsExecutive != null)
                AbsExecutive.Validate(flagsToValidate);
        }
        /// <summary>
        /// IsValid checks to see if the Node to see if a specific ValidationType has been invalidated.
        /// </summary>
        /// <param name="flagsToTest">ValidationType to check againsts</param>
        /// <returns>True if specific validation type has NOT been invalidated. 
        /// False if index is still dirty.</returns>
        public override Boolean IsValid(ValidationTypes flagsToTest)
        {
            // With no executive, nothing counts as valid.
            return AbsExecutive != null ? AbsExecutive.IsValid(flagsToTest) : false;
        }
        /// <summary>
        /// This function will go through the list of TriangleUnderMouse to see if that triagle still resides within the x radius that the user
        /// has defined through the user interface. 
        /// </summary>
        /// <param name="onlyIfCompletelyInside"> a setting to set so that a triangle only gets highlight or selected if it is complete within the bounds of the searchDistance. True will cause triagles to be only highlighted/selected 
        /// when they are completely in side the radius the user has defined.  The false will allow triangles that have just one vertex to be inside the area to get selected meaning some of the triagles will be outside of the search radius</param>
        public virtual IwTArray<IIdentifiable> GetObjectsWithinRadius(IIdentifiable subObject, IwVector3d centerPoint, IwVector3d viewVector, Double radius, Boolean onlyIfCompletelyInside = true)
        {
            return new IwTArray<IIdentifiable>();
        }

        public void SetSubObjectUnderCursorWithRadius(IIdentifiable subObject, IwVector3d centerPoint, IwVector3d viewVector, Double radius, Boolean onlyIfCompletelyInside = true)
        {
            // when this happens clear the current selection
            InvalidateSubObjsUnderCursor();
            // The old set is queued for redraw above before it is cleared, otherwise items that
            // are no longer under the cursor would keep their highlight.
            SubObjectsUnderCursor.ReSet();

            using (IwTArray<IIdentifiable> hitObjects = GetObjectsWithinRadius(subObject, centerPoint, viewVector, radius, onlyIfCompletelyInside))
            {
                SubObjectsUnderCursor.Append(hitObjects);

                InvalidateSubObjsUnderCursor();
                Invalidate(ValidationTypes.GraphicsCache);
            }
        }

        public virtual void SetSubObjectUnderCursor(IIdentifiable subObject)
        {
            // when this happens clear the current selection
            InvalidateSubObjsUnderCursor();
            SubObjectsUnderCursor.ReSet();
            SubObjectsUnderCursor.Add(subObject);

            InvalidateSubObjsUnderCursor();
            Invalidate(ValidationTypes.GraphicsCache);
        }

		public void SetSubObjecstUnderCursor(IwTArray<IIdentifiable> subObjects)
		{
			// when this happens clear the current selection
			InvalidateSubObjsUnderCursor();
			SubObjectsUnderCursor.ReSet();
			SubObjectsUnderCursor.Append(subObjects);

			InvalidateSubObjsUnderCursor();
			Invalidate(ValidationTypes.GraphicsCache);
		}

        public void ClearSubObjectsUnderCursor()
        {
            InvalidateSubObjsUnderCursor();
            SubObjectsUnderCursor.ReSet();
            Invalidate(ValidationTypes.GraphicsCache);
        }

        public Boolean HaveSubObjectsUnderCursor()
        {
            if (SubObjectsUnderCursor.Size > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Returns null rather than an empty array when nothing is under the cursor. Otherwise it
        /// returns a new array, so the caller can change it without affecting the stored set.
        /// </summary>
        public IwTArray<IIdentifiable> GetSubObjectsUnderCursor()
        {
            if (SubObjectsUnderCursor.Size == 0)
                return null;

            IwTArray<IIdentifiable> subObjs = new IwTArray<IIdentifiable>();
            foreach (var obj in SubObjectsUnderCursor)
                subObjs.Add(obj);

            return subObjs.Size == 0 ? null : subObjs;
        }

        public IwTArray<IIdentifiable> GetSubObjectsUnderCursor(Type objectType)
        {
            if (SubObjectsUnderCursor.Size == 0)
                return null;

            IwTArray<IIdentifiable> subObjs = new IwTArray<IIdentifiable>();
            foreach (var obj in SubObjectsUnderCursor)
            {
                // Only an exact type match counts; subclasses of objectType are excluded.
                if (obj.GetType() == objectType)
                    subObjs.Add(obj);
            }
            return subObjs.Size == 0 ? null : subObjs;
        }

        /// <summary>
        /// Returns null when nothing is under the cursor, but an empty set when items exist and
        /// none has exactly this type. Callers must handle both cases.
        /// </summary>
        public HashSet<int> GetSubObjectIdsUnderCursor(Type objectType)
        {
            if (SubObjectsUnderCursor.Size == 0)
                return null;

            HashSet<int> ids2Return = new HashSet<int>();
            foreach (var obj in SubObjectsUnderCursor)
            {
                if (obj.GetType() != objectType)
                    continue;

                ids2Return.Add(obj.UniqueId);
            }

            return ids2Return;
        }

        public IwTArray<int> GetSubObjectIdsUnderCursor()
        {
            if (SubObjectsUnderCursor.Size == 0)
                return null;

            IwTArray<int> ids2Return = new IwTArray<int>();
            foreach (var obj in SubObjectsUnderCursor)
                ids2Return.Add(obj.UniqueId);

            return ids2Return;
        }

        [NonSerialized] private Dictionary<PlatformMeshId, MeshCollection> m_meshContainers = new Dictionary<PlatformMeshId, MeshCollection>();

        [Browsable(false)]
        public Dictionary<PlatformMeshId, MeshCollection> MeshContainers
        {
            get
            {
                return m_meshContainers;
            }
            set
            {
                m_meshContainers = value;
            }
        }

        [Browsable(false)]
        public IwSnappingParameters SnappingParameters { get; set; }


        #region Symmetry

        [Browsable(false)]
        public override bool BothSidesOfSymmetryAreVisible
        {
            // These symmetry members go straight to the executive, so AbsExecutive must be set
            // before they are used.
            get { return AbsExecutive.BothSidesOfSymmetryAreVisible; }
            set { AbsExecutive.BothSidesOfSymmetryAreVisible = value; }
        }

        [Browsable(false)]
        public override IwAxis2Placement SymmetryPlane
        {
            get { return AbsExecutive.SymmetryPlane; }
            set { AbsExecutive.SymmetryPlane = value; }
        }

        [Browsable(false)]
        public override Boolean UsingSymmetry
        {
            get { return AbsExecutive.UsingSymmetry; }
            set { AbsExecutive.UsingSymmetry = value; }
        }

        #endregion

        /// <summary>
        /// Returns null for a slot that has never been assigned, or that was cleared.
        /// </summary>
        public MeshCollection GetMeshCollection(PlatformMeshId slotMeshID)
        {
            if (!MeshContainers.ContainsKey(slotMeshID))
                return null;
            else
                return MeshContainers[slotMeshID];
        }

        public void ClearMeshCollection(PlatformMeshId slotMeshID)
        {
            if (MeshContainers.ContainsKey(slotMeshID))
            {
                // Each mesh is taken out of the shared graphics cache before the collection is
                // disposed, so the cache never keeps a disposed mesh. An unknown slot is a no-op.
                MeshCollection meshCaches = MeshContainers[slotMeshID];
                if (meshCaches.ShadedMeshGCM != null)
                    GraphicCache.MeshCaches.RemoveElement(meshCaches.ShadedMeshGCM);
                if (meshCaches.ScreenMeshPointGCM != null)
                    GraphicCache.MeshCaches.RemoveElement(meshCaches.ScreenMeshPointGCM);
                if (meshCaches.ScreenMeshEdgeGCM != null)
                    GraphicCache.MeshCaches.RemoveElement(meshCaches.ScreenMeshEdgeGCM);
                if (meshCaches.AuxScreenMeshEdgeGCM != null)
                    GraphicCache.MeshCaches.RemoveElement(meshCaches.AuxScreenMeshEdgeGCM);
                if (meshCaches.AuxShadedMeshGCM != null)
                    GraphicCache.MeshCaches.RemoveElement(meshCaches.AuxShadedMeshGCM);

                meshCaches.Dispose();
                MeshContainers.Remove(slotMeshID);
            }
        }
        public void Undo()
        {
            AbsExecutive.Undo(CommandStack.StackChangeType.Undo_Action_Normal);

            var lastCommand = AbsExecutive.CommandStack.LastCommand;

            // When undoing an operation on a vertex/edge/face we want to remain in the sub-object selection mode 
            // rather than leaving it; any other mode is popped.
            if (lastCommand != null && !(CommandModeManager.CurrentCommandMode is VPGASubObjectSelectionCmdMode))
            {
                CommandModeManager.PopCommandMode();
                if (CommandModeManager.CurrentCommandMode != null)
                    CommandModeManager.CurrentCommandMode.RestartMode();
            }
            else
            {
                // This returns modes back to their proper states after a next/prev is pressed
                if (CommandModeManager.CurrentCommandMode != null)
                    CommandModeManager.CurrentCommandMode.RestartMode();
            }
            // Everything is invalidated, because an undo can change topology, bounds and every
            // cache.
            Invalidate(ValidationTypes.All);
            var meshOptions = new SubDModelViewManager.MeshUpdateOptions();
            GlobalFramework.UICallback.RepaintMainWindow();
        }
        public void Redo()
        {
            AbsExecutive.Redo(CommandStack.StackChangeType.Redo_Action_Normal);
            var lastCommand = AbsExecutive.CommandStack.LastCommand;

            // This returns modes back to their proper states after a next/prev is pressed
            if (CommandModeManager.CurrentCommandMode != null)
                CommandModeManager.CurrentCommandMode.RestartMode();

            Invalidate(ValidationTypes.All);
            Global.RepaintAllViews();
            GlobalFramework.UICallback.RepaintMainWindow();
        }

#region --- Update Callbacks ---
        public virtual void UIEventHandler(Object sender, EventArgs e)
        {
            // XOR with PickingCache clears that one flag from All, so everything is invalidated
            // except the picking cache.
            Invalidate(ValidationTypes.All ^ ValidationTypes.PickingCache);
            UpdateNode();

            Global.RepaintAllViews();
        }

#endregion

        public override void InitializeComponent()
        {
            base.InitializeComponent();
            MeshContainers = new Dictionary<PlatformMeshId, MeshCollection>();
            Invalidate(ValidationTypes.All ^ ValidationTypes.PickingCache);
        }

        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            // Deserialization runs no constructor or field initializer. The non-serialized mesh
            // container dictionary would be null without this call, which recreates it and
            // invalidates everything except the picking cache.
            this.InitializeComponent();
        }

        /// <summary>
        /// Assignes the provided mesh MeshCollection to the auxilary mesh container.
        /// </summary>
        public void AssignMeshCollection(PlatformMeshId slotMeshID, AbsShadedGraphicsCacheMesh shadedMesh, AbsScreenSpaceEdgeGCM screenEdgeMesh,
            AbsScreenSpacePointGCM screenPointMesh, AbsScreenSpaceEdgeGCM optAuxScreenMeshEdgeGCM, AbsShadedGraphicsCacheMesh optAuxShadedMeshGCM)
        {
            // All five meshes are wrapped in one collection, and the overload below does the cache
            // bookkeeping. Passing null for the optional auxiliary meshes removes any auxiliary
            // meshes the slot held before.
            MeshCollection newCollecton = new MeshCollection();
            newCollecton.ShadedMeshGCM = shadedMesh;
            newCollecton.ScreenMeshPointGCM = screenPointMesh;
            newCollecton.ScreenMeshEdgeGCM = screenEdgeMesh;
            newCollecton.AuxScreenMeshEdgeGCM = optAuxScreenMeshEdgeGCM;
            newCollecton.AuxShadedMeshGCM = optAuxShadedMeshGCM;
            AssignMeshCollection(slotMeshID, newCollecton);

        }

        #region IwMeshSnappingAttributes assignment

        /// <summary>
        /// This method assigns new MeshCollection to the container.  It does not allow the same object to be 
        /// place in the container twice.  If the container already has the object in its collection, it will
        /// replace it.
        /// </summary>
        /// <param name="newCollection"></param>
        public void AssignMeshCollection(PlatformMeshId slotMeshID, MeshCollection newCollection)
        {
            // defaults in the land of null
            if (GraphicCache == null)
            {                
                // The graphics cache is created on demand so that meshes can be registered before
                // any other code has set it.
                GraphicCache = new GraphicsCache();
            }

            // first we see if the old gcm in slot meshID exists
            MeshCollection existingCollection;
            // Each of the five meshes in the slot is compared by reference against the incoming
            // one. The same instance is left in the graphics cache untouched. A different instance
            // causes the old mesh to be removed from the cache and disposed before the new one is
            // added. A null incoming mesh just removes the old one.
            bool slotExists = MeshContainers.TryGetValue(slotMeshID, out existingCollection);

            #region shaded mesh
            bool assignShadedMesh = true;
            if (slotExists && existingCollection.ShadedMeshGCM == newCollection.ShadedMeshGCM)
            {
                // if we are checking the same object, we know we don't need to remove the elements
                assignShadedMesh = false;
            }
            else if (slotExists && existingCollection.ShadedMeshGCM != null)
            {
                // if our old collection has a shaded mesh, we remove it from the mesh cache.
                GraphicCache.MeshCaches.RemoveElement(existingCollection.ShadedMeshGCM);
                // The old mesh is disposed here. A caller must not pass a collection that still
                // shares this instance in some other slot.
                existingCollection.ShadedMeshGCM.Dispose();
                existingCollection.ShadedMeshGCM = null;
            }
            // The new mesh is added only when it differs from what the slot already held, so the
            // same instance is never added to the mesh cache twice.
            if (assignShadedMesh && newCollection.ShadedMeshGCM != null)
            {
                // the new mesh is added to the mesh cache.
                GraphicCache.MeshCaches.Add(newCollection.ShadedMeshGCM);
            }
            #endregion

            #region point mesh
            // assignShadedMesh is reused as the "add this mesh" flag for each mesh kind in turn.
            // It must be reset to true before each block.
            assignShadedMesh = true;
            if (slotExists && existingCollection.ScreenMeshPointGCM == newCollection.ScreenMeshPointGCM)
            {
                // if we are checking the same object, we know we don't need to remove the elements
                assignShadedMesh = false;
            }
            else if (slotExists && existingCollection.ScreenMeshPointGCM != null)
            {
                // if our old collection has a point mesh, we remove it from the mesh cache.
                GraphicCache.MeshCaches.RemoveElement(existingCollection.ScreenMeshPointGCM);
                existingCollection.ScreenMeshPointGCM.Dispose();
                existingCollection.ScreenMeshPointGCM = null;
            }
            if (assignShadedMesh && newCollection.ScreenMeshPointGCM != null)
            {
                // the new mesh is added to the mesh cache.
                GraphicCache.MeshCaches.Add(newCollection.ScreenMeshPointGCM);
            }
            #endregion

            #region edge mesh
            assignShadedMesh = true;
            if (slotExists && existingCollection.ScreenMeshEdgeGCM == newCollection.ScreenMeshEdgeGCM)
            {
                // if we are checking the same object, we know we don't need to remove the elements
                assignShadedMesh = false;
            }
            else if (slotExists && existingCollection.ScreenMeshEdgeGCM != null)
            {
                // if our old collection has an edge mesh, we remove it from the mesh cache.
                GraphicCache.MeshCaches.RemoveElement(existingCollection.ScreenMeshEdgeGCM);
                existingCollection.ScreenMeshEdgeGCM.Dispose();
                existingCollection.ScreenMeshEdgeGCM = null;
            }
            if (assignShadedMesh && newCollection.ScreenMeshEdgeGCM != null)
            {
                // the new mesh is added to the mesh cache.
                GraphicCache.MeshCaches.Add(newCollection.ScreenMeshEdgeGCM);
            }
            #endregion

            #region aux edge mesh
            assignShadedMesh = true;
            if (slotExists && existingCollection.AuxScreenMeshEdgeGCM == newCollection.AuxScreenMeshEdgeGCM)
            {
                // if we are checking the same object, we know we don't need to remove the elements
                assignShadedMesh = false;
            }
            else if (slotExists && existingCollection.AuxScreenMeshEdgeGCM != null)
            {
                // if our old collection has an aux edge mesh, we remove it from the mesh cache.
                GraphicCache.MeshCaches.RemoveElement(existingCollection.AuxScreenMeshEdgeGCM);
                existingCollection.AuxScreenMeshEdgeGCM.Dispose();
                existingCollection.AuxScreenMeshEdgeGCM = null;
            }
            if (assignShadedMesh && newCollection.AuxScreenMeshEdgeGCM != null)
            {
                // the new mesh is added to the mesh cache.
                GraphicCache.MeshCaches.Add(newCollection.AuxScreenMeshEdgeGCM);
            }
            #endregion

            #region shaded aux mesh
            assignShadedMesh = true;
            if (slotExists && existingCollection.AuxShadedMeshGCM == newCollection.AuxShadedMeshGCM)
            {
                // if we are checking the same object, we know we don't need to remove the elements
                assignShadedMesh = false;
            }
            else if (slotExists && existingCollection.AuxShadedMeshGCM != null)
            {
                // if our old collection has an aux shaded mesh, we remove it from the mesh cache.
                GraphicCache.MeshCaches.RemoveElement(existingCollection.AuxShadedMeshGCM);
                existingCollection.AuxShadedMeshGCM.Dispose();
                existingCollection.AuxShadedMeshGCM = null;
            }
            if (assignShadedMesh && newCollection.AuxShadedMeshGCM != null)
            {
                // the new mesh is added to the mesh cache.
                GraphicCache.MeshCaches.Add(newCollection.AuxShadedMeshGCM);
            }
            #endregion


            // we have to set some defaults
            if (newCollection.ShadedMeshGCM != null)
            {
                newCollection.ShadedMeshGCM.Visible = IsMeshVisible(slotMeshID.eMeshType);
            }

            if (newCollection.ScreenMeshEdgeGCM != null)
            {
                newCollection.ScreenMeshEdgeGCM.Visible = IsWireframeMeshVisible(slotMeshID.eMeshType);
            }

            if (newCollection.ScreenMeshPointGCM != null)
            {
                newCollection.ScreenMeshPointGCM.Visible = IsPointMeshVisible(slotMeshID.eMeshType);
            }

            // The slot is replaced before the attribute setters run, so those setters see the new
            // collection when they look the slot up.
            MeshContainers[slotMeshID] = newCollection;

            SetScreenSpaceEdgeMeshAttributes(slotMeshID);
            SetScreenSpaceVertexMeshAttributes(slotMeshID);
        }

        /// <summary>
        /// Returns true if the mesh should be visible, false if it should not. Defaults to return
        /// true. Override this function to make any mesh visible or not.
        /// </summary>
        public virtual bool IsMeshVisible(MeshTypes meshType)
        {
            return true;
        }

        /// <summary>
        /// Returns true if the point mesh should be visible, false if it should not. Defaults to return
        /// true. Override this function to make any mesh visible or not.
        /// </summary>
        public virtual bool IsPointMeshVisible(MeshTypes meshType)
        {
            return true;
        }

        /// <summary>
        /// Returns true if the wireframe mesh should be visible, false if it should not. Defaults to return
        /// true. Override this function to make any mesh visible or not.
        /// </summary>
        public virtual bool IsWireframeMeshVisible(MeshTypes meshType)
        {
            return true;
        }

        public abstract void SetScreenSpaceEdgeMeshAttributes(PlatformMeshId meshID);
        public abstract void SetScreenSpaceVertexMeshAttributes(PlatformMeshId meshID);
        #endregion

        #region Various highlighting functions


        protected void RemoveHighlights(PlatformMeshId meshID)
        {
            MeshCollection collection;
            // An unassigned slot is silently ignored. An assigned slot must hold the shaded, edge
            // and point meshes, because all three are dereferenced.
            if (!MeshContainers.TryGetValue(meshID, out collection))
            {
                return;
            }

            collection.ShadedMeshGCM.RemoveHighlights(false);
            collection.ScreenMeshEdgeGCM.RemoveHighlights(false);
            collection.ScreenMeshPointGCM.RemoveHighlights(false);
        }

        #region --- Context Menu ---
        public virtual void LoadNodeContextMenu(double x, double y, object placement)
        {
            // The hover context menu is shown only when the platform setting allows it.
            if (Global.PlatformSettings.DisplayHoverContextMenu)
                GlobalFramework.UICallback.LoadNodeContextMenu(this, x, y, placement);
        }

        public abstract void LoadSubObjectContextMenu(double x, double y);
        #endregion
        
        #endregion --- Various highlighting functions ---
        private void SetShadedMeshAttributes(PlatformMeshId meshID)
        {
            MeshCollection meshCaches;
            if (!MeshContainers.TryGetValue(meshID, out meshCaches))
                return;

            AbstractTopologySelection commandSelection = AbsExecutive.CurrentSelection;

            IEnumerable<int> meshFaceIdsToEnhance = Enumerable.Empty<int>();
            if (commandSelection is PolyFaceSelection)
            {
                IwTArray<int> selectedIds = commandSelection.GetSelectedIds();
                // Each selected control face id is expanded into the mesh triangle ids that the
                // shaded mesh maps it to.
                meshFaceIdsToEnhance = selectedIds.SelectMany(controlID => meshCaches.ShadedMeshGCM.GetMeshFaces(controlID), (controlID, meshTriID) => meshTriID);
            }

            IEnumerable<int> meshFaceIdsToDim = Enumerable.Empty<int>();

            IwTArray<IIdentifiable> subObjectsUnderCursor = GetSubObjectsUnderCursor(typeof(IIdentifiable));
            if (subObjectsUnderCursor != null)
            {
                IwTArray<int> subObjectFaceIds = new IwTArray<int>();
                foreach (IIdentifiable obj in subObjectsUnderCursor)
                {
                    if (obj is IwPolyFace)
                        subObjectFaceIds.Add(obj.UniqueId);
                }
            }

            // If we are under the mouse and not hovering over a subobject, redim the entire mesh
            if (Global.ObjectUnderMouse == this)
            {
                // When this object is under the mouse, every mesh id of the shaded mesh is taken
                // for dimming.
                meshFaceIdsToDim = meshCaches.ShadedMeshGCM.Mapper.GetAllMeshIds();
            }
        }

#region SelectionOn/Off
        public override void Edit()
        {
            // caches are rebuilt on edit.
            Invalidate(ValidationTypes.Render);

            // remove selection mode highlights.
            SelectionOff();

            // push new mode
            VPGACommandModeDistributor newMode = new VPGACommandModeDistributor(this);
            Global.CommandModeController.PushCommandMode(newMode);
            GlobalFramework.UICallback.SetEditingObject(this, false);

            SetAllMeshesAttributes(true);

            Global.RepaintAllViews();
        }

        public override void SelectionOn(SelectAction action)
        {
            base.SelectionOn(action);

            GlobalFramework.UICallback.SetEditingObject(null, false);
            GlobalFramework.UICallback.SetPropertyGridObject(this, null, false);
            SetAllMeshesAttributes(true);
        }

        public override void SelectionOff()
        {
            // if another mode was pushed then we need to remove that mode.
            if (Global.CommandModeController.CurrentCommandMode is VPGACommandModeDistributor)
                Global.CommandModeController.PopCommandMode(true);
            GlobalFramework.UICallback.SetPropertyGridObject(null, null, false);
            GlobalFramework.UICallback.SetEditingObject(null, false);

            // The base selection state is cleared before mesh attributes are reapplied, so the
            // attributes reflect the unselected state.
            base.SelectionOff();
            SetAllMeshesAttributes(true);
        }
#endregion
        /// <summary>
        /// Children should override this function to get whatever
        /// caches they want to use for picking.
        /// </summary>
        public virtual bool GetCachesToPick(out AbsScreenSpaceEdgeGCM staticEdgeGCM,
            out AbsScreenSpacePointGCM staticPointGCM,
            out AbsShadedGraphicsCacheMesh staticGcmToPick,
            out AbsScreenSpaceEdgeGCM dynamicEdgeGCM,
            out AbsScreenSpacePointGCM dynamicPointGCM,
            out AbsShadedGraphicsCacheMesh dynamicGcmToPick)
        {
            // By default nothing can be picked. Returning false also stops Pick from looking at
            // the dynamic caches.
            staticEdgeGCM = null;
            staticPointGCM = null;
            staticGcmToPick = null;
            dynamicEdgeGCM = null;
            dynamicPointGCM = null;
            dynamicGcmToPick = null;
            return false;
        }

        /// <summary>
        /// This method performs picking on this AbstractGeomObject
        /// </summary>
        /// <param name="x">x coordinate of pick</param>
        /// <param name="y">y coordinate of pick</param>
       public override bool Pick(IwSubObjectFilterType subObjFilter, int x, int y, Boolean pickMirror)
        {
            // saved the current hit list so we can reset it later
            IwTArray<SelectionHit> oldSelList = Global.GetSortedSelectionHits();

            try
            {
                bool objPicked = false;
                // create ray in model space at our mouse x-y position
                IwVector3d rayOrigin;
                // A ray is built through the pixel under the mouse. A second ray, one pixel down
                // and to the right, is used only to measure how far apart one pixel is in world
                // units at the ray origin.
                IwVector3d rayDirection;
                Global.ActiveViewport.CreateWorldSpaceRay64(x, y, out rayOrigin, out rayDirection);

                // check for a hit with the bounding box taking into account our mouse box
                IwVector3d dummy1, dummy2;
                Global.ActiveViewport.CreateWorldSpaceRay64(x + 1, y + 1, out dummy1, out dummy2);
                Double screenSpaceMouseSize = 0;
                if (Global.ActiveViewport.Camera.IsPerspectiveProjection)
                {
                    IwAssert.Fails();
                }
                else
                {
                    // This is the pick tolerance in world units: snap size in pixels times world
                    // distance per pixel, divided by 2.414. For example, a snap size of 5 pixels
                    // at 0.01 units per pixel gives 5 * 0.01 / 2.414 ≈ 0.0207. In a perspective
                    // view this branch is not taken and the tolerance stays 0.
                    screenSpaceMouseSize = (Global.SnapSizePixels * rayOrigin.DistanceBetween(dummy1)) / 2.414;
                }

                // sometimes the incoming orig and dir are not unit vectors, this causes the wrong
                // values in the boundingBox class!
                if (!rayDirection.IsUnitizedVector())
                {
                    rayDirection.Unitize();
                }

                // added a 1 pixel border around the bounding box to allow for mouse inaccuracies
                IwExtent3d bbox = base.WorldSpaceBoundingBox;
                // The world bounding box is grown by the pick tolerance on every side, so a click
                // just outside the geometry's box still reaches the detailed cache tests below.
                bbox.ExpandAbsolute(screenSpaceMouseSize);
                Double tnear, tfar;
                Int32 hitCount;
                bbox.IntersectLine(rayOrigin, rayDirection, out hitCount, out tnear, out tfar);
                // If the ray misses the grown box, none of the caches can be hit, so the cache
                // picks are skipped entirely.
                if (hitCount == 0)
                {
                    return false;
                }

                // get geom caches to pick
                AbsScreenSpaceEdgeGCM staticEdgeGcmToPick, dynamicEdgeGcmToPick;
                AbsScreenSpacePointGCM staticPointGcmToPick, dynamicPointGcmToPick;
                AbsShadedGraphicsCacheMesh staticGcmToPick, dynamicGcmToPick;
                // The first three outputs are the static caches and the last three are the dynamic
                // ones. The second pass of each loop below only looks at the dynamic caches when
                // this returns true.
                bool pickingRequirementsMet = this.GetCachesToPick(out staticEdgeGcmToPick, 
                    out staticPointGcmToPick,
                    out staticGcmToPick, 
                    out dynamicEdgeGcmToPick, 
                    out dynamicPointGcmToPick,
                    out dynamicGcmToPick);

                // now we have done a bounding box test if we don't hit then we are done.
                Global.ClearSelectionHits();

                #region Control Geom Hit

                bool controlGeomHit = false;
                SelectionHit controlGeomSelHit = new SelectionHit();
                Double controlGeomScreenSpaceMouseSize = 0;
                if (subObjFilter.HasFlag(IwSubObjectFilterType.ControlGeometry))
                {
                    // Pass 0 tests the static point cache and pass 1 tests the dynamic one. The
                    // tolerance kept is the larger of the two pick sizes and is used later when
                    // comparing distances.
                    for (int loopCounter = 0; loopCounter < 2; loopCounter++)
                    {
                        // check the static and dynamic (if they exist) caches
                        // we need to loop and check these against the 
                        // mouse position.
                        AbsScreenSpacePointGCM gcmToPick = staticPointGcmToPick;
                        if (loopCounter == 1)
                        {
                            if (pickingRequirementsMet == false)
                                // dyn caches not valid, stop searching
                                break;
                            else
                                // try the dyn cache
                                gcmToPick = dynamicPointGcmToPick;
                        }

                        // check the cache for a hit
                        Double pickMouseSize;
                        if (gcmToPick != null)
                        {
                            if (gcmToPick.Pick(x, y, 0, this, pickMirror, out pickMouseSize))
                            {
                                // Only the widest reported tolerance is kept, so the distance
                                // comparisons below favour control geometry by the largest margin
                                // either cache reported.
                                controlGeomScreenSpaceMouseSize = Math.Max(controlGeomScreenSpaceMouseSize, pickMouseSize);
                                controlGeomHit = true;
                            }
                        }
                    }
                }
                // if we hit control geometry we get this before checking edges
                if (controlGeomHit)
                {
                    controlGeomSelHit = Global.GetClosestSelectionHit();
                }
                #endregion


                #region Open Edge Hit

                // now we are going to see if we hit anything in the wireframe
                Global.ClearSelectionHits();
                bool edgeHit = false;
                SelectionHit edgeGeomSelHit = new SelectionHit();
                Double edgeScreenSpaceMouseSize = 0;
                if (subObjFilter.HasFlag(IwSubObjectFilterType.EdgeGeometry))
                {
                    for (int loopCounter = 0; loopCounter < 2; loopCounter++)
                    {
                        // check the static and dynamic (if they exist) caches
                        // we need to loop and check these against the 
                        // mouse position.
                        AbsScreenSpaceEdgeGCM gcmToPick = staticEdgeGcmToPick;
                        if (loopCounter == 1)
                        {
                            if (pickingRequirementsMet == false)
                                break;
                            else
                                gcmToPick = dynamicEdgeGcmToPick;
                        }

                        Double pickMouseSize;
                        // Caches whose type is OpenMeshEdges are never tested here, even when they
                        // are returned as one of the edge caches.
                        if (gcmToPick != null && gcmToPick.CacheType != GraphicsCacheObjType.OpenMeshEdges)
                        {
                            if (gcmToPick.Pick(x, y, 0, this, pickMirror, out pickMouseSize))
                            {
                                edgeScreenSpaceMouseSize = Math.Max(edgeScreenSpaceMouseSize, pickMouseSize);
                                edgeHit = true;
                            }

                        }
                    }
                }
                if (edgeHit)
                {
                    edgeGeomSelHit = Global.GetClosestSelectionHit();

                    if (controlGeomHit)
                    {
                        Double distControlGeom = controlGeomSelHit.rayParameterAtHit;
                        Double distEdgeGeom = edgeGeomSelHit.rayParameterAtHit;
                        // An edge only wins over a control point if it is nearer along the ray by
                        // more than twice the point tolerance. For example, a point at 10 with
                        // tolerance 0.5 needs the edge to be below 9; at exactly 9 or farther, the
                        // point is kept. Exactly one of the two flags survives this test.
                        if (distEdgeGeom < distControlGeom - 2 * controlGeomScreenSpaceMouseSize)
                        {
                            controlGeomHit = false;
                        }
                        else
                        {
                            edgeHit = false;
                        }
                    }
                }

                #endregion

                #region Edge Face Hit

                bool shadedMeshHit = false;
                Global.ClearSelectionHits();

                // objPicked is never set to true in this method, so the face pass always runs.
                if (!objPicked)
                {
                    for (int loopCounter = 0; loopCounter < 2; loopCounter++)
                    {
                        AbsShadedGraphicsCacheMesh gcmToPick = staticGcmToPick;
                        if (loopCounter == 1)
                        {
                            if (pickingRequirementsMet == false)
                                break;
                            else
                                gcmToPick = dynamicGcmToPick;
                        }

                        Double shadedMouseSize;
                        if (gcmToPick != null)
                        {
                            if (gcmToPick.Pick(x, y, 0, this, pickMirror, out shadedMouseSize))
                            {
                                shadedMeshHit = true;
                            }

                        }
                    }
                }
                #endregion
                if (shadedMeshHit)
                {
                    SelectionHit shadedMeshHitRecord = Global.GetClosestSelectionHit();

                    // make sure that what we hit on the edge/face is closer than the control point / edge.
                    // if we didn't hit control geom or an edge then we return this hit record

                    if (!edgeHit && !controlGeomHit)
                    {
                        if (subObjFilter.HasFlag(IwSubObjectFilterType.PolyFace))
                        {
                            // if we didn't hit control geom or an edge then we return this hit record
                            Global.ClearSelectionHits();
                            Global.AddSelectionHit(shadedMeshHitRecord);
                            return true;
                        }
                        else
                        {
                            return false;

                        }
                    }
                    // now let's check which one was closer!
                    if (controlGeomHit)
                    {
                        Double distControlGeom = controlGeomSelHit.rayParameterAtHit;
                        Double distEdgeGeom = shadedMeshHitRecord.rayParameterAtHit;
                        // The same margin rule applies between faces and points: the face must be
                        // nearer by more than twice the point tolerance. Otherwise the point hit
                        // is reported.
                        if (distEdgeGeom < distControlGeom - 2 * controlGeomScreenSpaceMouseSize)
                        {
                            // When the face is clearly nearer but faces are filtered out, the
                            // method returns false. It does not fall back to the point hit in that
                            // case.
                            if (subObjFilter.HasFlag(IwSubObjectFilterType.PolyFace))
                            {
                                controlGeomHit = false;
                                Global.ClearSelectionHits();
                                Global.AddSelectionHit(shadedMeshHitRecord);
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            Global.ClearSelectionHits();
                            Global.AddSelectionHit(controlGeomSelHit);
                            return true;
                        }

                    }
                    if (edgeHit)
                    {
                        Double distEdgeGeom = edgeGeomSelHit.rayParameterAtHit;
                        Double distFaceGeom = shadedMeshHitRecord.rayParameterAtHit;
                        // The face must be nearer than the edge by more than twice the edge
                        // tolerance. Otherwise the edge hit is reported.
                        if (distFaceGeom < distEdgeGeom - 2 * edgeScreenSpaceMouseSize)
                        {
                            if (subObjFilter.HasFlag(IwSubObjectFilterType.PolyFace))
                            {
                                edgeHit = false;
                                Global.ClearSelectionHits();
                                Global.AddSelectionHit(shadedMeshHitRecord);
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            Global.ClearSelectionHits();
                            Global.AddSelectionHit(edgeGeomSelHit);
                            return true;
                        }
                    }
                }
                else
                {
                    // With no face hit, points take precedence over edges. After the earlier
                    // comparison, at most one of the two flags is still set anyway.
                    if (controlGeomHit)
                    {
                        Global.ClearSelectionHits();
                        Global.AddSelectionHit(controlGeomSelHit);
                        return true;
                    }
                    if (edgeHit)
                    {
                        Global.ClearSelectionHits();
                        Global.AddSelectionHit(edgeGeomSelHit);
                        return true;
                    }
                }
                return false;

            }
            finally
            {
                // The saved hits are appended after the result, so callers see the new hit first,
                // followed by the earlier ones.
                foreach (SelectionHit selHit in oldSelList)
                    Global.AddSelectionHit(selHit);
                // The world transform is reset on every exit, including the early returns above.
                Global.ReSetCurrentWorldTransform();
            }
        }
    }
}
