// Stand-in for TeltaZo.OpenGLInterface (outside OpenGL renderer): meshes handed to the renderer.
// No OpenGL is drawn here; an indexed mesh keeps the vertices, indices and material visibility it
// is given so that they can be read back, and meshes are found by handle as the renderer's are.
using System;
using System.Collections.Generic;

namespace TeltaZo.IwGeometry
{
    /// <summary>
    /// A mesh of points (primitive 0), edges (1) and triangles (2). Each primitive kind has its own
    /// vertices and normals, and an index list and a visibility per material.
    /// </summary>
    public class IndexedOpenGLMesh
    {
        private const int PointPrimitive = 0;
        private const int EdgePrimitive = 1;
        private const int TrianglePrimitive = 2;

        private static readonly Dictionary<int, IndexedOpenGLMesh> s_meshes = new Dictionary<int, IndexedOpenGLMesh>();
        private static int s_lastHandle;

        private sealed class Primitive
        {
            public readonly List<IwVector3f> Vertices = new List<IwVector3f>();
            public readonly List<IwVector3f> Normals = new List<IwVector3f>();
            public readonly SortedDictionary<int, List<int>> Indices = new SortedDictionary<int, List<int>>();
            public readonly Dictionary<int, bool> Visible = new Dictionary<int, bool>();

            public List<int> IndexList(int material)
            {
                List<int> list;
                if (!Indices.TryGetValue(material, out list))
                {
                    list = new List<int>();
                    Indices.Add(material, list);
                }
                return list;
            }
        }

        private readonly Dictionary<int, Primitive> m_primitives = new Dictionary<int, Primitive>();

        public IndexedOpenGLMesh(bool isGizmo)
        {
            lock (s_meshes)
            {
                Handle = ++s_lastHandle;
                s_meshes.Add(Handle, this);
            }
        }

        /// <summary>The renderer's handle of this mesh.</summary>
        public int Handle { get; private set; }

        /// <summary>Releases the mesh with this handle; waitForDraw has no meaning without a draw thread.</summary>
        public static void RemoveMesh(int handle, bool waitForDraw)
        {
            lock (s_meshes)
            {
                s_meshes.Remove(handle);
            }
        }

        private static IndexedOpenGLMesh FromHandle(int handle)
        {
            lock (s_meshes)
            {
                IndexedOpenGLMesh mesh;
                if (!s_meshes.TryGetValue(handle, out mesh))
                {
                    throw new ArgumentException("No mesh has the handle " + handle);
                }
                return mesh;
            }
        }

        private Primitive Get(int primitive)
        {
            Primitive data;
            if (!m_primitives.TryGetValue(primitive, out data))
            {
                data = new Primitive();
                m_primitives.Add(primitive, data);
            }
            return data;
        }

        private static void AddVertices(Primitive data, IwTArray<IwVector3f> points, IwTArray<IwVector3f> normals)
        {
            for (int i = 0; i < points.Size; i++)
            {
                data.Vertices.Add(points[i]);
            }
            if (normals != null)
            {
                for (int i = 0; i < normals.Size; i++)
                {
                    data.Normals.Add(normals[i]);
                }
            }
        }

        // ---- vertices ----

        public void AddTriangles(IwTArray<IwVector3f> points)
        {
            AddVertices(Get(TrianglePrimitive), points, null);
        }

        public void AddTriangles(IwTArray<IwVector3f> points, IwTArray<IwVector3f> normals)
        {
            AddVertices(Get(TrianglePrimitive), points, normals);
        }

        /// <summary>Adds triangle vertices; per-vertex colours only matter to drawing.</summary>
        public void AddColoredTriangles(IwTArray<IwVector3f> points, IwTArray<IwVector3f> colors)
        {
            AddVertices(Get(TrianglePrimitive), points, null);
        }

        public void AddEdges(IwTArray<IwVector3f> points)
        {
            AddVertices(Get(EdgePrimitive), points, null);
        }

        public void AddEdges(IwTArray<IwVector3f> points, IwTArray<IwVector3f> normals)
        {
            AddVertices(Get(EdgePrimitive), points, normals);
        }

        /// <summary>Replaces the point vertices.</summary>
        public void SetVertices(IwTArray<IwVector3f> points)
        {
            Primitive data = Get(PointPrimitive);
            data.Vertices.Clear();
            data.Normals.Clear();
            AddVertices(data, points, null);
        }

        public IwVector3f[] GetVertices(int primitive)
        {
            return Get(primitive).Vertices.ToArray();
        }

        public IwVector3f GetVertexPosition(int primitive, int vertex)
        {
            return Get(primitive).Vertices[vertex];
        }

        public IwVector3f[] GetVertexNormals()
        {
            return Get(TrianglePrimitive).Normals.ToArray();
        }

        /// <summary>The number of vertices of all primitive kinds.</summary>
        public int GetVertexCount()
        {
            int count = 0;
            foreach (Primitive data in m_primitives.Values)
            {
                count += data.Vertices.Count;
            }
            return count;
        }

        /// <summary>Copies the vertices (and normals if asked) of a primitive kind of another mesh after this mesh's.</summary>
        public void CopyVerticesIntoFrom(int sourceHandle, int primitive, bool withNormals)
        {
            Primitive source = FromHandle(sourceHandle).Get(primitive);
            Primitive target = Get(primitive);
            target.Vertices.AddRange(source.Vertices);
            if (withNormals)
            {
                target.Normals.AddRange(source.Normals);
            }
        }

