/*
 * Turns the per-face tessellation caches of a brep into Direct3D 9 shaded meshes plus screen-space
 * edge meshes, and starts a new mesh once the buffered index count passes 2,000,000. Both entry
 * points first walk their input to size the shared DxThreadShadedMeshData buffers and to find the
 * last entry that contributes. They then walk it again, copying indices, vertices, normals and
 * UVs, and flush a mesh at each overrun and at that last entry. Each flushed shaded mesh carries a
 * MeshMapper from triangle or polygon slot to face id, and each edge mesh carries a mapper from
 * segment slot to edge id. usedEdgeIds stops an edge already emitted by one face from being
 * emitted again by a later face. Results accumulate in meshes and wireMeshes.
 */
namespace TeltaZo.Platform
{

    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Collections.Generic;

    using TeltaZo.IwGeometry;
    using SlimDX;
    using SlimDX.Direct3D9;

    public class IwMultiMeshDirectXPolygonOutput : IwShadedDirectXPolygonOutput
    {
        /// <summary>
        /// chordHeight and angleTolDeg are used only to tessellate the brep's wire edges in
        /// CompletedPolygonOutput. The faces arrive already tessellated in the cache.
        /// </summary>
        public IwMultiMeshDirectXPolygonOutput(IwFaceGraphicsCacheContainer cacheOwner, IwBrep origBrep, double chordHeight, double angleTolDeg) :
            base(cacheOwner,origBrep)
        {
            this.wireChordHeight = chordHeight;
            this.wireAngleTol = angleTolDeg;
        }


        private Double wireChordHeight;
        private Double wireAngleTol;
        /// <summary>
        /// When false, everything goes into one mesh, which is emitted at the last visible cache
        /// entry or the last face with triangles.
        /// </summary>
        public bool useMultipleMeshes = true;
        /// <summary>
        /// Both entry points fill this in flush order. Neither method clears it, so repeated calls
        /// append.
        /// </summary>
        public IwTArray<DxShadedGraphicsCacheMesh> meshes = new IwTArray<DxShadedGraphicsCacheMesh>();
        /// <summary>
        /// Holds one edge mesh per flush while GenerateWireMesh is on. CompletedPolygonOutput can
        /// add one trailing mesh for wire data that no flush consumed.
        /// </summary>
        public IwTArray<DxScreenSpaceEdgeGCM> wireMeshes = new IwTArray<DxScreenSpaceEdgeGCM>();

