// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): sketches. A sketch keeps its edges and
// their points, plus the edge under construction and the rubber-band point that follows the
// cursor. An edge's curve is the polyline through its points; curve fitting is not done, so edge and
// point kinds and derivatives are not kept.
using System;

namespace TeltaZo.IwGeometry
{
    [Serializable]
    public class IwSketchVertex : IwVertex
    {
        public IwSketchVertex(IwVector3d point, IwSketchVertexType type, IwSketchVertex previous)
            : base(point)
        {
            Previous = previous;
        }

        /// <summary>The point before this one on its edge, or null.</summary>
        internal IwSketchVertex Previous { get; set; }

        public IwSketchVertex GetPreviousSketchPoint() => Previous;
    }

    [Serializable]
    public class IwSketchEdge : IwEdge
    {
        private readonly IwTArray<IwSketchVertex> m_points = new IwTArray<IwSketchVertex>();

        public IwSketchEdge(IwSketchEdgeType type, IwSKCClassType classType, IwTArray<int> intData, IwTArray<double> doubleData) { }

        /// <summary>Surface swept along the edge, when the sketch has one (none here).</summary>
        public IwSurface DerivativeSurface { get; set; }

        internal IwTArray<IwSketchVertex> Points => m_points;

        public int NumberSketchPoints() => m_points.Size;

        public IwSketchVertex GetSketchPoint(int index) => index >= 0 && index < m_points.Size ? m_points[index] : null;

        /// <summary>An edge needs at least two points.</summary>
        public bool NeedsMorePoints(int numberPoints) => numberPoints < 2;

        public bool NeedsMorePoints() => NeedsMorePoints(m_points.Size);

        internal void AppendPoint(IwSketchVertex vertex)
        {
            vertex.Previous = m_points.Size > 0 ? m_points.GetLast() : null;
            m_points.Add(vertex);
        }

        /// <summary>Sets the point of a vertex of this edge (the derivatives are not used here).</summary>
        public void InsertPoint(IwVector3d point, int index, IwVector3d? derivative, IwVector3d? secondDerivative, IwSketchVertex vertex)
        {
            if (vertex == null)
                return;
            vertex.Point = point;
        }

        /// <summary>The polyline through the edge's points.</summary>
        public override IwCurve GetCurve()
        {
            var points = new IwTArray<IwVector3d>();
            foreach (IwSketchVertex v in m_points)
                points.Add(v.Point);
            IwBSplineCurve.CreateInterpolatingCurve(IwCurveParameterizationType.CHORD_LENGTH, 1, 3, points, null, null, false, out IwBSplineCurve curve);
            return curve;
        }
    }

    [Serializable]
    public class IwSketch : IwTopology
    {
        private readonly IwTArray<IwSketchEdge> m_edges = new IwTArray<IwSketchEdge>();
        private IwSketchEdge m_construction;
        private IwSketchVertex m_constructionPoint;

        public IwSketch() { }

        /// <summary>Deep copy: edges and points are copied.</summary>
        public IwSketch(IwSketch other)
        {
            foreach (IwSketchEdge e in other.m_edges)
                m_edges.Add(CopyEdge(e));
            if (other.m_construction != null)
                m_construction = CopyEdge(other.m_construction);
            if (other.m_constructionPoint != null && m_construction != null && m_construction.NumberSketchPoints() > 0)
                m_constructionPoint = m_construction.Points.GetLast();
        }

        private static IwSketchEdge CopyEdge(IwSketchEdge e)
        {
            var copy = new IwSketchEdge(default, default, null, null) { UniqueId = e.UniqueId };
            foreach (IwSketchVertex v in e.Points)
                copy.AppendPoint(new IwSketchVertex(v.Point, default, null) { UniqueId = v.UniqueId });
            return copy;
        }

        /// <summary>Starts a new edge under construction unless one is already open.</summary>
        public void CreateOrAddCurve(IwSketchEdgeType type, IwSKCClassType classType, IwTArray<int> intData, IwTArray<double> doubleData)
        {
            if (m_construction == null)
                m_construction = new IwSketchEdge(type, classType, intData, doubleData);
        }

        public IwSketchEdge GetConstructionCurve() => m_construction;

        public IwSketchVertex GetConstructionPoint() => m_constructionPoint;

