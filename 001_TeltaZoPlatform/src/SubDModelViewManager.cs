using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    [Serializable]
    public class SubDModelViewManager : AbstractMovelViewManager
    {
        [NonSerialized]
        private GeomOperationTypes m_modificationTypesSinceLastUpdate;


        #region Platform Mesh IDs

        [NonSerialized]
        public PlatformMeshId m_hStaticControlMesh;
        [NonSerialized]
        public PlatformMeshId m_hDynamicControlMesh;
        [NonSerialized]
        public PlatformMeshId m_hStaticSubDMesh;
        [NonSerialized]
        public PlatformMeshId m_hDynamicSubDMesh;
        [NonSerialized]
        public PlatformMeshId m_hRestoreControlMesh;
        [NonSerialized]
        public PlatformMeshId m_hRestoreSubDMesh;
        [NonSerialized]
        public PlatformMeshId m_hConstraintMesh;
        [NonSerialized]
        public PlatformMeshId m_triangularMesh;
        #endregion

        public class NoMeshUpdateHandlerException : IwException
        {
            public NoMeshUpdateHandlerException(){}
        }

        /// <summary>
        /// Gets our IwSubDObject which this ModelViewManager works with
        /// </summary>
        public VPGASubDObject SubDObj
        {
            get { return GeomObject as VPGASubDObject;}
        }

        /// <summary>
        /// Subdivision level
        /// </summary>
        private int m_subdivisionLevel = 1;

        protected bool m_inDynamicMode;

        // ID lists to keep track of what got tweaked since the last joining of the meshes
        protected SortedList<int, int> m_aDynamicFaceIds = new SortedList<int, int>();
        protected SortedList<int, int> m_splitFaceIds = new SortedList<int, int>();
        protected SortedList<int, int> m_aDeletedFaceIds = new SortedList<int, int>();

        // Last used ID lists - the ones that were used to compute the previous set of split meshes
        // These are needed to know what is at which place in the split meshes
        protected SortedList<int, int> m_aOldSplitFaceIds, m_aOldDynamicFaceIds;

        private bool m_forceControlMeshStaticUpdate = true;
        private bool m_forceSubdMeshStaticUpdate = true;

        public class MeshUpdateOptions
        {
            public bool UpdateSubdivisionMeshes { get; set; }
            public bool UpdateControlMeshes { get; set; }
            public bool ForceFullUpdate { get; set; }
            public bool ForceJoinAndUpdate { get; set; }

            public MeshUpdateOptions()
            {
                UpdateSubdivisionMeshes = true;
                UpdateControlMeshes = true;
                ForceFullUpdate = false;
                ForceJoinAndUpdate = false;
            }
        }

        /// <summary>
        /// Construct a new ModelViewManager class based on the provided on IwSubDObject.
        /// The object is reference, no new object is allocated.
        /// </summary>
        /// <param name="subDObject">The reference object is stored in this class.</param>
        public SubDModelViewManager(VPGASubDObject subDObject)
            : base(subDObject)
        {
            InitializeNonSerializedData();
        }

        /// <summary>
        /// Standard dispose pattern clean up method
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (!disposed) // ensure that Dispose has not already been called
            {
                if (disposing) // normal Dispose behavior
                {
                    m_aDynamicFaceIds = null;
                    m_splitFaceIds = null;
                    m_aOldSplitFaceIds = null;
                    m_aOldDynamicFaceIds = null;
                    m_aDeletedFaceIds = null;
                }

                base.Dispose(disposing);
            }
        }

        #region Serialization Override
        /// <summary>
        /// Set up of the non serialized data after the création of the object by reading a serialization of it
        /// </summary>
        /// <param name="context"></param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            InitializeNonSerializedData();
        }

        /// <summary>
        /// Set up the data that is non serialized, after a serialized version of the object is read
        /// </summary>
        private void InitializeNonSerializedData()
        {
            InitPlatformIds();
            m_forceControlMeshStaticUpdate = true;
            m_forceSubdMeshStaticUpdate = true;
            // After construction or deserialization every change kind is assumed pending, and both
            // force flags are set, so the first update rebuilds everything.
            MeshModificationTypesSinceLastUpdate = GeomOperationTypes.All;
            // Each pending change kind is added to the stored flags, and UpdateMeshes clears them
            // only once it has finished.
            GeomObject.AbsExecutive.MeshModified += (opType) =>
            {
                MeshModificationTypesSinceLastUpdate |= opType;
            };
        }
        #endregion

        #region ModelViewManager Management
        private void CheckUpdater()
        {
            if (PlatformUpdater == null)
            {
                throw new BadMeshUpdaterException();
            }
        }
            
        /// <summary>
        /// Creates a Mesh with the given id. 
        /// </summary>
        /// <param name="meshId">An unused Id.</param>
        /// <param name="pMesh">Base brep containing topology</param>
        /// <param name="faceSubset">Portion of the brep we are interested in</param>
        /// <param name="showControlDuringSectioning">Show control cage when sectioning, triangularized control cage if information allows it.</param>
        public void CreateMesh(PlatformMeshId meshId, IwPolyBrep pMesh, IwTArray<IwPolyFace> faceSubset = null, bool showControlDuringSectioning = false)
        {
            CheckUpdater();
            PlatformUpdater.CreateMesh(meshId, pMesh, faceSubset, showControlDuringSectioning);
        }

        public void CreateMesh(PlatformMeshId meshId, IwSSBrep pMesh)
        {
            CheckUpdater();
            PlatformUpdater.CreateMesh(meshId, pMesh);
        }



        /// <summary>
        /// Release a Mesh with a given Mesh Id.
        /// </summary>
        /// <param name="meshId">The Mesh ID for the Mesh that you want to release.</param>
        public void ReleaseMesh(PlatformMeshId meshId)
        {
            CheckUpdater();
            PlatformUpdater.DeleteMesh(meshId);
        }
 
        /// <summary>
        /// Split a base mesh into two based no a set of faces
        /// </summary>
        /// <param name="baseMeshId"></param>
        /// <param name="splitFaceIds"></param>
        /// <param name="splitMeshId"></param>
        /// <param name="restoreMeshId"></param>
        public void SplitMeshes(PlatformMeshId baseMeshId, SortedList<int, int> splitFaceIds, PlatformMeshId splitMeshId, PlatformMeshId restoreMeshId)
        {
            CheckUpdater();
            PlatformUpdater.SplitMesh(baseMeshId, splitFaceIds, splitMeshId, restoreMeshId);
        }

        /// <summary>
        /// Joins the given meshes and puts the result in the first supplied PlatformMeshId
        /// </summary>
        /// <param name="baseMesh">The larger mesh including the rejoin mesh.</param>
        /// <param name="rejoinMesh">The smaller portion of the base mesh you want to join back.</param>
        /// <param name="splitFaceIds">Face ids the split surfaces contain.</param>
        public void JoinMeshes(PlatformMeshId baseMesh, PlatformMeshId rejoinMesh, SortedList<int, int> splitFaceIds)
        {
            // Unlike the other wrappers there is no updater check here, so a null updater causes a
            // NullReferenceException.
            PlatformUpdater.JoinMeshes(baseMesh, rejoinMesh, splitFaceIds);
        }

        /// <summary>
        /// Updates the indicated mesh's float point locations if the indicated mesh is valid.
        /// </summary>
        /// <param name="meshId">The ID of the mesh to update.</param>
        /// <param name="mesh">The new Mesh.</param>
        public void UpdateMeshGeometry(PlatformMeshId meshId, IwSSBrep mesh)
        {
            CheckUpdater();
            PlatformUpdater.UpdateMeshGeometry(meshId, mesh);
        }

        #endregion
        #region Dynamic Tweaker Wants To Dynamically Split & Join Method

        /// <summary>
        /// Determine whether we are alreay dynamically splitting the mesh
        /// </summary>
        /// <returns>whether we are alreay dynamically splitting the mesh</returns>
        public bool InDynamicMode()
        {
            return m_inDynamicMode;
        }

        /// <summary>
        /// Split off a mesh with a dynamic subd and a control cage
        /// from the base meshes
        /// </summary>
        /// <param name="dynamicFaceControlIds">Control mesh face ids of the mesh you want to dynamically split off</param>
        public void SplitOffDynamicMesh(IwTArray<int> dynamicFaceControlIds)
        {
        }

        /// <summary>
        /// Join the dynamic and the static meshes back together after
        /// they were dynamically split off the the dynamic tweaker
        /// </summary>
        public void JoinDynamicStatic()
        {
        }

        #endregion


        /// <summary>
        /// Subdivision level used when computing the dynamic subdivision mesh
        /// </summary>
        public int SubdivisionLevel
        {
            get
            {
                return m_subdivisionLevel;
            }
            set
            {
                m_subdivisionLevel = value;
                // A level change alters geometry and invalidates the subdivision meshes, so the
                // next update rebuilds them in the static path.
                MeshModificationTypesSinceLastUpdate |= GeomOperationTypes.Geometry;

                InvalidateSubDMeshes();
            }
        }

        public GeomOperationTypes MeshModificationTypesSinceLastUpdate
        {
            get
            {
                return m_modificationTypesSinceLastUpdate;
            }

            set
            {
                m_modificationTypesSinceLastUpdate = value;
            }
        }

        private void InitPlatformIds()
        {
            // Each handle gets a fixed numeric id paired with its mesh type; both are used as
            // given.
            m_hStaticControlMesh = new PlatformMeshId(0, MeshTypes.Control);
            m_hDynamicControlMesh = new PlatformMeshId(2, MeshTypes.DynamicControl);
            m_hStaticSubDMesh = new PlatformMeshId(1, MeshTypes.SubD);
            m_hDynamicSubDMesh = new PlatformMeshId(3, MeshTypes.DynamicSubD);
            m_hRestoreControlMesh = new PlatformMeshId(4, MeshTypes.RestoreControl);
            m_hRestoreSubDMesh = new PlatformMeshId(5, MeshTypes.RestoreSubD);
            m_hConstraintMesh = new PlatformMeshId(6, MeshTypes.ConstraintPolys);
            m_triangularMesh = new PlatformMeshId(14, MeshTypes.Triangular);
        }

        #region Update Meshes
        public void InvalidateSubDMeshes()
        {
            m_forceSubdMeshStaticUpdate = true;
        }

        private void ClearMesh(PlatformMeshId meshId)
        {
            // Releasing twice is skipped through the bReleased flag, so ClearMesh can be called on
            // any handle in any state.
            if (meshId != null && !meshId.bReleased)
            {
                ReleaseMesh(meshId);
                meshId.bReleased = true;
            }
        }

        private static PlatformMeshId ActivateMesh(PlatformMeshId meshId)
        {
            // A handle that was never released here still owns a platform mesh, so reusing it
            // would leave that mesh behind; a warning is raised and the handle is marked active
            // anyway.
            if (!meshId.bReleased)
            {
                IwAssert.Warning("Mesh handle leak detected in GeomExecutive");
            }
            meshId.bReleased = false;
            return meshId;
        }

        private static bool AreDoingDynamic()
        {
            return true;
        }

        private bool MustPerformStaticUpdate(MeshUpdateOptions options)
        {
            bool bMustDoStatic = false;
            if (m_forceControlMeshStaticUpdate && options.UpdateControlMeshes)
            {
                bMustDoStatic = true;
            }
            if (m_forceSubdMeshStaticUpdate && options.UpdateSubdivisionMeshes)
            {
                bMustDoStatic = true;
            }
            // A pending fillet preprocess always forces a full rebuild of the subdivision meshes.
            if (SubDObj.SubDExec.FilletPreprocessEnabled && options.UpdateSubdivisionMeshes)
            {
                bMustDoStatic = true;
            }
            return bMustDoStatic;
        }

        private void UpdateDynamicSets(bool suppressDynamicUpdating, out bool needResplitMeshes, out bool needRecalcDynamicMesh)
        {
            IwPolyBrep controlMesh = SubDObj.SubDExec.ControlMesh;
            m_aDeletedFaceIds.Clear();
            needResplitMeshes = needRecalcDynamicMesh = false;
            IwPolyBrepChangeLogger logger = controlMesh.ChangeLogger;
            SortedList<int, int> connectedModifiedFaceIds = new SortedList<int, int>();
            // Ending dynamic mode ?
            if (suppressDynamicUpdating || logger == null || !AreDoingDynamic())
            {
                m_inDynamicMode = false;
                if (logger != null)
                {
                    logger.ReStartLog();
                }
                m_aDynamicFaceIds.Clear();
                m_splitFaceIds.Clear();
                return;
            }
            m_inDynamicMode = true;

            // Filter the changed face ids to not include any already updatable faces
            //           A new updatable dynamic face set list will be generated. 
            //           Also, a list of connected modified faces / supplemental list update set is created which 
            //           includes modified faces and all of the modified faces' immediate neighbors.

            // Get the modified control faces
            int modifiedSize = logger.ModifiedFaces.GetSize();
            for (int i = 0; i < modifiedSize; i++)
            {
                int nModifiedFaceId = logger.ModifiedFaces[i];
                // The running count is used as the key, so the values keep insertion order and the
                // keys stay 0..n-1; a face reported twice is stored twice here and removed again
                // when copied into the dynamic set.
                connectedModifiedFaceIds.Add(connectedModifiedFaceIds.Count, nModifiedFaceId); // The ID to be re-evaluated

                // Check whether it is already in the set of dynamically updatable faces
                if (!needResplitMeshes && !m_aDynamicFaceIds.ContainsValue(nModifiedFaceId))
                {
                    needResplitMeshes = true; // Check whether we are inserting new faces/mesh geometry, or simply updating one that already exists
                }
            }
            int addedSize = logger.AddedFaces.GetSize();

            // Get the new control faces
            for (int i = 0; i < addedSize; i++)
            {
                int nAddedFaceId = logger.AddedFaces[i];
                connectedModifiedFaceIds.Add(connectedModifiedFaceIds.Count, nAddedFaceId); // The ID to be re-evaluated
                if (!needResplitMeshes)
                {
                    needResplitMeshes = true; // Faces have been added to control mesh geometry
                }
            }

            // Update the changed faces' collection of deleted faces 
            int deletedSize = logger.DeletedFaces.GetSize();
            for (int i = 0; i < deletedSize; i++)
            {
                int nDeletedId = logger.DeletedFaces[i];
                if (!m_aDeletedFaceIds.ContainsValue(nDeletedId))
                {
                    m_aDeletedFaceIds.Add(m_aDeletedFaceIds.Count, nDeletedId); // Needed later for updating the meshes
                }

                // While no resplit is pending, a deleted face that was already split off is
                // removed from both face lists in step, keeping the current split usable; a
                // deleted face outside the split forces a resplit.
                if (!needResplitMeshes)
                {
                    if (m_aDynamicFaceIds.ContainsValue(nDeletedId)) // A change has happened and was handled earlier
                    {
                        int nId = m_aDynamicFaceIds.IndexOfValue(nDeletedId);
                        m_aDynamicFaceIds.RemoveAt(nId);
                        // The deleted face is assumed to also be in the split list; IndexOfValue
                        // returns -1 when it is not, and RemoveAt(-1) throws.
                        nId = m_splitFaceIds.IndexOfValue(nDeletedId); // These two lists need to stay in sync
                        m_splitFaceIds.RemoveAt(nId);  // If one has disappeared the other one need to, too
                        // After removal the id must be gone from both lists; finding it again
                        // means a duplicate had been stored.
                        if (m_aDynamicFaceIds.ContainsValue(nDeletedId) || m_splitFaceIds.ContainsValue(nDeletedId))
                        {
                            IwAssert.Fails();
                        }
                    }
                    else
                    {
                        needResplitMeshes = true; // Mesh geometry got deleted
                    }
                }
            }

            // Re-evaluation necessary - create supplemental control face sets
            if (needResplitMeshes)
            {
                // The dynamic set is rebuilt from only this pass's changed faces, so faces edited
                // in earlier passes leave the split when it is regenerated.
                m_aDynamicFaceIds.Clear();
                int connectedSize;
                // if we reach this point, it means that the split meshes need to be regenerated
                // so we create a new, bigger SortedList including all of the needed faces
                for (connectedSize = 0; connectedSize < connectedModifiedFaceIds.Values.Count; connectedSize++)
                {
                    if (!m_aDynamicFaceIds.ContainsValue(connectedModifiedFaceIds[connectedSize]))
                    {
                        m_aDynamicFaceIds.Add(m_aDynamicFaceIds.Count, connectedModifiedFaceIds[connectedSize]);
                    }
                }
                // we then take the list of face ids they correspond to, and ring expand them
                // to get the faces that need to go into the new subd level
                IwTArray<IwPolyFace> aDynamicFaces = new IwTArray<IwPolyFace>();
                aDynamicFaces.SetDataSize(m_aDynamicFaceIds.Count);
                for (int i = 0; i < m_aDynamicFaceIds.Count; i++)
                {
                    IwPolyFace face = controlMesh.FaceIdMapper.ObjectArray[m_aDynamicFaceIds[i]];
                    aDynamicFaces.Add(face);
                }
                // A single ring of neighbours is added around the edited faces for the split,
                // while the dynamic subdivision later expands further for its own computation.
                const int nRingSize = 1;
                // the ring expanded face group
                IwTArray<IwPolyFace> aSplitFaces = IwPolyBrep.RingExpandFaceGroup(controlMesh, aDynamicFaces, nRingSize);

                // we then create the list of face ids that corresponds to the ring expanded face list
                m_splitFaceIds = new SortedList<int, int>(m_aDynamicFaceIds);
                for (int i = 0; i < aSplitFaces.GetSize(); i++)
                {
                    if (!m_splitFaceIds.ContainsValue(aSplitFaces[i].UniqueId))
                    {
                        m_splitFaceIds.Add(m_splitFaceIds.Count, aSplitFaces[i].UniqueId);
                    }
                }
            }
            else 
            {
                // Create or update our new supplemental set    
                for (int i = 0; i < connectedModifiedFaceIds.Values.Count; i++)
                {
                    if (!m_aDynamicFaceIds.ContainsValue(connectedModifiedFaceIds[i]))
                    {
                        m_aDynamicFaceIds.Add(m_aDynamicFaceIds.Count, connectedModifiedFaceIds[i]);
                    }
                }              
            }
            // The dynamic mesh is recalculated whenever the log held any change, even when the
            // existing split can be reused; when the log was empty it is left as it is.
            if (needResplitMeshes || addedSize > 0 || deletedSize > 0 || modifiedSize > 0)
            {
                needRecalcDynamicMesh = true; // Anything changed - we want to let the updater know
            }
            logger.ReStartLog();
        }

        /// <summary>
        /// Performs mesh update with full update options and forcing dynamic subdivision update
        /// </summary>
        public void UpdateMeshes()
        {
            UpdateMeshes(null);
        }
        /// <summary>
        /// General routine that controls updating for Meshes
        /// </summary>
        /// <param name="pUpdateOptions">MeshUpdateOptions</param>
        public override void UpdateMeshes(MeshUpdateOptions pUpdateOptions)
        {
            MeshUpdateOptions options = pUpdateOptions ?? new MeshUpdateOptions();
            bool bPreviouslyInDynamic = m_inDynamicMode;
            bool bNeedResplit, bNeedRecalcDynamicMesh;
            // Reads and restarts the control mesh change log, so it must run before any later step
            // in this method; every branch below depends on the face sets and flags it fills, and
            // the log is consumed only once per update.
            UpdateDynamicSets(options.ForceFullUpdate, out bNeedResplit, out bNeedRecalcDynamicMesh);
            // ** Check to see whether we need to resplit for static->static with faces that 
            //    are no longer adjacent (i.e. a repair lost connections) **
            if (!bPreviouslyInDynamic)
            {
                if (bNeedRecalcDynamicMesh)
                {
                    bNeedResplit = true;
                }
            }
            
            // A pending full rebuild or a cutaway section view overrides dynamic mode for this
            // pass, even when the change log reported only small edits.
            if (MustPerformStaticUpdate(options) || SubDObj.SectionShowCutaway)
            {
                m_inDynamicMode = false;
            }
            // With an empty split set there is nothing to split off, so dynamic mode is dropped;
            // split meshes from the previous pass are rejoined first, so the static update starts
            // from whole meshes.
            if (m_inDynamicMode && m_splitFaceIds.Count == 0)
            {
                if (bPreviouslyInDynamic)
                {
                    JoinMeshes(options);
                }
                m_inDynamicMode = false;
            }
            if (m_inDynamicMode)
            {
                UpdateMeshesDynamic(options, bPreviouslyInDynamic, bNeedResplit);
            }
            else
            {
                UpdateMeshesStatic(options, bPreviouslyInDynamic);
            }
            // Runs after both update paths, so meshes of a kind that was skipped in this pass are
            // released and flagged for a full rebuild the next time that kind is requested.
            ClearOutOfDateMeshes(options);
            // The accumulated change kinds are reset only after every mesh has been processed;
            // UpdateDynamicSubdMesh reads the Topology flag before this point.
            MeshModificationTypesSinceLastUpdate = GeomOperationTypes.None;
        }

        #region Update
        private void ClearOutOfDateMeshes(MeshUpdateOptions pOptions)
        {
            // Only meshes that were last built up to date are released here; this marks them
            // stale, so the next pass that includes them rebuilds them in full instead of updating
            // a released handle.
            if (!pOptions.UpdateControlMeshes && !m_forceControlMeshStaticUpdate)
            {
                m_forceControlMeshStaticUpdate = true;
                ClearMesh(m_hStaticControlMesh);
                ClearMesh(m_hDynamicControlMesh);
            }
            if (!pOptions.UpdateSubdivisionMeshes && !m_forceSubdMeshStaticUpdate)
            {
                m_forceSubdMeshStaticUpdate = true;
                ClearMesh(m_hStaticSubDMesh);
                ClearMesh(m_hDynamicSubDMesh);
            }
        }

        private void JoinMeshes(MeshUpdateOptions pOptions)
        {
            if (pOptions.UpdateControlMeshes)
            {
                // Joins use the id sets recorded at split time, not the current ones, because the
                // current sets may already describe the next split.
                JoinMeshes(m_hStaticControlMesh, m_hDynamicControlMesh, m_aOldDynamicFaceIds);
                ClearMesh(m_hDynamicControlMesh);
                m_forceControlMeshStaticUpdate = false;
            }
            if (pOptions.UpdateSubdivisionMeshes)
            {
                JoinMeshes(m_hStaticSubDMesh, m_hDynamicSubDMesh, m_aOldSplitFaceIds);
                ClearMesh(m_hDynamicSubDMesh);
                m_forceSubdMeshStaticUpdate = false;
            }
        }

        private void UpdateMeshesDynamic(MeshUpdateOptions pOptions, bool bPreviouslyInDynamic, bool bNeedResplit)
        {
            if (bNeedResplit)
            {
                if (bPreviouslyInDynamic)
                {
                    JoinMeshes(pOptions);
                }
                SplitMeshes(pOptions);
            }
            if (pOptions.UpdateControlMeshes)
            {
                UpdateDynamicControlMesh();
            }
            if (pOptions.UpdateSubdivisionMeshes)
            {
                UpdateDynamicSubdMesh(bNeedResplit);
            }
        }

        private void SplitMeshes(MeshUpdateOptions pOptions)
        {
            if (pOptions.UpdateControlMeshes)
            {
                // Deleted ids are added to the split set so the updater also removes their
                // triangles from the static mesh; otherwise geometry of deleted faces would stay
                // visible in the static part.
                var allIds = new SortedList<int, int>(m_aDynamicFaceIds);
                for (int i = 0; i < m_aDeletedFaceIds.Count; i++)
                {
                    if (!allIds.ContainsValue(m_aDeletedFaceIds[i]))
                    {
                        allIds.Add(allIds.Count, m_aDeletedFaceIds[i]);
                    }
                }

                SplitMeshes(m_hStaticControlMesh, allIds, m_hDynamicControlMesh, m_hRestoreControlMesh);
                // The id set recorded here is the one the matching join later uses to know which
                // faces sit in the dynamic control mesh.
                m_aOldDynamicFaceIds = new SortedList<int, int>(m_aDynamicFaceIds);
            }
            if (pOptions.UpdateSubdivisionMeshes)
            {
                var allIds = new SortedList<int, int>(m_splitFaceIds);
                for (int i = 0; i < m_aDeletedFaceIds.Count; i++)
                {
                    if (!allIds.ContainsValue(m_aDeletedFaceIds[i]))
                    {
                        allIds.Add(allIds.Count, m_aDeletedFaceIds[i]);
                    }
                }

                SplitMeshes(m_hStaticSubDMesh, allIds, m_hDynamicSubDMesh, m_hRestoreSubDMesh);
                // Records the ids used for this split, because the next join has to know which
                // faces were placed in the split meshes.
                m_aOldSplitFaceIds = new SortedList<int, int>(m_splitFaceIds);
            }
        }

        private void UpdateDynamicControlMesh()
        {
            ClearMesh(m_hDynamicControlMesh);
            IwPolyBrep controlMesh = SubDObj.SubDExec.ControlMesh;
            IwTArray<IwPolyFace> aDynamicFaces = new IwTArray<IwPolyFace>();
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (int faceId in m_aDynamicFaceIds.Values)
            {
                IwPolyFace face = controlMesh.FaceIdMapper.ObjectArray[faceId];
                if (face != null)
                {
                    aDynamicFaces.Add(face);
                }
                else
                {
                    IwAssert.Fails();
                }
            }

            CreateMesh(ActivateMesh(m_hDynamicControlMesh), controlMesh, aDynamicFaces, false);
            m_forceControlMeshStaticUpdate = false;
        }

        private void UpdateDynamicSubdMesh(bool bNeedResplit)
        {
            
            IwTArray<IwPolyFace> aSplitFaceSeeds = new IwTArray<IwPolyFace>();
            // Wider than the one ring used for splitting: subdividing the split faces correctly
            // needs more surrounding control faces for context. For example, level-3 subdivision
            // of one edited face reads three rings of neighbours.
            int nLevel = 3; // Ring size used to expand the split faces for the dynamic subdivision
            IwSSBrep dynamicSubDResult;                   
            // Holds the lock while reading the control mesh and subdividing, so another thread
            // locking this manager cannot see or change it mid-computation.
            lock (this)
            {
                IwPolyBrep controlMesh = SubDObj.SubDExec.ControlMesh;
                int nSplitFaceCount = m_splitFaceIds.Count;
                aSplitFaceSeeds.SetSize(nSplitFaceCount);
                for (int i = 0; i < nSplitFaceCount; i++)
                {
                    aSplitFaceSeeds[i] = controlMesh.IDMappersGetPolyFace(m_splitFaceIds.Values[i]);
                }
                // Ring expand as required to compute dynamic subd surface
                IwTArray<IwPolyFace> aSplitFaces = IwPolyBrep.RingExpandFaceGroup(controlMesh, aSplitFaceSeeds, nLevel);
                if (HasVertBrepConstraintWithBrepReferenceGeometry(SubDObj.SubDExec))
                {
                    const int nTweakOffset = 1;
                    const int nTweakFalloff = 2;
                    if (SubDObj.SubDExec.BrepConstraintTweaker == null)
                    {
                        SubDObj.SubDExec.BrepConstraintTweaker = new IwSubdivisionTweaker();
                    }
                    SubDObj.SubDExec.PrepareConstraints();
                    IwExtent3d box = SubDObj.LocalBoundingBox;
                    // The tweak distance is 0.1% of the bounding box diagonal; for a box of 200 x
                    // 100 x 0, the diagonal is about 223.6, giving a distance of about 0.224.
                    double tweakDistance = box.GetSize().Length() * 0.001;

                    var convergePoints = IwSSExec.GetPreciseConvergePoints(
                        controlMesh,
                        true);

                    IwSSExec.UpdateTweakTableFromStartLevel(tweakDistance, 0, nTweakFalloff, nTweakFalloff + 1, nTweakOffset,
                        controlMesh, SubDObj.SubDExec.SymmetryPlane, aSplitFaceSeeds, aSplitFaces,
                        SubDObj.SubDExec.BrepConstraintTweaker, convergePoints);
                }

                // dynamic subdivision
                using (IwSubdivisionTweaker subdivisionTweaker = SubDObj.SubDExec.GetCombinedTweakers())
                {
                    dynamicSubDResult = IwSSExec.SubdivideControlMesh(SubdivisionLevel, SubDObj.SubDExec.SubdivisionSurfaceType,
                        controlMesh, SubDObj.SubDExec.SymmetryPlane, false, aSplitFaceSeeds, aSplitFaces,
                        subdivisionTweaker);
                }
            }

            // A new mesh has to be created when the topology changed or the split changed, because
            // the face layout differs; otherwise only vertex positions are pushed to the existing
            // mesh.
            if (MeshModificationTypesSinceLastUpdate.HasFlag(GeomOperationTypes.Topology)
                || bNeedResplit
                || SubDObj.SubDExec.FilletPreprocessEnabled)
            {
                ClearMesh(m_hDynamicSubDMesh);
                CreateMesh(ActivateMesh(m_hDynamicSubDMesh), dynamicSubDResult);
            }
            else
            {
                // Calls the updater directly, without CheckUpdater, so a null updater fails here
                // with a NullReferenceException rather than BadMeshUpdaterException.
                PlatformUpdater.UpdateMeshGeometry(m_hDynamicSubDMesh, dynamicSubDResult);                
            }
            // The result is disposed once the platform mesh has been created or updated from it.
            dynamicSubDResult.Dispose();
            m_forceSubdMeshStaticUpdate = false;
        }

        private void GetSelectedVertices(IwTArray<IwPolyVertex> selectedVerts, HashSet<IwPolyVertex> usedVertHash)
        {
            selectedVerts.ReSet();
            if (SubDObj.SubDExec.CurrentSelection == null)
            {
                return;
            }
            int nSelectionCount = SubDObj.SubDExec.CurrentSelection.GetSelectionCount();
            if (nSelectionCount <= 0) return;
            IwTArray<IIdentifiable> aObjects = SubDObj.SubDExec.CurrentSelection.GetSelectedObjects();
            IwTArray<IwPolyVertex> aPolyVerts = new IwTArray<IwPolyVertex>();
            for (int i = 0; i < nSelectionCount; i++)
            {
                IwPolyVertex pSelectedVert = aObjects[i] as IwPolyVertex;
                // A vertex that is already in the hash falls through to the face check, which does
                // nothing for it because it is not a face.
                if (pSelectedVert != null && !usedVertHash.Contains(pSelectedVert))
                {
                    usedVertHash.Add(pSelectedVert);
                    selectedVerts.Add(pSelectedVert);
                }
                else
                {
                    IwPolyFace pSelectedFace = aObjects[i] as IwPolyFace;
                    if (pSelectedFace != null)
                    {
                        pSelectedFace.GetPolyVertices(aPolyVerts);
                        int nBoundaryCount = aPolyVerts.Size;
                        for (int j = 0; j < nBoundaryCount; j++)
                        {
                            IwPolyVertex pFaceVert = aPolyVerts[j];
                            if (!usedVertHash.Contains(pFaceVert))
                            {
                                usedVertHash.Add(pFaceVert);
                                selectedVerts.Add(pFaceVert);
                            }
                        }
                    }
                }
            }
        }

        private void GetBrepConstraintVertices(IwTArray<IwPolyVertex> constraintVerts, HashSet<IwPolyVertex> usedVertHash)
        {
            constraintVerts.ReSet();
            IwPolyBrep controlMesh = SubDObj.SubDExec.ControlMesh;

            IwTArray<IwPolyVertex> aPolyVerts = new IwTArray<IwPolyVertex>();
            IwTArray<IwAttribute> aAttributes = new IwTArray<IwAttribute>();
            controlMesh.GetPolyVertices(aPolyVerts);
            int nVertexCount = aPolyVerts.Size;
            for (int i = 0; i < nVertexCount; i++)
            {
                IwPolyVertex pCurVert = aPolyVerts[i];
                pCurVert.GetAttributes(aAttributes);
                int nAttributeCount = aAttributes.Size;
                for (int j = 0; j < nAttributeCount; j++)
                {
                    BrepConstraintAttribute pBrepConstraint = aAttributes[j] as BrepConstraintAttribute;
                    // A vertex holding several constraint attributes is added only once, because
                    // of the hash check.
                    if (pBrepConstraint != null && !usedVertHash.Contains(pCurVert))
                    {
                        usedVertHash.Add(pCurVert);
                        constraintVerts.Add(pCurVert);
                    }
                }
            }
        }

        public static bool HasVertexBrepConstraint(IwPolyBrep mesh)
        {
            bool bFoundVerticesWithConstraints = false;
            IwTArray<IwPolyVertex> aControlVertices = new IwTArray<IwPolyVertex>();
            mesh.GetPolyVertices(aControlVertices);
            int nControlVertexCount = aControlVertices.Size;
            for (int i = 0; i < nControlVertexCount; i++)
            {
                IwPolyVertex pControlVert = aControlVertices[i];
                BrepConstraintAttribute pBrepConstraint = IwSSExec.GetBrepConstraintAttributeFromIwObject(pControlVert);
                if (pBrepConstraint != null)
                {
                    bFoundVerticesWithConstraints = true;
                    break;
                }
            }
            return bFoundVerticesWithConstraints;
        }

        public static bool HasVertBrepConstraintWithBrepReferenceGeometry(SubDExecutive subDEXec)
        {
            bool bHasBrepConstraintVertices = false;
            if (subDEXec.ReferenceGeometry != null && 
                subDEXec.ReferenceGeometry is IwSurfaceReferenceGeometryContainer)
            {
                bHasBrepConstraintVertices = HasVertexBrepConstraint(subDEXec.ControlMesh);
            }
            return bHasBrepConstraintVertices;
        }

        public static bool HasVertexPolyConstraint(IwPolyBrep mesh)
        {
            bool bHasConstraint = false;
            IwTArray<IwPolyVertex> aControlVertices = new IwTArray<IwPolyVertex>();
            mesh.GetPolyVertices(aControlVertices);
            int nControlVertexCount = aControlVertices.Size;
            for (int i = 0; i < nControlVertexCount; i++)
            {
                IwPolyVertex pControlVert = aControlVertices[i];
                if (pControlVert.IsConstrainedToReference)
                {
                    bHasConstraint = true;
                    break;
                }
            }
            return bHasConstraint;
        }

        /// <summary>
        /// Method that checks whether a set of faces has a brep constraint on its vertices
        /// </summary>
        /// <param name="faces">Set that should be checked for brep constraints</param>
        /// <returns>True if any of the influencer faces has a brep constraint</returns>
        private static bool HasBrepConstraintInFaces(IwTArray<IwPolyFace> faces)
        {
            bool bHasConstraint = false;
            int nFaceCount = faces.Size;
            // An empty face set returns false.
            if (nFaceCount <= 0)
            {
                return bHasConstraint;
            }
            IwTArray<IwPolyVertex> aFaceVertices = new IwTArray<IwPolyVertex>();
            for (int i = 0; i < nFaceCount; i++)
            {
                IwPolyFace curFace = faces[i];
                curFace.GetPolyVertices(aFaceVertices);
                int nVertexCount = aFaceVertices.Size;
                for (int j = 0; j < nVertexCount; j++)
                {
                    IwPolyVertex pVertex = aFaceVertices[j];
                    BrepConstraintAttribute pBrepConstraint = IwSSExec.GetBrepConstraintAttributeFromIwObject(pVertex);
                    if (pBrepConstraint != null)
                    {
                        bHasConstraint = true;
                        return bHasConstraint;
                    }
                }
            }
            return bHasConstraint;
        }
        /// <summary>
        /// Do a complete mesh update for all meshes in teh ModelViewManager.  Normally
        /// this will get called after the sdk model has been updated but the ModelViewManager
        /// meshes have not.
        /// </summary>
        private void UpdateMeshesStatic(MeshUpdateOptions options, bool previouslyInDynamic)
        {
            IwPolyBrep controlMesh = SubDObj.SubDExec.ControlMesh;
            if (previouslyInDynamic)
            {
                if (options.UpdateControlMeshes)
                {
                    ClearMesh(m_hDynamicControlMesh);
                }
                if (options.UpdateSubdivisionMeshes)
                {
                    ClearMesh(m_hDynamicSubDMesh);
                }
            }
            if (options.UpdateControlMeshes)
            {
                ClearMesh(m_hStaticControlMesh);
                // The control mesh is built only in the two display modes that show the cage; in
                // the ControlMesh mode its faces stay shown while sectioning.
                if (SubDObj.DisplayMode == DisplayMode.ControlMeshAndSubD
                    || SubDObj.DisplayMode == DisplayMode.SubDCage)
                {
                    CreateMesh(ActivateMesh(m_hStaticControlMesh), controlMesh,
                        null, (SubDObj.DisplayMode == DisplayMode.ControlMesh));
                    m_forceControlMeshStaticUpdate = false;
                }
            }

            if (options.UpdateSubdivisionMeshes)
            {
                IwExtent3d box = SubDObj.LocalBoundingBox;
                box.Center();

                if (HasVertexBrepConstraint(controlMesh))
                {
                    // Constraint tweaks go at most five levels deep, however high the subdivision
                    // level is set.
                    const int nMaxVertBrepTweaks = 5;
                    const int nTweakOffset = 2; // Matching up the ring expand value
                    // A full update discards the previous constraint tweaker, so tweaks from
                    // earlier passes do not build up.
                    if (options.ForceFullUpdate && SubDObj.SubDExec.BrepConstraintTweaker != null)
                    {
                        SubDObj.SubDExec.BrepConstraintTweaker.Dispose();
                        SubDObj.SubDExec.BrepConstraintTweaker = null;                        
                    }
                    if (SubDObj.SubDExec.BrepConstraintTweaker == null)
                    {
                        SubDObj.SubDExec.BrepConstraintTweaker = new IwSubdivisionTweaker();
                    }
                    SubDObj.SubDExec.PrepareConstraints();
                    double dTweakDistance = box.GetSize().Length() * 0.001;
                    
                    var dConvergePoints = IwSSExec.GetPreciseConvergePoints(
                        controlMesh,
                        true);

                    var constraintParents = new HashSet<IIdentifiable>();
                    IwSSExec.GetParentsWithConstraintFlags(controlMesh, ref constraintParents);
                    var openEdgeConstraintParents = new HashSet<IIdentifiable>();
                    IwSSExec.GetParentsWithMeshOpenEdgeConstraintFlags(controlMesh, ref openEdgeConstraintParents);

                    IwSSExec.UpdateTweakTableFromStartLevel(dTweakDistance, 0, Math.Min(nMaxVertBrepTweaks, SubdivisionLevel), 
                        Math.Min(nMaxVertBrepTweaks, SubdivisionLevel), nTweakOffset,
                        controlMesh, SubDObj.SubDExec.SymmetryPlane, null, null,
                        SubDObj.SubDExec.BrepConstraintTweaker, dConvergePoints,
                        constraintParents, SubDObj.SubDExec.ReferenceGeometry, openEdgeConstraintParents);
                }
                ClearMesh(m_hStaticSubDMesh);
                if (SubDObj.DisplayMode == DisplayMode.SubDCage || SubDObj.DisplayMode == DisplayMode.SubDMesh)
                {
                    try
                    {
                        // The distance shader needs at least level 3; this raises the model's own
                        // level permanently, not only for this build.
                        if (SubDObj.ShaderDisplayStyle == ShaderDisplayStyle.Distance)
                        {
                            SubDObj.SubdivisionLevel = Math.Max(3, SubDObj.SubdivisionLevel);
                        }
                        // Subdivide the mesh
                        using (IwSubdivisionTweaker subdivisionTweaker = SubDObj.SubDExec.GetCombinedTweakers())
                        {
                            IwSSBrep subdModelMesh = IwSSExec.SubdivideControlMesh(SubDObj.SubdivisionLevel,
                                SubDObj.SubDExec.SubdivisionSurfaceType, controlMesh, SubDObj.SubDExec.SymmetryPlane,
                                false, null, null, subdivisionTweaker);
                            CreateMesh(ActivateMesh(m_hStaticSubDMesh), subdModelMesh);
                            m_forceSubdMeshStaticUpdate = false;
                            subdModelMesh.Dispose();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        } // UpdateMeshesStatic
        #endregion
        #endregion
    }
} // namespace TeltaZo.Platform
