/*
 * Collects wireframe edges that polygon output callbacks emit per face into per-thread buffers,
 * then merges them into one Direct3D 9 mesh of position-and-color vertices. Each calling thread
 * gets its own DxThreadColoredMeshData from a dictionary keyed by Thread, so OutputFaceWireframe
 * calls on different threads write to separate buffers. CompletedPolygonOutput concatenates the
 * buffers of every thread, shifts indices by the vertex count of the threads before it, and stores
 * the result in CurrentMesh. It reads what OutputFaceWireframe buffered, so it has to run after
 * those calls. GenerateDirectXMesh is a separate static helper that builds a red single-subset
 * mesh from flat index and point arrays.
 */
namespace TeltaZo.Platform
{
    using System.Collections.Generic;
    using System.Threading;

    using TeltaZo.IwGeometry;
    using SlimDX;
    using SlimDX.Direct3D9;
    
    using System.Drawing;

    internal class IwColoredDirectXPolygonOutput : IwPolygonOutputCallback
    {
        /// <summary>
        /// Maps each thread to its own buffers. The capacity of 32 is only the initial size, and
        /// more threads grow the dictionary.
        /// </summary>
        private Dictionary<Thread, DxThreadColoredMeshData> meshDataThreadMap = new Dictionary<Thread, DxThreadColoredMeshData>(32);
        
        public Mesh CurrentMesh;


        /// <summary>
        /// Lookup and insertion both happen under the dictionary's SyncRoot, so first calls from
        /// different threads are serialized. Each thread then works only on its own entry.
        /// </summary>
        public DxThreadColoredMeshData GetOrCreateMyThreadMeshData()
        {
            DxThreadColoredMeshData meshData = null;

            lock(((System.Collections.ICollection)meshDataThreadMap).SyncRoot)
            {
                if (!meshDataThreadMap.ContainsKey(Thread.CurrentThread))
                {
                    meshData = new DxThreadColoredMeshData();
                    meshDataThreadMap.Add(Thread.CurrentThread, meshData);
                }
                else
                {
                    meshData = meshDataThreadMap[Thread.CurrentThread];
                }
            }
            
            return meshData;
        }

        /// <summary>
        /// Returns null for an empty point list. indices is read as a flat triangle list whose size
        /// is the index count, so 9 indices give 3 faces.
        /// </summary>
        public static Mesh GenerateDirectXMesh(IwTArray<int> indices, IwTArray<Vector3> points, bool verbose = false)
        {
            if(points.Size == 0)
                return null;

            CustomVertex.PositionColored[] verts = new CustomVertex.PositionColored[points.Size];
            int numVertices = points.Size;
            //create custom vertex list
            Vector3[] perVertexData = points.GetDataArray();
            for(int i = 0;i < numVertices;i++)
            {
                CustomVertex.PositionColored vertex = new CustomVertex.PositionColored();
                vertex.Position = perVertexData[i];
                // Every vertex gets the same red color, and no color is taken from the input.
                vertex.Color = Color.Red.ToArgb();
                verts[i] = vertex;
            }

            int numTriangles = indices.Size;
            int[] perIndexData = indices.GetDataArray();

            //Write vertex and triangle positions to mesh
            Mesh mesh = new Mesh(Global.Device, numTriangles / 3, numVertices, MeshFlags.Dynamic | MeshFlags.Use32Bit,
                                 CustomVertex.PositionColored.Format);



            DataStream vertexStream = mesh.LockVertexBuffer(LockFlags.None);
            vertexStream.WriteRange(verts);
            mesh.UnlockVertexBuffer();

            DataStream indexStream = mesh.LockIndexBuffer(LockFlags.None);
            // Writes all indices. numTriangles holds the index count here, not the triangle count.
            indexStream.WriteRange(perIndexData, 0, numTriangles);
            mesh.UnlockIndexBuffer();

            DataStream attributeStream = mesh.LockAttributeBuffer(LockFlags.None);
            // One attribute per face, all 0, so the whole mesh is a single subset.
            for(int i = 0;i < numTriangles / 3;i++)
            {
                attributeStream.Write((uint)0);
            }
            mesh.UnlockAttributeBuffer();
            return mesh;
        }

