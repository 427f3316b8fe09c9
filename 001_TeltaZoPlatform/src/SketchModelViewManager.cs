/*
 * Keeps the rendering-side state for a sketch object: six platform mesh handles for curves and
 * points, crosshatching, the polygon control mesh, curvature, brep polygons and knots, plus a bit
 * set of the geometry operation types changed since the last update. None of these fields is
 * serialized, so the constructor and the deserialization callback run the same initialization. It
 * recreates the handles, marks everything as changed and subscribes to the executive's
 * MeshModified event, which ORs each further change into the set.
 */
using System;

using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    [Serializable]
    public class SketchModelViewManager : AbstractMovelViewManager
    {
        #region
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
        public PlatformMeshId m_hSketchCurvesAndPointsMesh;

        [NonSerialized]
        public PlatformMeshId m_hCrosshatchMesh;
        [NonSerialized]
        public PlatformMeshId m_hPolygonControlMesh;
        [NonSerialized]
        public PlatformMeshId m_hCurvatureMesh;
        [NonSerialized]
        public PlatformMeshId m_hBrepPolygonMesh;
        [NonSerialized]
        public PlatformMeshId m_hKnotMesh;
        #endregion

        #region constructor
        public SketchModelViewManager(VPGASketchObject sktechObject)
            : base(sktechObject)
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
            // Starting at All makes the first update treat every sketch mesh as out of date.
            MeshModificationTypesSinceLastUpdate = GeomOperationTypes.All;

            // There is no null check here, unlike the mesh manager, so GeomObject.AbsExecutive
            // must already be set whenever this runs, including after deserialization.
            GeomObject.AbsExecutive.MeshModified += opType => { MeshModificationTypesSinceLastUpdate |= opType; };
        }
        #endregion

        #region public
        public void CreateMesh(PlatformMeshId hMeshToCreate, IwMesh mesh)
        {
        }
        #endregion

        #region private methods
        void ClearOutOfDateMeshes(SubDModelViewManager.MeshUpdateOptions pOptions)
        {
        }
        #endregion

        #region protected
        public override void UpdateMeshes(SubDModelViewManager.MeshUpdateOptions pUpdateOptions)
        {
        }
        #endregion

        #region private methods - init
        void InitPlatformIds()
        {
            // Two pairs of handles share a first argument, curves-and-points with crosshatch at 1
            // and brep polygons with knots at 5, and are told apart only by their MeshTypes value.
            m_hSketchCurvesAndPointsMesh = new PlatformMeshId(1, MeshTypes.RawGeometry);
            m_hCrosshatchMesh = new PlatformMeshId(1, MeshTypes.CrossHatch);
            m_hPolygonControlMesh = new PlatformMeshId(3, MeshTypes.PolyControl);
            m_hCurvatureMesh = new PlatformMeshId(4, MeshTypes.CurveCurvature);
            m_hBrepPolygonMesh = new PlatformMeshId(5, MeshTypes.BrepPolyMesh);
            m_hKnotMesh = new PlatformMeshId(5, MeshTypes.CurveKnots);
        }
        #endregion
    }
}
