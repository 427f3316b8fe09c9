// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): boundary representation. A brep keeps
// the faces, edges, vertices and attributes it is given and answers queries from them. File input
// and output, trimming and brep solving are not done: they leave results empty.
using System;
using System.IO;

namespace TeltaZo.IwGeometry
{
    [Serializable]
    public class IwBrep : IwTopology
    {
        private readonly IwTArray<IwFace> m_faces = new IwTArray<IwFace>();
        private readonly IwTArray<IwEdge> m_edges = new IwTArray<IwEdge>();
        private readonly IwTArray<IwVertex> m_vertices = new IwTArray<IwVertex>();

        public bool m_bEditingEnabled;

        public IwBrep() { }

        /// <summary>Copy: the new brep lists the same faces, edges, vertices and attributes.</summary>
        public IwBrep(IwBrep other)
        {
            if (other == null)
                return;
            m_faces.Append(other.m_faces);
            m_edges.Append(other.m_edges);
            m_vertices.Append(other.m_vertices);
            var attributes = new IwTArray<IwAttribute>();
            other.GetAttributes(attributes);
            foreach (IwAttribute a in attributes)
                AddAttribute(a);
            m_bEditingEnabled = other.m_bEditingEnabled;
        }

        public void GetFaces(IwTArray<IwFace> faces) => Copy(m_faces, faces);
        public void GetEdges(IwTArray<IwEdge> edges) => Copy(m_edges, edges);
        public void GetVertices(IwTArray<IwVertex> vertices) => Copy(m_vertices, vertices);

        public void GetWireEdges(IwTArray<IwEdge> edges)
        {
            edges.ReSet();
            foreach (IwEdge e in m_edges)
                if (e.IsWire())
                    edges.Add(e);
        }

        public void GetLaminaEdges(IwTArray<IwEdge> edges)
        {
            edges.ReSet();
            foreach (IwEdge e in m_edges)
                if (e.IsLamina())
                    edges.Add(e);
        }

        public void GetSurfaces(IwTArray<IwSurface> surfaces)
        {
            surfaces.ReSet();
            foreach (IwFace f in m_faces)
                if (f.GetSurface() != null)
                    surfaces.Add(f.GetSurface());
        }

        public void GetCurves(IwTArray<IwCurve> curves)
        {
            curves.ReSet();
            foreach (IwEdge e in m_edges)
                if (e.GetCurve() != null)
                    curves.Add(e.GetCurve());
        }

        public IwFace GetFaceFromID(int id) => FindById(m_faces, id);
        public IwEdge GetEdgeFromID(int id) => FindById(m_edges, id);
        public IwVertex GetVertexFromID(int id) => FindById(m_vertices, id);

        /// <summary>Box of the vertex points (left unchanged when there are none).</summary>
        public void CalculateBoundingBox(ref IwExtent3d box, bool tight = false)
        {
            foreach (IwVertex v in m_vertices)
                box.AddPoint3d(v.Point);
        }

        public bool IsCompressed() => false;

        public void Decompress() { }

        /// <summary>Numbers faces, edges and vertices 1, 2, 3... within each kind.</summary>
        public void IDMappersGenerateUniqueIDs()
        {
            for (int i = 0; i < m_faces.Size; i++) m_faces[i].UniqueId = i + 1;
            for (int i = 0; i < m_edges.Size; i++) m_edges[i].UniqueId = i + 1;
            for (int i = 0; i < m_vertices.Size; i++) m_vertices[i].UniqueId = i + 1;
        }

        /// <summary>Keeps the ids already on the elements; only elements without one (id 0) get a new id.</summary>
        public void IDMappersGenerateUsingExistingUniqueIDs() => IDMappersAssignIDsToNewTopology();

        /// <summary>Gives ids to the elements that have none yet (id 0).</summary>
        public void IDMappersAssignIDsToNewTopology()
        {
            AssignNew(m_faces);
            AssignNew(m_edges);
            AssignNew(m_vertices);
        }

        public void DeleteFacesAndSurroundingWireEdgesVertices(IwTArray<IwFace> faces)
        {
            foreach (IwFace f in faces)
                m_faces.RemoveElement(f);
        }

