// Stand-in for TeltaZo.Poly (outside polygon-mesh library): the mesh elements. A face is a loop
// of half-edges (CCWPolyEdge = next, CWPolyEdge = previous); the half-edges that lie on the same
// pair of vertices form a radial cycle through Radial (null when alone). A wire edge has no face.
using System;
using System.Collections.Generic;
using TeltaZo.IwGeometry;

namespace TeltaZo.Poly
{
    [Serializable]
    public class IwPolyVertex : IwVertex
    {
        internal IwPolyBrep m_brep;
        internal readonly List<IwPolyEdge> m_starting = new List<IwPolyEdge>();
        private double m_tolerance;
        internal int m_nodeNumber;

        /// <summary>A vertex that belongs to no brep (UniqueId -1 until a brep gives it one).</summary>
        public IwPolyVertex(IwVector3d point, double tolerance)
        {
            UniqueId = -1;
            Init(point, tolerance);
        }

        public void Init(IwVector3d point, double tolerance)
        {
            Point = point;
            m_tolerance = tolerance;
        }

        public int NodeNumber => m_nodeNumber;
        public double GetTolerance() => m_tolerance;

        public int UserIndex1 { get; set; }
        public bool IsOnSymmetryPlane { get; set; }

        /// <summary>The half-edges (face and wire) that start here.</summary>
        public void GetStartingPolyEdges(IwTArray<IwPolyEdge> edges)
        {
            edges.ReSet();
            foreach (IwPolyEdge e in m_starting)
                edges.Add(e);
        }

        /// <summary>The half-edges that start or end here.</summary>
        public void GetPolyEdges(IwTArray<IwPolyEdge> edges)
        {
            edges.ReSet();
            foreach (IwPolyEdge e in m_starting)
                edges.Add(e);
            foreach (IwPolyEdge e in m_starting)
            {
                IwPolyEdge prev = e.m_prev;
                if (prev != null && prev.m_end == this && !edges.DoesContainElement(prev))
                    edges.Add(prev);
            }
        }

        public void GetPolyFaces(IwTArray<IwPolyFace> faces)
        {
            faces.ReSet();
            foreach (IwPolyEdge e in m_starting)
            {
                if (e.m_face != null && !faces.DoesContainElement(e.m_face))
                    faces.Add(e.m_face);
            }
        }

        /// <summary>The number of distinct edges (neighbouring vertices) at this vertex.</summary>
        public int ComputeValence()
        {
            HashSet<IwPolyVertex> neighbours = new HashSet<IwPolyVertex>();
            foreach (IwPolyEdge e in m_starting)
            {
                neighbours.Add(e.m_end);
                if (e.m_prev != null && e.m_prev.m_end == this)
                    neighbours.Add(e.m_prev.m_start);
            }
            neighbours.Remove(this);
            return neighbours.Count;
        }

        public bool IsLaminaVertex()
        {
            foreach (IwPolyEdge e in m_starting)
            {
                if (e.IsLamina() || (e.m_prev != null && e.m_prev.IsLamina()))
                    return true;
            }
            return false;
        }

        /// <summary>True when a wire edge starts here.</summary>
        public new bool IsWireVertex()
        {
            foreach (IwPolyEdge e in m_starting)
            {
                if (e.IsWire())
                    return true;
            }
            return false;
        }
    }

    [Serializable]
    public class IwPolyEdge : IwTopologyElement
    {
        internal IwPolyBrep m_brep;
        internal IwPolyVertex m_start;
        internal IwPolyVertex m_end;
        internal IwPolyFace m_face;
        internal IwPolyEdge m_next;
        internal IwPolyEdge m_prev;
        internal IwPolyEdge m_radial;
        private readonly double m_tolerance;
        internal int m_nodeNumber;

        /// <summary>An edge that belongs to no brep (UniqueId -1 until a brep gives it one).</summary>
        public IwPolyEdge(double tolerance)
        {
            UniqueId = -1;
            m_tolerance = tolerance;
        }

        public int NodeNumber => m_nodeNumber;
        public IwPolyBrep PolyBrep => m_brep;

        public IwPolyVertex StartVertex => m_start;
        public IwPolyVertex EndVertex => m_end;
        public IwPolyVertex GetEndVertex() => m_end;
        public IwVector3d StartPoint => m_start != null ? m_start.Point : IwVector3d.Zero;
        public IwVector3d EndPoint => m_end != null ? m_end.Point : IwVector3d.Zero;
        public IwVector3d GetEndPoint() => EndPoint;

        public IwPolyFace PolyFace => m_face;
        public IwPolyFace GetPolyFace() => m_face;
        public IwPolyEdge Radial => m_radial;
        public IwPolyEdge GetRadial() => m_radial;
        public IwPolyEdge CCWPolyEdge => m_next;
        public IwPolyEdge CWPolyEdge => m_prev;

        public double GetTolerance() => m_brep != null ? m_brep.GetTolerance() : m_tolerance;

        /// <summary>Number of half-edges with a face in this edge's radial cycle.</summary>
        private int FaceUseCount()
        {
            int n = 0;
            IwPolyEdge e = this;
            do
            {
                if (e.m_face != null)
                    n++;
                e = e.m_radial;
            } while (e != null && e != this);
            return n;
        }

