// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): the kernel types whose members use
// poly meshes (picked points, face building, mesh checking, B-rep conversion, mesh reference
// geometry). They live in the Poly stand-in because the IwGeometry stand-in cannot see it.
// The mesh checker finds what the mesh's topology and lengths show (open edges, degenerate edges
// and faces); what needs the kernel (self-intersecting and overlapping faces) it reports empty.
// The OBJ file output writes poly meshes and kernel meshes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TeltaZo.Poly;

namespace TeltaZo.IwGeometry
{
    /// <summary>A picked point: where it is, where on screen, the pick ray and what was hit.</summary>
    [Serializable]
    public class IwSelectedPoint
    {
        public int screenX;
        public int screenY;
        public IwVector3d rayStart;
        public IwVector3d rayVector;
        public IwVector3d point;
        public IwAxis2Placement placement;
        /// <summary>The object hit (e.g. a graphic object or a poly brep), or null.</summary>
        public object objectHit;
        /// <summary>The element hit (e.g. an IwPolyVertex, IwPolyEdge or IwPolyFace), or null.</summary>
        public object subObjectHit;
        /// <summary>A second, auxiliary polyline shown with the point, or null.</summary>
        public IwTArray<IwVector3d> auxGeometry;

        public IwSelectedPoint(int screenX, int screenY, IwVector3d rayStart, IwVector3d rayVector, IwVector3d point,
            IwAxis2Placement placement)
        {
            this.screenX = screenX;
            this.screenY = screenY;
            this.rayStart = rayStart;
            this.rayVector = rayVector;
            this.point = point;
            this.placement = placement;
        }

        public IwSelectedPoint(IwSelectedPoint other)
            : this(other.screenX, other.screenY, other.rayStart, other.rayVector, other.point,
                   other.placement != null ? new IwAxis2Placement(other.placement) : null)
        {
            objectHit = other.objectHit;
            subObjectHit = other.subObjectHit;
            auxGeometry = other.auxGeometry;
        }

        /// <summary>True when the element hit belongs to brep.</summary>
        public bool IsOnThisMesh(IwPolyBrep brep)
        {
            if (brep == null)
                return false;
            switch (subObjectHit)
            {
                case IwPolyVertex v: return v.m_brep == brep;
                case IwPolyEdge e: return e.PolyBrep == brep;
                case IwPolyFace f: return f.PolyBrep == brep;
                default: return false;
            }
        }

        /// <summary>Arrays holding the element hit (the others empty).</summary>
        public void SetNoSnapArrays(ref IwTArray<IwPolyVertex> vertices, ref IwTArray<IwPolyEdge> edges,
            ref IwTArray<IwPolyFace> faces)
        {
            vertices = new IwTArray<IwPolyVertex>();
            edges = new IwTArray<IwPolyEdge>();
            faces = new IwTArray<IwPolyFace>();
            if (subObjectHit is IwPolyVertex v)
                vertices.Add(v);
            else if (subObjectHit is IwPolyEdge e)
                edges.Add(e);
            else if (subObjectHit is IwPolyFace f)
                faces.Add(f);
        }

        /// <summary>Elements have no pickable flag in this stand-in: nothing to do.</summary>
        public static void MakeSnapArraysNotSelectable(IwTArray<IwPolyVertex> vertices, IwTArray<IwPolyEdge> edges,
            IwTArray<IwPolyFace> faces)
        {
        }

        /// <summary>Elements have no pickable flag in this stand-in: nothing to do.</summary>
        public static void MakeSnapArraysSelectable(IwTArray<IwPolyVertex> vertices, IwTArray<IwPolyEdge> edges,
            IwTArray<IwPolyFace> faces)
        {
        }
    }

    /// <summary>One end of an edge being built: its point and the vertex or edge it snaps to (ids, -1 for none).</summary>
    [Serializable]
    public class IwEdgeBuildEnd
    {
        public IwVector3d Point { get; set; }
        public int Vertex { get; set; } = -1;
        public int Edge { get; set; } = -1;

        public bool IsSnapped() => Vertex >= 0 || Edge >= 0;
    }

    /// <summary>An edge being built across a stroke: its two ends around a spine point.</summary>
    [Serializable]
    public class IwEdgeBuildDescriptor
    {
        public IwEdgeBuildEnd Start { get; private set; } = new IwEdgeBuildEnd();
        public IwEdgeBuildEnd End { get; private set; } = new IwEdgeBuildEnd();
        public IwVector3d SpinePoint { get; set; }
        public double LengthBelow { get; set; }
        public double LengthAbove { get; set; }
        /// <summary>Id of the existing edge this one lies on, -1 for none.</summary>
        public int ExistingEdge { get; private set; } = -1;

        public IwVector3d StartPoint => Start.Point;
        public IwVector3d EndPoint => End.Point;
        public IwVector3d Vector => End.Point - Start.Point;

        public void SetExistingEdge(IwPolyEdge edge)
        {
            ExistingEdge = edge != null ? edge.UniqueId : -1;
        }

        internal void Reverse()
        {
            IwEdgeBuildEnd t = Start;
            Start = End;
            End = t;
        }
    }