        /// <summary>Moves vertices, edge curves and face surfaces: p -> placement(scale * p).</summary>
        public void Transform(IwAxis2Placement placement, IwVector3d scale)
        {
            foreach (IwVertex v in m_vertices)
                v.Point = placement.TransformPoint(new IwVector3d(v.Point.x * scale.x, v.Point.y * scale.y, v.Point.z * scale.z));
            foreach (IwEdge e in m_edges)
                e.GetCurve()?.Transform(placement, scale);
            foreach (IwFace f in m_faces)
                f.GetSurface()?.Transform(placement, scale);
        }

        /// <summary>File input is not done here: the brep stays as it is.</summary>
        public void ReadFromFile(string fileName, IwFileType fileType, bool readAttributes) { }

        public void Draw(int flags) { }

        private static void Copy<T>(IwTArray<T> source, IwTArray<T> target)
        {
            target.ReSet();
            target.Append(source);
        }

        private static T FindById<T>(IwTArray<T> items, int id) where T : class, IIdentifiable
        {
            foreach (T item in items)
                if (item.UniqueId == id)
                    return item;
            return null;
        }

        private static void AssignNew<T>(IwTArray<T> items) where T : IwTopologyElement
        {
            int max = 0;
            foreach (T item in items)
                max = Math.Max(max, item.UniqueId);
            foreach (T item in items)
                if (item.UniqueId == 0)
                    item.UniqueId = ++max;
        }
    }

    /// <summary>Common base of faces, edges and vertices: an element with an id.</summary>
    [Serializable]
    public class IwTopologyElement : IwAObject, IIdentifiable
    {
        public virtual int UniqueId { get; set; }
    }

    [Serializable]
    public class IwFace : IwTopologyElement
    {
        private readonly IwSurface m_surface;
        private readonly IwTArray<IwEdge> m_edges = new IwTArray<IwEdge>();

        public IwFace(IwSurface surface = null)
        {
            m_surface = surface;
            if (surface != null && surface.Owner == null)
                surface.Owner = this;
        }

        public IwSurface GetSurface() => m_surface;

        public void GetEdges(IwTArray<IwEdge> edges)
        {
            edges.ReSet();
            edges.Append(m_edges);
        }

        /// <summary>Hatching is a tessellation: not done here, the outputs stay empty.</summary>
        public void CreateXHatch(DisplayParameters parameters, IwTArray<int> pointCounts, IwTArray<IwVector3d> points)
        {
            pointCounts.ReSet();
            points.ReSet();
        }
    }

    /// <summary>Compound face: a face made of several faces.</summary>
    [Serializable]
    public class IwCFace : IwAObject
    {
        private readonly IwTArray<IwFace> m_faces = new IwTArray<IwFace>();

        public void GetFaces(IwTArray<IwFace> faces)
        {
            faces.ReSet();
            faces.Append(m_faces);
        }
    }

    [Serializable]
    public class IwEdge : IwTopologyElement
    {
        private readonly IwCurve m_curve;
        private readonly IwExtent1d m_interval;
        private readonly IwVertex m_start, m_end;

        public IwEdge(IwCurve curve = null, IwExtent1d interval = null, IwVertex start = null, IwVertex end = null)
        {
            m_curve = curve;
            m_interval = interval ?? curve?.NaturalInterval ?? new IwExtent1d(0.0, 0.0);
            m_start = start;
            m_end = end;
        }

        /// <summary>Number of faces that use the edge: 0 for a wire edge, 1 for a lamina edge.</summary>
        public int FaceCount { get; set; }

        public virtual IwCurve GetCurve() => m_curve;
        public IwExtent1d GetInterval() => new IwExtent1d(m_interval.Min, m_interval.Max);
        public IwVertex StartVertex => m_start;
        public IwVertex EndVertex => m_end;
        public IwVertex GetStartVertex() => m_start;
        public IwVertex GetEndVertex() => m_end;
        public bool IsWire() => FaceCount == 0;
        public bool IsLamina() => FaceCount == 1;
    }

    [Serializable]
    public class IwEdgeuse : IwAObject
    {
    }

    [Serializable]
    public class IwVertex : IwTopologyElement
    {
        public IwVertex() { }

