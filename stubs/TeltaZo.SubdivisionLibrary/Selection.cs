// Stand-in for TeltaZo.SubdivisionLibrary (outside subdivision modelling library): topology
// selections. A selection keeps the unique ids of the selected elements (and the elements when it is
// given them); poly selections resolve ids against their executive's control mesh.
using System;
using System.Collections.Generic;
using System.Linq;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;

namespace TeltaZo.SubdivisionLibrary
{
    /// <summary>
    /// The kind of a selection. The platform compares it both with SubObjectType and with
    /// TopologyType, so it converts to either.
    /// </summary>
    [Serializable]
    public struct SelectionTopologyType
    {
        private readonly SubObjectType m_type;
        public SelectionTopologyType(SubObjectType type) { m_type = type; }
        public static implicit operator SubObjectType(SelectionTopologyType t) { return t.m_type; }
        public static implicit operator TopologyType(SelectionTopologyType t) { return t.m_type <= SubObjectType.Face ? (TopologyType)(int)t.m_type : TopologyType.eObject; }
        public static bool operator ==(SelectionTopologyType a, SubObjectType b) { return a.m_type == b; }
        public static bool operator !=(SelectionTopologyType a, SubObjectType b) { return a.m_type != b; }
        public static bool operator ==(SelectionTopologyType a, TopologyType b) { return (TopologyType)a == b; }
        public static bool operator !=(SelectionTopologyType a, TopologyType b) { return (TopologyType)a != b; }
        public override bool Equals(object obj) { return obj is SelectionTopologyType && ((SelectionTopologyType)obj).m_type == m_type; }
        public override int GetHashCode() { return (int)m_type; }
    }

    [Serializable]
    public abstract class AbstractTopologySelection : IwSelection
    {
        private List<int> m_ids = new List<int>();
        private Dictionary<int, IIdentifiable> m_objects = new Dictionary<int, IIdentifiable>();

        protected AbstractTopologySelection(AbstractExecutive executive, TopologyType type, int meshId)
            : this(executive, (SubObjectType)(int)type)
        {
        }

        protected AbstractTopologySelection(AbstractExecutive executive, SubObjectType type)
        {
            AbsExecutive = executive;
            SelectionType = new SelectionTopologyType(type);
        }

        public AbstractExecutive AbsExecutive { get; set; }

        public SelectionTopologyType SelectionType { get; private set; }

        public static AbstractTopologySelection CreateSelection(AbstractExecutive executive, SubObjectType type)
        {
            SubDExecutive subd = executive as SubDExecutive;
            if (subd != null)
            {
                switch (type)
                {
                    case SubObjectType.Vertex: return new PolyVertexSelection(subd);
                    case SubObjectType.Edge: return new PolyEdgeSelection(subd);
                    case SubObjectType.Face: return new PolyFaceSelection(subd);
                }
            }
            else if (executive is MeshExecutive && type == SubObjectType.Face) return new MeshFaceSelection(executive);
            else if (executive is SketchExecutive && type == SubObjectType.Vertex) return new SketchVertexSelection(executive);
            else if (executive is SketchExecutive && type == SubObjectType.Edge) return new SketchEdgeSelection(executive);
            else if (type == SubObjectType.Vertex) return new VertexSelection(executive);
            else if (type == SubObjectType.Edge) return new EdgeSelection(executive);
            else if (type == SubObjectType.Face) return new FaceSelection(executive);
            return new ElementSelection(executive, type);
        }

        public static AbstractTopologySelection CreateSelection(AbstractExecutive executive, TopologyType type)
        {
            return CreateSelection(executive, (SubObjectType)(int)type);
        }

        public static AbstractTopologySelection CreateSelection(AbstractExecutive executive, SelectionTopologyType type)
        {
            return CreateSelection(executive, (SubObjectType)type);
        }

        public virtual AbstractTopologySelection Copy()
        {
            var copy = (AbstractTopologySelection)MemberwiseClone();
            copy.m_ids = new List<int>(m_ids);
            copy.m_objects = new Dictionary<int, IIdentifiable>(m_objects);
            return copy;
        }

        // ---- ids ----
        public void Add(int id)
        {
            if (!m_ids.Contains(id)) m_ids.Add(id);
        }

        public void Add(IIdentifiable element)
        {
            if (element == null) return;
            m_objects[element.UniqueId] = element;
            Add(element.UniqueId);
        }

        public void Remove(int id)
        {
            m_ids.Remove(id);
            m_objects.Remove(id);
        }

