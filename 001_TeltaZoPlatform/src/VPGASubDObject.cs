namespace TeltaZo.Platform
{
    using TeltaZo.IwGeometry;
    using TeltaZo.Poly;
    using TeltaZo.Power;
    using TeltaZo.SubdivisionLibrary;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Represents a subdivision surface object: a control mesh (a poly brep) that the
    /// SubDExecutive edits and the SubDModelViewManager turns into control and subdivision meshes.
    /// </summary>
    [Serializable]
    public class VPGASubDObject : AbstractGeomObject
    {
        //------------------------------------------------------------------------------------------------------
        #region Constructors

        /// <summary>
        /// Creates a SubD object for an existing executive, for example one read from a file.
        /// </summary>
        /// <param name="owner">The owner of this SubD object.</param>
        /// <param name="executive">The executive holding the control mesh.</param>
        public VPGASubDObject(Node owner, SubDExecutive executive)
            : base(owner)
        {
            // The executive must be in place before the model view manager, which subscribes to
            // its mesh modifications.
            AbsExecutive = executive;
            ModelViewManager = new SubDModelViewManager(this);
            ModelViewManager.PlatformUpdater = new VPGASubDMeshUpdater(this);
            SetupMaterials(1);
        }

        /// <summary>
        /// Creates a SubD object whose control mesh is the given poly brep.
        /// </summary>
        /// <param name="owner">The owner of this SubD object.</param>
        /// <param name="controlMesh">The control mesh to use.</param>
        /// <param name="referenceGeometry">Reference geometry for the control mesh. Optional.</param>
        /// <param name="generateUniqueIDs">Flag indicating whether ids should be generated for the control mesh. Optional.</param>
        /// <param name="setupMaterials">Flag indicating whether the default material is set up. Optional.</param>
        public VPGASubDObject(Node owner, IwPolyBrep controlMesh, GraphicObject referenceGeometry = null, bool generateUniqueIDs = true, bool setupMaterials = true)
            : base(owner)
        {
            if (generateUniqueIDs)
            {
                controlMesh.IDMappersGenerateUniqueIDs();
            }

            AbsExecutive = new SubDExecutive(this, controlMesh);
            ModelViewManager = new SubDModelViewManager(this);
            ModelViewManager.PlatformUpdater = new VPGASubDMeshUpdater(this);
            ReferenceGeometry = referenceGeometry;

            // The bounding box is needed at once, e.g. to place the pivot of a new object.
            IwExtent3d extent = new IwExtent3d();
            controlMesh.CalculateBoundingBox(ref extent);
            SubDExec.LocalBoundingBox = extent;

            if (setupMaterials)
            {
                SetupMaterials(1);
            }
        }

        #endregion
        //------------------------------------------------------------------------------------------------------
        #region Public Properties

        /// <summary>
        /// Gets the SubD executive.
        /// </summary>
        [Browsable(false)]
        public SubDExecutive SubDExec
        {
            get { return AbsExecutive as SubDExecutive; }
        }

        /// <summary>
        /// Gets the model view manager that builds the control and subdivision meshes.
        /// </summary>
        [Browsable(false)]
        public SubDModelViewManager SubDModelViewManager
        {
            get { return ModelViewManager as SubDModelViewManager; }
        }

        /// <summary>
        /// Gets the local bounding box of the control mesh, which the executive keeps.
        /// </summary>
        [Browsable(false)]
        public override IwExtent3d LocalBoundingBox
        {
            get { return SubDExec.LocalBoundingBox; }
            set
            {
                SubDExec.LocalBoundingBox = value;
                // Assigning the current offset back to itself makes ObjectOffset's setter run
                // again against the new bounding box.
                ObjectOffsetType current = this.ObjectOffset;
                ObjectOffset = current;
            }
        }

        DisplayMode displayMode;

        /// <summary>
        /// Which of the control mesh and the subdivision mesh are shown.
        /// </summary>
        [Browsable(false)]
        public DisplayMode DisplayMode
        {
            get { return displayMode; }
            set
            {
                displayMode = value;

                Invalidate(ValidationTypes.ScreenCacheGen | ValidationTypes.ScreenCacheCreate | ValidationTypes.WorldSpaceCacheGen | ValidationTypes.CacheGen);
                Invalidate(ValidationTypes.SubDependencies);
                Invalidate(ValidationTypes.ParentDependencies);
                Invalidate(ValidationTypes.Display);
            }
        }

        private bool m_highlightSubD = true;

        /// <summary>
        /// Flag indicating whether to tint the subd mesh the highlight color that will appear on the control mesh
        /// </summary>
        [Browsable(false)]
        public bool HighlightSubDMesh
        {
            get { return m_highlightSubD; }
            set
            {
                m_highlightSubD = value;
                SetAllMeshesAttributes();
            }
        }

        /// <summary>
        /// Subdivision level of the displayed subdivision mesh.
        /// </summary>
        [Browsable(false)]
        public int SubdivisionLevel
        {
            get { return SubDModelViewManager.SubdivisionLevel; }
            set
            {
                SubDModelViewManager.SubdivisionLevel = value;
                Invalidate(ValidationTypes.RenderableCache);
            }
        }

        /// <summary>
        /// Subdivision scheme of the executive.
        /// </summary>
        [Browsable(false)]
        public IwSubdivisionSurfaceType SubdivisionType
        {
            get { return SubDExec.SubdivisionSurfaceType; }
            set
            {
                SubDExec.SubdivisionSurfaceType = value;
                Invalidate(ValidationTypes.RenderableCache);
            }
        }

        /// <summary>
        /// Shader used for the subdivision mesh.
        /// </summary>
        [Browsable(false)]
        public ShaderDisplayStyle ShaderDisplayStyle { get; set; }

        /// <summary>
        /// Curvature measure shown by the curvature shader.
        /// </summary>
        [Browsable(false)]
        public CurveDisplayType curvatureDisplayType { get; set; }

        /// <summary>
        /// Flag indicating whether fillets are post-processed on this object.
        /// </summary>
        [Browsable(false)]
        public bool FilletPostProcessEnabled { get; set; }

        /// <summary>
        /// Flag indicating whether the control mesh came with normals good enough for a smooth mesh.
        /// </summary>
        [Browsable(false)]
        public bool AlreadyHasSmoothMesh { get; set; }

        /// <summary>
        /// Flag indicating whether the object is edited against its reference mesh: true while the
        /// reference geometry is a SubD or mesh object, the kinds ReferenceGeometry turns into a
        /// mesh reference container.
        /// </summary>
        [Browsable(false)]
        public bool inRefMeshMode
        {
            get { return ReferenceGeometry is VPGASubDObject || ReferenceGeometry is VPGAMeshObject; }
        }

        #endregion
        //------------------------------------------------------------------------------------------------------
        #region Public Methods

        /// <summary>
        /// Invalidates everything held for this object.
        /// </summary>
        public void Invalidate()
        {
            Invalidate(ValidationTypes.All);
        }

        /// <summary>
        /// Invalidates the given kinds of data through the executive; callers name the flags vt.
        /// </summary>
        public override void Invalidate(ValidationTypes vt)
        {
            base.Invalidate(vt);
        }

        /// <summary>
        /// Returns true when the subdivision mesh, not only the control mesh, is shown.
        /// </summary>
        public bool IsSubDMeshDisplayed()
        {
            return DisplayMode == DisplayMode.SubDMesh || DisplayMode == DisplayMode.SubDCage;
        }

        /// <summary>
        /// Initializes the component and attaches the mesh updater.
        /// </summary>
        public override void InitializeComponent()
        {
            base.InitializeComponent();
            ModelViewManager.PlatformUpdater = new VPGASubDMeshUpdater(this);
        }

        /// <summary>
        /// Rebuilds the meshes from the control mesh.
        /// </summary>
        public override void UpdateMeshes()
        {
            UpdateMeshes(new SubDModelViewManager.MeshUpdateOptions(), true);
        }

        /// <summary>
        /// Rebuilds every mesh completely, as after a change of the whole control mesh.
        /// </summary>
        /// <param name="staticMeshModified">Passed on to SetAllMeshesAttributes.</param>
        public void ForceFullUpdate(bool staticMeshModified)
        {
            SubDModelViewManager.MeshUpdateOptions options = new SubDModelViewManager.MeshUpdateOptions();
            options.ForceFullUpdate = true;
            UpdateMeshes(options, staticMeshModified);
        }

        private void UpdateMeshes(SubDModelViewManager.MeshUpdateOptions options, bool staticMeshModified)
        {
            IwExtent3d extent = new IwExtent3d();
            SubDExec.ControlMesh.CalculateBoundingBox(ref extent);
            LocalBoundingBox = extent;

            SubDModelViewManager.UpdateMeshes(options);
            SetAllMeshesAttributes(staticMeshModified);

            Validate(ValidationTypes.CacheGen);
        }

        /// <summary>
        /// Gets where the control vertex with the given id lies on the subdivision mesh.
        /// </summary>
        /// <param name="vertexId">Unique id of a control mesh vertex.</param>
        public IwVector3d GetSubDVertexPoint(int vertexId)
        {
            IwPolyBrep controlMesh = SubDExec.ControlMesh;
            using (IwSubdivisionTweaker subdivisionTweaker = SubDExec.GetCombinedTweakers())
            {
                IwSSBrep subdMesh = IwSSExec.SubdivideControlMesh(SubdivisionLevel, SubDExec.SubdivisionSurfaceType,
                    controlMesh, SubDExec.SymmetryPlane, false, null, null, subdivisionTweaker);

                // The output keeps the ids of the control vertices it comes from.
                using (IwPolyBrep subdPoly = IwSSBrep.CreatePolyBrepFrom(subdMesh, SubDExec.SubdivisionSurfaceType,
                    controlMesh.GetTolerance(), true, true, new Dictionary<IwSSVertex, IwPolyVertex>(),
                    new Dictionary<IwSSEdge, IwPolyEdge>(), new Dictionary<IwSSFace, IwPolyFace>()))
                {
                    subdMesh.Dispose();
                    return subdPoly.IDMappersGetPolyVertex(vertexId).Point;
                }
            }
        }

        /// <summary>
        /// Gets the point of a control edge, as it lies on the subdivision mesh, that is closest
        /// to the given point.
        /// </summary>
        /// <param name="edge">A control mesh edge.</param>
        /// <param name="point">The point, in node space.</param>
        /// <param name="rayParam">Parameter of the closest point from the start (0) to the end (1) of the edge.</param>
        /// <param name="edgeParam">The same parameter measured in length along the edge.</param>
        public IwVector3d ClosestPointToSubDEdge(IwPolyEdge edge, IwVector3d point, out double rayParam, out double edgeParam)
        {
            IwVector3d start = GetSubDVertexPoint(edge.StartVertex.UniqueId);
            IwVector3d direction = GetSubDVertexPoint(edge.EndVertex.UniqueId) - start;

            rayParam = (point - start).Dot(direction) / direction.Dot(direction);
            edgeParam = rayParam * direction.Length();
            return start + direction * rayParam;
        }

        /// <summary>
        /// Gets the control vertices within the radius of the center point that are connected,
        /// through vertices within the radius, to the given sub-object.
        /// </summary>
        /// <param name="subObject">The vertex, edge or face the search starts from.</param>
        /// <param name="centerPoint">The center of the search.</param>
        /// <param name="viewVector">Direction the camera is facing; a face seen from behind starts no search.</param>
        /// <param name="radius">Radius of the search.</param>
        public IwTArray<IwPolyVertex> GetVerticesWithinRadius(IIdentifiable subObject, IwVector3d centerPoint, IwVector3d viewVector, double radius)
        {
            IwTArray<IwPolyVertex> vertices = new IwTArray<IwPolyVertex>();

            IwTArray<IwPolyVertex> startVertices = new IwTArray<IwPolyVertex>();
            IwPolyFace face = subObject as IwPolyFace;
            if (face != null && face.GetNormal().Dot(viewVector) < 0)
            {
                face.GetPolyVertices(startVertices);
            }
            IwPolyEdge edge = subObject as IwPolyEdge;
            if (edge != null)
            {
                startVertices.Add(edge.StartVertex);
                startVertices.Add(edge.EndVertex);
            }
            IwPolyVertex vertex = subObject as IwPolyVertex;
            if (vertex != null)
            {
                startVertices.Add(vertex);
            }

            HashSet<IwPolyVertex> reached = new HashSet<IwPolyVertex>();
            Queue<IwPolyVertex> queue = new Queue<IwPolyVertex>();
            foreach (IwPolyVertex startVertex in startVertices)
            {
                if (reached.Add(startVertex))
                {
                    queue.Enqueue(startVertex);
                }
            }

            // Vertices outside the radius are neither returned nor searched from.
            IwTArray<IwPolyEdge> edges = new IwTArray<IwPolyEdge>();
            while (queue.Count > 0)
            {
                IwPolyVertex current = queue.Dequeue();
                if (current.Point.DistanceBetween(centerPoint) >= radius)
                {
                    continue;
                }

                vertices.Add(current);
                current.GetStartingPolyEdges(edges);
                foreach (IwPolyEdge startingEdge in edges)
                {
                    if (reached.Add(startingEdge.EndVertex))
                    {
                        queue.Enqueue(startingEdge.EndVertex);
                    }
                }
            }

            return vertices;
        }

        #endregion
        //------------------------------------------------------------------------------------------------------
        #region Cache Mesh Attribute Functions

        /// <summary>
        /// Sets the attributes of every control and subdivision mesh.
        /// </summary>
        /// <param name="staticMeshModified">Flag indicating whether a static mesh is set.</param>
        public override void SetAllMeshesAttributes(bool staticMeshModified = true)
        {
            if (Global.ViewingModeActive)
            {
                return;
            }

            // This can be reached before the model view manager exists, through the
            // HighlightSubDMesh setter.
            SubDModelViewManager viewManager = SubDModelViewManager;
            if (viewManager == null)
            {
                return;
            }

            PlatformMeshId[] meshIds =
            {
                viewManager.m_hStaticControlMesh, viewManager.m_hDynamicControlMesh,
                viewManager.m_hStaticSubDMesh, viewManager.m_hDynamicSubDMesh
            };
            foreach (PlatformMeshId meshID in meshIds)
            {
                SetShadedMeshAttributes(meshID);
                SetScreenSpaceEdgeMeshAttributes(meshID);
                SetScreenSpaceVertexMeshAttributes(meshID);
            }

            // The queued ids have now been refreshed in every mesh.
            AbsExecutive.IdsToUpdate.Clear();
        }

        /// <summary>
        /// Sets the shaded mesh attributes.
        /// </summary>
        public virtual void SetShadedMeshAttributes(PlatformMeshId meshID)
        {
            MeshCollection collection;
            if (!MeshContainers.TryGetValue(meshID, out collection) || collection.ShadedMeshGCM == null)
            {
                return;
            }

            // The subdivision meshes take the selection and hover tint of the control mesh only
            // while HighlightSubDMesh is on.
            bool tint = HighlightSubDMesh || (meshID != SubDModelViewManager.m_hStaticSubDMesh
                && meshID != SubDModelViewManager.m_hDynamicSubDMesh);

            // A selected object is drawn as selected unless it is being edited.
            bool objectSelected = tint && Global.OpenContext.ObjectExec.IsSelected(UniqueId)
                && Global.OpenContext.GraphicObjContainer.EditObject != this;

            bool isThisObjectUnderMouse = tint && this == Global.ObjectUnderMouse
                && !Global.OpenContext.ObjectExec.IsSelected(UniqueId);

            IwTArray<int> hoveredFaceIds = null;
            IwTArray<IIdentifiable> hoveredFaces = GetSubObjectsUnderCursor(typeof(IwPolyFace));
            if (tint && hoveredFaces != null)
            {
                hoveredFaceIds = new IwTArray<int>();
                foreach (IIdentifiable face in hoveredFaces)
                {
                    hoveredFaceIds.Add(face.UniqueId);
                }
            }

            // The shaded mesh tints faces by id, so only a face selection is handed on.
            collection.ShadedMeshGCM.SetAttributes(
                SubDExec.ControlMesh,
                tint ? SubDExec.CurrentSelection as PolyFaceSelection : null,
                objectSelected,
                hoveredFaceIds,
                isThisObjectUnderMouse,
                SubDModelViewManager.HasVertexBrepConstraint(SubDExec.ControlMesh),
                AbsExecutive.IdsToUpdate);
        }

        /// <summary>
        /// Sets the attributes of the edges of the given mesh.
        /// </summary>
        public override void SetScreenSpaceEdgeMeshAttributes(PlatformMeshId meshID)
        {
            MeshCollection collection;
            if (!MeshContainers.TryGetValue(meshID, out collection) || collection.ScreenMeshEdgeGCM == null)
            {
                return;
            }

            collection.ScreenMeshEdgeGCM.SetAttributes(
                SubDExec.ControlMesh,
                SelectedIds(SubDExec.CurrentSelection as PolyEdgeSelection),
                GetSubObjectIdsUnderCursor(typeof(IwPolyEdge)),
                Global.OpenContext.ObjectExec.IsSelected(UniqueId),
                Global.OpenContext.GraphicObjContainer.EditObject == this,
                SubDModelViewManager.HasVertexBrepConstraint(SubDExec.ControlMesh));
        }

        /// <summary>
        /// Sets the attributes of the vertices of the given mesh.
        /// </summary>
        public override void SetScreenSpaceVertexMeshAttributes(PlatformMeshId meshID)
        {
            MeshCollection collection;
            if (!MeshContainers.TryGetValue(meshID, out collection) || collection.ScreenMeshPointGCM == null)
            {
                return;
            }

            collection.ScreenMeshPointGCM.SetAttributes(
                SubDExec.ControlMesh,
                SelectedIds(SubDExec.CurrentSelection as PolyVertexSelection),
                GetSubObjectIdsUnderCursor(typeof(IwPolyVertex)),
                SubDModelViewManager.HasVertexBrepConstraint(SubDExec.ControlMesh));
        }

        /// <summary>The ids of the selection, or null when the selection is of another kind.</summary>
        private static HashSet<int> SelectedIds(AbstractTopologySelection selection)
        {
            return selection == null ? null : new HashSet<int>(selection.GetSelectedIds());
        }

        /// <summary>
        /// Gets the caches to pick: the static and dynamic control meshes.
        /// </summary>
        public override bool GetCachesToPick(out AbsScreenSpaceEdgeGCM staticEdgeGCM, out AbsScreenSpacePointGCM staticPointGCM, out AbsShadedGraphicsCacheMesh staticGcmToPick, out AbsScreenSpaceEdgeGCM dynamicEdgeGCM, out AbsScreenSpacePointGCM dynamicPointGCM, out AbsShadedGraphicsCacheMesh dynamicGcmToPick)
        {
            staticEdgeGCM = null;
            staticPointGCM = null;
            staticGcmToPick = null;
            dynamicEdgeGCM = null;
            dynamicPointGCM = null;
            dynamicGcmToPick = null;

            MeshCollection staticCollection = GetMeshCollection(SubDModelViewManager.m_hStaticControlMesh);
            if (staticCollection != null)
            {
                staticEdgeGCM = staticCollection.ScreenMeshEdgeGCM;
                staticPointGCM = staticCollection.ScreenMeshPointGCM;
                staticGcmToPick = staticCollection.ShadedMeshGCM;
            }

            // The dynamic caches exist only while part of the mesh is split off for editing.
            MeshCollection dynamicCollection = GetMeshCollection(SubDModelViewManager.m_hDynamicControlMesh);
            if (dynamicCollection == null)
            {
                return false;
            }

            dynamicEdgeGCM = dynamicCollection.ScreenMeshEdgeGCM;
            dynamicPointGCM = dynamicCollection.ScreenMeshPointGCM;
            dynamicGcmToPick = dynamicCollection.ShadedMeshGCM;
            return true;
        }

        #endregion
        //------------------------------------------------------------------------------------------------------
        #region Context Menu Methods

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
    }
}