        public IwVertex(IwVector3d point)
        {
            Point = point;
        }

        public virtual IwVector3d Point { get; set; }

        public IwVector3d GetPoint() => Point;

        /// <summary>True when the vertex is used by wire edges only.</summary>
        public bool IsWire { get; set; }

        public bool IsWireVertex() => IsWire;

        public bool IsConstrainedToReference { get; set; }
    }

    /// <summary>Reading and writing part files (curves, surfaces, assemblies, breps).</summary>
    public static class IwBrepData
    {
        public delegate IwAttribute DirectAttributeReaderCallback(IwDatabaseIO database, int attributeId, int attributeBehavior);

        /// <summary>Reader for stored attributes; kept for file input.</summary>
        public static DirectAttributeReaderCallback DirectAttributeReaderEvent { get; set; }

        /// <summary>File input is not done here: all outputs are left empty.</summary>
        public static void ReadPartFromFile(string fileName, IwTArray<IwCurve> curves, IwTArray<IwSurface> surfaces,
            IwTArray<int> surfaceIds, IwTArray<IwAssemblyInstance> assemblies, IwTArray<IwBrep> breps, ref IwUnits units,
            IwFileType fileType)
        {
            curves?.ReSet();
            surfaces?.ReSet();
            surfaceIds?.ReSet();
            assemblies?.ReSet();
            breps?.ReSet();
        }

        /// <summary>File output is not done here: nothing is written.</summary>
        public static void WritePartToFile(string fileName, IwTArray<IwCurve> curves, IwTArray<IwSurface> surfaces,
            IwTArray<int> surfaceIds, IwTArray<IwAssemblyInstance> assemblies, IwTArray<IwBrep> breps, IwUnits units,
            IwFileType fileType = IwFileType.ASCII, int version = 0, int precision = 0)
        {
        }
    }

    /// <summary>Limits of the kernel's brep cache.</summary>
    public class IwCacheMgrBrep
    {
        private readonly int[] m_limits;

        public IwCacheMgrBrep(int maxBreps, int maxFaces, int maxEdges, int maxVertices)
        {
            m_limits = new[] { maxBreps, maxFaces, maxEdges, maxVertices };
        }
    }

    /// <summary>Trim-curve repair is not done here.</summary>
    public static class IwTrimmingTools
    {
        public static void RedropUVTrimCurves(IwBrep brep) { }
    }

    /// <summary>Brep point solving (ray or point against faces) is not done here: no solutions.</summary>
    public static class IwTopologySolver
    {
        public static void BrepPointSolve(IwBrep brep, IwVector3d point, IwSolverOperationType operation,
            IwSolutionRequestedType requested, double minimum, double maximum, IwVector3d[] directions, IwSolutionArray solutions)
        {
            solutions.ReSet();
        }
    }

    public static class BtlUtil
    {
        /// <summary>No crease data is kept on kernel edges here, so no edge is a crease.</summary>
        public static bool IsCrease(IwEdge edge) => false;
    }

    /// <summary>Kernel database stream. On a stream it writes and reads length-prefixed strings;
    /// opening a database file is not done here (nothing is read or written).</summary>
    public class IwDatabaseIO : IDisposable
    {
        private readonly Stream m_stream;

        public IwDatabaseIO(IwIOType ioType, Stream stream)
        {
            m_stream = stream;
        }

        public IwDatabaseIO(string fileName, IwFileType fileType, IwIOType ioType, bool flag) { }

        public void ABWriteString(int length, string value)
        {
            if (m_stream == null)
                return;
            var writer = new BinaryWriter(m_stream, System.Text.Encoding.UTF8, true);
            writer.Write(length);
            writer.Write((value ?? string.Empty).ToCharArray(0, length));
            writer.Flush();
        }

        public void ABReadString(out int length, out string value)
        {
            length = 0;
            value = string.Empty;
            if (m_stream == null || m_stream.Position >= m_stream.Length)
                return;
            var reader = new BinaryReader(m_stream, System.Text.Encoding.UTF8, true);
            length = reader.ReadInt32();
            value = new string(reader.ReadChars(length));
        }

        public void CloseFile() { }

        public void Dispose() { }
    }
}
