using System.Collections.Generic;

using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;


namespace TeltaZo.Platform
{
    /// <summary>
    /// Provides a platform mesh updater for the VPGA.
    /// </summary>
    public class VPGABrepMeshUpdater : IUpdatePlatformMeshes
    {
        /// <summary>
        /// Gets or sets the brep object.
        /// </summary>
        /// <value>The brep object.</value>
        public VPGABrepObject BrepObject { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VPGABrepMeshUpdater"/> class.
        /// </summary>
        /// <param name="brepObject">The brep object.</param>
        public VPGABrepMeshUpdater(VPGABrepObject brepObject) { BrepObject = brepObject; }
        
        #region IUpdatePlatformMeshes Interface
        #region methods

        /// <summary>
        /// Creates the mesh.
        /// </summary>
        /// <param name="hMeshToCreate">The h mesh to create.</param>
        /// <param name="sketch">The sketch.</param>
        public void CreateMesh(PlatformMeshId hMeshToCreate, IwSketch sketch) { }

        /// <summary>
        /// Creates the mesh.
        /// </summary>
        /// <param name="hMeshToCreate">The h mesh to create.</param>
        /// <param name="mesh">The mesh.</param>
        public void CreateMesh(PlatformMeshId hMeshToCreate, IwMesh mesh) { }

        /// <summary>
        /// Creates the mesh.
        /// </summary>
        /// <param name="hMeshToCreate">The h mesh to create.</param>
        /// <param name="pBrepData">The p brep data.</param>
        public void CreateMesh(PlatformMeshId hMeshToCreate, IwBrep pBrepData)
        {
            bool hideEdges = BrepObject.HideEdges;

            AbsShadedGraphicsCacheMesh shadedGCM = null;
            AbsScreenSpaceEdgeGCM wireframeGCM = null;
            AbsScreenSpacePointGCM pointsGCM = null;

            IwExtent3d bbox = new IwExtent3d();
            // Tolerances below are percentages of the diagonal of this box, so a zero-size model
            // would make every tolerance zero.
            double modelSize = 0d;
            if (BrepObject.Brep != null)
            {
                BrepObject.Brep.CalculateBoundingBox(ref bbox, true);
                modelSize = bbox.GetSize().Length();
            }

            //if the model was orignially null, as sometimes can happen, then
            //we want to also perform the bounding box calitcation 
            if (modelSize <= IwMath.EffectiveZero)
            {
                // Fallback when the object's own brep yields a size at or below effective zero:
                // the passed brep data is measured instead.
                IwExtent3d cpBbox = new IwExtent3d();
                pBrepData.CalculateBoundingBox(ref cpBbox);
                modelSize = cpBbox.GetSize().Length();
            }

            // Shaded meshing needs the object's brep; with no brep, shadedGCM stays null and later
            // shaded steps are skipped.
            if (hMeshToCreate.eMeshType == MeshTypes.eShadedMesh && BrepObject.Brep != null)
            {
                //we may have more than one mesh even though we only gave it one brep
                IwTArray<AbsShadedGraphicsCacheMesh> shadedGCMs = new IwTArray<AbsShadedGraphicsCacheMesh>();
                IwTArray<AbsScreenSpaceEdgeGCM> edgeGCMs = new IwTArray<AbsScreenSpaceEdgeGCM>();
                IwTArray<AbsWireframeGraphicsCacheMesh> topologyMeshes = new IwTArray<AbsWireframeGraphicsCacheMesh>();
                IwTArray<AbsScreenSpacePointGCM> vertexPointGCMs = new IwTArray<AbsScreenSpacePointGCM>();

                bool generateWireframeGCM = false;
                // Edges are generated with the shaded mesh only for display modes that show edges,
                // hatches or knots.
                if (BrepObject.SurfaceInfoDisplay == SurfaceInfoDisplayType.EdgesOnly ||
                    BrepObject.SurfaceInfoDisplay == SurfaceInfoDisplayType.SurfaceCrossHatch ||
                    BrepObject.SurfaceInfoDisplay == SurfaceInfoDisplayType.SurfaceDistanceHatch ||
                    BrepObject.SurfaceInfoDisplay == SurfaceInfoDisplayType.SurfaceKnots)
                {
                    generateWireframeGCM = true;
                }

                // Chord height and maximum edge length scale with model size, e.g. size 200 with
                // ChordHeightPercent 0.5 gives a chord height of 1.
                PlatformContext.CreateMeshesOfBrep(BrepObject, BrepObject.Brep, modelSize * BrepObject.ChordHeightPercent / 100d, BrepObject.AngleToleranceDeg, BrepObject.MaxEdgeLengthPercent * modelSize / 100d, generateWireframeGCM, false, true, shadedGCMs, edgeGCMs, vertexPointGCMs, topologyMeshes);
                // 1 gcm for each brep, for now
                if (shadedGCMs.Size == 1) { shadedGCM = shadedGCMs[0]; } else { IwAssert.Message("CreateMesh failed"); }
                // An edge mesh is taken only when exactly one came back and edges were asked for;
                // otherwise wireframeGCM stays null.
                if (edgeGCMs.Size == 1) { if (generateWireframeGCM) { wireframeGCM = edgeGCMs[0]; } }
                // Only the first vertex point mesh is kept even if more are returned.
                if (vertexPointGCMs.Size > 0) { pointsGCM = vertexPointGCMs[0]; }
            }
            
            // The control polygon preview replaces all primitives in the graphic cache instead of
            // adding to them.
            if (hMeshToCreate.eMeshType == MeshTypes.ePolyMesh && BrepObject.PolygonPreviewOn)
            {
                AbsGraphicsCachePrimitiveList polygonEdgeList;
                PlatformContext.CreatePolygonEdgeMeshOfBrep(BrepObject, BrepObject.Brep, out polygonEdgeList);
                BrepObject.GraphicCache.ClearPrimitives(true);
                BrepObject.GraphicCache.AddPrimitiveList(polygonEdgeList);
            }
            
            if (hMeshToCreate.eMeshType == MeshTypes.eCrossHatchMesh)
            {
                // Cross-hatch meshes exist only for the hatch and knot modes; for any other mode
                // this mesh type assigns nothing.
                if (BrepObject.SurfaceInfoDisplay == SurfaceInfoDisplayType.SurfaceCrossHatch ||
                         BrepObject.SurfaceInfoDisplay == SurfaceInfoDisplayType.SurfaceDistanceHatch ||
                         BrepObject.SurfaceInfoDisplay == SurfaceInfoDisplayType.SurfaceKnots)
                {
                    // Hatch spacing is also a percentage of model size, e.g. HatchDistance 5 on
                    // size 200 gives spacing 10.
                    PlatformContext.CreateCrossHatchMeshOfBrep(BrepObject, BrepObject.Brep, BrepObject.SurfaceInfoDisplay, modelSize * BrepObject.CurveChordHeightPercent / 100d, BrepObject.CurveAngleToleranceDeg, modelSize * BrepObject.HatchDistance / 100d, out wireframeGCM);
                }
            }
            
            if (hMeshToCreate.eMeshType == MeshTypes.eControlPolygonMesh)
            {
                PlatformContext.CreateControlPolygonMeshOfBrep(BrepObject, BrepObject.Brep, out wireframeGCM, out pointsGCM);
            }
            
            if (hMeshToCreate.eMeshType == MeshTypes.eNormalsMesh)
            {
                PlatformContext.CreateNormalsOfBrepMesh(BrepObject, BrepObject.Brep, out wireframeGCM);
            }
            
            // Generates the shaded geometry; the arrays passed in are local and dropped
            // afterwards, so only the call's effect on the mesh matters.
            if (shadedGCM != null)
            {
                IwTArray<IwVector3f> pts = new IwTArray<IwVector3f>();
                IwTArray<IwVector3f> normals = new IwTArray<IwVector3f>();
                IwTArray<int> idxs = new IwTArray<int>();
                shadedGCM.GenerateMesh(pts, normals, idxs, null);
            }

            AbsScreenSpaceEdgeGCM crosshatchGCM = null;
            AbsShadedGraphicsCacheMesh sectionGCM = null;
            // Sections are built from whatever meshes this mesh type produced, so some inputs may
            // be null here.
            if (BrepObject.ShowSections)
            {
                crosshatchGCM = PlatformContext.CreateCrossSectionMesh(shadedGCM, wireframeGCM, pointsGCM,
                    true, out sectionGCM, BrepObject);
            }

            // All results are assigned together under this id, including nulls for meshes not
            // built by this type.
            BrepObject.AssignMeshCollection(hMeshToCreate, shadedGCM, wireframeGCM, pointsGCM, crosshatchGCM, sectionGCM);
        }

        /// <summary>
        /// Creates the mesh.
        /// </summary>
        /// <param name="hMeshToCreate">The h mesh to create.</param>
        /// <param name="pMeshData">The p mesh data.</param>
        /// <param name="faceSubset">The face subset.</param>
        /// <param name="showControlFacesDuringSectioning">if set to <c>true</c> [show control faces during sectioning].</param>
        public void CreateMesh(PlatformMeshId hMeshToCreate, IwPolyBrep pMeshData, IwTArray<IwPolyFace> faceSubset = null, 
                               bool showControlFacesDuringSectioning = false) { }

        /// <summary>
        /// Deletes the mesh.
        /// </summary>
        /// <param name="hMeshToDelete">The h mesh to delete.</param>
        public void DeleteMesh(PlatformMeshId hMeshToDelete)
        {
            // Clears out all the meshes associated with this id.
            BrepObject.ClearMeshCollection(hMeshToDelete);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="hBaseMesh"></param>
        /// <param name="aSplitFaceIDs"></param>
        /// <param name="hSplitMesh"></param>
        /// <param name="hRestoreData"></param>
        public void SplitMesh(PlatformMeshId hBaseMesh, SortedList<int, int> aSplitFaceIDs, PlatformMeshId hSplitMesh,
                              PlatformMeshId hRestoreData)
        {
            // This would just not be implemented because this updater would never be used in splitting/joining.
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="hBaseMesh"></param>
        /// <param name="baseShadedGCM"></param>
        /// <param name="splitShadedGCM"></param>
        /// <returns></returns>
        public DxShadedGraphicsCacheMesh JoinShadedMeshes(PlatformMeshId hBaseMesh, DxShadedGraphicsCacheMesh baseShadedGCM, DxShadedGraphicsCacheMesh splitShadedGCM)
        {
            // This would just not be implemented because this updater would never be used in splitting/joining.
            throw new MeshUpdateError();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="hBaseMesh"></param>
        /// <param name="hSplitMeshOrRestoreData"></param>
        /// <param name="aSplitFaceIDs"></param>
        public void JoinMeshes(PlatformMeshId hBaseMesh, PlatformMeshId hSplitMeshOrRestoreData, SortedList<int, int> aSplitFaceIDs)
        {
            // This would just not be implemented because this updater would never be used in splitting/joining.
            throw new MeshUpdateError();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="hMeshToUpdate"></param>
        /// <param name="pMeshData"></param>
        public void UpdateMeshGeometry(PlatformMeshId hMeshToUpdate, IwSSBrep pMeshData)
        {
            // This updater handles only IwBrep data; solid-subdivision and poly-brep updates
            // throw.
            throw new MeshUpdateError();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="hMeshToUpdate"></param>
        /// <param name="pMeshData"></param>
        public void UpdateMeshGeometry(PlatformMeshId hMeshToUpdate, IwPolyBrep pMeshData)
        {
            throw new MeshUpdateError();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="hMeshToUpdate"></param>
        /// <param name="pBrepData"></param>
        public void UpdateMeshGeometry(PlatformMeshId hMeshToUpdate, IwBrep pBrepData)
        {
            throw new MeshUpdateError();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="hMeshToCreate"></param>
        /// <param name="pMeshData"></param>
        public void CreateMesh(PlatformMeshId hMeshToCreate, IwSSBrep pMeshData)
        {
            throw new MeshUpdateError();
        }

        #endregion methods
        #endregion
    }
}
