using System.Collections.Generic;
using SlimDX.Direct3D9;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.Poly;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Implements the IUpdatePlatformMeshes interface for the platform used in the Overlay Demo application.
    /// </summary>
    public class VPGAMeshUpdater : IUpdatePlatformMeshes
    {
        /// <summary>
        /// Face flag value that marks a face as hidden. The face loops compare the whole flag word
        /// to it for equality, so a face with this flag plus any other bit set is still drawn.
        /// </summary>
        private const int FaceExcludeFromEvaluationFlag = 16384;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="VPGAMeshUpdater"/> class.
        /// </summary>
        /// <param name="meshObject">The mesh object.</param>
        public VPGAMeshUpdater(VPGAMeshObject meshObject)
        {
            // The mesh object receives every graphics cache built here, along with the bounding
            // box.
            MeshObject = meshObject;
        }

        #endregion

        public VPGAMeshObject MeshObject { get; set; }



        /// <summary>
        /// Split a given mesh into two given the input information.
        /// </summary>
        /// <param name="hBaseMesh">The mesh to split.</param>
        /// <param name="aSplitFaceIDs">The split face i ds.</param>
        /// <param name="hSplitMesh">The split mesh.</param>
        /// <param name="hRestoreData">The restore data.</param>
        public void SplitMesh(PlatformMeshId hBaseMesh, SortedList<int, int> aSplitFaceIDs, PlatformMeshId hSplitMesh, PlatformMeshId hRestoreData)
        {
        }

        /// <summary>
        /// Creates a mesh given the specified input information.
        /// </summary>
        /// <param name="hMeshToCreate">The ID of the mesh to create</param>
        /// <param name="mesh">The mesh object containing all data.</param>
        public void CreateMesh(PlatformMeshId hMeshToCreate, IwMesh mesh)
        {
            // Generate shaded mesh; easiest.
            if (mesh.OneToOneNormals)
            {
                // With one normal per vertex the shared vertex array can be indexed directly, so
                // that path skips the per-corner copies made below.
                CreateMeshWithOneToOneNormals(hMeshToCreate, mesh);
                return;
            }
            // This builds the edge-vertex arrays that the open-edge loop below reads. It must run
            // before EdgeVertexCounts, EdgeVertexStarts and EdgeVertexIndices are used.
            mesh.SetupLaminaMeshEdgeVertexArray();

            IwExtent3d bbox = new IwExtent3d();
            // The box starts empty, so the first AddPoint3d sets its extent.
            bbox.Init();

            // This counts the corners written to trisT. It is used to build the sequential indices
            // into trisT and allPointT.
            int tris = 0;
            IwTArray<IwVector3f> trisT = new IwTArray<IwVector3f>();

            AbsScreenSpacePointGCM pointGCM = AbsScreenSpacePointGCM.CreateInFactory(System.Windows.Media.Colors.Orange, GraphicsCacheObjType.Points);
            AbsScreenSpaceEdgeGCM edgeGCM = AbsScreenSpaceEdgeGCM.CreateInFactory(System.Windows.Media.Colors.Blue, GraphicsCacheObjType.OpenMeshEdges);
            edgeGCM.BaseColor = System.Windows.Media.Colors.Blue;

            // Edges are emitted only when the mesh has edge data. UpdateClusterBoundaryEdges may
            // add more points to the same cache and regenerate it later.
            if (mesh.EdgeVertexCounts != null && mesh.EdgeVertexCounts.Size > 0)
            {
                int numEdges = mesh.EdgeVertexCounts.Size;
                for (int i = 0; i < numEdges; i++)
                {
                    // Not a lamina edge.
                    if (mesh.EdgeBitFlags[i] != ListNodeBitFlags.StateFlag1)
                    {
                        // Each edge is a run of count entries in EdgeVertexIndices starting at
                        // start. Each entry names a vertex in VertexPoints.
                        int start = mesh.EdgeVertexStarts[i];
                        int count = mesh.EdgeVertexCounts[i];
                        for (int j = 0; j < count; j++)
                        {
                            int index0 = mesh.EdgeVertexIndices[start + j];
                            IwVector3d point0 = mesh.VertexPoints[index0];
                            edgeGCM.Points.Add(point0);
                        }
                    }
                }
                edgeGCM.GenerateMesh();
            }

            if (mesh.VertexIndices != null && mesh.VertexIndices.Size > 0)
            {
                int numPoints = mesh.VertexIndices.Size;
                for (int k = 0; k < numPoints; k++)
                {
                    // Not a sink point.
                    if (mesh.VertexBitFlags[k] != ListNodeBitFlags.StateFlag1)
                    {
                        int index = mesh.VertexIndices[k];
                        IwVector3d point = mesh.VertexPoints[index];
                        pointGCM.Points.Add(point);
                    }
                }
            }

            IwTArray<IwVector3f> allPoints = new IwTArray<IwVector3f>();
            IwTArray<IwVector3f> allPointT = new IwTArray<IwVector3f>();
            IwTArray<int> normInts = new IwTArray<int>();

            // The shaded cache maps each drawn triangle back to its source face through Mapper.
            OglShadedGraphicsCacheMesh newShMG = new OglShadedGraphicsCacheMesh(null, MeshObject.ObjectColor, GraphicsCacheObjType.ReferenceFaces);
            newShMG.Materials = MeshObject.Materials;

            // pn is the running offset into the flattened face-vertex arrays. Face i's corners are
            // at pn to pn+fvcData[i]-1. For example, with counts 3, 4, 5 the faces start at 0, 3
            // and 7.
            int pn = 0;
            // This counts every face-vertex slot passed, hidden faces included. trisT and
            // allPointT are sized to it before GenerateMesh.
            int color_count = 0;
            // This is the index of the next shaded triangle, used as the Mapper target.
            int triangleCount = 0;

            IwTArray<IwVector3d> vertexPoints = mesh.VertexPoints;
            foreach (var p in vertexPoints)
            {
                bbox.AddPoint3d(p);
                allPoints.Add(p);
            }

            var faceVertexIndicies = mesh.FaceVertexIndicies;
            var fviData = faceVertexIndicies.GetDataArray();

            var faceVertexCounts = mesh.FaceVertexCounts;
            var fvcData = faceVertexCounts.GetDataArray();

            int numFaces = faceVertexCounts.Size;

            // Normal indices run parallel to the face-vertex indices. fnData[pn] gives the normal
            // for the corner at fviData[pn].
            var fnData = mesh.FaceNormalIndicies.GetDataArray();

            IwPolyFace ngon = null;

            var normalVectors = mesh.NormalVectors;
            var faceBitFlags = mesh.FaceBitFlags;
            // Zero means the mesh has no normals. The face normal is then computed from the corner
            // positions instead.
            int normalSize = normalVectors.Size;

            // Try triangulation outside of main loop.
            IwPolyBrep srf = null;
            Dictionary<IwPolyVertex, int> allPolyVertDict = null;
            IwTArray<IwPolyVertex> verts = null;

            for (int i = 0; i < numFaces; i++)
            {
                // This face is currently hidden, ignore it.
                if ((int)faceBitFlags[i] == FaceExcludeFromEvaluationFlag)
                {
                    // Hidden faces still advance pn and color_count by their corner count, so
                    // later faces read their own indices.
                    if (fvcData[i] == 3)
                    {
                        pn += 3;
                        color_count += 3;
                    }
                    else if (fvcData[i] == 4)
                    {
                        pn += 4;
                        color_count += 4;
                    }
                    else
                    {
                        pn += fvcData[i];
                        color_count += fvcData[i];
                    }
                    continue;
                }

                int numFaceVertices = fvcData[i];
                // A face with no corners consumes nothing from the index arrays and produces no
                // triangles.
                if (numFaceVertices == 0)
                {
                    continue;
                }
                if (numFaceVertices == 3)
                {
                    IwVector3d faceNormal = new IwVector3d(0.0);

                    bool found = true;
                    if (normalSize == 0)
                    {
                        found = false;
                        IwVector3f p00 = allPoints[fviData[pn + 0]];
                        IwVector3f p01 = allPoints[fviData[pn + 1]];
                        IwVector3f p02 = allPoints[fviData[pn + 2]];

                        IwVector3f v01 = p00 - p01;
                        IwVector3f v02 = p02 - p01;

                        IwVector3d vertVec0 = new IwVector3d(v01.x, v01.y, v01.z);
                        IwVector3d vertVec1 = new IwVector3d(v02.x, v02.y, v02.z);
                        // This is the cross product of (p0 - p1) and (p2 - p1). The same
                        // unnormalised face normal is given to all three corners.
                        faceNormal = vertVec0 * vertVec1;
                    }
                    // Context-specific hack to make the "lit" triangle meshes pass.
                    for (int j = 0; j < 3; j++)
                    {
                        if (found)
                        {
                            // Per-corner normal taken from the normal index at the same slot as
                            // the vertex index.
                            allPointT.Add(normalVectors[fnData[pn]]);
                        }
                        else
                        {
                            allPointT.Add(new IwVector3f(faceNormal));
                        }
                        trisT.Add(allPoints[fviData[pn]]);
                        pn++;
                        color_count++;
                        tris++;
                    }

                    // These three indices point at the corners just appended to trisT. For
                    // example, after the first triangle, tris is 3 and the indices are 0, 1, 2.
                    normInts.Add(tris - 3);
                    normInts.Add(tris - 2);
                    normInts.Add(tris - 1);
                    // Face IDs given to the Mapper are one-based: face i is registered as i + 1.
                    newShMG.Mapper.AddMapping(i + 1, triangleCount);
                    triangleCount++;
                }
                else if (numFaceVertices == 4)
                {
                    IwVector3d faceNormal = new IwVector3d(0.0);

                    bool found = true;
                    if (normalSize == 0)
                    {
                        found = false;
                        IwVector3f p00 = allPoints[fviData[pn + 0]];
                        {
                            IwVector3f p01 = allPoints[fviData[pn + 1]];
                            IwVector3f p02 = allPoints[fviData[pn + 2]];

                            IwVector3f v01 = p00 - p01;
                            IwVector3f v02 = p02 - p01;

                            IwVector3d vertVec0 = new IwVector3d(v01.x, v01.y, v01.z);
                            IwVector3d vertVec1 = new IwVector3d(v02.x, v02.y, v02.z);
                            // The quad normal is the negated cross product of the same two vectors
                            // used for triangles.
                            faceNormal = -(vertVec0 * vertVec1);
                        }
                    }

                    for (int j = 0; j < 4; j++)
                    {
                        if (found)
                        {
                            allPointT.Add(normalVectors[fnData[pn]]);
                        }
                        else
                        {
                            allPointT.Add(new IwVector3f(faceNormal));
                        }
                        trisT.Add(allPoints[fviData[pn]]);

                        pn++;
                        color_count++;
                        tris++;
                    }

                    // The quad is split into two triangles (0,1,2) and (2,3,0) over the four
                    // corners just appended. For example, with tris at 4 this gives 0,1,2 and
                    // 2,3,0.
                    normInts.Add(tris - 4);
                    normInts.Add(tris - 3);
                    normInts.Add(tris - 2);
                    normInts.Add(tris - 2);
                    normInts.Add(tris - 1);
                    normInts.Add(tris - 4);
                    // A quad yields two triangles, so its face ID is mapped twice, to consecutive
                    // triangle indices.
                    newShMG.Mapper.AddMapping(i + 1, triangleCount);
                    triangleCount++;
                    newShMG.Mapper.AddMapping(i + 1, triangleCount);
                    triangleCount++;
                }
                else
                {
                    // Each polygon with five or more sides gets its own temporary poly brep. It is
                    // disposed after its triangles are read.
                    srf = new IwPolyBrep(IwMath.EffectiveZeroSquareRoot);
                    allPolyVertDict = new Dictionary<IwPolyVertex, int>();
                    verts = new IwTArray<IwPolyVertex>();
                    int t = pn;
                    for (int j = 0; j < numFaceVertices; j++)
                    {
                        // Positions are taken in double precision from VertexPoints, not from the
                        // float copy in allPoints.
                        IwVector3d vert0 = vertexPoints[faceVertexIndicies[t]];

                        IwPolyVertex srfVertex;
                        srf.MakeStandalonePolyVertex(vert0, srf.GetTolerance(), out srfVertex);

                        // Keep track of where they are in the vertices for topology in the next loop
                        allPolyVertDict.Add(srfVertex, t);
                        verts.Add(srfVertex);
                        t++;
                        // pn is advanced here for every corner, so it stays aligned even if
                        // triangulation later fails and the face is skipped.
                        pn++;
                    }
                    IwPolyShell shell = srf.CreateEmptyShell();
                    srf.CreateNGonFromVertices(shell, verts, ref ngon);
                    // This normal is used for every triangle of the polygon when the mesh has no
                    // normals.
                    IwVector3d faceNormal = ngon.GetNormal(true);

                    //Do topology
                    Dictionary<IwPolyEdge, IwPolyEdge> dictPolyEdgesSurfaces2 = new Dictionary<IwPolyEdge, IwPolyEdge>();
                    IwTArray<IwPolyFace> triangles = new IwTArray<IwPolyFace>();

                    bool found = false;
                    // try planar
                    if (!found)
                    {
                        found = true;
                        try
                        {
                            // Planar triangulation is tried first. The polygon left after
                            // splitting is appended too, and the triangle loop keeps only faces
                            // that end with exactly three vertices.
                            ngon.TriangulatePlanar(triangles, dictPolyEdgesSurfaces2);
                            triangles.Add(ngon);
                        }
                        catch
                        {
                            found = false;
                        }
                    }
                    // try non-planar
                    if (!found)
                    {
                        found = true;
                        try
                        {

                            // Non-planar triangulation is the fallback when the planar split
                            // throws.
                            ngon.TriangulateNonPlanar(triangles);
                            triangles.Add(ngon);
                        }
                        catch
                        {
                            found = false;
                        }
                    }
                    // no luck!
                    if (!found)
                    {
                        IwAssert.Warning("Failed to triangulate n-gon; skiping");
                        // A polygon that neither method can split is dropped. Its corners were
                        // already consumed from pn.
                        continue;
                    }

                    bool hasNormals = true;
                    if (normalSize == 0)
                    {
                        hasNormals = false;
                    }

                    for (int k = 0; k < triangles.GetSize(); k++)
                    {
                        IwPolyFace aTriangle = triangles[k];
                        IwTArray<IwPolyVertex> triVertices2 = new IwTArray<IwPolyVertex>();
                        aTriangle.GetPolyVertices(triVertices2);
                        if (triVertices2.Size == 3)
                        {
                            //Have a triangle; need the color and normals.
                            for (int j = 0; j < 3; j++)
                            {
                                // The poly vertex is mapped back to its slot in the flattened
                                // arrays. That slot gives both the vertex index (fviData) and the
                                // normal index (fnData) for this corner.
                                int t0 = allPolyVertDict[triVertices2[j]];
                                if (!hasNormals)
                                {
                                    allPointT.Add(faceNormal);
                                }
                                else
                                {
                                    allPointT.Add(normalVectors[fnData[t0]]);
                                }
                                trisT.Add(allPoints[fviData[t0]]);
                                // Indices here are the positions of the corners just appended to
                                // trisT, so they stay sequential with them.
                                if (normInts.GetSize() == 0)
                                {
                                    normInts.Add(0);
                                }
                                else
                                {
                                    normInts.Add(tris);
                                }
                                color_count++;
                                tris++;
                            }
                            newShMG.Mapper.AddMapping(i + 1, triangleCount);
                            triangleCount++;
                        }
                    }
                    ((IwAObject)srf).Dispose();
                }
            }
            // Both arrays are sized to color_count before being handed to the shaded cache.
            trisT.SetSize(color_count);
            allPointT.SetSize(color_count);
            newShMG.GenerateMesh(trisT, allPointT, normInts);

            AbsScreenSpaceEdgeGCM constructionEdgeGCM = null;
            AbsShadedGraphicsCacheMesh reflectorShadedGCM = null;

            // Cluster boundary segments are appended to the open-edge cache before it is assigned,
            // so they draw together.
            UpdateClusterBoundaryEdges(edgeGCM, mesh);

            // Unused construction-edge and reflector caches are passed as null.
            MeshObject.AssignMeshCollection(hMeshToCreate, newShMG, edgeGCM, pointGCM, constructionEdgeGCM, reflectorShadedGCM);

            MeshObject.LocalBoundingBox = bbox;
        }

        /// <summary>
        /// Creates the mesh with one to one normals.
        /// </summary>
        /// <param name="hMeshToCreate">The h mesh to create.</param>
        /// <param name="mesh">The mesh.</param>
        public void CreateMeshWithOneToOneNormals(PlatformMeshId hMeshToCreate, IwMesh mesh)
        {
            // Normals must correspond one-to-one with vertices, so a vertex index also selects its
            // normal.
            IwAssert.IsTrue(mesh.OneToOneNormals);
            IwAssert.IsTrue(mesh.NormalVectors.Size == mesh.VertexPoints.Size);

            IwExtent3d bbox = new IwExtent3d();
            bbox.Init();

            int tris = 0;

            AbsScreenSpacePointGCM pointGCM = AbsScreenSpacePointGCM.CreateInFactory(System.Windows.Media.Colors.Black, GraphicsCacheObjType.Points);
            AbsScreenSpaceEdgeGCM edgeGCM = AbsScreenSpaceEdgeGCM.CreateInFactory(System.Windows.Media.Colors.Black, GraphicsCacheObjType.Edges);

            IwTArray<IwVector3f> allPoints = new IwTArray<IwVector3f>();
            IwTArray<IwVector3f> allNormals = new IwTArray<IwVector3f>();
            IwTArray<int> normInts = new IwTArray<int>();

            OglShadedGraphicsCacheMesh newShMG = new OglShadedGraphicsCacheMesh(null, MeshObject.ObjectColor, GraphicsCacheObjType.ReferenceFaces);
            newShMG.Materials = MeshObject.Materials;

            int pn = 0;

            // Collect verts, normals (unitized in IwMesh), & bbox.
            IwVector3d[] vertexPoints = mesh.VertexPoints.GetDataArray();
            IwVector3d[] normalVectors = mesh.NormalVectors.GetDataArray();
            int numVertices = mesh.VertexPoints.Size;
            // The float arrays are presized and filled through their backing arrays. Vertex i
            // keeps index i, so face indices can be used unchanged.
            allPoints.SetSize(numVertices);
            allNormals.SetSize(numVertices);
            IwVector3f[] allPointsArray = allPoints.GetDataArray();
            IwVector3f[] allNormalsArray = allNormals.GetDataArray();
            for (int i = 0; i < numVertices; i++)
            {
                IwVector3d point = vertexPoints[i];
                bbox.AddPoint3d(point);
                allPointsArray[i] = point;
                // With no normals, allNormals keeps its default entries.
                if (normalVectors != null)
                {
                    allNormalsArray[i] = normalVectors[i];
                }
            }

            var faceVertexIndicies = mesh.FaceVertexIndicies;
            var fviData = faceVertexIndicies.GetDataArray();

            var faceVertexCounts = mesh.FaceVertexCounts;
            var fvcData = faceVertexCounts.GetDataArray();

            int numFaces = faceVertexCounts.Size;

            var faceBitFlags = mesh.FaceBitFlags;

            IwPolyFace ngon = null;

            // Try triangulation outside of main loop.
            IwPolyBrep srf = null;
            Dictionary<IwPolyVertex, int> allPolyVertDict = null;
            IwTArray<IwPolyVertex> verts = null;

            for (int i = 0; i < numFaces; i++)
            {
                // This face is currently hidden, ignore it.
                if ((int)faceBitFlags[i] == FaceExcludeFromEvaluationFlag)
                {
                    // Hidden faces still advance pn so the following faces stay aligned with their
                    // indices.
                    if (fvcData[i] == 3)
                    {
                        pn += 3;
                    }
                    else if (fvcData[i] == 4)
                    {
                        pn += 4;
                    }
                    else
                    {
                        pn += fvcData[i];
                    }
                    continue;
                }

                int numFaceVertices = fvcData[i];
                if (numFaceVertices == 0)
                {
                    continue;
                }
                if (numFaceVertices == 3)
                {
                    // In this path, indices refer directly to shared vertices rather than to
                    // per-corner copies.
                    normInts.Add(fviData[pn++]);
                    normInts.Add(fviData[pn++]);
                    normInts.Add(fviData[pn++]);
                    newShMG.Mapper.AddMapping(i + 1, tris);
                    tris++;
                }
                else if (numFaceVertices == 4)
                {
                    // The quad is split into two triangles (0,1,2) and (2,3,0) of its four
                    // corners, reusing the same vertex indices.
                    normInts.Add(fviData[pn]);
                    normInts.Add(fviData[pn + 1]);
                    normInts.Add(fviData[pn + 2]);
                    normInts.Add(fviData[pn + 2]);
                    normInts.Add(fviData[pn + 3]);
                    normInts.Add(fviData[pn]);

                    pn += 4;

                    newShMG.Mapper.AddMapping(i + 1, tris);
                    tris++;
                    newShMG.Mapper.AddMapping(i + 1, tris);
                    tris++;
                }
                else
                {
                    srf = new IwPolyBrep(IwMath.EffectiveZeroSquareRoot);
                    allPolyVertDict = new Dictionary<IwPolyVertex, int>();
                    verts = new IwTArray<IwPolyVertex>();
                    int t = pn;
                    for (int j = 0; j < numFaceVertices; j++)
                    {
                        // Vert.
                        IwVector3f testPoint = allPoints[faceVertexIndicies[t]];
                        IwVector3d vert0 = new IwVector3d(testPoint.x, testPoint.y, testPoint.z);

                        IwPolyVertex srfVertex;
                        srf.MakeStandalonePolyVertex(vert0, srf.GetTolerance(), out srfVertex);

                        // Keep track of where they are in the vertices for topology in the next loop
                        allPolyVertDict.Add(srfVertex, t);
                        verts.Add(srfVertex);
                        t++;
                        pn++;
                    }
                    IwPolyShell shell = srf.CreateEmptyShell();
                    srf.CreateNGonFromVertices(shell, verts, ref ngon);
                    // The normal is computed but not used here, because per-vertex normals are
                    // already available.
                    ngon.GetNormal(true);

                    //Do topology
                    Dictionary<IwPolyEdge, IwPolyEdge> dictPolyEdgesSurfaces2 = new Dictionary<IwPolyEdge, IwPolyEdge>();
                    IwTArray<IwPolyFace> triangles = new IwTArray<IwPolyFace>();

                    bool found = false;
                    // try planar
                    if (!found)
                    {
                        found = true;
                        try
                        {
                            ngon.TriangulatePlanar(triangles, dictPolyEdgesSurfaces2);
                            triangles.Add(ngon);
                        }
                        catch
                        {
                            found = false;
                        }
                    }
                    // try non-planar
                    if (!found)
                    {
                        found = true;
                        try
                        {

                            ngon.TriangulateNonPlanar(triangles);
                            triangles.Add(ngon);
                        }
                        catch
                        {
                            found = false;
                        }
                    }
                    // no luck!
                    if (!found)
                    {
                        IwAssert.Warning("Failed to triangulate n-gon; skiping");
                        continue;
                    }

                    // Each three-vertex face maps back through the dictionary to its slot in
                    // fviData, so the shared vertex index is emitted.
                    for (int j = 0; j < triangles.GetSize(); j++)
                    {
                        IwPolyFace aTriangle = triangles[j];
                        IwTArray<IwPolyVertex> triVertices2 = new IwTArray<IwPolyVertex>();
                        aTriangle.GetPolyVertices(triVertices2);
                        if (triVertices2.Size == 3)
                        {
                            //Have a triangle; need the color and normals.
                            for (int k = 0; k < 3; k++)
                            {
                                int t0 = allPolyVertDict[triVertices2[k]];
                                normInts.Add(fviData[t0]);
                            }
                            newShMG.Mapper.AddMapping(i + 1, tris);
                            tris++;
                        }
                    }
                    ((IwAObject)srf).Dispose();

                }
            }
            // The shared vertex and normal arrays go straight to the cache. normInts holds three
            // vertex indices per triangle.
            newShMG.GenerateMesh(allPoints, allNormals, normInts);

            AbsScreenSpaceEdgeGCM constructionEdgeGCM = null;
            AbsShadedGraphicsCacheMesh reflectorShadedGCM = null;

            UpdateClusterBoundaryEdges(edgeGCM, mesh);

            MeshObject.AssignMeshCollection(hMeshToCreate, newShMG, edgeGCM, pointGCM, constructionEdgeGCM, reflectorShadedGCM);

            MeshObject.LocalBoundingBox = bbox;
        }

        private void UpdateClusterBoundaryEdges(AbsScreenSpaceEdgeGCM screenEdgeGCM, IwMesh mesh)
        {
            // Meshes without face clusters get no boundary edges. The edge cache is left as the
            // caller built it.
            if (mesh.FaceClusters == null || mesh.FaceClusters.Size == 0)
            {
                return;
            }
            // Edge topology is needed for MeshEdges and radialEdgeIndex.
            mesh.CreateEdgeTopology();
            var meshEdges = mesh.MeshEdges;
            var meshEdgesSize = meshEdges.Size;
            var vertices = mesh.VertexPoints;
            var vertexPointsGCM = screenEdgeGCM.Points;
            int count = 0;
            for (int i = 0; i < meshEdgesSize; i++)
            {
                IwMeshEdge currentMeshEdge = meshEdges[i];
                // A negative radial index means no neighbouring face shares this edge.
                if (currentMeshEdge.radialEdgeIndex < 0)
                {
                    continue;// not closed
                }
                // The radial edge is the other face's side of the same edge.
                IwMeshEdge otherMeshEdge = meshEdges[currentMeshEdge.radialEdgeIndex];
                // Each shared edge appears twice, once from each face. Only the occurrence with
                // the higher index is kept.
                if (i < currentMeshEdge.radialEdgeIndex)
                {
                    continue;//only test each edge once
                }
                IwMeshFaceCluster currentFaceCluster;
                // A face missing from the table leaves its cluster null. Two such faces compare
                // equal and produce no boundary.
                mesh.FaceClusterTable.TryGetValue(currentMeshEdge.faceIndex, out currentFaceCluster);
                IwMeshFaceCluster otherFaceCluster;
                mesh.FaceClusterTable.TryGetValue(otherMeshEdge.faceIndex, out otherFaceCluster);

                if (currentFaceCluster == otherFaceCluster)
                {
                    continue; // same cluster
                }

                // The two half-edges' start vertices become the ends of the drawn segment.
                IwVector3d currentVertex = vertices[currentMeshEdge.startVertex];
                IwVector3d otherVertex = vertices[otherMeshEdge.startVertex];

                // The Mapper key is the mesh edge index, and the value is the segment index in
                // this cache.
                screenEdgeGCM.Mapper.AddMapping(i, count++);
                vertexPointsGCM.Add(currentVertex);
                vertexPointsGCM.Add(otherVertex);
                // One scale is added per pushed point, so Scales stays the same length as the
                // point list.
                screenEdgeGCM.Scales.Add(1.0f);
                screenEdgeGCM.Scales.Add(1.0f);
            }
            // The cache is regenerated so the boundary segments are included with any open edges
            // added earlier.
            screenEdgeGCM.GenerateMesh();
        }

        /// <summary>
        /// Creates a mesh given the specified input information.
        /// </summary>
        /// <param name="hMeshToCreate">The ID of the mesh to create</param>
        /// <param name="pMeshData">The mesh data to create the mesh from.</param>
        public void CreateMesh(PlatformMeshId hMeshToCreate, IwSSBrep pMeshData)
        {
        }

        /// <summary>
        /// Updates a mesh's geometry given the specified input information using IwSSBrep data.
        /// </summary>
        /// <param name="hMeshToUpdate">The handle to the mesh to update.</param>
        /// <param name="pMeshData">The mesh data to update the mesh with.</param>
        /// <exception cref="MeshUpdateError"></exception>
        public void UpdateMeshGeometry(PlatformMeshId hMeshToUpdate, IwSSBrep pMeshData)
        {
            // Since we cannot simply create a new mesh and replace the handle in the mesh
            // object, we must throw a mesh update error.
            throw new MeshUpdateError();
        }

        /// <summary>
        /// Updates the mesh geometry.
        /// </summary>
        /// <param name="hMeshToUpdate">The h mesh to update.</param>
        /// <param name="mesh">The mesh.</param>
        public void UpdateMeshGeometry(PlatformMeshId hMeshToUpdate, IwMesh mesh)
        {
            // Updating from an IwMesh is not supported, so this call always asserts.
            IwAssert.Fails();
        }

        /// <summary>
        /// Creates a sketch given the specified input information using IwSketch data.
        /// </summary>
        /// <param name="hMeshToCreate">The ID of the mesh to create</param>
        /// <param name="sketch">The mesh data to create the sketch from.</param>
        public void CreateMesh(PlatformMeshId hMeshToCreate, IwSketch sketch)
        {
        }

        /// <summary>
        /// Joins a given mesh to a given split mesh or restore data.
        /// </summary>
        /// <param name="hBaseMesh">The base mesh.</param>
        /// <param name="hSplitMeshOrRestoreData">The split mesh or restore data.</param>
        /// <param name="aSplitFaceIDs">The split face IDs.</param>
        /// <exception cref="MeshUpdateError"></exception>
        public void JoinMeshes(PlatformMeshId hBaseMesh, PlatformMeshId hSplitMeshOrRestoreData, SortedList<int, int> aSplitFaceIDs)
        {
            // Since we cannot simply create a new mesh and replace the handle in the mesh
            // object, we must throw a mesh update error.
            throw new MeshUpdateError();
        }

        /// <summary>
        /// Updates a mesh's geometry given the specified input information using IwPolyBrep data.
        /// </summary>
        /// <param name="hMeshToUpdate">The handle to the mesh to update.</param>
        /// <param name="pMeshData">The mesh data to update the mesh with.</param>
        /// <exception cref="MeshUpdateError"></exception>
        public void UpdateMeshGeometry(PlatformMeshId hMeshToUpdate, IwPolyBrep pMeshData)
        {
            // Since we cannot simply create a new mesh and replace the handle in the mesh
            // object, we must throw a mesh update error.
            throw new MeshUpdateError();
        }

        /// <summary>
        /// Joins the shaded meshes and handles the return appropriately.
        /// </summary>
        /// <param name="hBaseMesh">The base mesh.</param>
        /// <param name="baseShadedGCM">The base shaded GCM.</param>
        /// <param name="splitShadedGCM">The split shaded GCM.</param>
        /// <returns></returns>
        /// <exception cref="MeshUpdateError"></exception>
        public DxShadedGraphicsCacheMesh JoinShadedMeshes(PlatformMeshId hBaseMesh, DxShadedGraphicsCacheMesh baseShadedGCM, DxShadedGraphicsCacheMesh splitShadedGCM)
        {
            // Joining shaded meshes always throws, like the other update paths.
            throw new MeshUpdateError();
        }


        /// <summary>
        /// Creates a mesh given the specified input information using IwBrep data.
        /// </summary>
        /// <param name="hMeshToCreate">The ID of the mesh to create</param>
        /// <param name="pBrepData">The mesh data to create the mesh from.</param>
        public void CreateMesh(PlatformMeshId hMeshToCreate, IwBrep pBrepData)
        {
        }

        /// <summary>
        /// Updates a mesh's geometry given the specified input information using IwBrep data.
        /// </summary>
        /// <param name="hMeshToUpdate">The handle to the mesh to update.</param>
        /// <param name="pBrepData">The mesh data to update the mesh with.</param>
        /// <exception cref="MeshUpdateError"></exception>
        public void UpdateMeshGeometry(PlatformMeshId hMeshToUpdate, IwBrep pBrepData)
        {
            // Since we cannot simply create a new mesh and replace the handle in the mesh
            // object, we must throw a mesh update error.
            throw new MeshUpdateError();
        }

        public void CreateMesh(PlatformMeshId hMeshToCreate, IwPolyBrep pMeshData, IwTArray<IwPolyFace> faceSubset = null, bool showControlfacesDuringSectioning = false)
        {
        }

        /// <summary>
        /// Deletes the mesh specified by the input PlatformMeshId.
        /// </summary>
        /// <param name="hMeshToDelete">The handle to the mesh to delete.</param>
        public void DeleteMesh(PlatformMeshId hMeshToDelete)
        {
        }
    }
}