        /// <summary>
        /// This version is for triangle tessellation only,
        /// </summary>
        public void GenerateDirectXMeshFromFGC(IwTArray<IwFaceGraphicsCacheAttribute> fgcArray)
        {
            int numMeshes = 0;
            int numVertices = 0,numFaces = 0;
            DxThreadShadedMeshData threadData = new DxThreadShadedMeshData();
            int polyCount = 0;
            MeshMapper meshMapper = null;
            int numTriangles = 0;
            int numPoints = 0;
            int numWirePoints = 0;
            int numPolys = 0;

            // Ends as the last non-null visible entry, and the final flush happens there. If no
            // such entry exists, nothing is flushed.
            IwFaceGraphicsCacheAttribute lastFgc = null;
            foreach (IwFaceGraphicsCacheAttribute fgc in fgcArray)
            {
                if(fgc != null && !fgc.m_bHidden)
                {
                    lastFgc = fgc;
                    // Despite its name, numTriangles counts indices here, and indexBuffer is sized
                    // to that count.
                    numTriangles += fgc.m_vertexIndices.Size;
                    numPoints += fgc.m_3DPoints.Size;
                    numPolys += fgc.m_vertexCounts.Size;
                    if(GenerateWireMesh)
                    {
                        //2 for every index
                        int numPointsToCheck = fgc.m_edgeVisibility.Size;
                        for(int j = 0;j < numPointsToCheck;j++)
                        {
                            if(fgc.m_edgeVisibility[j])
                            {
                                // Each visible edge flag reserves two wire points. This is an
                                // upper bound, because zero-id, repeated and very short edges are
                                // dropped later.
                                numWirePoints += 2;
                            }
                        }
                    }
                }
            }
            // Sized to the totals over all visible entries, before any flush splits them.
            threadData.indexBuffer.SetDataSize(numTriangles);
            threadData.vertexBuffer.SetDataSize(numPoints);
            threadData.normalBuffer.SetDataSize(numPoints);
            threadData.uvBuffer.SetDataSize(numPoints);
            if(GenerateWireMesh)
            {
                threadData.wireframePoints.SetDataSize(numWirePoints);
                threadData.edgeIds.SetDataSize(numWirePoints / 2);
            }
            HashSet<int> usedEdgeIds = new HashSet<int>();
            HashSet<int> edgeIdsBlocked;
            // Hidden entries are skipped here as in the sizing pass, so their data is not copied
            // in.
            foreach (IwFaceGraphicsCacheAttribute fgc in fgcArray)
            {
                // Recreated for each entry. Ids emitted by this entry are blocked only for later
                // entries, so an edge listed twice within one entry, once for each triangle
                // sharing it, is emitted both times.
                edgeIdsBlocked = new HashSet<int>();
                if(fgc != null && !fgc.m_bHidden)
                {
                    int numSurfaceNormals = fgc.m_vertexCounts.Size;
                    numVertices += fgc.m_3DPoints.Size;
                    numFaces += numSurfaceNormals;
                    
                    // A mapper is created at the first entry after each flush. Its max id is the
                    // polygon total of the whole input, and that bounds every mesh's slots because
                    // polyCount restarts at 0 per mesh.
                    if(meshMapper == null)
                    {
                        meshMapper = new MeshMapper();
                        meshMapper.SetMaxMeshId(numPolys);
                    }
                    for(int i = 0;i < numSurfaceNormals;i++)
                    {
                        // Every polygon slot of this entry maps to the entry's face id. For
                        // example, with polyCount 5 and 3 polygons, slots 5, 6 and 7 get m_faceId.
                        meshMapper.SetMapping(fgc.m_faceId, polyCount + i);
                    }
                    polyCount += numSurfaceNormals;

                    // m_vertexIndices are local to this entry's own m_3DPoints, as the lookups
                    // below show, while the entry's vertices are appended after those already
                    // buffered. OffsetIndices is called before both are added.
                    threadData.OffsetIndices();
                    int numValues = fgc.m_vertexIndices.Size;
                    int[] edgeIds = fgc.m_edgeIds.GetDataArray();
                    bool[] edgeVis = fgc.m_edgeVisibility.GetDataArray();
                    int[] vIndices = fgc.m_vertexIndices.GetDataArray();
                    IwVector3d[] vertices3D = fgc.m_3DPoints.GetDataArray();
                    int num3DPoints = fgc.m_3DPoints.Size;
                    IwVector3d[] surfaceNormals = fgc.m_surfaceNormals.GetDataArray();
                    IwVector2d[] uvPoints = fgc.m_UVPoints.GetDataArray();
                    for(int i = 0;i < numValues;i++)
                    {
                        threadData.AddIndex(vIndices[i]);
                        if(GenerateWireMesh)
                        {
                            // Only visible edges with a nonzero id count, and an id already
                            // emitted by an earlier entry is skipped.
                            if(edgeVis[i] && edgeIds[i] != 0)
                            {
                                int edgeId = edgeIds[i];
                                if(edgeId == 0 || !usedEdgeIds.Contains(edgeId))
                                {
                                    edgeIdsBlocked.Add(edgeId);
                                    //2 for every index
                                    int vIndex1 = vIndices[i];
                                    // Indices come in triangles of three, so the last corner of
                                    // each triangle closes back to the first. For example, i = 5
                                    // pairs with vIndices[3], and any other i pairs with i + 1.
                                    int vIndex2 = (i+1) % 3 == 0 ? vIndices[i-2] : vIndices[i+1];
                                    IwVector3f cPoint1 = (IwVector3f)vertices3D[vIndex1];
                                    IwVector3f cPoint2 = (IwVector3f)vertices3D[vIndex2];
                                    // Segments shorter than a tolerance that grows with the first
                                    // point's largest coordinate are dropped as degenerate.
                                    double threshold = IwMath.EffectiveZeroSquareRoot*(1 + cPoint1.GetMaxDimension());
                                    if(cPoint1.DistanceBetween(cPoint2) > threshold)
                                    {
                                        threadData.wireframePoints.Add(cPoint1);
                                        threadData.wireframePoints.Add(cPoint2);
                                        threadData.edgeIds.Add(edgeId);
                                    }
                                }
                            }
                        }
                    }
                    foreach(int id in edgeIdsBlocked)
                    {
                        usedEdgeIds.Add(id);
                    }

                    for(int i = 0;i < num3DPoints;i++)
                    {
                        var sn = surfaceNormals[i].GetSlimDXVector3();
                        var t = uvPoints[i].GetSlimDXVector2();
                        threadData.AddVertex(vertices3D[i].GetSlimDXVector3(),sn,t);
                    }
                    // The mesh is cut only between entries, so one entry's triangles never
                    // straddle two meshes. The last visible entry always flushes whatever remains.
                    if((useMultipleMeshes && threadData.indexBuffer.Size > 2000000) || fgc == lastFgc)
                    {
                        //generate new mesh
                        Mesh mesh = GenerateDirectXMesh(threadData.indexBuffer,threadData.vertexBuffer,threadData.normalBuffer, threadData.uvBuffer, false);
                        // The shaded mesh takes the mapper built since the last flush. polyCount
                        // and meshMapper then restart, so the next mesh numbers its slots from 0.
                        var gcmesh = new DxShadedGraphicsCacheMesh(mesh, Colors.Beige, GraphicsCacheObjType.Faces, true);
                        gcmesh.Mapper = meshMapper;
                        polyCount = 0;
                        meshMapper = null;
                        meshes.Add(gcmesh);
                        if(GenerateWireMesh)
                        {
                            var wmesh = new DxScreenSpaceEdgeGCM(Colors.Black, GraphicsCacheObjType.Edges, false);
                            wmesh.Points.Append(threadData.wireframePoints);
                            int wirePointsCount = threadData.wireframePoints.Size;
                            // Segment k lies at wire points 2k and 2k + 1 and maps to
                            // wireEdgeIds[k].
                            wmesh.Mapper.SetMaxMeshId(wirePointsCount);
                            int[] wireEdgeIds = threadData.edgeIds.GetDataArray();
                            for(int i = 0;i < wirePointsCount;i += 2)
                            {
                                wmesh.Mapper.SetMapping(wireEdgeIds[i / 2],i / 2);
                            }
                            wmesh.GenerateMesh(null);
                            wireMeshes.Add(wmesh);
                        }
                        //cheap out - forget about the data and start over
                        threadData.indexBuffer.ReSet();
                        // All six buffers are emptied together, so the next mesh starts with no
                        // indices, vertices or wire data.
                        threadData.vertexBuffer.ReSet();
                        threadData.normalBuffer.ReSet();
                        threadData.uvBuffer.ReSet();
                        threadData.wireframePoints.ReSet();
                        threadData.edgeIds.ReSet();
                        numMeshes++;
                    }
                }
            }
            threadData.wireframePoints.SetDataSize(threadData.wireframePoints.Size);
            threadData.edgeIds.SetDataSize(threadData.edgeIds.Size);
            threadData.Dispose();
            // numFaces counts polygons here, not triangles.
            System.Console.WriteLine("Mesh #Vertices = {0},  #Faces = {1}, OrigFaces={2}",numVertices, numFaces, fgcArray.Size);
        }

