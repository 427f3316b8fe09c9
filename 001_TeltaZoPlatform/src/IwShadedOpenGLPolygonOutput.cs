/*
 * Collects tessellated polygons from a polygon output callback and turns them into OpenGL meshes.
 * OutputPolygon may be called from several threads. Each thread appends triangles to its own
 * ThreadShadedMeshData, found or created under a lock. CompletedPolygonOutput must run after all
 * polygon output has finished; it concatenates those per-thread buffers into one indexed shaded
 * mesh and, optionally, a wireframe mesh. OutputMesh instead hands whole per-face meshes to the
 * face graphics caches, and the static helpers build indexed meshes from raw arrays, drop
 * triangles from an existing mesh, and extrude a polyline into a tube.
 */
using System;
using System.Collections.Generic;

using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
    /// <summary>
    /// 
    /// </summary>
    internal class IwShadedOpenGLPolygonOutput : IwPolygonOutputCallback
    {
        /// <summary>
        /// Slot numbers of the index buffers inside IndexedOpenGLMesh: edge indices go to slot 1
        /// and triangle indices to slot 2. Every method here uses the same slots, so a mesh built
        /// by one of them can be read back by DeleteFacesFromOpenGLMesh.
        /// </summary>
        private const int EdgeIndexBuffer = 1;
        private const int FaceIndexBuffer = 2;
        /// <summary>
        /// Polygon type codes accepted by OutputPolygon; any other code fails an assertion there.
        /// </summary>
        private const int TrianglePolygon = 0;
        private const int QuadPolygon = 1;

        public IwFaceGraphicsCacheContainer CacheContainer { get; set; }
        public IwBrep OriginalBrep { get; set; }
        /// <summary>
        /// Set to false by the constructor. Only when a caller sets it true before
        /// CompletedPolygonOutput are per-thread wireframe points merged and the wireframe mesh
        /// generated.
        /// </summary>
        public bool GenerateWireMesh { get; set; }
        public OglShadedGraphicsCacheMesh CurrentMesh { get; set; }
        public OglScreenSpaceEdgeGCM WireframeMesh { get; set; }
        public bool GenerateNormals { get; set; }
        /// <summary>
        /// One set of buffers per calling thread, so concurrent OutputPolygon calls never append to
        /// the same arrays; the lock in GetOrCreateMyThreadMeshData guards only the dictionary
        /// itself.
        /// </summary>
        protected Dictionary<System.Threading.Thread, ThreadShadedMeshData> meshDataThreadMap = new Dictionary<System.Threading.Thread, ThreadShadedMeshData>(32);

        /// <summary>
        /// Faces in the order OutputMesh received them.
        /// </summary>
        public IwTArray<IwFace> m_facesOutput = new IwTArray<IwFace>();

        public IwShadedOpenGLPolygonOutput(IwFaceGraphicsCacheContainer cacheOwner, IwBrep origBrep)
        {
            CacheContainer = cacheOwner;
            OriginalBrep = origBrep;
            GenerateWireMesh = false;
        }

        /// <summary>
        /// 
        /// </summary>
        public override void CompletedPolygonOutput()
        {
            // The wireframe mesh is recreated on every call, even when GenerateWireMesh is false,
            // so it never keeps points from an earlier call.
            WireframeMesh = new OglScreenSpaceEdgeGCM(System.Windows.Media.Colors.Black, GraphicsCacheObjType.Edges, false);
            IwTArray<IwVector3f> points = new IwTArray<IwVector3f>();
            IwTArray<IwVector3f> normals = new IwTArray<IwVector3f>();
            IwTArray<int> indices = new IwTArray<int>();
            int indexOffset = 0;
            
            // Each thread numbered its vertices from zero, so its indices are shifted by the
            // number of vertices merged before it. Example: if the first thread held 4 vertices,
            // the second thread's index 0 becomes 4 and its index 2 becomes 6. Points and normals
            // are appended in the same loop order, which keeps indices and vertices aligned.
            foreach (ThreadShadedMeshData md in meshDataThreadMap.Values)
            {
                IwTArray<int> inds = md.indexBuffer;
                int isize = inds.Size;
                for (int i = 0; i < isize; i++)
                {
                    indices.Add(inds[i] + indexOffset);
                }
                points.Append(md.vertexBuffer);
                normals.Append(md.normalBuffer);

                if (GenerateWireMesh)
                    WireframeMesh.Points.Append(md.wireframePoints);

                indexOffset += md.vertexBuffer.GetSize();
            }


            // The merged points and normals become the triangle vertices, and the face index slot
            // is sized to zero before the merged indices are written into it.
            IndexedOpenGLMesh mesh = new IndexedOpenGLMesh(false);
            mesh.AddTriangles(points, normals);
            mesh.SetIndexSize(FaceIndexBuffer, 0);
            mesh.AddIndices(FaceIndexBuffer, 0, indices);

            CurrentMesh =  new OglShadedGraphicsCacheMesh(mesh, System.Windows.Media.Colors.Beige, GraphicsCacheObjType.Faces, true);
            
            if (GenerateWireMesh)
            {
                WireframeMesh.GenerateMesh(null);
            }
        }

        /// <summary>
        /// Returns the calling thread's buffers, creating and registering them on that thread's
        /// first call; later calls from the same thread get the same object.
        /// </summary>
        public ThreadShadedMeshData GetOrCreateMyThreadMeshData()
        {
            ThreadShadedMeshData container = null;
            lock (((System.Collections.ICollection)meshDataThreadMap).SyncRoot)
            {
                if (!meshDataThreadMap.ContainsKey(System.Threading.Thread.CurrentThread))
                {
                    container = new ThreadShadedMeshData();
                    meshDataThreadMap.Add(System.Threading.Thread.CurrentThread, container);
                }
                else
                {
                    container = meshDataThreadMap[System.Threading.Thread.CurrentThread];
                }
            }
            return container;
               
        }
        
        /// <summary>
        /// Deletes the faces from open GL mesh.
        /// </summary>
        /// <param name="meshToEdit">The mesh to edit.</param>
        /// <param name="facesToRemove">The faces to remove.</param>
        public static IndexedOpenGLMesh DeleteFacesFromOpenGLMesh(IndexedOpenGLMesh meshToEdit, IwTArray<int> facesToRemove)
        {            
            // Expects a triangle list, in which face number f owns indices 3f, 3f+1 and 3f+2 of
            // the face buffer. Returns null when the mesh has no face indices, which also keeps
            // &indices[0] from addressing an empty array.
            int indexCount = meshToEdit.GetIndicesCount(FaceIndexBuffer);
            if (indexCount == 0) return null;
            
            int[] indices = new int[indexCount];
            unsafe
            {
                // The array is pinned so the mesh can copy its indices straight into managed
                // memory.
                fixed (int* t = &indices[0])
                {
                    meshToEdit.GetIndices(FaceIndexBuffer, t);
                }
            }

            IndexedOpenGLMesh oglmesh = new IndexedOpenGLMesh(false);
            IwTArray<int> newIndices = new IwTArray<int>();

            // Removed faces are marked with int.MaxValue and skipped in the compaction below, so
            // naming a face twice only marks it twice. Example: removing face 1 drops indices 3, 4
            // and 5, and every later triangle moves up by one.
            for (int j = 0; j < facesToRemove.Size; ++j)
            {
                int fid = facesToRemove[j];
                indices[fid * 3] = int.MaxValue;
                indices[fid * 3 + 1] = int.MaxValue;
                indices[fid * 3 + 2] = int.MaxValue;
            }

            for (int j = 0; j < indexCount; ++j)
            {
                int id = indices[j];
                if (id != int.MaxValue)
                {
                    newIndices.Add(id);
                }
            }

            oglmesh.SetIndexSize(FaceIndexBuffer, 0);
            oglmesh.AddIndices(FaceIndexBuffer, 0, newIndices);
            // The kept indices are not renumbered, so the new mesh takes its vertices from the
            // source mesh's handle for them to address.
            oglmesh.CopyVerticesIntoFrom(meshToEdit.Handle, FaceIndexBuffer, true);
            
            return oglmesh;
        }

        public static IndexedOpenGLMesh MakeScreenSpacePolyline(IwTArray<IwVector3d> points, double radius)
        {
            // Needs at least one segment and a radius of at least EffectiveZero; otherwise no mesh
            // is built.
            if (points.Size < 2) return null;
            if (radius < IwMath.EffectiveZero) return null;

            // Each tube cross-section is an octagon of 8 vertices. The count is one ring per point
            // plus a start-cap ring and an end-cap ring, e.g. 3 points give 8*3 + 16 = 40
            // vertices.
            int num_stacks = 8;
            int num_verts = (num_stacks * points.GetSize()) + (num_stacks * 2);

            IwTArray<IwVector3f> surface_points = new IwTArray<IwVector3f>();
            IwTArray<IwVector3f> surface_normals = new IwTArray<IwVector3f>();
            surface_points.SetSize(num_verts);
            surface_normals.SetSize(num_verts);

            //generate wire mesh
            int idx = 0;
            IwVector3d last_c_vec = new IwVector3d();
            for (int i = 0; i < points.GetSize(); ++i)
            {
                // The ring's axis is the sum of the incoming and outgoing segment vectors. An
                // inner point thus uses the combined direction of its two segments, and an end
                // point uses its single segment. A point whose sum is near zero gets no ring.
                IwVector3d v = points[i];
                IwVector3d c_vec = new IwVector3d(0, 0, 0);
                if (i > 0)
                    c_vec = v - points[i - 1];

                if (i + 1 < points.GetSize())
                    c_vec += points[i + 1] - v;

                if (c_vec.LengthSquared() < IwMath.EffectiveZeroSquared) continue;

                c_vec.Unitize();

                if (i == 0)
                    c_vec.MakeUnitOrthoVectors(null, out IwVector3d t, out IwVector3d n, out IwVector3d b);

                // The previous ring's normal n2 is passed as the reference vector, so each ring's
                // frame is built from the one before it rather than independently.
                c_vec.MakeUnitOrthoVectors(last_c_vec, out IwVector3d t2, out IwVector3d n2, out IwVector3d b2);

                last_c_vec = n2;

                IwAxis2Placement ccs = new IwAxis2Placement(false);
                // The ring is produced by rotating a starting point by 2π/8 radians (45 degrees)
                // about the axis t2 through v, seven times.
                double rotation_angle_rad = 2.0 * Math.PI / num_stacks;
                ccs.RotateAboutAxisAtPointDegrees(IwMath.RadiansToDegrees(rotation_angle_rad), v, t2);

                IwVector3d vw = v + radius * n2;

                // The first point also gets a start-cap ring of the same 8 positions, every normal
                // facing backward along -c_vec; it occupies vertices 0 to 7.
                if (i == 0)
                {
                    IwVector3d vn = -c_vec;

                    surface_points[idx] = (IwVector3f)vw;
                    surface_normals[idx++] = (IwVector3f)vn;

                    for (int j = 0; j < num_stacks - 1; ++j)
                    {
                        vw = ccs.TransformPoint(vw);
                        surface_points[idx] = (IwVector3f)vw;
                        surface_normals[idx++] = (IwVector3f)vn;
                    }
                }

                // Side ring: the first vertex is v + radius·n2 with normal n2, and each other
                // vertex gets the unit vector from v to itself, giving outward radial normals.
                vw = v + radius * n2;

                surface_points[idx] = (IwVector3f)vw;
                surface_normals[idx++] = (IwVector3f)n2;

                for (int j = 0; j < num_stacks - 1; ++j)
                {
                    vw = ccs.TransformPoint(vw);
                    surface_points[idx] = (IwVector3f)vw;
                    IwVector3d vn = vw - v;
                    vn.Unitize();
                    surface_normals[idx++] = (IwVector3f)vn;
                }

                // The last point adds an end-cap ring whose normals all point forward along c_vec.
                // It starts from the last rotated side vertex, so it holds the same 8 positions
                // shifted one step round.
                if (i == (points.GetSize() - 1))
                {
                    surface_points[idx] = (IwVector3f)vw;
                    surface_normals[idx++] = (IwVector3f)c_vec;

                    for (int j = 0; j < num_stacks - 1; ++j)
                    {
                        vw = ccs.TransformPoint(vw);
                        surface_points[idx] = (IwVector3f)vw;
                        surface_normals[idx++] = (IwVector3f)c_vec;
                    }
                }
            }

            if (idx == 0) return null;
            // An octagon cap is fanned into 8 - 2 = 6 triangles.
            int num_capfaces = num_stacks - 2;
            int num_faces = num_capfaces * 2 + num_stacks * 2 * points.GetSize() - 1;
            IwTArray<int> indices = new IwTArray<int>();
            indices.SetSize(num_faces * 3);

            int ct = 0;
            // Start-cap fan (0, i+1, i+2) over vertices 0 to 7.
            for (int i = 0; i < num_capfaces; ++i)
            {
                indices[ct++] = 0;
                indices[ct++] = i + 1;
                indices[ct++] = i + 2;
            }

            // Side rings start after the 8 start-cap vertices. Each of the 8 quads between ring a
            // at offset and ring b 8 further on becomes triangles (a_j, a_j+1, b_j+1) and (b_j+1,
            // b_j, a_j), with j+1 wrapping from 7 to 0.
            int offset = num_stacks;
            for (int i = 0; i < points.GetSize() - 1; ++i)
            {
                for (int j = 0; j < num_stacks; ++j)
                {
                    indices[ct++] = offset + j;
                    indices[ct++] = offset + ((j + 1) % num_stacks);
                    indices[ct++] = offset + num_stacks + ((j + 1) % num_stacks);
                    indices[ct++] = offset + num_stacks + ((j + 1) % num_stacks);
                    indices[ct++] = offset + num_stacks + j;
                    indices[ct++] = offset + j;
                }
                offset += num_stacks;
            }

            // After the loop, offset points at the last side ring, and adding 8 lands on the
            // end-cap ring. Example: with 3 points, 8 + 2*8 + 8 = 32, so the cap holds vertices 32
            // to 39.
            offset += num_stacks;
            for (int i = 0; i < num_capfaces; ++i)
            {
                indices[ct++] = offset;
                indices[ct++] = offset + i + 1;
                indices[ct++] = offset + i + 2;
            }

            // The tube is stored as edge geometry in the edge index slot, not the face slot.
            IndexedOpenGLMesh m = new IndexedOpenGLMesh(false);

            m.AddEdges(surface_points, surface_normals);
            m.SetIndexSize(EdgeIndexBuffer, 0);
            m.AddIndices(EdgeIndexBuffer, 0, indices);
            return m;
        }

        /// <summary>
        /// Generates the open GL mesh.
        /// </summary>
        /// <param name="indices">The indices.</param>
        /// <param name="points">The points.</param>
        /// <param name="optNormals">The optional normals.</param>
        /// <param name="isGizmo">if set to <c>true</c> [is gizmo].</param>
        /// <param name="verbose">if set to <c>true</c> [verbose].</param>
        /// <returns></returns>
        public static IndexedOpenGLMesh GenerateOpenGLMesh(IwTArray<int> indices, IwTArray<IwVector3f> points, IwTArray<IwVector3f> optNormals = null, bool isGizmo = false, bool verbose = false)
        {
            int numPoints = points.Size;
            int numIndices = indices.Size;
            // Returns null when either array is empty. Without optNormals, only positions are
            // passed to AddTriangles.
            if (numIndices == 0 || numPoints == 0) return null;

            IndexedOpenGLMesh oglmesh = new IndexedOpenGLMesh(isGizmo);

            if (optNormals == null)
                oglmesh.AddTriangles(points);
            else
                oglmesh.AddTriangles(points, optNormals);

            oglmesh.SetIndexSize(FaceIndexBuffer, 0);
            oglmesh.AddIndices(FaceIndexBuffer, 0, indices);
            
            return oglmesh;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="rPolygonVertexCounts"></param>
        /// <param name="rPolygonVertexIndices"></param>
        /// <param name="normalIndices"></param>
        /// <param name="textureIndices"></param>
        /// <param name="rPolygon3DPoints"></param>
        /// <param name="rSurfaceNormals"></param>
        /// <param name="texturePoints"></param>
        /// <param name="pFace"></param>
        /// <param name="rEdgeVisibility"></param>
        /// <param name="optEdgeuses"></param>
        /// <param name="optPolyFaces"></param>
        public override void OutputMesh(IwTArray<int> rPolygonVertexCounts, IwTArray<int> rPolygonVertexIndices, IwTArray<int> normalIndices, IwTArray<int> textureIndices, IwTArray<IwVector3d> rPolygon3DPoints, IwTArray<IwVector3d> rSurfaceNormals, IwTArray<IwVector2d> texturePoints, IwFace pFace, IwTArray<bool> rEdgeVisibility, IwTArray<IwEdgeuse> optEdgeuses = null, IwTArray<IwFace> optPolyFaces = null)
        {
            // A null face fails an assertion before its UniqueId is read.
            if (pFace == null) IwAssert.Fails();
            // Each face's mesh is kept in a cache keyed by the face's unique id. A new cache entry
            // is created when the container has none for that id. The entry is then updated with
            // the face's polygons, points, normals, texture points, edge visibility and optional
            // edge uses.
            IwFaceGraphicsCacheAttribute cache = CacheContainer.GetCacheFromFaceID(pFace.UniqueId);
            if (cache == null)
            {
                cache = new IwFaceGraphicsCacheAttribute(CacheContainer, pFace.UniqueId);
            }
            cache.UpdateMesh(rPolygonVertexCounts, rPolygonVertexIndices, rPolygon3DPoints, rSurfaceNormals, texturePoints, rEdgeVisibility, optEdgeuses);
            m_facesOutput.Add(pFace);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lPolygonType"></param>
        /// <param name="lNumPoints"></param>
        /// <param name="aPolygonPoints"></param>
        /// <param name="aPolygonNormals"></param>
        /// <param name="aPolygonUVPoints"></param>
        /// <param name="pSurface"></param>
        public override void OutputPolygon(int lPolygonType, int lNumPoints, IwVector3d[] aPolygonPoints, IwVector3d[] aPolygonNormals, IwVector2d[] aPolygonUVPoints, IwSurface pSurface)
        {
            int kPoints = 0;
            // Only triangles and quads are accepted; any other type code fails an assertion.
            if (lPolygonType == QuadPolygon)
                kPoints = 4;
            else if (lPolygonType == TrianglePolygon)
                kPoints = 3;
            else
                IwAssert.Fails();
            
            ThreadShadedMeshData meshData = GetOrCreateMyThreadMeshData();
            // Sets this thread's index offset to its current vertex count, so the polygon's local
            // indices 0 to k-1 address the vertices added next.
            meshData.OffsetIndices();
            for (int i = 0; i < kPoints; ++i)
            {
                meshData.AddVertex((IwVector3f)aPolygonPoints[i], (IwVector3f)aPolygonNormals[i]);
                meshData.AddIndex(i);
            }
            // A quad's indices 0, 1, 2, 3 are followed by 0 and 2. The triangle list reads these
            // as triangles (0,1,2) and (3,0,2), which share the 0–2 diagonal.
            if (kPoints == 4)
            {
                meshData.AddIndex(0);
                meshData.AddIndex(2);
            }
        }
    }
}