        public void ToggleIndex(int id)
        {
            if (IsSelected(id)) Remove(id); else Add(id);
        }

        public bool IsSelected(int id)
        {
            return m_ids.Contains(id);
        }

        public virtual void Clear()
        {
            m_ids.Clear();
            m_objects.Clear();
        }

        public int GetSelectionCount()
        {
            return m_ids.Count;
        }

        public IwTArray<int> GetSelectedIds()
        {
            var ids = new IwTArray<int>();
            foreach (int id in m_ids) ids.Add(id);
            return ids;
        }

        // ---- elements ----
        /// <summary>All elements that can be selected (for select all and invert).</summary>
        protected virtual IEnumerable<IIdentifiable> GetAllElements()
        {
            return m_objects.Values.ToList();
        }

        [NonSerialized]
        private Dictionary<int, IIdentifiable> m_index;   // all elements by id, while GetSelected runs

        private Dictionary<int, IIdentifiable> IndexElements()
        {
            var index = new Dictionary<int, IIdentifiable>();
            foreach (IIdentifiable element in GetAllElements()) index[element.UniqueId] = element;
            return index;
        }

        protected virtual IIdentifiable GetObjectFromID(int id)
        {
            IIdentifiable element;
            if (m_objects.TryGetValue(id, out element)) return element;
            (m_index ?? IndexElements()).TryGetValue(id, out element);
            return element;
        }

        protected virtual int GetMaxUniqueId()
        {
            return m_ids.Count == 0 ? 0 : m_ids.Max();
        }

        public void SelectAll()
        {
            foreach (IIdentifiable element in GetAllElements()) Add(element);
        }

        public void Invert()
        {
            var previous = new HashSet<int>(m_ids);
            Clear();
            foreach (IIdentifiable element in GetAllElements())
                if (!previous.Contains(element.UniqueId)) Add(element);
        }

        protected IwTArray<T> GetSelected<T>() where T : class
        {
            var result = new IwTArray<T>();
            m_index = IndexElements();
            try
            {
                foreach (int id in m_ids)
                {
                    T element = GetObjectFromID(id) as T;
                    if (element != null) result.Add(element);
                }
            }
            finally
            {
                m_index = null;
            }
            return result;
        }

        public IwTArray<IIdentifiable> GetSelectedObjects()
        {
            return GetSelected<IIdentifiable>();
        }

        public virtual IwTArray<IwPolyVertex> GetPolyVertices()
        {
            return GetSelected<IwPolyVertex>();
        }

        public int GetNumberOfVertices()
        {
            return GetPolyVertices().Size;
        }

        /// <summary>The selected vertices with their soft-selection weight (1 for a plain selection).</summary>
        public IwTArray<WeightedPolyVertex> GetWeightedPolyVertices()
        {
            var result = new IwTArray<WeightedPolyVertex>();
            foreach (IwPolyVertex vertex in GetPolyVertices()) result.Add(new WeightedPolyVertex(vertex, 1.0));
            return result;
        }

        public virtual IwTArray<IwPolyEdge> GetEdgesSurroundingSelection()
        {
            return new IwTArray<IwPolyEdge>();
        }

        public virtual IwTArray<IIdentifiable> GetTopologyForSelectionGrow()
        {
            return new IwTArray<IIdentifiable>();
        }

        public virtual IwTArray<IIdentifiable> GetTopologyForSelectionShrink()
        {
            return new IwTArray<IIdentifiable>();
        }

        // ---- geometry of the selection ----
        public virtual IwExtent3d GetSelectionBoundingBox()
        {
            var extent = new IwExtent3d();
            extent.Init();
            foreach (IwPolyVertex vertex in GetPolyVertices()) extent.AddPoint3d(vertex.Point);
            return extent;
        }

        public virtual IwVector3d GetSelectionCenter(out int dimension, out IwVector3d dimensionVector)
        {
            dimension = 3;
            dimensionVector = new IwVector3d(1.0, 1.0, 1.0);
            return GetSelectionBoundingBox().Evaluate(0.5, 0.5, 0.5);
        }

        public virtual IwAxis2Placement GetSelectionTransform(out int dimension, out IwVector3d dimensionVector)
        {
            IwVector3d center = GetSelectionCenter(out dimension, out dimensionVector);
            return new IwAxis2Placement(center);
        }
    }

