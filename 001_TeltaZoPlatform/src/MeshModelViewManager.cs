/*
 * Keeps the rendering-side state for a mesh object: one platform mesh handle and a bit set of the
 * geometry operation types changed since the last update. The constructor and the deserialization
 * callback both run the same initialization, because neither field is serialized and both would
 * otherwise come back at their defaults. That initialization recreates the handle, marks every
 * operation type as changed and, when the object has an executive, subscribes to its MeshModified
 * event, which ORs each reported type into the set.
 */
using System;

using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    [Serializable]
    public class MeshModelViewManager : AbstractMovelViewManager
    {
        #region properties
        [NonSerialized]
        GeomOperationTypes m_modificationTypesSinceLastUpdate;
        public GeomOperationTypes MeshModificationTypesSinceLastUpdate
        {
            get { return m_modificationTypesSinceLastUpdate; }
            set { m_modificationTypesSinceLastUpdate = value; }
        }
        #endregion

        #region fields
        [NonSerialized]
        public PlatformMeshId m_hTriMesh;
        #endregion

        #region constructor
        public MeshModelViewManager(VPGAMeshObject meshObject)
            : base(meshObject)
        {
            InitializeNonSerializedData();
        }
        #endregion

        #region serialization
        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            InitializeNonSerializedData();
        }
        void InitializeNonSerializedData()
        {
            InitPlatformIds();
            // Starting at All makes the first update treat every part of the mesh as out of date.
            MeshModificationTypesSinceLastUpdate = GeomOperationTypes.All;

            if (GeomObject.AbsExecutive != null)
            {
                // Flags only accumulate through OR here; when the object has no executive the
                // subscription is skipped and the flags stay at All.
                GeomObject.AbsExecutive.MeshModified += opType => { MeshModificationTypesSinceLastUpdate |= opType; };
            }
        }
        #endregion

        #region public IsoView update method
        public override void UpdateMeshes(SubDModelViewManager.MeshUpdateOptions pUpdateOptions)
        {
        }
        #endregion

        #region private methods - mesh actions
        void ClearMesh(PlatformMeshId meshId)
        {
            // A null handle or one already marked released is left alone, so calling this twice
            // deletes the platform mesh only once.
            if (meshId != null && !meshId.bReleased)
            {
                ReleaseMesh(meshId);
                meshId.bReleased = true;
            }
        }

        public void ReleaseMesh(PlatformMeshId meshId)
        {
            PlatformUpdater.DeleteMesh(meshId);
        }
        #endregion

        #region private methods - init
        void InitPlatformIds()
        {
            m_hTriMesh = new PlatformMeshId(14, MeshTypes.TriMesh);
         }
        #endregion
    }
}
