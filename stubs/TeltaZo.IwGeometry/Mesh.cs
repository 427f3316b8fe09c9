// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): indexed polygon mesh with face
// clusters. The mesh keeps its arrays and answers topology queries from them; it reads Wavefront
// OBJ files (points, faces, normals); merging faces in is not done.
using System;
using System.Collections.Generic;

namespace TeltaZo.IwGeometry
{
    /// <summary>Half-edge of a mesh face: from startVertex to the next corner of faceIndex.
    /// radialEdgeIndex is the opposite half-edge, or -1 on a boundary.</summary>
    [Serializable]
    public class IwMeshEdge
    {
        public int startVertex;
        public int endVertex;
        public int faceIndex;
        public int radialEdgeIndex = -1;
    }

    /// <summary>Faces of a mesh that belong together, with the plane fitted to them if any.</summary>
    [Serializable]
    public class IwMeshFaceCluster
    {
        public IwTArray<int> Faces { get; } = new IwTArray<int>();
        public IwBSPlane Surface { get; set; }
    }

    /// <summary>A face of a mesh as a selectable element; its id is the face index + 1.</summary>
    public class IwMeshFace : IIdentifiable
    {
        public IwMeshFace(IwMesh mesh, int index)
        {
            Index = index;
        }

        public int Index { get; }
        public int UniqueId => Index + 1;
    }

    /// <summary>A vertex of a mesh as a selectable element; its id is the vertex index + 1.</summary>
    public class IwMeshVertex : IIdentifiable
    {
        public IwMeshVertex(IwMesh mesh, int index)
        {
            Mesh = mesh;
            Index = index;
        }

        public IwMesh Mesh { get; }
        public int Index { get; }
        public int UniqueId => Index + 1;
        public IwVector3d Point => Mesh.VertexPoints[Index];
    }

    [Serializable]
    public class IwMesh : IwAObject
    {
        public double Tolerance { get; set; }

        public IwTArray<IwVector3d> VertexPoints { get; } = new IwTArray<IwVector3d>();
        public IwTArray<ListNodeBitFlags> VertexBitFlags { get; } = new IwTArray<ListNodeBitFlags>();
        /// <summary>Loose vertices shown as points.</summary>
        public IwTArray<int> VertexIndices { get; } = new IwTArray<int>();

        public IwTArray<int> FaceVertexCounts { get; } = new IwTArray<int>();
        public IwTArray<int> FaceVertexIndicies { get; } = new IwTArray<int>();
        public IwTArray<int> FaceNormalIndicies { get; } = new IwTArray<int>();
        public IwTArray<ListNodeBitFlags> FaceBitFlags { get; } = new IwTArray<ListNodeBitFlags>();
        public IwTArray<int> FaceMaterialIDs { get; } = new IwTArray<int>();
        public IwTArray<IwVector3d> NormalVectors { get; } = new IwTArray<IwVector3d>();
        /// <summary>True when NormalVectors[i] is the normal of VertexPoints[i].</summary>
        public bool OneToOneNormals { get; set; }

        /// <summary>Polylines drawn as edges: EdgeVertexCounts[i] indices from EdgeVertexStarts[i].</summary>
        public IwTArray<int> EdgeVertexCounts { get; } = new IwTArray<int>();
        public IwTArray<int> EdgeVertexStarts { get; } = new IwTArray<int>();
        public IwTArray<int> EdgeVertexIndices { get; } = new IwTArray<int>();
        public IwTArray<ListNodeBitFlags> EdgeBitFlags { get; } = new IwTArray<ListNodeBitFlags>();

        public IwTArray<IwMeshEdge> MeshEdges { get; } = new IwTArray<IwMeshEdge>();
        public IwTArray<IwMeshFaceCluster> FaceClusters { get; } = new IwTArray<IwMeshFaceCluster>();
        /// <summary>Cluster of each face, by face index.</summary>
        public Dictionary<int, IwMeshFaceCluster> FaceClusterTable { get; } = new Dictionary<int, IwMeshFaceCluster>();

        public int NumberOfFaces => FaceVertexCounts.Size;

        /// <summary>
        /// The points and faces of an OBJ file (all its groups) as one mesh, every face shown. The
        /// file's normals (vn) are kept when every face corner names one; otherwise the mesh has none.
        /// </summary>
        public static void ReadFromWavefrontObjFile(string fileName, double tolerance, ref IwMesh mesh, IwProgressTracker progress)
        {
            mesh = new IwMesh { Tolerance = tolerance };
            WavefrontObjFile file = WavefrontObjFile.Read(fileName);
            foreach (IwVector3d p in file.Points)
                mesh.VertexPoints.Add(p);
            bool withNormals = file.Normals.Count > 0;
            foreach (WavefrontObjFile.Group group in file.Groups)
            {
                for (int f = 0; f < group.Faces.Count; f++)
                {
                    mesh.FaceVertexCounts.Add(group.Faces[f].Length);
                    mesh.FaceBitFlags.Add(ListNodeBitFlags.None);
                    foreach (int i in group.Faces[f])
                        mesh.FaceVertexIndicies.Add(i);
                    foreach (int n in group.FaceNormals[f])
                    {
                        withNormals &= n >= 0;
                        mesh.FaceNormalIndicies.Add(n);
                    }
                }
            }
            if (withNormals)
            {
                foreach (IwVector3d n in file.Normals)
                    mesh.NormalVectors.Add(n);
            }
            else
            {
                mesh.FaceNormalIndicies.ReSet();
            }
        }

        /// <summary>Merging poly faces into the mesh is not done here.</summary>
        public void AddToMesh<T>(IwTArray<T> faces) where T : IwAObject { }

        public IwMeshVertex GetVertexFromID(int id) => id >= 1 && id <= VertexPoints.Size ? new IwMeshVertex(this, id - 1) : null;