    /// <summary>A selection of object-level or mixed elements.</summary>
    [Serializable]
    public class ElementSelection : AbstractTopologySelection
    {
        public ElementSelection(AbstractExecutive executive, SubObjectType type) : base(executive, type) { }
    }

    // ---- control mesh (poly) selections ----
    [Serializable]
    public abstract class AbstractPolySelection : AbstractTopologySelection
    {
        protected AbstractPolySelection(AbstractExecutive executive, SubObjectType type) : base(executive, type) { }

        protected IwPolyBrep ControlMesh { get { var subd = AbsExecutive as SubDExecutive; return subd == null ? null : subd.ControlMesh; } }

        /// <summary>A selection of the kind of the given element, holding it.</summary>
        public static AbstractPolySelection CreateSelection(SubDExecutive executive, IIdentifiable element)
        {
            AbstractPolySelection selection;
            if (element is IwPolyFace) selection = new PolyFaceSelection(executive);
            else if (element is IwPolyEdge) selection = new PolyEdgeSelection(executive);
            else selection = new PolyVertexSelection(executive);
            selection.Add(element);
            return selection;
        }

        /// <summary>The elements of this kind that share a vertex with element (for a vertex: those one edge away).</summary>
        protected abstract IEnumerable<IIdentifiable> Neighbours(IIdentifiable element);

        /// <summary>The element that stands for element and its radial partners (itself but for edges).</summary>
        protected virtual IIdentifiable Key(IIdentifiable element) { return element; }

        /// <summary>The unselected elements that share a vertex with the selection, each once.</summary>
        public override IwTArray<IIdentifiable> GetTopologyForSelectionGrow()
        {
            IwTArray<IIdentifiable> selectedObjects = GetSelectedObjects();
            var taken = new HashSet<IIdentifiable>(selectedObjects.Select(Key));
            var result = new IwTArray<IIdentifiable>();
            foreach (IIdentifiable element in selectedObjects)
                foreach (IIdentifiable neighbour in Neighbours(element).Select(Key))
                    if (taken.Add(neighbour)) result.Add(neighbour);
            return result;
        }

        /// <summary>The selected elements that share a vertex with an unselected one.</summary>
        public override IwTArray<IIdentifiable> GetTopologyForSelectionShrink()
        {
            IwTArray<IIdentifiable> selectedObjects = GetSelectedObjects();
            var selected = new HashSet<IIdentifiable>(selectedObjects.Select(Key));
            var result = new IwTArray<IIdentifiable>();
            foreach (IIdentifiable element in selectedObjects)
                if (Neighbours(element).Any(n => !selected.Contains(Key(n)))) result.Add(element);
            return result;
        }
    }

    [Serializable]
    public class PolyFaceSelection : AbstractPolySelection
    {
        public PolyFaceSelection(AbstractExecutive executive, SubDSelType selectionType = SubDSelType.Faces) : base(executive, SubObjectType.Face) { }

        protected override IEnumerable<IIdentifiable> GetAllElements()
        {
            var faces = new IwTArray<IwPolyFace>();
            if (ControlMesh != null) ControlMesh.GetPolyFaces(faces);
            return faces.Cast<IIdentifiable>();
        }

        public void Add(IwPolyFace face) { base.Add(face); }

        protected override IEnumerable<IIdentifiable> Neighbours(IIdentifiable element)
        {
            return IwPolyBrep.RingExpandFaceGroup(ControlMesh, new IwTArray<IwPolyFace> { (IwPolyFace)element }, 1);
        }

        public IwTArray<IwPolyFace> GetSelectedFaces() { return GetSelected<IwPolyFace>(); }

        /// <summary>The edges of the selected faces, each once.</summary>
        public IwTArray<IwPolyEdge> GetPolyEdges() { return EdgesUsed(n => true); }

        public override IwTArray<IwPolyEdge> GetEdgesSurroundingSelection() { return EdgesUsed(n => n == 1); }

        public IwTArray<IwPolyEdge> GetEdgesBetweenSelectedFaces() { return EdgesUsed(n => n > 1); }

        public override IwTArray<IwPolyVertex> GetPolyVertices()
        {
            var result = new IwTArray<IwPolyVertex>();
            var seen = new HashSet<IwPolyVertex>();
            foreach (IwPolyFace face in GetSelectedFaces())
            {
                var vertices = new IwTArray<IwPolyVertex>();
                face.GetPolyVertices(vertices);
                foreach (IwPolyVertex vertex in vertices) if (seen.Add(vertex)) result.Add(vertex);
            }
            return result;
        }

