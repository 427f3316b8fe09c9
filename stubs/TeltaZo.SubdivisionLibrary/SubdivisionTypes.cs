// Stand-in for TeltaZo.SubdivisionLibrary (outside subdivision modelling library): the subdivided
// mesh (IwSS*), mesh handles and updaters, the subdivision attributes on control-mesh elements and
// small helpers. Subdivision is plain: the subdivided mesh has the control mesh's vertices, edges
// and faces (level 0).
using System;
using System.Collections.Generic;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;

namespace TeltaZo.SubdivisionLibrary
{
    /// <summary>Handle of a display mesh of an object.</summary>
    [Serializable]
    public class PlatformMeshId
    {
        public PlatformMeshId(int id, MeshTypes meshType = MeshTypes.SubD)
        {
            eMeshType = meshType;
        }

        public MeshTypes eMeshType { get; }
        public bool bReleased { get; set; }
    }

    /// <summary>Builds and updates the platform's display meshes from library geometry.</summary>
    public interface IUpdatePlatformMeshes
    {
        void CreateMesh(PlatformMeshId hMeshToCreate, IwBrep pBrepData);
        void CreateMesh(PlatformMeshId hMeshToCreate, IwSketch sketch);
        void CreateMesh(PlatformMeshId hMeshToCreate, IwMesh mesh);
        void CreateMesh(PlatformMeshId hMeshToCreate, IwSSBrep pMeshData);
        void CreateMesh(PlatformMeshId hMeshToCreate, IwPolyBrep pMeshData, IwTArray<IwPolyFace> faceSubset = null, bool showControlFacesDuringSectioning = false);
        void DeleteMesh(PlatformMeshId hMeshToDelete);
        void UpdateMeshGeometry(PlatformMeshId hMeshToUpdate, IwSSBrep pMeshData);
        void SplitMesh(PlatformMeshId hBaseMesh, SortedList<int, int> aSplitFaceIDs, PlatformMeshId hSplitMesh, PlatformMeshId hRestoreData);
        void JoinMeshes(PlatformMeshId hBaseMesh, PlatformMeshId hSplitMeshOrRestoreData, SortedList<int, int> aSplitFaceIDs);
    }

    /// <summary>Thrown by a mesh updater for a mesh operation it does not support.</summary>
    [Serializable]
    public class MeshUpdateError : Exception
    {
    }

    // ---- the subdivided mesh ----
    [Serializable]
    public class IwSSVertex
    {
        internal readonly List<IwSSEdge> m_startingEdges = new List<IwSSEdge>();

        internal IwSSVertex(IwPolyVertex parent)
        {
            ControlMeshParent = parent;
            m_point = parent.Point;
            m_history = new IwTArray<int>();
        }

        public IwVector3d m_point;

        /// <summary>The control-mesh element this vertex comes from.</summary>
        public IIdentifiable ControlMeshParent { get; }

        /// <summary>The subdivision steps from the control mesh to this vertex (none at level 0).</summary>
        public IwTArray<int> m_history;

        public int LongValue { get; set; }

        public void GetEdgesStartingHere(IwTArray<IwSSEdge> edges)
        {
            edges.ReSet();
            foreach (IwSSEdge edge in m_startingEdges) edges.Add(edge);
        }

        /// <summary>Radius of curvature at the vertex; the level-0 mesh is flat between vertices.</summary>
        public double GetRadius(IwSSBrep brep, CurveDisplayType displayType)
        {
            return double.MaxValue;
        }
    }

    [Serializable]
    public class IwSSEdge
    {
        internal IwSSEdge(IwSSVertex vertex, IwSSFace face, IwPolyEdge parent)
        {
            m_vertex = vertex;
            Face = face;
            Parent = parent;
        }

        /// <summary>The start vertex.</summary>
        public IwSSVertex m_vertex;
        public IwSSFace Face { get; }
        internal IwPolyEdge Parent { get; }
    }

