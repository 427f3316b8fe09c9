// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): boundary representation. A brep keeps
// the attributes it is given; it has no faces, edges or vertices here. File input and output,
// trimming and brep solving are not done: they leave results empty.
using System;
using System.IO;

namespace TeltaZo.IwGeometry
{
    /// <summary>Nothing here gives a brep faces, edges or vertices: its element queries give empty results.</summary>
    [Serializable]
    public class IwBrep : IwTopology
    {
        public bool m_bEditingEnabled;

        public IwBrep() { }

        /// <summary>Copy: the new brep has the same attributes.</summary>
        public IwBrep(IwBrep other)
        {
            if (other == null)
                return;
            var attributes = new IwTArray<IwAttribute>();
            other.GetAttributes(attributes);
            foreach (IwAttribute a in attributes)
                AddAttribute(a);
            m_bEditingEnabled = other.m_bEditingEnabled;
        }

        public void GetFaces(IwTArray<IwFace> faces) => faces.ReSet();
        public void GetEdges(IwTArray<IwEdge> edges) => edges.ReSet();
        public void GetVertices(IwTArray<IwVertex> vertices) => vertices.ReSet();
        public void GetWireEdges(IwTArray<IwEdge> edges) => edges.ReSet();
        public void GetLaminaEdges(IwTArray<IwEdge> edges) => edges.ReSet();
        public void GetSurfaces(IwTArray<IwSurface> surfaces) => surfaces.ReSet();
        public void GetCurves(IwTArray<IwCurve> curves) => curves.ReSet();

        public IwFace GetFaceFromID(int id) => null;
        public IwEdge GetEdgeFromID(int id) => null;
        public IwVertex GetVertexFromID(int id) => null;

        /// <summary>No vertices: the box is left unchanged.</summary>
        public void CalculateBoundingBox(ref IwExtent3d box, bool tight = false) { }

        public bool IsCompressed() => false;

        public void Decompress() { }

        public void IDMappersGenerateUniqueIDs() { }

        public void IDMappersGenerateUsingExistingUniqueIDs() { }

        public void IDMappersAssignIDsToNewTopology() { }

        public void DeleteFacesAndSurroundingWireEdgesVertices(IwTArray<IwFace> faces) { }

        public void Transform(IwAxis2Placement placement, IwVector3d scale) { }

        /// <summary>File input is not done here: the brep stays as it is.</summary>
        public void ReadFromFile(string fileName, IwFileType fileType, bool readAttributes) { }

        public void Draw(int flags) { }
    }

    /// <summary>Common base of faces, edges and vertices: an element with an id.</summary>
    [Serializable]
    public class IwTopologyElement : IwAObject, IIdentifiable
    {
        public virtual int UniqueId { get; set; }
    }

    /// <summary>Nothing here makes faces: a face has no surface and no edges.</summary>
    [Serializable]
    public class IwFace : IwTopologyElement
    {
        public IwSurface GetSurface() => null;

        public void GetEdges(IwTArray<IwEdge> edges) => edges.ReSet();

        /// <summary>Hatching is a tessellation: not done here, the outputs stay empty.</summary>
        public void CreateXHatch(DisplayParameters parameters, IwTArray<int> pointCounts, IwTArray<IwVector3d> points)
        {
            pointCounts.ReSet();
            points.ReSet();
        }
    }

    /// <summary>Compound face: a face made of several faces (none here).</summary>
    [Serializable]
    public class IwCFace : IwAObject
    {
        public void GetFaces(IwTArray<IwFace> faces) => faces.ReSet();
    }

    /// <summary>Only sketch edges are made here: an edge has no vertices, and no curve unless a sketch edge gives one.</summary>
    [Serializable]
    public class IwEdge : IwTopologyElement
    {
        /// <summary>Number of faces that use the edge: 0 for a wire edge, 1 for a lamina edge.</summary>
        public int FaceCount { get; set; }

        public virtual IwCurve GetCurve() => null;
        public IwExtent1d GetInterval() => new IwExtent1d(0.0, 0.0);
        public IwVertex StartVertex => null;
        public IwVertex EndVertex => null;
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

    /// <summary>Limits of the kernel's brep cache (there is no cache here).</summary>
    public class IwCacheMgrBrep
    {
        public IwCacheMgrBrep(int maxBreps, int maxFaces, int maxEdges, int maxVertices) { }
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