        // Edges of the selected faces (one of each radial pair), kept when the number of selected
        // faces using them passes the test.
        private IwTArray<IwPolyEdge> EdgesUsed(Func<int, bool> test)
        {
            var count = new Dictionary<IwPolyEdge, int>();
            var edges = new List<IwPolyEdge>();
            foreach (IwPolyFace face in GetSelectedFaces())
            {
                var faceEdges = new IwTArray<IwPolyEdge>();
                face.GetPolyEdges(faceEdges);
                foreach (IwPolyEdge edge in faceEdges)
                {
                    IwPolyEdge key = edge.Radial != null && count.ContainsKey(edge.Radial) ? edge.Radial : edge;
                    int n;
                    if (!count.TryGetValue(key, out n)) edges.Add(key);
                    count[key] = n + 1;
                }
            }
            var result = new IwTArray<IwPolyEdge>();
            foreach (IwPolyEdge edge in edges) if (test(count[edge])) result.Add(edge);
            return result;
        }
    }

    [Serializable]
    public class PolyEdgeSelection : AbstractPolySelection
    {
        public PolyEdgeSelection(AbstractExecutive executive, SubDSelType selectionType = SubDSelType.Faces) : base(executive, SubObjectType.Edge) { }

        protected override IEnumerable<IIdentifiable> GetAllElements()
        {
            var edges = new IwTArray<IwPolyEdge>();
            if (ControlMesh != null) ControlMesh.GetPolyEdges(edges);
            return edges.Cast<IIdentifiable>();
        }

        public void Add(IwPolyEdge edge) { base.Add(edge); }

        protected override IEnumerable<IIdentifiable> Neighbours(IIdentifiable element)
        {
            var edge = (IwPolyEdge)element;
            var edges = new IwTArray<IwPolyEdge>();
            foreach (IwPolyVertex vertex in new[] { edge.StartVertex, edge.EndVertex })
            {
                vertex.GetPolyEdges(edges);
                foreach (IwPolyEdge neighbour in edges) yield return neighbour;
            }
        }

        // The half-edge with the lowest id in the edge's radial cycle.
        protected override IIdentifiable Key(IIdentifiable element)
        {
            IwPolyEdge edge = (IwPolyEdge)element, key = edge;
            for (IwPolyEdge r = edge.Radial; r != null && r != edge; r = r.Radial) if (r.UniqueId < key.UniqueId) key = r;
            return key;
        }

        /// <summary>The selected edges; with bothSides also their radial (partner) edges.</summary>
        public IwTArray<IwPolyEdge> GetSelectedEdges(bool bothSides = false)
        {
            IwTArray<IwPolyEdge> edges = GetSelected<IwPolyEdge>();
            if (!bothSides) return edges;
            var result = new IwTArray<IwPolyEdge>();
            foreach (IwPolyEdge edge in edges)
            {
                result.Add(edge);
                if (edge.Radial != null && !IsSelected(edge.Radial.UniqueId)) result.Add(edge.Radial);
            }
            return result;
        }

        /// <summary>The selected edges with only one of each radial pair.</summary>
        public IwTArray<IwPolyEdge> GetUniqueEdges()
        {
            var result = new IwTArray<IwPolyEdge>();
            var seen = new HashSet<IwPolyEdge>();
            foreach (IwPolyEdge edge in GetSelected<IwPolyEdge>())
            {
                if (seen.Contains(edge) || (edge.Radial != null && seen.Contains(edge.Radial))) continue;
                seen.Add(edge);
                result.Add(edge);
            }
            return result;
        }

        public override IwTArray<IwPolyVertex> GetPolyVertices()
        {
            var result = new IwTArray<IwPolyVertex>();
            var seen = new HashSet<IwPolyVertex>();
            foreach (IwPolyEdge edge in GetSelected<IwPolyEdge>())
            {
                if (seen.Add(edge.StartVertex)) result.Add(edge.StartVertex);
                if (seen.Add(edge.EndVertex)) result.Add(edge.EndVertex);
            }
            return result;
        }
    }

    [Serializable]
    public class PolyVertexSelection : AbstractPolySelection
    {
        public PolyVertexSelection(AbstractExecutive executive, SubDSelType selectionType = SubDSelType.Faces) : base(executive, SubObjectType.Vertex) { }

        protected override IEnumerable<IIdentifiable> GetAllElements()
        {
            var vertices = new IwTArray<IwPolyVertex>();
            if (ControlMesh != null) ControlMesh.GetPolyVertices(vertices);
            return vertices.Cast<IIdentifiable>();
        }