    [Serializable]
    public class IwSSFace
    {
        internal readonly List<IwSSEdge> m_edges = new List<IwSSEdge>();

        internal IwSSFace(IwPolyFace parent)
        {
            Parent = parent;
        }

        internal IwPolyFace Parent { get; }

        public void GetSSEdges(IwTArray<IwSSEdge> edges)
        {
            edges.ReSet();
            foreach (IwSSEdge edge in m_edges) edges.Add(edge);
        }

        /// <summary>Unit normal: that of the control face, which this face is at level 0 (+z when degenerate).</summary>
        public IwVector3d CalculateNormal()
        {
            IwVector3d normal = Parent.GetNormal(true);
            return normal.IsZeroVector() ? new IwVector3d(0, 0, 1) : normal;
        }
    }

    [Serializable]
    public class IwSSBrep : IDisposable
    {
        private readonly IwPolyBrep m_controlMesh;
        private readonly List<IwSSFace> m_faces = new List<IwSSFace>();

        internal IwSSBrep(IwPolyBrep controlMesh)
        {
            m_controlMesh = controlMesh;
            m_vertices = new IwTArray<IwSSVertex>();
            if (controlMesh == null) return;
            var vertexMap = new Dictionary<IwPolyVertex, IwSSVertex>();
            foreach (IwPolyVertex vertex in controlMesh.GetPolyVertices())
            {
                var ssVertex = new IwSSVertex(vertex);
                vertexMap[vertex] = ssVertex;
                m_vertices.Add(ssVertex);
            }
            foreach (IwPolyFace face in controlMesh.GetPolyFaces())
            {
                var ssFace = new IwSSFace(face);
                var edges = new IwTArray<IwPolyEdge>();
                face.GetPolyEdges(edges);
                foreach (IwPolyEdge edge in edges)
                {
                    IwSSVertex start;
                    if (edge.StartVertex == null || !vertexMap.TryGetValue(edge.StartVertex, out start)) continue;
                    var ssEdge = new IwSSEdge(start, ssFace, edge);
                    ssFace.m_edges.Add(ssEdge);
                    start.m_startingEdges.Add(ssEdge);
                }
                m_faces.Add(ssFace);
            }
        }

        public IwTArray<IwSSVertex> m_vertices;

        public void GetSSFaces(IwTArray<IwSSFace> faces, bool visibleOnly)
        {
            faces.ReSet();
            foreach (IwSSFace face in m_faces) faces.Add(face);
        }

