/*
 * Turns tessellation output into Direct3D 9 meshes through SlimDX. Polygons arriving through
 * OutputPolygon, possibly from several threads, are gathered into one buffer per thread.
 * CompletedPolygonOutput then joins those buffers into a single shaded mesh, rebasing each
 * thread's indices, and can also build a screen-space edge mesh. OutputMesh takes a separate path:
 * it hands each face's whole tessellation to that face's cache attribute and records the face in
 * m_facesOutput. Static helpers build a mesh from index and point arrays, drop triangles from an
 * existing mesh, and build a capped tube around a polyline, all on Global.Device.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TeltaZo.IwGeometry;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SlimDX;
using SlimDX.Direct3D9;
using System.Threading;
using System.Threading.Tasks;

namespace TeltaZo.Platform
{
    public class IwShadedDirectXPolygonOutput : IwPolygonOutputCallback
    {
        #region Properties
        /// <summary>
        /// Gets or sets the <see cref="IwFaceGraphicsCacheContainer"/> to work with.
        /// </summary>
        public IwFaceGraphicsCacheContainer CacheContainer { get; set; }

        /// <summary>
        /// Gets or sets the original <see cref="IwBrep"/>.
        /// </summary>
        public IwBrep OriginalBrep { get; set; }

        /// <summary>
        /// Gets or sets whether or not to generate mesh wire info.
        /// </summary>
        public bool GenerateWireMesh { get; set; }

        /// <summary>
        /// Gets or sets the current mesh
        /// </summary>
        public DxShadedGraphicsCacheMesh CurrentMesh { get; set; }

        /// <summary>
        /// Gets or sets the current Screen Space wired mesh
        /// </summary>
        public DxScreenSpaceEdgeGCM WireframeMesh { get; set; }

        /// <summary>
        /// Get or sets whether or not to generate normals
        /// </summary>
        public bool GenerateNormals { get; set; }
        #endregion

        /// <summary>
        /// Holds one DxThreadShadedMeshData per thread that has called OutputPolygon. Entries are
        /// added under the dictionary's SyncRoot lock and this class never removes them; the
        /// initial capacity of 32 only presizes the table.
        /// </summary>
        protected Dictionary<Thread, DxThreadShadedMeshData> meshDataThreadMap = new Dictionary<Thread, DxThreadShadedMeshData>(32);

        /// <summary>
        /// Holds the faces reported through OutputMesh. Add is made under a lock on this list
        /// itself, so callers on different threads do not interleave their appends.
        /// </summary>
        public IwTArray<IwFace> m_facesOutput = new IwTArray<IwFace>();

        public IwShadedDirectXPolygonOutput(IwFaceGraphicsCacheContainer cacheOwner, IwBrep origBrep)
        {
            CacheContainer = cacheOwner;
            OriginalBrep = origBrep;
            // Wire points are merged and built only when a caller sets GenerateWireMesh to true
            // after construction, because the constructor resets it to false.
            GenerateWireMesh = false;
        }

        /// <summary>
        /// Handler for the <see cref="IwPolygonOutputCallback.CompletedPolygonOutput"/> event
        /// </summary>
        public override void CompletedPolygonOutput()
        {
            // A new edge mesh is created on every call, even when GenerateWireMesh is false, so
            // WireframeMesh is set once this method has run.
            WireframeMesh = new DxScreenSpaceEdgeGCM((IwColor)Colors.Black, GraphicsCacheObjType.Edges, false);
            IwTArray<Vector3> vertexBuffer = new IwTArray<Vector3>();
            IwTArray<Vector3> normalBuffer = new IwTArray<Vector3>();
            IwTArray<Vector2> uvBuffer = new IwTArray<Vector2>();
            IwTArray<int> indexBuffer = new IwTArray<int>();

            // indexOffset counts the vertices merged so far. Each thread's indices refer to its
            // own vertex buffer, so adding this offset rebases them into the joined buffer: if the
            // first thread gave 4 vertices, the second thread's index 0 becomes 4.
            int indexOffset = 0;
            IwTArray<int> currentIndices;
            // The dictionary's order decides the order of the merged data. Each thread's vertices
            // and indices are appended in the same pass, so they stay matched. The map is read
            // here without the lock used in GetOrCreateMyThreadMeshData.
            foreach (DxThreadShadedMeshData data in this.meshDataThreadMap.Values)
            {
                //convert the mesh indices into single face indices
                currentIndices = data.indexBuffer;
                for (int i = 0, sizei = currentIndices.Size; i < sizei; i++)
                {
                    indexBuffer.Add(currentIndices[i] + indexOffset);
                }

                vertexBuffer.Append(data.vertexBuffer);
                normalBuffer.Append(data.normalBuffer);
                uvBuffer.Append(data.uvBuffer);
                if (GenerateWireMesh)
                {
                    WireframeMesh.Points.Append(data.wireframePoints);
                }

                // The offset grows by this thread's vertex count only after its own indices have
                // been rebased with the old value.
                indexOffset += data.vertexBuffer.GetSize();
            }

            // Calls the Vector3 overload with normals and UVs, so the vertices are
            // PositionNormalTextured. The result is null when no indices or vertices were
            // collected, and it is wrapped below as it stands.
            Mesh directXMesh = GenerateDirectXMesh(indexBuffer, vertexBuffer, normalBuffer, uvBuffer, true);

            CurrentMesh = new DxShadedGraphicsCacheMesh(directXMesh, (IwColor)Colors.Beige, GraphicsCacheObjType.Faces, true);

            if (GenerateWireMesh)
            {
                // Runs only after every thread's wireframe points have been appended in the loop
                // above.
                WireframeMesh.GenerateMesh(null);
            }
        }

        /// <summary>
        /// Looks up the current thread and returns the associated meshData
        /// </summary>
        /// <returns></returns>
        public DxThreadShadedMeshData GetOrCreateMyThreadMeshData()
        {
            DxThreadShadedMeshData data = null;
            // The lock makes the check and the insert one step, so two threads cannot add to the
            // dictionary at the same moment. Only the lookup is locked; the returned data is then
            // filled by its own thread without a lock. Keys are Thread objects, so a thread that
            // emits many polygons keeps reusing one buffer.
            lock(((ICollection)this.meshDataThreadMap).SyncRoot)
            {
                if (!this.meshDataThreadMap.ContainsKey(Thread.CurrentThread))
                {
                    data = new DxThreadShadedMeshData();
                    this.meshDataThreadMap.Add(Thread.CurrentThread, data);
                }
                else
                {
                    data = this.meshDataThreadMap[Thread.CurrentThread];
                }
            }

            return data;
        }

        /// <summary>
        /// Removes the faces from the mesh
        /// </summary>
        /// <param name="meshToEdit">Mesh that will have the faces removed</param>
        /// <param name="facesToRemove">The indices of the faces to remove</param>
        public static Mesh DeleteFacesFromDirectXMesh(Mesh meshToEdit, IwTArray<int> facesToRemove)
        {
            //grab the data out of the mesh
            int count = meshToEdit.FaceCount * 3;
            int[] currentIndices = new int[count];
            // Reads three 32-bit indices per face, so the mesh must use 32-bit indices, as meshes
            // from GenerateDirectXMesh do. Vertices are read as PositionNormalTextured, which must
            // match the mesh's vertex format. Each buffer is unlocked as soon as it has been read.
            DataStream dataStreamIndex = meshToEdit.LockIndexBuffer(LockFlags.None);
            dataStreamIndex.ReadRange<int>(currentIndices, 0, count);
            meshToEdit.UnlockIndexBuffer();
            CustomVertex.PositionNormalTextured[] currentVertices = new CustomVertex.PositionNormalTextured[meshToEdit.VertexCount];
            DataStream dataStreamVerts = meshToEdit.LockVertexBuffer(LockFlags.None);
            dataStreamVerts.ReadRange<CustomVertex.PositionNormalTextured>(currentVertices, 0, meshToEdit.VertexCount);
            meshToEdit.UnlockVertexBuffer();


            int newIndicesCount = count;

            int[] newIndices = new int[newIndicesCount];
            //mark the faces that need to be removed
            int tempFaceNumber;
            // Each listed face number f marks indices 3f, 3f+1 and 3f+2 as -1. A repeated face is
            // simply marked twice. A negative face number, or one at or beyond FaceCount, throws
            // IndexOutOfRangeException.
            for (int tempFaceIndice = 0; tempFaceIndice < facesToRemove.Size; tempFaceIndice++)
            {   //index of the face.
                tempFaceNumber = facesToRemove[tempFaceIndice];
                // mark the vertex indices to be removed
                currentIndices[tempFaceNumber * 3] = -1;
                currentIndices[tempFaceNumber * 3 + 1] = -1;
                currentIndices[tempFaceNumber * 3 + 2] = -1;
            }


            // Copies the unmarked indices to the front of newIndices in their original order. For
            // three faces with face 1 removed, [a,b,c,-1,-1,-1,g,h,i] becomes [a,b,c,g,h,i].
            for (int tempCounter = 0, newIndCounter = 0; tempCounter < count; tempCounter++)
            {
                if (currentIndices[tempCounter] >= 0)
                {
                    newIndices[newIndCounter++] = currentIndices[tempCounter];
                }
            }

            // Vertices are kept unchanged, including those used only by removed faces, so the
            // surviving indices need no remapping.
            int newVerticesCount = meshToEdit.VertexCount;

            // Generate new mesh
            if (count != 0 && newVerticesCount != 0)
            {
                // A source mesh with no faces or no vertices gives null below. The new mesh is
                // Managed, uses 32-bit indices and the PositionNormalTextured format. The source
                // mesh is left as it was and is not disposed here, so the caller owns both.
                Mesh newMesh = new Mesh(Global.Device, newIndicesCount / 3, newVerticesCount, MeshFlags.Managed | MeshFlags.Use32Bit, CustomVertex.PositionNormalTextured.Format);

                // Copy vertices into the new mesh
                DataStream dataStreamNewVerts = newMesh.LockVertexBuffer(LockFlags.None);
                dataStreamNewVerts.WriteRange<CustomVertex.PositionNormalTextured>(currentVertices, 0, meshToEdit.VertexCount);
                newMesh.UnlockVertexBuffer();

                // Copy indices into the new mesh
                DataStream dataStreamNewIndex = newMesh.LockIndexBuffer(LockFlags.None);
                dataStreamNewIndex.WriteRange<int>(newIndices, 0, newIndicesCount);
                newMesh.UnlockIndexBuffer();

                // Create a dummy attributes buffer
                int[] attrBuf = new int[newIndicesCount / 3];

                // Every face gets attribute 0, so all faces fall into one subset.
                DataStream dataStreamNewAttr = newMesh.LockAttributeBuffer(LockFlags.None);
                dataStreamNewAttr.WriteRange<int>(attrBuf);
                newMesh.UnlockAttributeBuffer();

                return newMesh;
            }
            return null;
        }

        /// <summary>
        /// Makes a 3d mesh around the specified points extruded outward at a radius
        /// </summary>
        /// <remarks>The ends are automatically capped</remarks>
        /// <param name="points"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public static Mesh MakeScreenSpacePolyline(IwTArray<IwVector3d> points, double radius)
        {
            // A tube needs at least one segment, so fewer than two points returns null, as does a
            // radius below IwMath.EffectiveZero.
            if (points.Size < 2)
            {
                return null;
            }
            if (radius < IwMath.EffectiveZero)
            {
                return null;
            }
            const int numSegmentsPerPoint = 8;
            const int numSegmentsPerCap = 8;

            // Each input point gets one side ring of 8 vertices, plus one extra ring for each end
            // cap. For 3 points that is 8*3 + 8*2 = 40 vertices.
            int totalVertices = numSegmentsPerPoint * points.GetSize() + numSegmentsPerPoint * 2;
            CustomVertex.PositionNormal[] vertices = new CustomVertex.PositionNormal[totalVertices];

            int currentVert = 0;

            // Carries the previous ring's normal into the next MakeUnitOrthoVectors call, so each
            // ring's frame is worked out from the ring before it.
            IwVector3d lastUp = new IwVector3d();

            IwVector3d tangent, normal, direction, unitNormal;
            for (int i = 0; i < points.GetSize(); i++)
            {
                IwVector3d wcPoint = points[i];
                // Compute the tangent at the point we're on.  Average the vector from the previous point 
                // and the vector to the next point.
                tangent = new IwVector3d();

                if (i > 0)
                {
                    // The tangent is the sum of the incoming and outgoing segment vectors before
                    // it is unitized, so the longer neighbouring segment counts for more. For
                    // points (0,0,0), (1,0,0), (1,2,0), the middle tangent is (1,0,0) + (0,2,0) =
                    // (1,2,0). At the two ends only one of the two vectors exists.
                    tangent = wcPoint - points[i - 1];
                }
                if (i + 1 < points.GetSize())
                {
                    tangent = (tangent + points[i + 1] - wcPoint);
                }

                // Degenerate case, skip
                if (tangent.LengthSquared() < IwMath.EffectiveZeroSquared)
                {
                    // A point whose neighbours give no usable direction adds no ring at all.
                    continue;
                }
                tangent.Unitize();

                // Find a normal
                if (i == 0)
                {
                    tangent.MakeUnitOrthoVectors(null, out direction, out normal, out unitNormal);
                }
                // Runs for every point, the first included, and its normal is kept as lastUp for
                // the next point.
                tangent.MakeUnitOrthoVectors(lastUp, out direction, out normal, out unitNormal);
                lastUp = normal;

                // Create rotation
                IwAxis2Placement rotater = new IwAxis2Placement(false);
                // 8 segments give 2π/8 = 45 degrees. The first vertex plus 7 rotations about the
                // axis direction through wcPoint make the ring's 8 vertices.
                double angleIncrement = 2 * Math.PI / numSegmentsPerPoint;
                rotater.RotateAboutAxisAtPointDegrees(IwMath.RadiansToDegrees(angleIncrement), wcPoint, direction);

                // First point on the cross section
                IwVector3d frameXAxis = wcPoint + (radius * normal);

                // Append the end cap
                if (i == 0)
                {
                    // Compute the reverse normal
                    IwVector3d endNormal = -tangent;
                    // The start cap ring reuses the first side ring's positions, but every normal
                    // points back along -tangent. This gives the flat cap its own vertices, shaded
                    // apart from the round side.
                    vertices[currentVert].Position = frameXAxis.GetSlimDXVector3();
                    vertices[currentVert++].Normal = endNormal.GetSlimDXVector3();

                    for (int j = 0; j < numSegmentsPerPoint - 1; j++)
                    {
                        frameXAxis = rotater.TransformPoint(frameXAxis);
                        vertices[currentVert].Position = frameXAxis.GetSlimDXVector3();
                        vertices[currentVert++].Normal = endNormal.GetSlimDXVector3();
                    }
                }

                // Math around in the circle appending the vertices
                frameXAxis = wcPoint + (radius * normal);
                // The first side vertex takes normal as is. The other vertices use the unit vector
                // from wcPoint out to the vertex, so the side shades as a round tube.
                vertices[currentVert].Position = frameXAxis.GetSlimDXVector3();
                vertices[currentVert++].Normal = normal.GetSlimDXVector3();
                for (int j = 0; j < numSegmentsPerPoint - 1; j++)
                {
                    frameXAxis = rotater.TransformPoint(frameXAxis);
                    vertices[currentVert].Position = frameXAxis.GetSlimDXVector3();
                    IwVector3d tempNormal = frameXAxis - wcPoint;
                    tempNormal.Unitize();
                    vertices[currentVert++].Normal = tempNormal.GetSlimDXVector3();
                }

                // Append the end
                if (i == points.GetSize() - 1)
                {
                    // The end cap ring starts from the last side-ring vertex rather than the
                    // first, so it covers the same circle one step further round. Every normal is
                    // +tangent, facing forward off the end.
                    vertices[currentVert].Position = frameXAxis.GetSlimDXVector3();
                    vertices[currentVert++].Normal = tangent.GetSlimDXVector3();
                    for (int j = 0; j < numSegmentsPerPoint - 1; j++)
                    {
                        frameXAxis = rotater.TransformPoint(frameXAxis);
                        vertices[currentVert].Position = frameXAxis.GetSlimDXVector3();
                        vertices[currentVert++].Normal = tangent.GetSlimDXVector3();
                    }
                }
            }

            // Reached when every point was skipped as degenerate.
            if (currentVert == 0)
            {
                return null;
            }

            // Each cap is a fan over 8 ring vertices, which takes 8 - 2 = 6 triangles.
            int numCapTris = numSegmentsPerCap - 2;
            // For 3 points, numTris = 6*2 + 8*2*3 - 1 = 59, and the index array holds three shorts
            // for each triangle.
            int numTris = numCapTris * 2 + numSegmentsPerCap * 2 * points.GetSize() - 1;
            // Indices are 16-bit, so they stay correct only while totalVertices fits in a short.
            short[] verticesArray = new short[numTris * 3];

            int currentVerticesArray = 0;

            // Create the start cap
            for (int i = 0; i < numCapTris; i++)
            {
                // Fans out from vertex 0 of the start cap ring: (0,1,2), (0,2,3), ..., (0,6,7).
                verticesArray[currentVerticesArray++] = (short)0; //start
                verticesArray[currentVerticesArray++] = (short)(i + 1);
                verticesArray[currentVerticesArray++] = (short)(i + 2);
            }

            // Start the middle
            int middleStart = numSegmentsPerPoint;
            // middleStart begins at 8, skipping the start cap ring. Each pass joins the ring at
            // middleStart to the next ring, 8 vertices further on.
            for (int i = 0; i < points.GetSize() - 1; i++)
            {
                for (int j = 0; j < numSegmentsPerPoint; j++)
                {
                    // Two triangles per quad, between ring vertices j and j+1 and the matching
                    // vertices of the next ring. (j+1) % 8 wraps the last quad back to the ring's
                    // first vertex: with middleStart 8 and j 7 the triangles are (15,8,16) and
                    // (16,23,15).
                    verticesArray[currentVerticesArray++] = (short)(middleStart + j);
                    verticesArray[currentVerticesArray++] = (short)(middleStart + ((j + 1) % numSegmentsPerPoint));
                    verticesArray[currentVerticesArray++] = (short)(middleStart + numSegmentsPerPoint + ((j + 1) % numSegmentsPerPoint));

                    verticesArray[currentVerticesArray++] = (short)(middleStart + numSegmentsPerPoint + ((j + 1) % numSegmentsPerPoint));
                    verticesArray[currentVerticesArray++] = (short)(middleStart + numSegmentsPerPoint + j);
                    verticesArray[currentVerticesArray++] = (short)(middleStart + j);
                }

                middleStart += numSegmentsPerPoint;
            }

            // End the middle
            middleStart += numSegmentsPerPoint;

            // Create the end cap
            for (int i = 0; i < numCapTris; i++)
            {
                // After the loop middleStart sat at the last side ring, 8n, and the extra 8 moved
                // it to the end cap ring at 8n + 8. For 3 points that is 32, the last 8 of the 40
                // vertices. The fan follows the same pattern as the start cap.
                verticesArray[currentVerticesArray++] = (short)middleStart;
                verticesArray[currentVerticesArray++] = (short)(middleStart + i + 1);
                verticesArray[currentVerticesArray++] = (short)(middleStart + i + 2);
            }

            // Dynamic mesh in PositionNormal format. Use32Bit is not set, which matches the short
            // indices, and no attribute buffer is written.
            Mesh ret = new Mesh(Global.Device, numTris, totalVertices, MeshFlags.Dynamic, CustomVertex.PositionNormal.Format);

            // Copy vertices into the new mesh
            DataStream dataStreamNewVerts = ret.LockVertexBuffer(LockFlags.None);
            dataStreamNewVerts.WriteRange<CustomVertex.PositionNormal>(vertices);
            ret.UnlockVertexBuffer();

            // Copy indices into the new mesh
            DataStream dataStreamNewIndex = ret.LockIndexBuffer(LockFlags.None);
            dataStreamNewIndex.WriteRange<short>(verticesArray);
            ret.UnlockIndexBuffer();
            return ret;
        }

        /// <summary>
        /// Generates a DirectX mesh from the given indices and points.
        /// </summary>
        /// <param name="indices">Array of mesh indices, in groups of 3 per tri</param>
        /// <param name="points">Points array</param>
        /// <param name="optNormals">Array of normals per point</param>
        /// <param name="optUVs">Array of UV points per point</param>
        /// <returns></returns>
        public static Mesh GenerateDirectXMesh(IwTArray<int> indices, IwTArray<IwVector3f> points, IwTArray<IwVector3f> optNormals = null, IwTArray<IwVector2f> optUVs = null, bool verbose = false)
        {
            // Converts each input array to SlimDX vectors and passes them to the Vector3 overload
            // with the same verbose flag.
            IwTArray<Vector3> fixedPoints = new IwTArray<Vector3>(points.Size, points.Size);
            IwVector3f[] pointsAr = points.GetDataArray();
            Vector3[] fpAr = fixedPoints.GetDataArray();
            int pointSize = points.Size;
            for (int i = 0; i < pointSize; i++)
            {
                fpAr[i] = pointsAr[i].GetSlimDXVector3();
            }
            IwTArray<Vector3> fixedNormals = null;
            if (optNormals != null)
            {
                fixedNormals = new IwTArray<Vector3>(optNormals.Size, optNormals.Size);
                IwVector3f[] normalsAr = optNormals.GetDataArray();
                Vector3[] fnAr = fixedNormals.GetDataArray();
                int normSize = optNormals.Size;
                for (int i = 0; i < normSize; i++)
                {
                    fnAr[i] = normalsAr[i].GetSlimDXVector3();
                }
            }
            IwTArray<Vector2> fixedUVs = null;
            if (optUVs != null)
            {
                fixedUVs = new IwTArray<Vector2>(optUVs.Size, optUVs.Size);
                IwVector2f[] uvsAr = optUVs.GetDataArray();
                Vector2[] fuAr = fixedUVs.GetDataArray();
                // This loop runs over the point count, not the UV count, so optUVs needs at least
                // as many entries as points.
                for (int i = 0; i < pointSize; i++)
                {
                    fuAr[i] = uvsAr[i].GetSlimDXVector2();
                }
            }

            return GenerateDirectXMesh(indices, fixedPoints, fixedNormals, fixedUVs, verbose);
        }
        /// <summary>
        /// Generates a DirectX mesh from the given indices and points.
        /// </summary>
        /// <param name="indices">Array of mesh indices, in groups of 3 per tri</param>
        /// <param name="points">Points array</param>
        /// <param name="optNormals">Array of normals per point</param>
        /// <param name="optUVs">Array of UV points per point</param>
        /// <returns></returns>
        public static Mesh GenerateDirectXMesh(IwTArray<int> indices, IwTArray<Vector3> points, IwTArray<Vector3> optNormals = null, IwTArray<Vector2> optUVs = null, bool verbose = false)
        {
            // The vertex format follows optNormals. Without normals only positions are stored, as
            // PositionVertex, and any UVs are ignored. With normals PositionNormalTextured is
            // used, and its texture coordinates stay zero when optUVs is null.
            int vertCount = points.Size;
            int indicesCount = indices.Size;

            Vector3[] pointsAr = points.GetDataArray();
            Vector3[] optNormalsAr = null;
            if (optNormals != null)
            {
                optNormalsAr = optNormals.GetDataArray();
            }
            CustomVertex.PositionVertex[] verticesPosition = null;
            CustomVertex.PositionNormalTextured[] vertices = null;
            if (optNormals == null)
            {
                verticesPosition = new CustomVertex.PositionVertex[vertCount];
            }
            else
            {
                vertices = new CustomVertex.PositionNormalTextured[vertCount];
            }

            if (optNormals == null)
            {
                // Each Parallel.For iteration writes only slot i of the array it fills.
                Parallel.For(0, vertCount, i =>
                    {
                        CustomVertex.PositionVertex thisPoint = new CustomVertex.PositionVertex();
                        thisPoint.Position = points[i];
                        verticesPosition[i] = thisPoint;
                    }
                );
            }
            else if (optUVs == null)
            {
                Parallel.For(0, vertCount, i =>
                    {
                        CustomVertex.PositionNormalTextured thisPoint = new CustomVertex.PositionNormalTextured();
                        thisPoint.Position = pointsAr[i];
                        // optNormals must hold at least vertCount entries, and optUVs too in the
                        // branch below.
                        thisPoint.Normal = optNormalsAr[i];
                        vertices[i] = thisPoint;
                    }
                );
            }
            else
            {
                Parallel.For(0, vertCount, i =>
                    {
                        CustomVertex.PositionNormalTextured thisPoint = new CustomVertex.PositionNormalTextured();
                        thisPoint.Position = pointsAr[i];
                        thisPoint.Normal = optNormalsAr[i];
                        thisPoint.TextureCoordinates = optUVs[i];
                        vertices[i] = thisPoint;
                    }
                );
            }

            // Empty input returns null, but only after the vertex arrays above have been filled.
            if (indicesCount == 0 || vertCount == 0)
            {
                return null;
            }
            MeshFlags meshFlags = MeshFlags.Use32Bit;

            // Global.UseEx chooses a Dynamic mesh over a Managed one. Both cases use 32-bit
            // indices.
            if (Global.UseEx)
            {
                meshFlags |= MeshFlags.Dynamic;
            }
            else
            {
                meshFlags |= MeshFlags.Managed;
            }

            Mesh ret = null;
            if (vertices != null)
            {
                // The face count is indicesCount / 3, so indices are expected in whole triangles.
                ret = new Mesh(Global.Device, indicesCount / 3, vertCount, meshFlags, CustomVertex.PositionNormalTextured.Format);
            }
            else
            {
                ret = new Mesh(Global.Device, indicesCount / 3, vertCount, meshFlags, CustomVertex.PositionVertex.Format);
            }

            // Copy the vertices into the mesh
            DataStream dataStreamVerts = ret.LockVertexBuffer(LockFlags.None);
            if (vertices != null)
            {
                dataStreamVerts.WriteRange<CustomVertex.PositionNormalTextured>(vertices);
            }
            else
            {
                dataStreamVerts.WriteRange<CustomVertex.PositionVertex>(verticesPosition);
            }
            ret.UnlockVertexBuffer();
            DataStream dataStreamIndex = ret.LockIndexBuffer(LockFlags.None);
            // The indices go in through ToArray, limited to the first indicesCount entries.
            dataStreamIndex.WriteRange<int>(indices.ToArray(), 0, indicesCount);
            ret.UnlockIndexBuffer();

            int count = indicesCount / 3;
            DataStream dataStreamAttribute = ret.LockAttributeBuffer(LockFlags.None);
            // Writes one attribute per face, all 0, so the whole mesh draws as subset 0.
            for (int i = 0; i < count; ++i)
            {
                dataStreamAttribute.Write((uint)0);
            }
            ret.UnlockAttributeBuffer();

            return ret;
        }
        /// <summary>
        /// Per-face path. The face's complete tessellation goes to its cache attribute, not into
        /// the per-thread buffers that CompletedPolygonOutput merges.
        /// </summary>
        public override void OutputMesh(IwTArray<int> rPolygonVertexCounts, IwTArray<int> rPolygonVertexIndices, IwTArray<int> normalIndices, IwTArray<int> textureIndices, IwTArray<IwVector3d> rPolygon3DPoints, IwTArray<IwVector3d> rSurfaceNormals, IwTArray<IwVector2d> texturePoints, IwFace pFace, IwTArray<bool> rEdgeVisibility, IwTArray<IwEdgeuse> optEdgeuses = null, IwTArray<IwFace> optPolyFaces = null)
        {
            if (pFace == null)
            {
                IwAssert.Fails();
            }

            // The cache is keyed by the face's UniqueId. A face with no entry gets a new attribute
            // built on CacheContainer, and either way the attribute receives the counts, indices,
            // points, normals, UVs and edge visibility.
            IwFaceGraphicsCacheAttribute cacheAttribute = CacheContainer.GetCacheFromFaceID(pFace.UniqueId);
            if (cacheAttribute == null)
            {
                cacheAttribute = new IwFaceGraphicsCacheAttribute(CacheContainer, pFace.UniqueId);
            }
            cacheAttribute.UpdateMesh(rPolygonVertexCounts, rPolygonVertexIndices, rPolygon3DPoints, rSurfaceNormals, texturePoints, rEdgeVisibility, optEdgeuses);
            
            lock (m_facesOutput)
            {
                m_facesOutput.Add(pFace);
            }
        }

        public override void OutputPolygon(int lPolygonType, int lNumPoints, IwVector3d[] aPolygonPoints, IwVector3d[] aPolygonNormals, IwVector2d[] aPolygonUVPoints, IwSurface pSurface)
        {
            // Collects the polygon's vertices, normals, UVs and triangle indices into this thread's mesh data.

            // Determine how many vertices the polygon has.
            int numVertices = 0;
            // Type 1 is a quad and type 0 a triangle. Any other type fails the assertion and
            // leaves numVertices at 0, so no vertices or indices are added.
            if (lPolygonType == 1)
            {
                numVertices = 4;
            }
            else if (lPolygonType == 0)
            {
                numVertices = 3;
            }
            else
            {
                IwAssert.Fails();
            }

            // Only the lookup of this thread's buffer is locked; the writes below go to a buffer
            // no other thread receives.
            DxThreadShadedMeshData meshData = GetOrCreateMyThreadMeshData();

            // Called before this polygon's vertices are added, while the indices passed to
            // AddIndex below are local to the polygon (0 to 3).
            meshData.OffsetIndices();

            for (int index = 0; index < numVertices; ++index)
            {
                // Configure vertices and normals buffers.
                meshData.AddVertex(aPolygonPoints[index].GetSlimDXVector3(), aPolygonNormals[index].GetSlimDXVector3(), aPolygonUVPoints[index].GetSlimDXVector2());

                // The point, normal and UV arrays must each hold at least numVertices entries.
                // Each polygon adds its own vertices, so polygons never share vertices.
                meshData.AddIndex(index);
            }

            // If the polygon is a quad, we need to add some extra indices the draw the second triangle.
            if (numVertices == 4)
            {
                // A quad 0-1-2-3 becomes the triangles (0,1,2) and (3,0,2), which share the
                // diagonal 0-2.
                meshData.AddIndex(0);
                meshData.AddIndex(2);
            }
        }
    }
}