        public void SetConstructionPoint(IwSketchVertex vertex) => m_constructionPoint = vertex;

        /// <summary>Moves the rubber-band point, or adds it as the last point of the edge under construction.</summary>
        public void AddOrUpdateConstPoint(IwVector3d point, IwSketchVertexType type)
        {
            if (m_constructionPoint != null)
            {
                m_constructionPoint.Point = point;
                return;
            }
            if (m_construction == null)
                CreateOrAddCurve(IwSketchEdgeType.IW_SKETCH_EDGE_type_POLYLINE, IwSKCClassType.None, null, null);
            m_constructionPoint = new IwSketchVertex(point, type, null);
            m_construction.AppendPoint(m_constructionPoint);
        }

        /// <summary>Makes the rubber-band point a fixed point of its edge.</summary>
        public void CommitConstructPoint(IwSketchVertex vertex)
        {
            m_constructionPoint = null;
        }

        public void RemoveLastPoint()
        {
            if (m_construction == null || m_construction.NumberSketchPoints() == 0)
                return;
            if (m_construction.Points.GetLast() == m_constructionPoint)
                m_constructionPoint = null;
            m_construction.Points.RemoveLast();
        }

        /// <summary>The last point of the edge under construction, else of the last edge.</summary>
        public IwSketchVertex GetLastPoint()
        {
            if (m_construction != null && m_construction.NumberSketchPoints() > 0)
                return m_construction.Points.GetLast();
            for (int i = m_edges.Size - 1; i >= 0; i--)
                if (m_edges[i].NumberSketchPoints() > 0)
                    return m_edges[i].Points.GetLast();
            return null;
        }

        public void CommitConstructCurve(bool close, bool keepOpen)
        {
            if (m_construction == null)
                return;
            m_edges.Add(m_construction);
            m_construction = null;
            m_constructionPoint = null;
        }

        public void RemoveConstructCurve()
        {
            m_construction = null;
            m_constructionPoint = null;
        }

        /// <summary>Curves are the polylines through the points, so there is nothing to refit.</summary>
        public void UpdateCurves(bool force) { }

        public void GetEdges(IwTArray<IwSketchEdge> edges, bool includeConstruction)
        {
            edges.ReSet();
            edges.Append(m_edges);
            if (includeConstruction && m_construction != null)
                edges.Add(m_construction);
        }

        public IwTArray<IwSketchEdge> GetCurves() => new IwTArray<IwSketchEdge>(m_edges);

        public void GetVertices(IwTArray<IwSketchVertex> vertices, bool includeConstruction)
        {
            var edges = new IwTArray<IwSketchEdge>();
            GetEdges(edges, includeConstruction);
            vertices.ReSet();
            foreach (IwSketchEdge e in edges)
                vertices.Append(e.Points);
        }

        public IwSketchEdge GetEdgeFromID(int id)
        {
            var edges = new IwTArray<IwSketchEdge>();
            GetEdges(edges, true);
            foreach (IwSketchEdge e in edges)
                if (e.UniqueId == id)
                    return e;
            return null;
        }

        public IwSketchVertex GetVertexFromID(int id)
        {
            var vertices = new IwTArray<IwSketchVertex>();
            GetVertices(vertices, true);
            foreach (IwSketchVertex v in vertices)
                if (v.UniqueId == id)
                    return v;
            return null;
        }

        /// <summary>Numbers edges and points 1, 2, 3... within each kind.</summary>
        public void IDMappersGenerateUniqueIDs()
        {
            var edges = new IwTArray<IwSketchEdge>();
            GetEdges(edges, true);
            int vertexId = 0;
            for (int i = 0; i < edges.Size; i++)
            {
                edges[i].UniqueId = i + 1;
                foreach (IwSketchVertex v in edges[i].Points)
                    v.UniqueId = ++vertexId;
            }
        }

        /// <summary>Box of all points (left unchanged when there are none).</summary>
        public void CalculateBoundingBox(ref IwExtent3d box, bool includeConstruction)
        {
            var vertices = new IwTArray<IwSketchVertex>();
            GetVertices(vertices, includeConstruction);
            foreach (IwSketchVertex v in vertices)
                box.AddPoint3d(v.Point);
        }
    }
}