        /// <summary>The subdivided mesh as a poly brep (the control mesh at level 0), with the element maps.</summary>
        public static IwPolyBrep CreatePolyBrepFrom(IwSSBrep ssBrep, IwSubdivisionSurfaceType surfaceType, double tolerance,
            bool keepIds, bool keepAttributes, Dictionary<IwSSVertex, IwPolyVertex> vertexMap,
            Dictionary<IwSSEdge, IwPolyEdge> edgeMap, Dictionary<IwSSFace, IwPolyFace> faceMap)
        {
            foreach (IwSSVertex vertex in ssBrep.m_vertices) vertexMap[vertex] = (IwPolyVertex)vertex.ControlMeshParent;
            foreach (IwSSFace face in ssBrep.m_faces)
            {
                faceMap[face] = face.Parent;
                foreach (IwSSEdge edge in face.m_edges) edgeMap[edge] = edge.Parent;
            }
            return ssBrep.m_controlMesh;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Entry points of the subdivision kernel.</summary>
    public static class IwSSExec
    {
        public enum SubDQuality { }

        public static IwSSBrep SubdivideControlMesh(int level, IwSubdivisionSurfaceType surfaceType, IwPolyBrep controlMesh,
            IwAxis2Placement symmetryPlane, bool keepControlFaces, IwTArray<IwPolyFace> facesFaced,
            IwTArray<IwPolyFace> splitFaces, IwSubdivisionTweaker tweaker)
        {
            return new IwSSBrep(controlMesh);
        }

        /// <summary>Limit positions of the control vertices (the vertices themselves at level 0).</summary>
        public static Dictionary<IwPolyVertex, IwVector3d> GetPreciseConvergePoints(IwPolyBrep controlMesh, bool allVertices)
        {
            var points = new Dictionary<IwPolyVertex, IwVector3d>();
            foreach (IwPolyVertex vertex in controlMesh.GetPolyVertices()) points[vertex] = vertex.Point;
            return points;
        }

        public static void UpdateTweakTableFromStartLevel(double tweakDistance, int startLevel, int falloff, int endLevel, int offset,
            IwPolyBrep controlMesh, IwAxis2Placement symmetryPlane, IwTArray<IwPolyFace> facesFaced, IwTArray<IwPolyFace> splitFaces,
            IwSubdivisionTweaker tweaker, Dictionary<IwPolyVertex, IwVector3d> convergePoints,
            HashSet<IIdentifiable> constraintParents = null, IwReferenceGeometryContainer referenceGeometry = null,
            HashSet<IIdentifiable> openEdgeConstraintParents = null)
        {
        }

        public static BrepConstraintAttribute GetBrepConstraintAttributeFromIwObject(IwAObject element)
        {
            return element.FindAttribute(AttributeType.BrepConstraint) as BrepConstraintAttribute;
        }

        public static void GetParentsWithConstraintFlags(IwPolyBrep controlMesh, ref HashSet<IIdentifiable> parents)
        {
            foreach (IwPolyVertex vertex in controlMesh.GetPolyVertices())
                if (GetBrepConstraintAttributeFromIwObject(vertex) != null) parents.Add(vertex);
        }

        public static void GetParentsWithMeshOpenEdgeConstraintFlags(IwPolyBrep controlMesh, ref HashSet<IIdentifiable> parents)
        {
        }

        /// <summary>The subdivision level the cage's edge angles call for: 0, as subdivision is plain here.</summary>
        public static int DetermineSubdivisionLevelByEdgeAngles(IwPolyBrep controlMesh)
        {
            return 0;
        }
    }

    /// <summary>Tags of the faces of a brep made from a subdivision mesh.</summary>
    [Serializable]
    public class IwBrepTags
    {
    }

    /// <summary>Conversion of subdivision cages to breps (plain: the cage is not converted).</summary>
    public static class IwSubDConversionInterface
    {
        /// <summary>One poly brep per connected shell (the mesh itself here).</summary>
        public static void CreatePolyBrepPerShell(IwPolyBrep mesh, IwTArray<IwPolyBrep> shells)
        {
            shells.Add(mesh);
        }

        public static void PlanarConversion(IwPolyBrep mesh, IwProgressTracker tracker, out IwBrep brep)
        {
            brep = new IwBrep();
        }

        public static void ConvertSubDMeshToBrep(IwPolyBrep mesh, SubDExecutive executive, IwSubdivisionTweaker tweaker,
            double creaseStepOff, bool smoothCreases, IwSSExec.SubDQuality quality, ref int levels, bool usingSymmetry,
            IwAxis2Placement symmetryPlane, bool triangulateInvalidQuads, bool splitAtHardEdges, bool flag,
            double edgeDetectionAngle, IwProgressTracker tracker, out IwBrep brep, out IwBrepTags tags)
        {
            brep = new IwBrep();
            tags = new IwBrepTags();
        }
    }

    // ---- attributes on control-mesh elements ----
    [Serializable]
    public class BrepConstraintAttribute : IwAttribute
    {
        public BrepConstraintAttribute(ConstraintType constraintType, OneOffConstraintType oneOffType)
            : base(AttributeType.BrepConstraint, IwAttributeBehaviorType.NoFlags)
        {
            TypeOfOneOffConstraint = oneOffType;
        }

        public OneOffConstraintType TypeOfOneOffConstraint { get; set; }
        public IwCurve CurveConstraint { get; set; }
        public IwSurface SurfaceConstraint { get; set; }
        public int CurveEdgeID { get; set; }
        public int SurfaceFaceID { get; set; }
        public double TangentAngle { get; set; }
        public string TagString { get; set; }

        public static IwAttribute DirectRead(IwDatabaseIO database, int attributeId, IwAttributeBehaviorType behavior)
        {
            return new BrepConstraintAttribute(ConstraintType.Normal, OneOffConstraintType.NONE);
        }
    }

    [Serializable]
    public class EdgeSubDAttr : IwAttribute
    {
        public EdgeSubDAttr() : base(324, IwAttributeBehaviorType.NoFlags) { }
        public EdgeSubDStyle Style { get; set; }
        /// <summary>Crease strength (0 to 100).</summary>
        public double Sharpness { get; set; } = 100;
        public static IwAttribute DirectRead(IwDatabaseIO database, int attributeId, IwAttributeBehaviorType behavior) { return new EdgeSubDAttr(); }
    }

    [Serializable]
    public class FaceSubDAttr : IwAttribute
    {
        public FaceSubDAttr() : base(323, IwAttributeBehaviorType.NoFlags) { }
        public FaceSubDStyle Style { get; set; }
        public static IwAttribute DirectRead(IwDatabaseIO database, int attributeId, IwAttributeBehaviorType behavior) { return new FaceSubDAttr(); }
    }

    [Serializable]
    public class VertexSubDAttr : IwAttribute
    {
        public VertexSubDAttr() : base(327, IwAttributeBehaviorType.NoFlags) { }
        public static IwAttribute DirectRead(IwDatabaseIO database, int attributeId, IwAttributeBehaviorType behavior) { return new VertexSubDAttr(); }
    }

    [Serializable]
    public class BrepTangencyOverrideAttribute : IwAttribute
    {
        public BrepTangencyOverrideAttribute() : base(329, IwAttributeBehaviorType.NoFlags) { }
        public static IwAttribute DirectRead(IwDatabaseIO database, int attributeId, IwAttributeBehaviorType behavior) { return new BrepTangencyOverrideAttribute(); }
    }

    [Serializable]
    public class MultiSurfacesConstraintAttribute : IwAttribute
    {
        public MultiSurfacesConstraintAttribute() : base(328, IwAttributeBehaviorType.NoFlags) { }
        public static IwAttribute DirectRead(IwDatabaseIO database, int attributeId, IwAttributeBehaviorType behavior) { return new MultiSurfacesConstraintAttribute(); }
    }

    /// <summary>Subdivision queries on control-mesh elements.</summary>
    public static class ExtensionMethods
    {
        public static EdgeSubDAttr GetSubDAttribute(this IwPolyEdge edge)
        {
            return edge.FindAttribute(324) as EdgeSubDAttr;
        }

        /// <summary>Whether the edge is a crease; sharpness gets its crease weight.</summary>
        public static bool IsSubDCrease(this IwPolyEdge edge, ref double sharpness)
        {
            EdgeSubDAttr attribute = edge.GetSubDAttribute();
            bool crease = attribute != null && attribute.Style == EdgeSubDStyle.eCrease;
            if (crease) sharpness = attribute.Sharpness;
            return crease;
        }

        public static bool IsSubDCrease(this IwPolyVertex vertex, ref double sharpness)
        {
            return false;
        }
    }

    /// <summary>Where an element lies relative to a closed boundary.</summary>
    public enum TopologyOutsideOrInsideClassification { }

    /// <summary>Screen-space approximation helpers (named by the platform's usings only).</summary>
    public static class ScreenApprox
    {
    }

    /// <summary>Native callbacks (named by the platform's usings only).</summary>
    public static class NativeDelegates
    {
    }
}