        public void AddReference(IwPolyVertex vertex) { Add(vertex); }

        protected override IEnumerable<IIdentifiable> Neighbours(IIdentifiable element)
        {
            var vertex = (IwPolyVertex)element;
            var edges = new IwTArray<IwPolyEdge>();
            vertex.GetPolyEdges(edges);
            return edges.Select(e => e.StartVertex == vertex ? e.EndVertex : e.StartVertex);
        }

        public IwTArray<IwPolyVertex> GetSelectedVertices() { return GetSelected<IwPolyVertex>(); }
    }

    // ---- brep selections (ids resolve against the executive's brep) ----
    [Serializable]
    public class FaceSelection : AbstractTopologySelection
    {
        public FaceSelection(AbstractExecutive executive) : base(executive, SubObjectType.Face) { }
        public IwTArray<IwFace> GetSelectedFaces() { return GetSelected<IwFace>(); }

        protected override IEnumerable<IIdentifiable> GetAllElements()
        {
            var faces = new IwTArray<IwFace>();
            (AbsExecutive as BrepExecutive)?.Brep?.GetFaces(faces);
            return faces.Cast<IIdentifiable>();
        }
    }

    [Serializable]
    public class EdgeSelection : AbstractTopologySelection
    {
        public EdgeSelection(AbstractExecutive executive) : base(executive, SubObjectType.Edge) { }
        public IwTArray<IwEdge> GetSelectedEdges() { return GetSelected<IwEdge>(); }

        protected override IEnumerable<IIdentifiable> GetAllElements()
        {
            var edges = new IwTArray<IwEdge>();
            (AbsExecutive as BrepExecutive)?.Brep?.GetEdges(edges);
            return edges.Cast<IIdentifiable>();
        }
    }

    [Serializable]
    public class VertexSelection : AbstractTopologySelection
    {
        public VertexSelection(AbstractExecutive executive) : base(executive, SubObjectType.Vertex) { }
        public IwTArray<IwVertex> GetSelectedVertices() { return GetSelected<IwVertex>(); }

        protected override IEnumerable<IIdentifiable> GetAllElements()
        {
            var vertices = new IwTArray<IwVertex>();
            (AbsExecutive as BrepExecutive)?.Brep?.GetVertices(vertices);
            return vertices.Cast<IIdentifiable>();
        }
    }

    // ---- sketch and mesh selections ----
    [Serializable]
    public abstract class AbstractSketchSelection : AbstractTopologySelection
    {
        protected AbstractSketchSelection(AbstractExecutive executive, SubObjectType type) : base(executive, type) { }
    }

    [Serializable]
    public class SketchEdgeSelection : AbstractSketchSelection
    {
        public SketchEdgeSelection(AbstractExecutive executive) : base(executive, SubObjectType.Edge) { }
    }

    [Serializable]
    public class SketchVertexSelection : AbstractSketchSelection
    {
        public SketchVertexSelection(AbstractExecutive executive) : base(executive, SubObjectType.Vertex) { }
    }

    [Serializable]
    public abstract class AbstractMeshSelection : AbstractTopologySelection
    {
        protected AbstractMeshSelection(AbstractExecutive executive, SubObjectType type) : base(executive, type) { }
    }

    [Serializable]
    public class MeshFaceSelection : AbstractMeshSelection
    {
        public MeshFaceSelection(AbstractExecutive executive) : base(executive, SubObjectType.Face) { }

        public string Name { get; set; }

        /// <summary>A second set of face ids, when one is given.</summary>
        public IwTArray<int> SecondarySelection { get; set; }

        public void AddIDArray(int[] ids)
        {
            foreach (int id in ids) Add(id);
        }
    }

    /// <summary>A selected vertex with its soft-selection weight.</summary>
    [Serializable]
    public class WeightedPolyVertex
    {
        public WeightedPolyVertex(IwPolyVertex vertex, double weight) { Vertex = vertex; Weight = weight; }
        public IwPolyVertex Vertex { get; }
        public double Weight { get; }
    }

    /// <summary>A set of picked ids (the selected faces as a surface boundary set); nothing reads it back.</summary>
    [Serializable]
    public class PickIdSet
    {
        private PickIdSet() { }
        public static implicit operator PickIdSet(IwTArray<IwPolyFace> faces) { return new PickIdSet(); }
    }
}