        /// <summary>
        /// Uses the brep's faces in OriginalBrep order and reads each face's cache by UniqueId.
        /// Unlike the cache-array version, it splits quads into triangles and also tessellates the
        /// brep's wire edges into the edge data.
        /// </summary>
        public override void CompletedPolygonOutput()
        {
            int numMeshes = 0;
            int numVertices = 0,numFaces = 0;
            DxThreadShadedMeshData threadData = new DxThreadShadedMeshData();
            int polyCount = 0;
            MeshMapper meshMapper = null;

            IwTArray<IwFace> faces = new IwTArray<IwFace>();
            this.OriginalBrep.GetFaces(faces);

            int numTriangles = 0;
            int numPoints = 0;
            int numWirePoints = 0;
            int numPolys = 0;
            IwFace lastFace = null;
            foreach(IwFace currentFace in faces)
            {
                // Faces without a cache entry, or whose entry is hidden, are skipped in both
                // passes.
                IwFaceGraphicsCacheAttribute fgc = this.CacheContainer.GetCacheFromFaceID(currentFace.UniqueId);
                if(fgc != null && !fgc.m_bHidden && fgc.m_vertexIndices.Size != 0)
                {
                    int triCount = 0;
                    int numPolyCounts = fgc.m_vertexCounts.Size;
                    for(int j = 0;j < numPolyCounts;j++)
                    {
                        int numVertCount = fgc.m_vertexCounts[j];
                        // A polygon of n corners, with n at most 4, yields n − 2 triangles, so 3
                        // gives 1 and 4 gives 2. Larger polygons add nothing to the count.
                        if(numVertCount <= 4)
                        {
                            triCount += numVertCount - 2;
                        } else
                            continue;
                    }
                    numTriangles += triCount;
                    // lastFace is the last face that yields triangles. The second pass flushes
                    // there, and faces after it add nothing.
                    if(triCount > 0)
                        lastFace = currentFace;
                    numPoints += fgc.m_3DPoints.Size;
                    numPolys += fgc.m_vertexCounts.Size;
                    if(GenerateWireMesh)
                    {
                        //2 for every index
                        int numPointsToCheck = fgc.m_edgeVisibility.Size;
                        bool[] vis = fgc.m_edgeVisibility.GetDataArray();
                        for(int j = 0;j < numPointsToCheck;j++)
                        {
                            if(vis[j])
                            {
                                numWirePoints += 2;
                            }
                        }
                    }
                }
            }
            // Total triangle count over all faces. The mapper's max id is one less than this, the
            // last valid slot.
            int origNumTriangles = numTriangles;
            threadData.indexBuffer.SetDataSize(numTriangles);
            threadData.vertexBuffer.SetDataSize(numPoints);
            threadData.normalBuffer.SetDataSize(numPoints);
            threadData.uvBuffer.SetDataSize(numPoints);
            if(GenerateWireMesh)
            {
                threadData.wireframePoints.SetDataSize(numWirePoints);
                threadData.edgeIds.SetDataSize(numWirePoints / 2);
            }

            IwTArray<IwEdge> wireEdges = new IwTArray<IwEdge>();
            IwTArray<IwVector3d> linePoints = new IwTArray<IwVector3d>();
            // Wire edges are tessellated here rather than read from a face cache. Their segments
            // enter the buffers ahead of any face data, so they end up in the first edge mesh this
            // call emits.
            this.OriginalBrep.GetWireEdges(wireEdges);
            foreach(var wireEdge in wireEdges)
            {
                var curve = wireEdge.GetCurve();
                // The chord height and angle tolerance set how finely each edge's curve is
                // sampled. linePoints is reused for every edge.
                curve.Tessellate(wireEdge.GetInterval(), wireChordHeight, wireAngleTol, 2, null, linePoints);
                for(int i = 1;i < linePoints.Size;i++)
                {
                    IwVector3d pt1 = linePoints[i - 1];
                    IwVector3d pt2 = linePoints[i];
                    // A step no longer than this size-scaled tolerance is skipped, so coincident
                    // tessellation points make no zero-length segment.
                    double effectiveZero = IwMath.EffectiveZeroSquareRoot*(1 + pt1.GetMaxDimension());
                    if(pt1.DistanceBetween(pt2) <= effectiveZero)
                    {
                        continue;
                    }
                    threadData.wireframePoints.Add(new IwVector3f(pt1));
                    threadData.wireframePoints.Add(new IwVector3f(pt2));
                    // There is one edge id per segment, and every segment of a wire edge carries
                    // that edge's UniqueId.
                    threadData.edgeIds.Add(wireEdge.UniqueId);
                }
            }
            HashSet<int> usedEdgeIds = new HashSet<int>();
            HashSet<int> edgeIdsBlocked;
            foreach(IwFace currentFace in faces)
            {
                // As in GenerateDirectXMeshFromFGC, an id emitted by this face is blocked only for
                // later faces.
                edgeIdsBlocked = new HashSet<int>();
                IwFaceGraphicsCacheAttribute fgc = this.CacheContainer.GetCacheFromFaceID(currentFace.UniqueId);
                if(fgc != null && !fgc.m_bHidden)
                {
                    int triCount = 0;
                    int numPolyCounts = fgc.m_vertexCounts.Size;
                    for(int j = 0;j < numPolyCounts;j++)
                    {
                        int numVertCount = fgc.m_vertexCounts[j];
                        if(numVertCount <= 4)
                        {
                            triCount += numVertCount - 2;
                        } else
                            continue;
                    }
                    int numFaceTriangles = triCount;
                    // Faces with no triangles are skipped entirely. The flush below is keyed to
                    // the last face that has triangles, so remaining face data is still emitted.
                    if(numFaceTriangles == 0)
                        continue;
                    numVertices += fgc.m_3DPoints.Size;
                    numFaces += numFaceTriangles;

                    if(meshMapper == null)
                    {
                        meshMapper = new MeshMapper();
                        // The max id is the last triangle slot over all faces, origNumTriangles −
                        // 1. That is enough for any one mesh because polyCount restarts at 0 after
                        // each flush.
                        meshMapper.SetMaxMeshId(origNumTriangles - 1);
                    }
                    for(int i = 0;i < numFaceTriangles;i++)
                    {
                        // Triangle slots, not polygons, map to the face here. A face with one quad
                        // and one triangle fills three slots.
                        meshMapper.SetMapping(currentFace.UniqueId, polyCount + i);
                    }
                    polyCount += numFaceTriangles;

                    threadData.OffsetIndices();
                    int numValues = fgc.m_vertexIndices.Size;
                    int[] edgeIds = fgc.m_edgeIds.GetDataArray();
                    bool[] edgeVis = fgc.m_edgeVisibility.GetDataArray();
                    int[] vIndices = fgc.m_vertexIndices.GetDataArray();
                    IwVector3d[] vertices3D = fgc.m_3DPoints.GetDataArray();
                    int num3DPoints = fgc.m_3DPoints.Size;
                    IwVector3d[] surfaceNormals = fgc.m_surfaceNormals.GetDataArray();
                    IwVector2d[] uvPoints = fgc.m_UVPoints.GetDataArray();

                    // j0 is the position in m_vertexIndices where the current polygon starts. It
                    // advances by the polygon's corner count once that polygon's indices are
                    // copied.
                    int j0 = 0;
                    for(int j = 0;j < numPolyCounts;j++)
                    {
                        int job = fgc.m_vertexCounts[j];
                        for(int k = 0;k < job;k++)
                        {
                            int jok = k + j0;
                            if(this.GenerateWireMesh && edgeVis[jok])
                            {
                                //2 for every index
                                int vIndex1 = vIndices[jok];
                                // The last corner of each polygon closes back to its first. For a
                                // quad starting at j0 = 8, k = 3 reads index 11 and pairs it with
                                // index 8.
                                int vIndex2 = (k + 1) % job == 0 ? fgc.m_vertexIndices[j0] : fgc.m_vertexIndices[jok + 1];
                                IwVector3f cPoint1 = (IwVector3f)vertices3D[vIndex1];
                                IwVector3f cPoint2 = (IwVector3f)vertices3D[vIndex2];
                                double threshold = IwMath.EffectiveZeroSquareRoot*(1 + cPoint1.GetMaxDimension());
                                if(cPoint1.DistanceBetween(cPoint2) > threshold)
                                {
                                    // Unlike the cache-array version, zero ids are not excluded,
                                    // and the length check comes before the id check.
                                    if(!usedEdgeIds.Contains(edgeIds[jok]))
                                    {
                                        edgeIdsBlocked.Add(edgeIds[jok]);
                                        threadData.wireframePoints.Add(cPoint1);
                                        threadData.wireframePoints.Add(cPoint2);
                                        threadData.edgeIds.Add(edgeIds[jok]);
                                    }
                                }
                            }

                        }

                        if(job == 3)
                        {
                            threadData.AddIndex(fgc.m_vertexIndices[j0++]);
                            threadData.AddIndex(fgc.m_vertexIndices[j0++]);
                            threadData.AddIndex(fgc.m_vertexIndices[j0++]);
                        } else if(job == 4)
                        {
                            // m_vertexIndices are in non-CCW order for quad faces
                            threadData.AddIndex(fgc.m_vertexIndices[j0]);
                            threadData.AddIndex(fgc.m_vertexIndices[j0 + 1]);
                            threadData.AddIndex(fgc.m_vertexIndices[j0 + 2]);
                            // The second triangle (0, 2, 3) shares the 0–2 diagonal with the
                            // first. For example, quad indices 8 9 10 11 give 8 9 10 and then 8 10
                            // 11.
                            threadData.AddIndex(fgc.m_vertexIndices[j0]);
                            threadData.AddIndex(fgc.m_vertexIndices[j0 + 2]);
                            threadData.AddIndex(fgc.m_vertexIndices[j0 + 3]);
                            j0 += 4;
                        } else
                        {
                            // Only triangles and quads are turned into indices. Any other corner
                            // count reaches IwAssert.Fails.
                            IwAssert.Fails();
                        }
                    }

                    foreach(var id in edgeIdsBlocked)
                    {
                        usedEdgeIds.Add(id);
                    }

                    for(int i = 0;i < num3DPoints;i++)
                    {
                        var sn = surfaceNormals[i].GetSlimDXVector3();
                        var t = uvPoints[i].GetSlimDXVector2();
                        threadData.AddVertex(vertices3D[i].GetSlimDXVector3(),sn,t);
                    }
                    // The flush rule matches GenerateDirectXMeshFromFGC: flush once more than
                    // 2,000,000 indices are buffered while splitting is on, or at lastFace.
                    if((useMultipleMeshes && threadData.indexBuffer.Size > 2000000) || currentFace == lastFace)
                    {
                        //generate new mesh

                        Mesh mesh = GenerateDirectXMesh(threadData.indexBuffer,threadData.vertexBuffer,threadData.normalBuffer, threadData.uvBuffer, false);
                        var gcmesh = new DxShadedGraphicsCacheMesh(mesh, Colors.Beige, GraphicsCacheObjType.Faces, true);
                        gcmesh.Mapper = meshMapper;
                        polyCount = 0;
                        meshMapper = null;
                        meshes.Add(gcmesh);
                        if(GenerateWireMesh)
                        {
                            var wmesh = new DxScreenSpaceEdgeGCM(Colors.Black, GraphicsCacheObjType.Edges, false);
                            wmesh.Points.Append(threadData.wireframePoints);
                            int wirePointsCount = threadData.wireframePoints.Size;
                            int[] wireEdgeIds = threadData.edgeIds.GetDataArray();
                            // The max id is the last segment slot. For example, 6 wire points form
                            // 3 segments in slots 0 to 2, and (6 − 1) / 2 = 2.
                            wmesh.Mapper.SetMaxMeshId((wirePointsCount - 1) / 2);
                            for(int i = 0;i < wirePointsCount;i += 2)
                            {
                                wmesh.Mapper.SetMapping(wireEdgeIds[i / 2],i / 2);
                            }
                            wmesh.GenerateMesh(null);
                            wireMeshes.Add(wmesh);
                        }
                        //cheap out - forget about the data and start over
                        threadData.indexBuffer.ReSet();
                        threadData.vertexBuffer.ReSet();
                        threadData.normalBuffer.ReSet();
                        threadData.uvBuffer.ReSet();
                        threadData.wireframePoints.ReSet();
                        threadData.edgeIds.ReSet();
                        numMeshes++;
                    }

                }
            }
            // Emits wire data that no face flush consumed, for example when no face has triangles
            // and the brep's wire-edge segments are all that was buffered.
            if(GenerateWireMesh && threadData.edgeIds.Size > 0)
            {
                var wmesh = new DxScreenSpaceEdgeGCM(Colors.Black, GraphicsCacheObjType.Edges, false);
                wmesh.Points.Append(threadData.wireframePoints);
                int wirePointsCount = threadData.wireframePoints.Size;
                int[] edgeIds = threadData.edgeIds.GetDataArray();
                wmesh.Mapper.SetMaxMeshId((wirePointsCount - 1) / 2);
                for(int i = 0;i < wirePointsCount;i += 2)
                {
                    wmesh.Mapper.SetMapping(edgeIds[i / 2],i / 2);
                }
                wmesh.GenerateMesh(null);
                wireMeshes.Add(wmesh);
            }
            threadData.Dispose();
            // numFaces counts triangles here, while faces.Size is the brep's face count.
            System.Console.WriteLine("Mesh #Vertices = {0},  #Faces = {1}, OrigFaces={2}",numVertices, numFaces, faces.Size);
        }
    }
}