    /// <summary>A quad being built between a left and a right edge.</summary>
    [Serializable]
    public class IwFaceBuildDescriptor
    {
        public IwEdgeBuildDescriptor left = new IwEdgeBuildDescriptor();
        public IwEdgeBuildDescriptor right = new IwEdgeBuildDescriptor();

        public IwVector3d ReferenceSurfaceNormal { get; set; }
        public bool ValidFace { get; private set; }

        public void Reset()
        {
            left = new IwEdgeBuildDescriptor();
            right = new IwEdgeBuildDescriptor();
            ValidFace = false;
        }

        /// <summary>
        /// Turns the right edge to run like the left one; the face is valid when its four corners
        /// span a non-zero area (the tolerance of brep).
        /// </summary>
        public void FixOrientationsAndValidate(IwPolyBrep brep)
        {
            if (left.Vector.Dot(right.Vector) < 0.0)
                right.Reverse();
            IwVector3d a = left.StartPoint, b = right.StartPoint, c = right.EndPoint, d = left.EndPoint;
            double area = 0.5 * ((c - a) * (d - b)).Length();
            double tol = brep != null ? brep.GetTolerance() : IwMath.EffectiveZero;
            ValidFace = area > tol * tol && a.DistanceBetween(d) > tol && b.DistanceBetween(c) > tol;
        }
    }

    /// <summary>Which problems IwTriangularMeshProblemFinder looks for.</summary>
    [Flags]
    public enum TopologyToCheck
    {
        NONE = 0,
        LAMINIAS = 1,
        ZEROLENGTHEDGES = 2,
        DEGENERATEFACES = 4,
        SELFINTERSECTINGFACES = 8,
        COINCIDENTFACES = 16,
    }

    /// <summary>A point on an intersection line and where it lies with respect to the mesh.</summary>
    [Serializable]
    public class IwLineSegPoint
    {
        public IwPolyPointClassType PointClass { get; set; }
        public IwPolyPointClassType GetPointClass() => PointClass;
    }

    /// <summary>A parameter interval of an intersection line, with its middle point.</summary>
    [Serializable]
    public class IwLineSegInterval
    {
        public IwExtent1d m_vInterval = new IwExtent1d();
        public IwLineSegPoint m_vMid = new IwLineSegPoint();
    }

    /// <summary>An intersection line (start + t * vector) split into intervals.</summary>
    [Serializable]
    public class IwLineSegClass
    {
        public IwVector3d m_cLineStart;
        public IwVector3d m_cLineVec;
        private readonly IwTArray<IwLineSegInterval> m_intervals = new IwTArray<IwLineSegInterval>();

        public int GetSize() => m_intervals.Size;
        public IwLineSegInterval this[int index] => m_intervals[index];
    }

    /// <summary>
    /// Mesh checker: of the kinds asked for, finds the open (lamina) half-edges, the edges shorter than
    /// the mesh's tolerance (each once) and the faces whose area is below its square. Self-intersecting
    /// and overlapping faces are not looked for: those lists are empty, their counts 0.
    /// </summary>
    public class IwTriangularMeshProblemFinder
    {
        public int numLamins;
        public int numDegenEdges;
        public int numDegenFaces;
        public int numSelfIntersectingFaces;
        public int numEdgesWithOverlappingFaces;
        public int numBadTopology;

        private readonly IwPolyBrep m_brep;
        private TopologyToCheck m_toCheck;
        private IwTArray<IwPolyEdge> m_laminas = new IwTArray<IwPolyEdge>();
        private IwTArray<IwPolyEdge> m_degenEdges = new IwTArray<IwPolyEdge>();
        private IwTArray<IwPolyFace> m_degenFaces = new IwTArray<IwPolyFace>();

        public IwTriangularMeshProblemFinder(IwPolyBrep brep, TopologyToCheck toCheck)
        {
            m_brep = brep;
            m_toCheck = toCheck;
        }

        public void UpdateTopologyToCheck(TopologyToCheck toCheck) { m_toCheck = toCheck; }

        public void ExecuteMeshChecker()
        {
            double tol = m_brep.GetTolerance();
            m_laminas = new IwTArray<IwPolyEdge>();
            m_degenEdges = new IwTArray<IwPolyEdge>();
            m_degenFaces = new IwTArray<IwPolyFace>();
            if ((m_toCheck & TopologyToCheck.LAMINIAS) != 0)
                m_brep.GetLaminaPolyEdges(m_laminas);
            if ((m_toCheck & TopologyToCheck.ZEROLENGTHEDGES) != 0)
            {
                foreach (IwPolyEdge e in m_brep.GetPolyEdges())
                {
                    if (e.Length() < tol && (e.Radial == null || !m_degenEdges.DoesContainElement(e.Radial)))
                        m_degenEdges.Add(e);
                }
            }
            if ((m_toCheck & TopologyToCheck.DEGENERATEFACES) != 0)
            {
                foreach (IwPolyFace f in m_brep.GetPolyFaces())
                {
                    if (0.5 * f.GetNormal(false).Length() < tol * tol)
                        m_degenFaces.Add(f);
                }
            }
            numLamins = m_laminas.Size;
            numDegenEdges = m_degenEdges.Size;
            numDegenFaces = m_degenFaces.Size;
            numBadTopology = numLamins + numDegenEdges + numDegenFaces;
        }