        public override void OutputFaceWireframe(IwFace pFace, IwTArray<int> vertexIndices, IwTArray<IwVector3d> cr3DPoints)
        {
            var wireMeshThread = GetOrCreateMyThreadMeshData();
            var numValues = vertexIndices.GetSize();
            // Indices come in pairs, one pair per edge. Integer division drops an odd trailing
            // index.
            var numPoints = numValues / 2;
            // Called before this face's indices and points are added. CompletedPolygonOutput
            // offsets indices only between threads, never between faces of one thread.
            wireMeshThread.OffsetIndices();
            for(int k = 0;k < numPoints;k++)
            {
                int id = k * 2;
                int index1 = vertexIndices[id];
                int index2 = vertexIndices[id + 1];
                // Each edge becomes the degenerate triangle (a, b, a), so a triangle-list mesh can
                // carry line data. For example, pair (4, 7) adds 4, 7, 4.
                wireMeshThread.AddIndex(index1);
                wireMeshThread.AddIndex(index2);
                wireMeshThread.AddIndex(index1);
            }
            for(int i = 0;i < cr3DPoints.Size;i++)
            {
                wireMeshThread.AddVertex(cr3DPoints[i], Color.Red);
            }
        }

        public override void CompletedPolygonOutput()
        {
            IwTArray<IwVector3d> allVertices = new IwTArray<IwVector3d>();
            IwTArray<Color> allColors = new IwTArray<Color>();
            IwTArray<int> allIndices = new IwTArray<int>();
            int vertexOffset = 0;

            // Threads are merged in dictionary order. vertexOffset is the vertex count of all
            // earlier threads, so if the first thread has 10 vertices, the second thread's index 0
            // becomes 10.
            foreach(DxThreadColoredMeshData meshData in meshDataThreadMap.Values)
            {
                IwTArray<int> threadIndices = meshData.indexBuffer;
                foreach(int index in threadIndices)
                {
                    allIndices.Add(index + vertexOffset);
                }
                allVertices.Append(meshData.vertexBuffer);
                allColors.Append(meshData.colorBuffer);
                vertexOffset += meshData.vertexBuffer.GetSize();
            }

            IwDisplayList<CustomVertex.PositionColoredDouble> displayList = new IwDisplayList<CustomVertex.PositionColoredDouble>();
            int numVertices = allVertices.Size;
            IwVector3d[] vertices = allVertices.GetDataArray();
            for(int i = 0;i < numVertices;i++)
            {
                IwVector3d currVertex = vertices[i];
                CustomVertex.PositionColoredDouble vertex = new CustomVertex.PositionColoredDouble();
                // Positions are narrowed from double to float.
                vertex.Position = new Vector3((float)currVertex.x, (float)currVertex.y, (float)currVertex.z);
                // Colors are read at the same position as vertices, so each thread's colorBuffer
                // must be as long as its vertexBuffer.
                vertex.Color = allColors[i].ToArgb();
                displayList.Add(vertex);
            }

            int numIndices = allIndices.Size;
            int[] indexData = allIndices.GetDataArray();
            int[] meshIndices = new int[numIndices];
            for(int i = 0;i < numIndices;i++)
            {
                meshIndices[i] = indexData[i];
            }

            // The face count is the merged index count divided by three, which matches the
            // three-index groups written by OutputFaceWireframe.
            Mesh mesh = new Mesh(Global.Device, numIndices / 3, numVertices, MeshFlags.Dynamic | MeshFlags.Use32Bit,
                                 CustomVertex.PositionColoredDouble.Format);

            DataStream vertexStream = mesh.LockVertexBuffer(LockFlags.None);
            vertexStream.WriteRange(displayList.GetByteArray());
            mesh.UnlockVertexBuffer();

            DataStream indexStream = mesh.LockIndexBuffer(LockFlags.None);
            indexStream.WriteRange(meshIndices);
            mesh.UnlockIndexBuffer();

            DataStream attributeStream = mesh.LockAttributeBuffer(LockFlags.None);
            for(int i = 0;i < meshIndices.Length / 3;i++)
            {
                attributeStream.Write((uint)0);
            }
            mesh.UnlockAttributeBuffer();
            CurrentMesh = mesh;
        }
    }
}
