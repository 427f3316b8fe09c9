using System.Collections.Generic;

using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;


namespace TeltaZo.Platform
{
    /// <summary>
    /// Provides the platform mesh updater of a SubD object: shaded, edge and point caches of the
    /// control mesh, and shaded caches of the subdivided mesh. Every cache maps its triangles,
    /// edges and points to the ids of the control mesh faces, edges and vertices they show.
    /// </summary>
    public class VPGASubDMeshUpdater : IUpdatePlatformMeshes
    {
        /// <summary>
        /// Gets or sets the SubD object.
        /// </summary>
        /// <value>The SubD object.</value>
        public VPGASubDObject SubDObject { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VPGASubDMeshUpdater"/> class.
        /// </summary>
        /// <param name="subDObject">The SubD object.</param>
        public VPGASubDMeshUpdater(VPGASubDObject subDObject) { SubDObject = subDObject; }

        #region IUpdatePlatformMeshes Interface
        #region methods

        /// <summary>
        /// Creates the caches of the control mesh, or of the given faces of it.
        /// </summary>
        /// <param name="hMeshToCreate">The h mesh to create.</param>
        /// <param name="pMeshData">The control mesh.</param>
        /// <param name="faceSubset">The faces to show; all faces when null.</param>
        /// <param name="showControlFacesDuringSectioning">if set to <c>true</c> [show control faces during sectioning].</param>
        public void CreateMesh(PlatformMeshId hMeshToCreate, IwPolyBrep pMeshData, IwTArray<IwPolyFace> faceSubset = null,
                               bool showControlFacesDuringSectioning = false)
        {
            // The conversion splits faces of more than four sides in place, so it works on a copy
            // that keeps the ids. Such faces are split here first, to note whose pieces they are.
            IwPolyBrep copy = new IwPolyBrep(pMeshData, true, true);
            IwTArray<IwPolyFace> faces = copy.GetPolyFaces();
            IwTArray<IwPolyEdge> edges = new IwTArray<IwPolyEdge>();
            IwTArray<IwPolyFace> pieces = new IwTArray<IwPolyFace>();
            Dictionary<IwPolyFace, int> pieceFaceIds = new Dictionary<IwPolyFace, int>();
            foreach (IwPolyFace face in faces)
            {
                face.GetPolyEdges(edges);
                if (edges.Size > 4)
                {
                    pieces.ReSet();
                    face.TriangulateNonPlanar(pieces);
                    foreach (IwPolyFace piece in pieces)
                    {
                        pieceFaceIds[piece] = face.UniqueId;
                    }
                }
            }

            IwTArray<IwVector3d> points = new IwTArray<IwVector3d>();
            IwTArray<int> allIndices = new IwTArray<int>();
            PlatformContext.ConvertPolyBrepToPointIndexList(copy, points, allIndices);

            // The conversion gives each three-sided face one triangle and each quad two, in face
            // order; the triangles of faces outside the subset are left out.
            HashSet<int> subsetIds = faceSubset == null ? null : new HashSet<int>(pMeshData.CreateIDArray(faceSubset));
            IwTArray<int> indices = new IwTArray<int>();
            IwTArray<int> faceIds = new IwTArray<int>();
            IwTArray<IwVector3d> faceNormals = new IwTArray<IwVector3d>();
            int index = 0;
            copy.GetPolyFaces(faces);
            foreach (IwPolyFace face in faces)
            {
                face.GetPolyEdges(edges);
                int faceId;
                if (!pieceFaceIds.TryGetValue(face, out faceId))
                {
                    faceId = face.UniqueId;
                }
                for (int triangles = edges.Size == 4 ? 2 : 1; triangles > 0; triangles--, index += 3)
                {
                    if (subsetIds == null || subsetIds.Contains(faceId))
                    {
                        indices.Add(allIndices[index]);
                        indices.Add(allIndices[index + 1]);
                        indices.Add(allIndices[index + 2]);
                        faceIds.Add(faceId);
                        faceNormals.Add(face.GetNormal(true));
                    }
                }
            }
            copy.Dispose();
            AbsShadedGraphicsCacheMesh shadedGCM = CreateShadedMesh(points, indices, faceIds, faceNormals);

            IwTArray<IwPolyEdge> meshEdges = new IwTArray<IwPolyEdge>();
            IwTArray<IwPolyVertex> vertices = new IwTArray<IwPolyVertex>();
            if (faceSubset == null)
            {
                pMeshData.GetPolyEdges(meshEdges);
                pMeshData.GetPolyVertices(vertices);
            }
            else
            {
                IwTArray<IwPolyVertex> faceVertices = new IwTArray<IwPolyVertex>();
                foreach (IwPolyFace face in faceSubset)
                {
                    face.GetPolyEdges(edges);
                    meshEdges.Append(edges);
                    face.GetPolyVertices(faceVertices);
                    foreach (IwPolyVertex vertex in faceVertices)
                    {
                        vertices.AddUnique(vertex);
                    }
                }
            }

            // Edge i is drawn from points 2i and 2i+1; a shared edge is drawn once, for the first
            // of its half-edges.
            AbsScreenSpaceEdgeGCM edgeGCM = AbsScreenSpaceEdgeGCM.CreateInFactory(Global.PlatformSettings.EdgeStandardColor, GraphicsCacheObjType.Edges);
            HashSet<IwPolyEdge> drawnEdges = new HashSet<IwPolyEdge>();
            foreach (IwPolyEdge edge in meshEdges)
            {
                if (edge.Radial == null || !drawnEdges.Contains(edge.Radial))
                {
                    edgeGCM.Mapper.AddMapping(edge.UniqueId, drawnEdges.Count);
                    drawnEdges.Add(edge);
                    edgeGCM.Points.Add(edge.StartPoint);
                    edgeGCM.Points.Add(edge.EndPoint);
                }
            }
            edgeGCM.GenerateMesh();

            AbsScreenSpacePointGCM pointGCM = AbsScreenSpacePointGCM.CreateInFactory(System.Windows.Media.Colors.Black, GraphicsCacheObjType.Points);
            for (int i = 0; i < vertices.Size; i++)
            {
                pointGCM.Points.Add(vertices[i].Point);
                pointGCM.Mapper.AddMapping(vertices[i].UniqueId, i);
            }
            pointGCM.GenerateMesh();

            AbsScreenSpaceEdgeGCM crosshatchGCM = null;
            AbsShadedGraphicsCacheMesh sectionGCM = null;
            if (SubDObject.ShowSections)
            {
                crosshatchGCM = PlatformContext.CreateCrossSectionMesh(shadedGCM, edgeGCM, pointGCM,
                    showControlFacesDuringSectioning, out sectionGCM, SubDObject);
            }

            SubDObject.AssignMeshCollection(hMeshToCreate, shadedGCM, edgeGCM, pointGCM, crosshatchGCM, sectionGCM);
        }

        /// <summary>
        /// Creates the shaded cache of a subdivided mesh.
        /// </summary>
        /// <param name="hMeshToCreate">The h mesh to create.</param>
        /// <param name="pMeshData">The subdivided mesh.</param>
        public void CreateMesh(PlatformMeshId hMeshToCreate, IwSSBrep pMeshData)
        {
            IwTArray<IwVector3d> points = new IwTArray<IwVector3d>();
            IwTArray<int> indices = new IwTArray<int>();
            PlatformContext.ConvertSSBrepToPointIndexList(pMeshData, points, indices);

            // With the ids kept, each face of the poly brep made from the subdivided mesh has the
            // id of the control face it comes from. The conversion fans each face from its first
            // corner, so a face of n sides gives n-2 triangles, in face order.
            IwTArray<int> faceIds = new IwTArray<int>();
            IwTArray<IwVector3d> faceNormals = new IwTArray<IwVector3d>();
            Dictionary<IwSSFace, IwPolyFace> faceMap = new Dictionary<IwSSFace, IwPolyFace>();
            using (IwSSBrep.CreatePolyBrepFrom(pMeshData, SubDObject.SubDExec.SubdivisionSurfaceType,
                SubDObject.SubDExec.ControlMesh.GetTolerance(), true, true, new Dictionary<IwSSVertex, IwPolyVertex>(),
                new Dictionary<IwSSEdge, IwPolyEdge>(), faceMap))
            {
                IwTArray<IwSSFace> faces = new IwTArray<IwSSFace>();
                IwTArray<IwSSEdge> edges = new IwTArray<IwSSEdge>();
                pMeshData.GetSSFaces(faces, false);
                foreach (IwSSFace face in faces)
                {
                    face.GetSSEdges(edges);
                    for (int i = 2; i < edges.Size; i++)
                    {
                        faceIds.Add(faceMap[face].UniqueId);
                        faceNormals.Add(face.CalculateNormal());
                    }
                }
            }

            SubDObject.AssignMeshCollection(hMeshToCreate, CreateShadedMesh(points, indices, faceIds, faceNormals), null, null, null, null);
        }

        /// <summary>
        /// Creates the mesh.
        /// </summary>
        /// <param name="hMeshToCreate">The h mesh to create.</param>
        /// <param name="pBrepData">The p brep data.</param>
        public void CreateMesh(PlatformMeshId hMeshToCreate, IwBrep pBrepData) { }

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
        /// Updates the caches of a subdivided mesh by building them again.
        /// </summary>
        /// <param name="hMeshToUpdate">The h mesh to update.</param>
        /// <param name="pMeshData">The subdivided mesh.</param>
        public void UpdateMeshGeometry(PlatformMeshId hMeshToUpdate, IwSSBrep pMeshData)
        {
            CreateMesh(hMeshToUpdate, pMeshData);
        }

        /// <summary>
        /// Deletes the mesh.
        /// </summary>
        /// <param name="hMeshToDelete">The h mesh to delete.</param>
        public void DeleteMesh(PlatformMeshId hMeshToDelete)
        {
            // Clears out all the meshes associated with this id.
            SubDObject.ClearMeshCollection(hMeshToDelete);
        }

        /// <summary>
        /// Hides the split faces, with their edges and vertices, in the base mesh; the split mesh
        /// is created for them afterwards.
        /// </summary>
        /// <param name="hBaseMesh"></param>
        /// <param name="aSplitFaceIDs">Ids of the control faces to split off.</param>
        /// <param name="hSplitMesh"></param>
        /// <param name="hRestoreData"></param>
        public void SplitMesh(PlatformMeshId hBaseMesh, SortedList<int, int> aSplitFaceIDs, PlatformMeshId hSplitMesh,
                              PlatformMeshId hRestoreData)
        {
            MeshCollection baseCaches = SubDObject.GetMeshCollection(hBaseMesh);
            if (baseCaches == null)
            {
                return;
            }

            IwTArray<int> faceIds = new IwTArray<int>();
            IwTArray<int> edgeIds = new IwTArray<int>();
            IwTArray<int> vertexIds = new IwTArray<int>();
            IwTArray<IwPolyEdge> edges = new IwTArray<IwPolyEdge>();
            IwTArray<IwPolyVertex> vertices = new IwTArray<IwPolyVertex>();
            foreach (int faceId in aSplitFaceIDs.Values)
            {
                faceIds.Add(faceId);
                // A deleted face has no edges or vertices left to hide.
                IwPolyFace face = SubDObject.SubDExec.ControlMesh.IDMappersGetPolyFace(faceId);
                if (face != null)
                {
                    face.GetPolyEdges(edges);
                    foreach (IwPolyEdge edge in edges)
                    {
                        edgeIds.Add(edge.UniqueId);
                        if (edge.Radial != null)
                        {
                            edgeIds.Add(edge.Radial.UniqueId);
                        }
                    }
                    face.GetPolyVertices(vertices);
                    foreach (IwPolyVertex vertex in vertices)
                    {
                        vertexIds.Add(vertex.UniqueId);
                    }
                }
            }

            baseCaches.ShadedMeshGCM.HideFaces(baseCaches.ShadedMeshGCM.Mapper.GetCorrespondingMeshIDs(faceIds));
            if (baseCaches.ScreenMeshEdgeGCM != null)
            {
                baseCaches.ScreenMeshEdgeGCM.HideFaces(baseCaches.ScreenMeshEdgeGCM.Mapper.GetCorrespondingMeshIDs(edgeIds));
            }
            if (baseCaches.ScreenMeshPointGCM != null)
            {
                baseCaches.ScreenMeshPointGCM.HideFaces(baseCaches.ScreenMeshPointGCM.Mapper.GetCorrespondingMeshIDs(vertexIds));
            }
        }

        /// <summary>
        /// Joins the split mesh back into the base mesh, in place of the faces hidden there.
        /// </summary>
        /// <param name="hBaseMesh"></param>
        /// <param name="hSplitMeshOrRestoreData"></param>
        /// <param name="aSplitFaceIDs"></param>
        public void JoinMeshes(PlatformMeshId hBaseMesh, PlatformMeshId hSplitMeshOrRestoreData, SortedList<int, int> aSplitFaceIDs)
        {
            MeshCollection baseCaches = SubDObject.GetMeshCollection(hBaseMesh);
            MeshCollection splitCaches = SubDObject.GetMeshCollection(hSplitMeshOrRestoreData);
            if (baseCaches == null || splitCaches == null)
            {
                return;
            }

            AbsScreenSpaceEdgeGCM edgeGCM = null;
            AbsScreenSpacePointGCM pointGCM = null;
            if (baseCaches.ScreenMeshEdgeGCM != null)
            {
                edgeGCM = baseCaches.ScreenMeshEdgeGCM.JoinWith(splitCaches.ScreenMeshEdgeGCM) as AbsScreenSpaceEdgeGCM;
            }
            if (baseCaches.ScreenMeshPointGCM != null)
            {
                pointGCM = baseCaches.ScreenMeshPointGCM.JoinWith(splitCaches.ScreenMeshPointGCM) as AbsScreenSpacePointGCM;
            }
            SubDObject.AssignMeshCollection(hBaseMesh, baseCaches.ShadedMeshGCM.JoinWith(splitCaches.ShadedMeshGCM),
                edgeGCM, pointGCM, null, null);
        }

        #endregion methods
        #endregion

        /// <summary>
        /// Builds a shaded cache from points and a triangle index list. faceIds and faceNormals
        /// hold each triangle's control face id and normal; a point takes the mean normal of its
        /// triangles.
        /// </summary>
        private AbsShadedGraphicsCacheMesh CreateShadedMesh(IwTArray<IwVector3d> points, IwTArray<int> indices,
                                                            IwTArray<int> faceIds, IwTArray<IwVector3d> faceNormals)
        {
            IwTArray<IwVector3d> pointNormals = new IwTArray<IwVector3d>();
            pointNormals.SetSize(points.Size);
            for (int i = 0; i < indices.Size; i++)
            {
                pointNormals[indices[i]] = pointNormals[indices[i]] + faceNormals[i / 3];
            }

            IwTArray<IwVector3f> allPoints = new IwTArray<IwVector3f>();
            IwTArray<IwVector3f> allNormals = new IwTArray<IwVector3f>();
            for (int i = 0; i < points.Size; i++)
            {
                IwVector3d normal = pointNormals[i];
                normal.UnitizeIfNonZero();
                allPoints.Add(points[i]);
                allNormals.Add(normal);
            }

            OglShadedGraphicsCacheMesh newShMG = new OglShadedGraphicsCacheMesh(null, SubDObject.ObjectColor, GraphicsCacheObjType.Faces);
            newShMG.Materials = SubDObject.Materials;
            // SetAttributes reads one mapping per triangle.
            newShMG.Mapper.SetMaxMeshId(faceIds.Size - 1);
            for (int i = 0; i < faceIds.Size; i++)
            {
                newShMG.Mapper.SetMapping(faceIds[i], i);
            }
            newShMG.GenerateMesh(allPoints, allNormals, indices);
            return newShMG;
        }
    }
}