        public IwTArray<IwPolyFace> GetSelfintersectingFaces() => new IwTArray<IwPolyFace>();
        public IwTArray<IwLineSegClass> GetLineSegs() => new IwTArray<IwLineSegClass>();
        public IwTArray<IwPolyEdge> GetEdgesWithOverlappingFaces() => new IwTArray<IwPolyEdge>();
        public IwTArray<IwPolyFace> GetDegenerateFaces() => m_degenFaces;
        public IwTArray<IwPolyEdge> GetDegenerateEdges() => m_degenEdges;
        public IwTArray<IwPolyEdge> GetLaminaEdges() => m_laminas;
    }

    /// <summary>B-rep to poly mesh conversion. This stand-in tessellates nothing: the result is an empty mesh.</summary>
    public static class IwBrepToPolyBrepConversion
    {
        public static IwPolyBrep ConvertBrep(IwBrep brep, IwTArray<IwFace> faces, double chordHeightPercent,
            double angleToleranceDeg, double maxEdgeLengthPercent, double minEdgeLength, IwProgressPrinter progress)
        {
            return new IwPolyBrep(IwMath.EffectiveZeroSquareRoot);
        }
    }

    /// <summary>Reference geometry given by a poly mesh. This stand-in finds no points on it.</summary>
    [Serializable]
    public class IwMeshReferenceGeometryContainer : IwReferenceGeometryContainer
    {
        public IwMeshReferenceGeometryContainer(IwPolyBrep brep)
        {
            PolyBrep = brep;
        }

        public IwPolyBrep PolyBrep { get; }
    }

    /// <summary>
    /// Wavefront OBJ file output. Each poly brep (a SubD control mesh) and each IwMesh is written as
    /// an "o" group with the object's name: its points, scaled by the object's scale and placed by
    /// its placement, then its faces. B-reps have no tessellation in the kernel stand-in, so they
    /// write nothing; materials (and graphics caches) are not written. The file is created as ASCII,
    /// replacing one that exists, and closed by CompletedPolygonOutput.
    /// </summary>
    public class IwWavefrontOBJOutput : IwPolygonOutputCallback
    {
        private readonly StreamWriter m_writer;
        private int m_pointsWritten;

        public IwWavefrontOBJOutput(string fileName, IwFileType fileType, bool overwrite, out bool fileCreated)
        {
            m_writer = new StreamWriter(fileName);
            fileCreated = true;
        }

        public void WriteObjects(IwTArray<object> objects, IwTArray<IwTArray<IwMaterialDefinition>> materials,
            IwTArray<IwFaceGraphicsCacheContainer> graphicsCaches, IwTArray<string> names, IwTArray<IwAxis2Placement> placements,
            IwTArray<IwVector3d> scales)
        {
            for (int i = 0; i < objects.Size; i++)
            {
                List<IwVector3d> points = new List<IwVector3d>();
                List<int[]> faces = new List<int[]>();
                if (objects[i] is IwPolyBrep brep)
                {
                    Dictionary<IwPolyVertex, int> index = new Dictionary<IwPolyVertex, int>();
                    foreach (IwPolyVertex v in brep.m_vertices)
                    {
                        index[v] = points.Count;
                        points.Add(v.Point);
                    }
                    foreach (IwPolyFace f in brep.m_faces)
                        faces.Add(f.Loop().ConvertAll(e => index[e.m_start]).ToArray());
                }
                else if (objects[i] is IwMesh mesh)
                {
                    points.AddRange(mesh.VertexPoints);
                    int start = 0;
                    foreach (int count in mesh.FaceVertexCounts)
                    {
                        int[] face = new int[count];
                        for (int k = 0; k < count; k++)
                            face[k] = mesh.FaceVertexIndicies[start + k];
                        faces.Add(face);
                        start += count;
                    }
                }
                else
                {
                    continue;
                }
                WriteGroup(names[i], placements[i], scales[i], points, faces);
            }
        }

        /// <summary>Faces index points from 0 here; in the file, from 1 over all the groups written.</summary>
        private void WriteGroup(string name, IwAxis2Placement placement, IwVector3d scale, List<IwVector3d> points,
            List<int[]> faces)
        {
            m_writer.WriteLine("o " + name);
            foreach (IwVector3d p in points)
            {
                IwVector3d w = placement.TransformPoint(new IwVector3d(p.x * scale.x, p.y * scale.y, p.z * scale.z));
                m_writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0:R} {1:R} {2:R}", w.x, w.y, w.z));
            }
            foreach (int[] face in faces)
                m_writer.WriteLine("f " + string.Join(" ", Array.ConvertAll(face, k => k + 1 + m_pointsWritten)));
            m_pointsWritten += points.Count;
        }

        public override void CompletedPolygonOutput() => m_writer.Close();
    }
}