        public bool IsWire() => m_face == null;
        public bool IsLamina() => m_face != null && FaceUseCount() == 1;
        public bool IsManifold() => m_face != null && FaceUseCount() == 2;

        public bool IsConstrainedToReference() =>
            m_start != null && m_end != null && m_start.IsConstrainedToReference && m_end.IsConstrainedToReference;

        public IwVector3d GetCCWVector() => EndPoint - StartPoint;
        public double Length() => GetCCWVector().Length();
        public IwVector3d Evaluate(double t) => StartPoint + t * GetCCWVector();

        /// <summary>Closest point on the segment: parameter in 0..1 and distance to it.</summary>
        public void DropPoint(IwVector3d point, out double parameter, out double distance)
        {
            IwVector3d v = GetCCWVector();
            double ll = v.LengthSquared();
            parameter = ll > 0.0 ? Math.Max(0.0, Math.Min(1.0, (point - StartPoint).Dot(v) / ll)) : 0.0;
            distance = point.DistanceBetween(Evaluate(parameter));
        }

        /// <summary>Unit vector in the face plane, perpendicular to the edge, pointing into the face.</summary>
        public IwVector3d ComputeBinormal()
        {
            IwVector3d n = m_face != null ? m_face.GetNormal(true) : IwVector3d.Zero;
            IwVector3d b = n * GetCCWVector();
            b.UnitizeIfNonZero();
            return b;
        }

        /// <summary>This stand-in pools no edges.</summary>
        public static void RecycleClear() { }
    }

    [Serializable]
    public class IwPolyFace : IwTopologyElement
    {
        internal IwPolyBrep m_brep;
        internal IwPolyShell m_shell;
        internal IwPolyEdge m_first;

        internal IwPolyFace(IwPolyBrep brep, IwPolyShell shell)
        {
            UniqueId = -1;
            m_brep = brep;
            m_shell = shell;
            IsVisible = true;
        }

        public int UserLong1 { get; set; }
        public int MaterialID { get; set; }
        public bool IsVisible { get; set; }

        public IwPolyBrep PolyBrep => m_brep;
        public IwPolyBrep GetPolyBrep() => m_brep;
        public IwPolyShell GetPolyShell() => m_shell;

        /// <summary>The loop's half-edges in counter-clockwise order.</summary>
        internal List<IwPolyEdge> Loop()
        {
            List<IwPolyEdge> loop = new List<IwPolyEdge>();
            IwPolyEdge e = m_first;
            while (e != null)
            {
                loop.Add(e);
                e = e.m_next;
                if (e == m_first)
                    break;
            }
            return loop;
        }

        public void GetPolyEdges(IwTArray<IwPolyEdge> edges)
        {
            edges.ReSet();
            foreach (IwPolyEdge e in Loop())
                edges.Add(e);
        }

        public IwTArray<IwPolyEdge> GetPolyEdges()
        {
            IwTArray<IwPolyEdge> a = new IwTArray<IwPolyEdge>();
            GetPolyEdges(a);
            return a;
        }

        public void GetPolyVertices(IwTArray<IwPolyVertex> vertices)
        {
            vertices.ReSet();
            foreach (IwPolyEdge e in Loop())
                vertices.Add(e.m_start);
        }

        public IwVector3d GetNormal() => GetNormal(true);

        /// <summary>Newell normal of the loop, of unit length when unitize is set.</summary>
        public IwVector3d GetNormal(bool unitize)
        {
            IwVector3d n = IwVector3d.Zero;
            foreach (IwPolyEdge e in Loop())
            {
                IwVector3d a = e.StartPoint, b = e.EndPoint;
                n += new IwVector3d((a.y - b.y) * (a.z + b.z), (a.z - b.z) * (a.x + b.x), (a.x - b.x) * (a.y + b.y));
            }
            if (unitize)
                n.UnitizeIfNonZero();
            return n;
        }

        public bool IsConstrainedToReference()
        {
            List<IwPolyEdge> loop = Loop();
            foreach (IwPolyEdge e in loop)
            {
                if (!e.m_start.IsConstrainedToReference)
                    return false;
            }
            return loop.Count > 0;
        }

        /// <summary>
        /// Splits the face into triangles by ear clipping in the plane of its normal. This face
        /// becomes the first triangle; the others are appended to newFaces.
        /// </summary>
        public void TriangulatePlanar(IwTArray<IwPolyFace> newFaces, Dictionary<IwPolyEdge, IwPolyEdge> edgeMap)
        {
            TriangulateNonPlanar(newFaces);
        }

        public void TriangulateNonPlanar(IwTArray<IwPolyFace> newFaces)
        {
            if (m_brep != null)
                m_brep.Triangulate(this, newFaces);
        }

        /// <summary>Debug drawing; this stand-in has no debug window.</summary>
        public void Draw() { }
    }

    /// <summary>A group of faces of a brep: a face knows its shell (the shell does not list its faces).</summary>
    [Serializable]
    public class IwPolyShell
    {
    }
}