        public IwMeshFace GetFaceFromID(int id) => id >= 1 && id <= NumberOfFaces ? new IwMeshFace(this, id - 1) : null;

        private int FaceStart(int faceIndex)
        {
            int start = 0;
            for (int i = 0; i < faceIndex; i++)
                start += FaceVertexCounts[i];
            return start;
        }

        public void GetVertexIndicesOfFaceIndex(int faceIndex, IwTArray<int> vertexIndices)
        {
            vertexIndices.ReSet();
            int start = FaceStart(faceIndex);
            for (int j = 0; j < FaceVertexCounts[faceIndex]; j++)
                vertexIndices.Add(FaceVertexIndicies[start + j]);
        }

        public void GetFaceIndicesOfVertexIndex(int vertexIndex, IwTArray<int> faceIndices)
        {
            faceIndices.ReSet();
            int start = 0;
            for (int f = 0; f < NumberOfFaces; f++)
            {
                int count = FaceVertexCounts[f];
                for (int j = 0; j < count; j++)
                {
                    if (FaceVertexIndicies[start + j] == vertexIndex)
                    {
                        faceIndices.Add(f);
                        break;
                    }
                }
                start += count;
            }
        }

        /// <summary>Unit normal of a face by Newell's method.</summary>
        public IwVector3d ComputeFaceNormal(int faceIndex)
        {
            var indices = new IwTArray<int>();
            GetVertexIndicesOfFaceIndex(faceIndex, indices);
            var normal = IwVector3d.Zero;
            for (int j = 0; j < indices.Size; j++)
            {
                IwVector3d a = VertexPoints[indices[j]], b = VertexPoints[indices[(j + 1) % indices.Size]];
                normal += new IwVector3d((a.y - b.y) * (a.z + b.z), (a.z - b.z) * (a.x + b.x), (a.x - b.x) * (a.y + b.y));
            }
            normal.UnitizeIfNonZero();
            return normal;
        }

        /// <summary>Reverses the corner order of every face and negates the normals.</summary>
        public void FlipAllFaceNormals()
        {
            int start = 0;
            for (int f = 0; f < NumberOfFaces; f++)
            {
                int count = FaceVertexCounts[f];
                for (int a = start, b = start + count - 1; a < b; a++, b--)
                {
                    int t = FaceVertexIndicies[a];
                    FaceVertexIndicies[a] = FaceVertexIndicies[b];
                    FaceVertexIndicies[b] = t;
                    if (b < FaceNormalIndicies.Size)
                    {
                        t = FaceNormalIndicies[a];
                        FaceNormalIndicies[a] = FaceNormalIndicies[b];
                        FaceNormalIndicies[b] = t;
                    }
                }
                start += count;
            }
            for (int i = 0; i < NormalVectors.Size; i++)
                NormalVectors[i] = -NormalVectors[i];
        }

        /// <summary>Uses the vertex points' indices as normal indices (one normal per point).</summary>
        public void CreateOneToOneNormalPointMapping()
        {
            NormalVectors.SetSize(VertexPoints.Size);
            var sums = new IwVector3d[VertexPoints.Size];
            for (int f = 0; f < NumberOfFaces; f++)
            {
                IwVector3d n = ComputeFaceNormal(f);
                var indices = new IwTArray<int>();
                GetVertexIndicesOfFaceIndex(f, indices);
                foreach (int i in indices)
                    sums[i] += n;
            }
            for (int i = 0; i < sums.Length; i++)
            {
                sums[i].UnitizeIfNonZero();
                NormalVectors[i] = sums[i];
            }
            FaceNormalIndicies.ReSet();
            FaceNormalIndicies.Append(FaceVertexIndicies);
            OneToOneNormals = true;
        }

        /// <summary>Builds MeshEdges: one half-edge per face corner, paired with its opposite.</summary>
        public void CreateEdgeTopology()
        {
            MeshEdges.ReSet();
            var byEnds = new Dictionary<long, int>();
            int start = 0;
            for (int f = 0; f < NumberOfFaces; f++)
            {
                int count = FaceVertexCounts[f];
                for (int j = 0; j < count; j++)
                {
                    var e = new IwMeshEdge
                    {
                        startVertex = FaceVertexIndicies[start + j],
                        endVertex = FaceVertexIndicies[start + (j + 1) % count],
                        faceIndex = f,
                    };
                    if (byEnds.TryGetValue(Key(e.endVertex, e.startVertex), out int other) && MeshEdges[other].radialEdgeIndex < 0)
                    {
                        e.radialEdgeIndex = other;
                        MeshEdges[other].radialEdgeIndex = MeshEdges.Size;
                    }
                    byEnds[Key(e.startVertex, e.endVertex)] = MeshEdges.Size;
                    MeshEdges.Add(e);
                }
                start += count;
            }
        }

        /// <summary>Sets the edge polylines to the boundary (unpaired) edges, one segment each.</summary>
        public void SetupLaminaMeshEdgeVertexArray()
        {
            CreateEdgeTopology();
            EdgeVertexCounts.ReSet();
            EdgeVertexStarts.ReSet();
            EdgeVertexIndices.ReSet();
            EdgeBitFlags.ReSet();
            foreach (IwMeshEdge e in MeshEdges)
            {
                if (e.radialEdgeIndex >= 0)
                    continue;
                EdgeVertexStarts.Add(EdgeVertexIndices.Size);
                EdgeVertexCounts.Add(2);
                EdgeVertexIndices.Add(e.startVertex);
                EdgeVertexIndices.Add(e.endVertex);
                EdgeBitFlags.Add(ListNodeBitFlags.None);
            }
        }

        private static long Key(int a, int b) => ((long)a << 32) | (uint)b;
    }
}
