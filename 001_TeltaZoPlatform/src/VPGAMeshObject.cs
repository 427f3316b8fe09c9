namespace TeltaZo.Platform
{
    using TeltaZo.IwGeometry;
    using TeltaZo.Power;
    using TeltaZo.SubdivisionLibrary;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    
    /// <summary>
    /// Represents a polygonal mesh object.
    /// </summary>
    [Serializable]
    public class VPGAMeshObject : AbstractGeomObject
    {
        //------------------------------------------------------------------------------------------------------
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public VPGAMeshObject() : this((Node)null)
        {
        }

        /// <summary>
        /// Creates a mesh object using the specified mesh.
        /// </summary>
        /// <param name="startMesh">The mesh to use.</param>
        /// <param name="generateUniqueIDs">Flag indicating whether ods should be generated. Optional.</param>
        public VPGAMeshObject(IwMesh startMesh, bool generateUniqueIDs = true)
            : this((Node)null)
        {
            meshExecutive = new MeshExecutive(this, startMesh);
            meshModelViewManager = new MeshModelViewManager(this);

            // The updater must be attached before SetupMaterials and any attribute update, because
            // UpdateMeshes calls CreateMesh through it.
            meshModelViewManager.PlatformUpdater = new VPGAMeshUpdater(this);
            SetupMaterials(1);
        }

        /// <summary>
        /// Creates a Mesh object given its owner.
        /// </summary>
        /// <param name="owner">The owner of this Mesh object.</param>
        /// <param name="startMesh">The mesh to use.</param>
        /// <param name="generateUniqueIDs">Flag indicating whether ods should be generated. Optional.</param>
        public VPGAMeshObject(Node owner, IwMesh startMesh, bool generateUniqueIDs = true)
            : base(owner)
        {
            meshExecutive = new MeshExecutive(this, startMesh);
            meshModelViewManager = new MeshModelViewManager(this);

            meshModelViewManager.PlatformUpdater = new VPGAMeshUpdater(this);
            SetupMaterials(1);
        }

        /// <summary>
        /// Creates a Mesh object given its owner.
        /// </summary>
        /// <param name="ownder">The owner of this Mesh object.</param>
        public VPGAMeshObject(Node ownder)
            : base(ownder)
        {
        }

        #endregion
        //------------------------------------------------------------------------------------------------------
        #region Public Properties

        /// <summary>
        /// Represents the mesh being modified in this object.
        /// </summary>
        [Browsable(false)]
        public MeshModelViewManager meshModelViewManager
        {
            get
            {
                return this.ModelViewManager as MeshModelViewManager;
            }

            set
            {
                this.ModelViewManager = value;
            }
        }

        /// <summary>
        /// Gets the mesh executive.
        /// </summary>
        /// <value>
        /// The mesh executive.
        /// </value>
        [Browsable(false)]
        public MeshExecutive meshExecutive
        {
            get
            {
                return this.AbsExecutive as MeshExecutive;
            }
            private set
            {
                AbsExecutive = value;
            }
        }

        /// <summary>
        /// Gets the local bounding box of the mesh.
        /// </summary>
        [Browsable(false)]
        public override IwExtent3d LocalBoundingBox
        {
            get { return base.LocalBoundingBox; }
            set
            {
                base.LocalBoundingBox = value;
                // Assigning the current offset back to itself makes ObjectOffset's setter run
                // again, so anything that depends on the new bounding box is recomputed.
                ObjectOffsetType current = this.ObjectOffset;
                ObjectOffset = current;
            }
        }

        /// <summary>
        /// Gets or sets the face graphics cache container.
        /// </summary>
        /// <value>
        /// The face graphics cache container.
        /// </value>
        [Browsable(false)]
        public IwFaceGraphicsCacheContainer FaceGraphicsCacheContainer
        {
            get
            {
                return this.m_faceGraphicsCacheContainer;
            }
        }

        private IwFaceGraphicsCacheContainer m_faceGraphicsCacheContainer = new IwFaceGraphicsCacheContainer();

        private bool m_highlightSubD = true;
        
        /// <summary>
        /// Flag indicating whether to tint the subd mesh the highlight color that will appear on the control mesh
        /// </summary>
        [Browsable(false)]
        public bool HighlightSubDMesh
        {
            get
            {
                return this.m_highlightSubD;
            }

            set
            {
                this.m_highlightSubD = value;
                // Changing the flag reapplies attributes at once so the displayed tint matches the
                // new setting.
                SetAllMeshesAttributes();
            }
        }

        [Browsable(false)]
        public bool DisplayOpenEdge { get; set; }

        DisplayMode displayMode;

        [Browsable(false)]
        public DisplayMode DisplayMode
        {
            get { return displayMode; }
            set { 
                displayMode = value;

                // A display mode change invalidates every cache generation stage, then dependants
                // in both directions, then the display itself.
                Invalidate(ValidationTypes.ScreenCacheGen | ValidationTypes.ScreenCacheCreate | ValidationTypes.WorldSpaceCacheGen | ValidationTypes.CacheGen);
                Invalidate(ValidationTypes.SubDependencies);
                Invalidate(ValidationTypes.ParentDependencies);
                Invalidate(ValidationTypes.Display);
            }
        }
        
        #endregion
        //------------------------------------------------------------------------------------------------------
        #region Public Methods
        #region Graphics Cache Mesh Creation

        /// <summary>
        /// Gets or sets the mesh.
        /// </summary>
        /// <value>
        /// The mesh.
        /// </value>
        [Browsable(false)]
        public IwMesh Mesh 
        {
            get
            {
                return meshExecutive.Mesh;
            }
           
            set
            {
                meshExecutive.Mesh = value;
            }
        }

        /// <summary>
        /// Initializes the component and attaches the mesh updater.
        /// </summary>
        public override void InitializeComponent()
        {
            base.InitializeComponent();
            meshModelViewManager.PlatformUpdater = new VPGAMeshUpdater(this);
        }

        /// <summary>
        /// Renders the object in the given viewport.
        /// </summary>
        /// <param name="viewport">The viewport to render in.</param>
        /// <param name="drawingMode">The drawing mode.</param>
        public override void Render(Viewport viewport, DrawingMode drawingMode)
        {
            base.Render(viewport, drawingMode);
        }
        
        #endregion
        #region Appearances

        /// <summary>
        /// Sets all the faces to the specified material identification.
        /// </summary>
        /// <param name="materialId">The material id.</param>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Windows.Media.Media3D.Material.GetValue(System.String)")]
        public void SetAllFacesToMaterial(int materialId)
        {
            if (GraphicCache != null)
            {
                foreach (AbsGraphicsCacheMesh gcm in GraphicCache.MeshCaches)
                {
                    OglShadedGraphicsCacheMesh ogl = gcm as OglShadedGraphicsCacheMesh;
                    if (ogl != null)
                    {
                        // The material is applied only to OpenGL shaded caches. Other cache types
                        // in MeshCaches keep their materials.
                        ogl.Mesh.SetAllToMaterial(2, materialId);
                    }
                }
            }
        }

        #endregion
        #region Faces Display Methods

        /// <summary>
        /// Shows the faces.
        /// </summary>
        /// <param name="faceIDs">Represents a collection of faces.</param>
        public void ShowFaces(IwTArray<int> faceIDs)
        {
            IwMesh workMesh = this.Mesh;

            foreach (int idx in faceIDs)
            {
                // Showing a face clears all of its bit flags, not just the Removed flag, so any
                // other flag on that face is lost as well.
                workMesh.FaceBitFlags[idx] = ListNodeBitFlags.None;
            }
        }

        /// <summary>
        /// Shows the faces.
        /// </summary>
        /// <param name="faceIDs">Represents a collection of faces.</param>
        public void ShowFacesUsingIds(IwTArray<int> faceIDs)
        {
            IwMesh workMesh = this.Mesh;

            foreach (int idx in faceIDs)
            {
                // The "UsingIds" variants take 1-based face ids and turn them into 0-based flag
                // indices. ShowFaces and HideGivenFaces expect 0-based indices already. Passing
                // ids to the wrong variant shifts every face by one, and id 0 gives index -1.
                workMesh.FaceBitFlags[idx - 1] = ListNodeBitFlags.None;
            }
        }

        /// <summary>
        /// Hides the given faces.
        /// </summary>
        /// <param name="faceIDs">Represents a collection of faces.</param>
        public void HideGivenFaces(IwTArray<int> faceIDs)
        {
            IwMesh workMesh = this.Mesh;

            foreach (int idx in faceIDs)
            {
                workMesh.FaceBitFlags[idx] = ListNodeBitFlags.Removed;
            }
        }

        /// <summary>
        /// Hides the given faces.
        /// </summary>
        /// <param name="faceIDs">Represents a collection of faces.</param>
        public void HideGivenFacesUsingIds(IwTArray<int> faceIDs)
        {
            IwMesh workMesh = Mesh;

            foreach (int idx in faceIDs)
            {
                workMesh.FaceBitFlags[idx - 1] = ListNodeBitFlags.Removed;
            }
        }

        #endregion

        public override bool Pick(IwSubObjectFilterType subObjFilter, int x, int y)
        {
            // The extra false argument is passed to the base overload. This override then applies
            // the back-face rule only when paint selection is on.
            bool result = base.Pick(subObjFilter, x, y,false);
            if (result && UsePaintSelection)
            {
                SelectionHit closestHit = Global.GetClosestSelectionHit();

                var hitEntity = closestHit.hitEntity as IIdentifiable;
                IwMeshFace face = hitEntity as IwMeshFace;
                
                if (face != null)
                {
                    IwVector3d normal = Mesh.ComputeFaceNormal(face.Index);

                    IwVector3d rayOrigin, rayDirection;
                    Global.ActiveViewport.CreateNodeSpaceRay(x,y, this, out rayOrigin, out rayDirection);

                    // A positive dot product means the ray travels the same way as the normal, so
                    // the hit face is seen from behind. In paint selection it is rejected, and the
                    // stored hits are cleared so the back face is not selected later.
                    if (normal.Dot(rayDirection) > 0)
                    {
                        Global.ClearSelectionHits();
                        return false;
                    }
                }
            }
           
            return result;
        }
        
        public override void UpdateMeshes()
        {
            // Lookup the appropriate platform id
            PlatformMeshId meshID = (ModelViewManager as MeshModelViewManager).m_hTriMesh;

            // Update all caches associated with the mesh
            meshModelViewManager.PlatformUpdater.CreateMesh(meshID, Mesh);

            // make sure all the ids are getting updates
            int numFaces = Mesh.NumberOfFaces;
            // Face ids are 1-based, so faces 0..n-1 become ids 1..n. For example, a mesh of 3
            // faces gives the id set {1, 2, 3}.
            int[] faceIdsArray = new int[numFaces];
    
            for (int i = 0; i < numFaces; i++) 
            {
                faceIdsArray[i] = i + 1;
            }
            // Every face id is queued for a cache refresh, so SetAllMeshesAttributes below
            // rewrites the attributes of all faces and not only the changed ones.
            this.AbsExecutive.IdsToUpdate = new HashSet<int>(faceIdsArray);

            // Force a complete update to the meshes
            SetAllMeshesAttributes();
            
            // Validate mesh
            Validate(ValidationTypes.CacheGen);
            Validate(ValidationTypes.AllDisplayModes);
        }
        
        #region Cache Mesh Attribute Functions

        // overriding base functionality for FaceClusters in Mesh
        public override void SetSubObjectUnderCursor(IIdentifiable subObject)
        {
            VPGASubObjectSelectionCmdMode mode = Global.GetSelectionCmdMode();
            
            // Use the Face Cluster(s) if exists
            if (mode.CurrentSubObjectOptions == SubObjectOptions.Face)
            {
                InvalidateSubObjsUnderCursor();
                SubObjectsUnderCursor.ReSet();

                IwMeshFace face = subObject as IwMeshFace;
                if (face != null)
                {
                    Dictionary<int, IwMeshFaceCluster> clustersForFace = this.Mesh.FaceClusterTable;

                    if (clustersForFace.ContainsKey(face.Index))
                    {
                        IwMeshFaceCluster facesetWithValues = clustersForFace[face.Index];
                        foreach (int faceIdx in facesetWithValues.Faces)
                        {
                            SubObjectsUnderCursor.Add(new IwMeshFace(Mesh, faceIdx));
                        }
                    }
                }

                InvalidateSubObjsUnderCursor();
            }
            else
            {
                base.SetSubObjectUnderCursor(subObject);
            }
        }

        /// <summary>
        /// Sets the shaded mesh attributes.
        /// </summary>
        /// PlatformMeshId meshID
        /// Represents a pointer to the triangulated mesh containing the shaded mesh attributes.
        public virtual void SetShadedMeshAttributes(PlatformMeshId meshID)
        {
            MeshCollection collection;  // The triangular mesh containers collection

            // Get the mesh info and check for validity
            if (MeshContainers.TryGetValue(meshID, out collection) == false
                || collection.ShadedMeshGCM == null)
            {
                return;
            }

            bool objectSelected = false;                // Set if this object is selected

            // get the selected faces
            bool isThisObjectUnderMouse = false;
            MeshFaceSelection selectedFaces = meshExecutive.CurrentSelection as MeshFaceSelection;

            // Determine if the object is selected
            if (Global.OpenContext.ObjectExec.IsSelected(UniqueId) &&
               Global.OpenContext.GraphicObjContainer.EditObject != this)
            {
                objectSelected = true;
            }

            IwTArray<IIdentifiable> hoveredFaces = GetSubObjectsUnderCursor(typeof(IwMeshFace));
            IwTArray<int> hoveredFaceIds = null;
            if (hoveredFaces != null)
            {
                hoveredFaceIds = new IwTArray<int>();
                int numHoveredFaceIds = hoveredFaces.Size;
                IIdentifiable[] hoveredFacesArray = (IIdentifiable[])hoveredFaces.GetDataArray();
                hoveredFaceIds.SetSizeExact(numHoveredFaceIds);
                // Reading the data array here makes sure the array backing the indexer exists
                // before the loop writes through the indexer.
                hoveredFaceIds.GetDataArray(); // force extraction of the data array
                for (int i = 0; i < numHoveredFaceIds; ++i)
                {
                    // The hover set is passed on as a plain array of unique ids, which are 1-based
                    // face ids, to match the ids in IdsToUpdate.
                    hoveredFaceIds[i] = hoveredFacesArray[i].UniqueId;
                }
            }

            // Mouse highlight applies only while the object under the mouse is not already
            // selected. A selected object is drawn as selected instead of hovered.
            if (this == Global.ObjectUnderMouse && Global.OpenContext.ObjectExec.IsSelected(Global.ObjectUnderMouse.UniqueId) == false)
            {
                // this object is in the mouse highlight mode
                isThisObjectUnderMouse = true;
            }

            // When the whole object is selected or hovered, every face id is queued, so the tint
            // covers the entire mesh and not just the recently changed faces.
            if (objectSelected || isThisObjectUnderMouse)
            {
                int numFaces = Mesh.NumberOfFaces;
                int[] faceIdsArray = new int[numFaces];
                for (int i = 0; i < numFaces; i++)
                {
                    faceIdsArray[i] = i + 1;
                }
                this.AbsExecutive.IdsToUpdate = new HashSet<int>(faceIdsArray);
            }

            // ignore faces currently selected if we're in texture mode, because we will display them using texture selected colors
            IwTArray<int> idsToIgnore = null;
            // The secondary selection is passed as ids to ignore only when it is not empty.
            // Otherwise null is passed, so no face is skipped.
            if (selectedFaces != null && selectedFaces.SecondarySelection != null && selectedFaces.SecondarySelection.Size > 0)
            {
                idsToIgnore = selectedFaces.SecondarySelection;
            }

            collection.ShadedMeshGCM.SetAttributes(
                null,
                selectedFaces, // supply the currently selected faces
                objectSelected,
                hoveredFaceIds,
                isThisObjectUnderMouse,
                false,
                this.AbsExecutive.IdsToUpdate, idsToIgnore);

            // The ids are cleared after use so the next call refreshes only faces queued since
            // then. The full-face sets above are rebuilt on each call that needs them.
            this.AbsExecutive.IdsToUpdate.Clear();
        }

        /// <summary>
        /// Sets all meshes attributes.
        /// </summary>
        /// <param name="staticMeshModified">Flag indicating whether a static mesh is set.</param>
        public override void SetAllMeshesAttributes(bool staticMeshModified = true)
        {
            // No attribute updates are made while viewing mode is active.
            if (Global.ViewingModeActive)
            {
                return;
            }

            // meshModelViewManager may not be initialized yet
            MeshModelViewManager workMeshModelViewManager = meshModelViewManager;
            // This can be reached before a mesh model view manager exists, for example through the
            // HighlightSubDMesh setter on an object built from the owner-only constructor.
            if (workMeshModelViewManager == null) 
            {
                return;
            }

            SetShadedMeshAttributes(workMeshModelViewManager.m_hTriMesh);
            SetScreenSpaceEdgeMeshAttributes(workMeshModelViewManager.m_hTriMesh);
        }

        public void ForceFullUpdate()
        {
            MeshModelViewManager workMeshModelViewManager = meshModelViewManager;
        }
        #endregion
        #region Context Menu Methods

        /// <summary>
        /// Loads the node context menu.
        /// </summary>
        /// <param name="x">Represents the horizontal location in device coordinates where the pointer is located.</param>
        /// <param name="y">Represents the vertical location in device coordinates where the pointer is located.</param>
        /// <param name="placement">The placement target, which could be any UIElement, ContextMenu or ContextMenuService.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public override void LoadNodeContextMenu(double x, double y, object placement)
        {
        }

        /// <summary>
        /// Loads the sub-object context menu.
        /// </summary>
        /// <param name="x">Represents the horizontal location in device coordinates where the pointer is located.</param>
        /// <param name="y">Represents the vertical location in device coordinates where the pointer is located.</param>
        public override void LoadSubObjectContextMenu(double x, double y)
        {
            if (Global.PlatformSettings.DisplayHoverContextMenu)
            {
                GlobalFramework.UICallback.LoadSubObjectContextMenu(this, x, y);
            }
        }
        #endregion



        #region PreviewFunctions
        public override void SetScreenSpaceEdgeMeshAttributes(PlatformMeshId meshID)
        {
            MeshCollection collection;  // The triangular mesh containers collection

            // Get the mesh info and check for validity
            if (MeshContainers.TryGetValue(meshID, out collection) == false)
            {
                return;
            }

            HashSet<int> changedFacesIndices = null;

            bool thisObjIsCurrentEditObject = Global.OpenContext.GraphicObjContainer.EditObject == this;

            HashSet<int> hoveredFacesIndices = null;

            AbsScreenSpaceEdgeGCM screenCollectionProxy = collection.ScreenMeshEdgeGCM;

            bool useVertexColors = false;
            
            screenCollectionProxy.SetAttributes(
                this.Mesh,
                changedFacesIndices,
                hoveredFacesIndices,
                Global.OpenContext.ObjectExec.IsSelected(UniqueId),
                thisObjIsCurrentEditObject,
                useVertexColors);
        }

        /// <summary>
        /// Sets the screen space vertex mesh attributes; a mesh object has none to set.
        /// </summary>
        public override void SetScreenSpaceVertexMeshAttributes(PlatformMeshId meshID)
        {
        }

        /// <summary>
        /// Gets the proxies that should be used to pick for the current mode combination.
        /// </summary>
        /// <param name="staticEdgeGCM">Static edge collection.</param>
        /// <param name="staticPointGCM">Static point collection to pick.</param>
        /// <param name="staticGcmToPick">Static mesh collection to pick.</param>
        /// <param name="dynamicEdgeGCM">Dynamic edge collection.</param>
        /// <param name="dynamicPointGCM">Dynamic point collection.</param>
        /// <param name="dynamicGcmToPick">Dynamic mesh collection to use for picking.</param>
        /// <returns></returns>
        public override bool GetCachesToPick(out AbsScreenSpaceEdgeGCM staticEdgeGCM, out AbsScreenSpacePointGCM staticPointGCM, out AbsShadedGraphicsCacheMesh staticGcmToPick, out AbsScreenSpaceEdgeGCM dynamicEdgeGCM, out AbsScreenSpacePointGCM dynamicPointGCM, out AbsShadedGraphicsCacheMesh dynamicGcmToPick)
        {
            // Only static caches are returned. The dynamic outputs are always null, and the method
            // always returns false.
            MeshCollection collection = GetMeshCollection(meshModelViewManager.m_hTriMesh);
            staticEdgeGCM = collection.ScreenMeshEdgeGCM;
            staticPointGCM = collection.ScreenMeshPointGCM;
            staticGcmToPick = collection.ShadedMeshGCM;
            dynamicEdgeGCM = null;
            dynamicPointGCM = null;
            dynamicGcmToPick = null;
            return false;
        }
        #endregion
        //------------------------

        /// <summary>
        /// Pre-filling support function to find the vertices and face indices to fill for the
        /// passed in sub object. This finds the faces within the radius starting at
        /// the passed in sub object.
        /// </summary>
        /// <param name="subObject">
        /// Sub-object containing mesh/topology info to find face indices/vert ids within
        /// radius.
        /// </param>
        /// <param name="centerPoint">
        /// The 3D point representing the center of the vertex selection.
        /// </param>
        /// <param name="viewVector">
        /// Vector representing the direction the camera is facing (used to determine which
        /// faces are facing away from the camera).
        /// </param>
        /// <param name="radius">
        /// Radius of the selection circle.
        /// </param>
        /// <param name="onlyIfCompletelyInside">
        /// If true only faces with all three 3D points within the radius will be considered,
        /// otherwise all face indices with one or more vertices inside radius will be considered.
        /// </param>
        /// <returns>
        /// Collection of face subobjects that are within the radius of the selection circle.
        /// </returns>
        public IwTArray<IIdentifiable> GetFacesWithinRadius(
            IIdentifiable subObject,
            IwVector3d centerPoint,
            IwVector3d viewVector,
            double radius,
            bool onlyIfCompletelyInside = true)
        {
            // list of face subobjects that will be returned
            IwTArray<IIdentifiable> vertices = new IwTArray<IIdentifiable>();

            // set that will hold ids of all the faces that have been investigated so far
            HashSet<int> completedFaces = new HashSet<int>();

            // set that will hold ids of all the vertices that have a 3D point within the radius
            HashSet<int> completedVertices = new HashSet<int>();

            // queue that will hold ids of all the vertices that have a 3D point within the radius that we
            // still need to investigate for surrounding faces
            IwTArray<int> queue = new IwTArray<int>();

            // need to store vertex pointers that are derived from mesh face pointers
            IwTArray<int> meshVertexPointers = new IwTArray<int>();

            IwMeshFace faceSubObject = subObject as IwMeshFace;
            if (faceSubObject != null)
            {
                // The starting face is always returned, whether or not it faces the camera and
                // whether or not its vertices lie inside the radius.
                vertices.Add(faceSubObject);

                IwVector3d normalVector = Mesh.ComputeFaceNormal(faceSubObject.Index);
                double dotProduct = normalVector.Dot(viewVector);
                // A negative dot product means the face normal points against the view vector,
                // toward the camera. A face seen from behind adds no vertices to the queue, so
                // only the face itself is returned.
                if (dotProduct < 0)// only return faces that are facing the camera
                {
                    // all the vertices surrounding this face are already inside the radius
                    // by definition of how the double click is defined; continue the face
                    // completely
                    completedFaces.Add(faceSubObject.Index);

                    // get face vertex pointers
                    Mesh.GetVertexIndicesOfFaceIndex(faceSubObject.Index, meshVertexPointers);
                    
                    // add vertex Ids of the face we will deem 'already completed'
                    int num = meshVertexPointers.Size;
                    for (int i = 0; i < num; i++)
                    {
                        int currentFaceVertPtr = meshVertexPointers[i];
                        if (!completedVertices.Contains(currentFaceVertPtr))
                        {
                            IwVector3d faceVert = Mesh.VertexPoints[currentFaceVertPtr];

                            // add the vertex if it's within the radius
                            if (faceVert.DistanceBetween(centerPoint) < radius)
                            {
                                completedVertices.Add(currentFaceVertPtr);
                                queue.Add(currentFaceVertPtr);
                            }
                        }
                    }
                }
            }

            IwMeshVertex vertexSubObject = subObject as IwMeshVertex;
            if(vertexSubObject != null)
            {
                // Vertex sub-object ids are 1-based while vertex indices into VertexPoints are
                // 0-based, so the id is shifted down by one. For example, vertex id 5 reads
                // VertexPoints[4].
                int vertexID = vertexSubObject.UniqueId - 1;
                if (vertexSubObject.Point.DistanceBetween(centerPoint) < radius)
                {
                    completedVertices.Add(vertexID);
                    queue.Add(vertexID);
                }
            }

            IwTArray<int> faceIndics = new IwTArray<int>();
            
            // continue the face completely
            while (queue.Size > 0)
            {
                int vertId;
                queue.Pop(out vertId);

                // get all face indices of this meshVertex
                Mesh.GetFaceIndicesOfVertexIndex(vertId, faceIndics);
                foreach (int currentFaceIndex in faceIndics) // for each face index
                {
                    if (!completedFaces.Contains(currentFaceIndex)) // make sure the face index doesn't appear on the 'already complete' face list
                    {
                        completedFaces.Add(currentFaceIndex); // add to list of face indices that are code is finished investigating

                        Mesh.GetVertexIndicesOfFaceIndex(currentFaceIndex, meshVertexPointers);
                        int num = meshVertexPointers.Size;

                        // see if the face is completely inside
                        bool completelyInside = true;
                        for (int i = 0; i < num; i++)
                        {
                            int currentFaceVertPtr = meshVertexPointers[i];
                            // A vertex already in completedVertices is known to be inside the
                            // radius, so it is skipped and does not clear completelyInside. Only
                            // vertices not seen before are measured here.
                            if (!completedVertices.Contains(currentFaceVertPtr))
                            {
                                IwVector3d faceVert = Mesh.VertexPoints[currentFaceVertPtr];

                                // add the vertex if it's within the radius
                                if (faceVert.DistanceBetween(centerPoint) < radius)
                                {
                                    completedVertices.Add(currentFaceVertPtr);
                                    queue.Add(currentFaceVertPtr);
                                }
                                else
                                {
                                    // A vertex outside the radius is never queued. The flood
                                    // therefore stops at the boundary, but the face that crosses
                                    // the boundary has still been marked completed.
                                    completelyInside = false;
                                }
                            }
                        }

                        // With onlyIfCompletelyInside false, every face that touches a queued
                        // vertex is returned, including faces that only partly overlap the circle.
                        if (onlyIfCompletelyInside)
                        {
                            // add the face index if it's inside the radius
                            if (completelyInside)
                            {
                                vertices.Add(new IwMeshFace(Mesh, currentFaceIndex));
                            }
                        }
                        else
                        {
                            vertices.Add(new IwMeshFace(Mesh, currentFaceIndex));
                        }
                    }
                }
            }
            return vertices;
        }

        /// <summary>
        /// Gets the sub-objects within a given radius to that point
        /// </summary>
        /// <param name="subObject">The subobject whose mesh needs to be filled</param>
        /// <param name="centerPoint">the center for the provided radius</param>
        /// <param name="radius">the radius arround the center point within which the
        /// faces need to be found </param>
        /// <param name="onlyIfCompletelyInside">indicates if only faces completely inside the
        /// radius need to be considered, disabling this will also cover the face with the
        /// center point falling on the boundary</param>
        /// <returns>a list of subObjects within the radius of the point</returns>
        public override IwTArray<IIdentifiable> GetObjectsWithinRadius(
            IIdentifiable subObject,
            IwVector3d centerPoint,
            IwVector3d viewVector,
            double radius,
            bool onlyIfCompletelyInside = true)
        {
            return GetFacesWithinRadius(
                subObject, 
                centerPoint, 
                viewVector, 
                radius, 
                onlyIfCompletelyInside);
        }

        public void FlipMeshNormals()
        {
            IwMesh mesh = meshExecutive.Mesh;
            // The normals are flipped in the mesh data, and then UpdateMeshes rebuilds the caches
            // so the display and back-face picking use the new directions.
            mesh.FlipAllFaceNormals();
            UpdateMeshes();
        }
        #endregion
    }
}