        /// <summary>Appends this mesh's vertices and indices of a primitive kind to another mesh, renumbering the indices.</summary>
        public void MergeInto(int targetHandle, int primitive)
        {
            Primitive source = Get(primitive);
            Primitive target = FromHandle(targetHandle).Get(primitive);
            int offset = target.Vertices.Count;
            target.Vertices.AddRange(source.Vertices);
            target.Normals.AddRange(source.Normals);
            foreach (KeyValuePair<int, List<int>> list in source.Indices)
            {
                List<int> targetList = target.IndexList(list.Key);
                foreach (int index in list.Value)
                {
                    targetList.Add(index + offset);
                }
            }
        }

        // ---- indices ----

        /// <summary>Empties the index list of one material, creating it if needed.</summary>
        public void SetIndexSize(int primitive, int material)
        {
            Get(primitive).IndexList(material).Clear();
        }

        public void AddIndices(int primitive, int material, IwTArray<int> indices)
        {
            List<int> list = Get(primitive).IndexList(material);
            for (int i = 0; i < indices.Size; i++)
            {
                list.Add(indices[i]);
            }
        }

        /// <summary>Empties the index lists of every material of a primitive kind.</summary>
        public void ResetIndices(int primitive)
        {
            foreach (List<int> list in Get(primitive).Indices.Values)
            {
                list.Clear();
            }
        }

        /// <summary>Moves every index of a primitive kind to one material.</summary>
        public void SetAllToMaterial(int primitive, int material)
        {
            Primitive data = Get(primitive);
            List<int> all = new List<int>();
            foreach (List<int> list in data.Indices.Values)
            {
                all.AddRange(list);
                list.Clear();
            }
            data.IndexList(material).AddRange(all);
        }

        /// <summary>The number of indices of a primitive kind, over all materials.</summary>
        public int GetIndicesCount(int primitive)
        {
            int count = 0;
            foreach (List<int> list in Get(primitive).Indices.Values)
            {
                count += list.Count;
            }
            return count;
        }

        /// <summary>Copies the indices of a primitive kind, material by material, to the buffer.</summary>
        public unsafe void GetIndices(int primitive, int* buffer)
        {
            int position = 0;
            foreach (List<int> list in Get(primitive).Indices.Values)
            {
                foreach (int index in list)
                {
                    buffer[position++] = index;
                }
            }
        }

        /// <summary>The number of triangles, of visible materials only if asked.</summary>
        public int GetFaceCount(bool visibleOnly)
        {
            Primitive data = Get(TrianglePrimitive);
            int count = 0;
            foreach (KeyValuePair<int, List<int>> list in data.Indices)
            {
                bool visible;
                if (visibleOnly && data.Visible.TryGetValue(list.Key, out visible) && !visible)
                {
                    continue;
                }
                count += list.Value.Count / 3;
            }
            return count;
        }

        // ---- materials and display settings ----

        public void SetMaterialVisibility(int primitive, int material, bool visible)
        {
            Get(primitive).Visible[material] = visible;
        }

        // The settings below only change how a mesh is drawn, and nothing is drawn here.

        public void SetMaterial(int primitive, int material, object color) { }

        public void OverrideColor(int primitive, int material, bool overridden) { }

        public void SetVertexColor(int vertex, IwVector3f color) { }

        public void SetVertexWeight(int vertex, float weight) { }

        public void SetVertexSize(int material, float size) { }

        public void ScaleVertexSize(int material, float factor) { }

        public void ScaleEdgeWidth(int material, float factor) { }

        public void SetTransparency(double transparency) { }

        public void SetModelViewMatrix(float[] matrix) { }

        public void SetBackwardOffset(double offset) { }

        public void ResetBackwardOffset() { }

        public void SetCylinderRadius(double radius) { }

        public void SetCylinderScaleFactor(int factor) { }

        public void DrawAsGizmo(bool asGizmo) { }

        public void DrawOverReferenceGeom(bool overReference) { }

        public void DrawEdgesAsCylinders(bool asCylinders) { }

        public void DrawEdgesAsArrows(bool asArrows) { }

        public void DrawEdgesAsArrows(bool asArrows, bool atBothEnds) { }

        public void DrawPointsAsSpheres(bool asSpheres) { }

        public void Draw(bool forPicking) { }
    }

    /// <summary>A list of coloured points and edges handed to the renderer; only its model-view matrix is kept.</summary>
    public class OpenGLMesh
    {
        private static readonly Dictionary<int, OpenGLMesh> s_lists = new Dictionary<int, OpenGLMesh>();
        private static int s_lastHandle;

        private float[] m_modelView = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public OpenGLMesh()
        {
            lock (s_lists)
            {
                Handle = ++s_lastHandle;
                s_lists.Add(Handle, this);
            }
        }

        public int Handle { get; private set; }

        public static void RemovePrimitiveList(int handle)
        {
            lock (s_lists)
            {
                s_lists.Remove(handle);
            }
        }

        // Points and edges only matter to drawing, and nothing is drawn here.

        public void AddVertex(IwVector3f position, IwVector3f color, bool isTemporary) { }

        public void AddEdge(IwVector3f start, IwVector3f end, IwVector3f startColor, IwVector3f endColor, bool isTemporary) { }

        public void Reset(int capacity) { }

        public void SetModelViewMatrix(float[] matrix)
        {
            m_modelView = (float[])matrix.Clone();
        }

        /// <summary>Copies the last model-view matrix set (identity at first) into the 16 slots given.</summary>
        public void GetModelViewMatrix(double[] matrix)
        {
            for (int i = 0; i < 16; i++)
            {
                matrix[i] = m_modelView[i];
            }
        }

        /// <summary>There is no OpenGL context here, so nothing is drawn.</summary>
        public void Draw()
        {
        }
    }
}
