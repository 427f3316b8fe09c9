// Stand-in for TeltaZo.Poly (outside polygon-mesh library): the polygon mesh IwPolyBrep, its ID
// mappers and change log, and the IwPolyBrepData it is made from. The mesh keeps real topology and
// is read from OBJ and STL files; the kernel's own file format and the repair operations do
// nothing in this stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using TeltaZo.IwGeometry;

namespace TeltaZo.Poly
{
    /// <summary>Element by unique id: ObjectArray[id] is the element (null for a freed id).</summary>
    [Serializable]
    public class IwPolyIDMapper<T> where T : IwTopologyElement
    {
        public IwTArray<T> ObjectArray { get; } = new IwTArray<T>();

        /// <summary>Ids start at 1: the platform's mesh mappers take 0 for "no entity".</summary>
        internal void Add(T item)
        {
            if (ObjectArray.Size == 0)
                ObjectArray.Add(null);
            item.UniqueId = ObjectArray.Size;
            ObjectArray.Add(item);
        }

        internal void Remove(T item)
        {
            int id = item.UniqueId;
            if (id >= 0 && id < ObjectArray.Size && ObjectArray[id] == item)
                ObjectArray[id] = null;
        }

        internal T Get(int id) => id >= 0 && id < ObjectArray.Size ? ObjectArray[id] : null;

        /// <summary>Rebuilds the array: valid, unique ids are kept, the other items get new ones.</summary>
        internal void Rebuild(IEnumerable<T> items)
        {
            ObjectArray.ReSet();
            List<T> pending = new List<T>();
            foreach (T item in items)
            {
                int id = item.UniqueId;
                if (id <= 0 || (id < ObjectArray.Size && ObjectArray[id] != null))
                {
                    pending.Add(item);
                    continue;
                }
                if (id >= ObjectArray.Size)
                    ObjectArray.SetSize(id + 1);
                ObjectArray[id] = item;
            }
            foreach (T item in pending)
                Add(item);
        }
    }

    /// <summary>Ids of the faces changed since the log was restarted (this stand-in logs none).</summary>
    [Serializable]
    public class IwPolyBrepChangeLogger
    {
        public IwTArray<int> ModifiedFaces { get; } = new IwTArray<int>();
        public IwTArray<int> AddedFaces { get; } = new IwTArray<int>();
        public IwTArray<int> DeletedFaces { get; } = new IwTArray<int>();

        public void ReStartLog()
        {
            ModifiedFaces.ReSet();
            AddedFaces.ReSet();
            DeletedFaces.ReSet();
        }
    }

    /// <summary>Mesh data read from a database (none here: the data holds no mesh).</summary>
    [Serializable]
    public class IwPolyBrepData
    {
        public static int CurrentVersion => 1;

        /// <summary>This stand-in reads no database: data becomes an empty mesh.</summary>
        public static void ReadFromDB(int version, IwTArray<IwAttribute> attributes, ref IwPolyBrepData data,
            IwDatabaseIO database, bool readAttributes)
        {
            data = new IwPolyBrepData();
        }
    }

    [Serializable]
    public class IwPolyBrep : IwAObject
    {
        private readonly double m_tolerance;
        internal readonly List<IwPolyVertex> m_vertices = new List<IwPolyVertex>();
        internal readonly List<IwPolyEdge> m_edges = new List<IwPolyEdge>();
        internal readonly List<IwPolyFace> m_faces = new List<IwPolyFace>();
        private readonly List<IwPolyShell> m_shells = new List<IwPolyShell>();
        private readonly IwPolyIDMapper<IwPolyVertex> m_vertexIdMapper = new IwPolyIDMapper<IwPolyVertex>();
        private int m_nodeCounter;

        public IwPolyBrep(double tolerance)
        {
            m_tolerance = tolerance;
        }

        /// <summary>A copy of source with its ids, element data and attributes (the flags are not used).</summary>
        public IwPolyBrep(IwPolyBrep source, bool flag1, bool flag2)
            : this(source, null, flag1, flag2, null)
        {
        }

        /// <summary>As above; the maps, when given, receive source element → copy.</summary>
        public IwPolyBrep(IwPolyBrep source, Dictionary<IwPolyVertex, IwPolyVertex> vertexMap, bool flag1,
            bool flag2, Dictionary<IwPolyFace, IwPolyFace> faceMap)
            : this(source.m_tolerance)
        {
            Dictionary<IwPolyVertex, IwPolyVertex> vmap = vertexMap ?? new Dictionary<IwPolyVertex, IwPolyVertex>();
            source.CopyInto(this, source.m_faces, vmap, faceMap, true);
            foreach (IwPolyVertex v in source.m_vertices)
            {
                if (!vmap.ContainsKey(v))
                    CopyVertex(v, vmap, true);
            }
            Dictionary<IwPolyEdge, IwPolyEdge> wires = new Dictionary<IwPolyEdge, IwPolyEdge>();
            foreach (IwPolyEdge e in source.m_edges)
            {
                if (e.m_face == null)
                {
                    IwPolyEdge w = wires[e] = NewHalfEdge(vmap[e.m_start], vmap[e.m_end], null);
                    w.UniqueId = e.UniqueId;
                    w.m_nodeNumber = e.m_nodeNumber;
                    CopyAttributes(e, w);
                    Glue(w);
                }
            }
            foreach (KeyValuePair<IwPolyEdge, IwPolyEdge> p in wires)
            {
                if (p.Key.m_next != null && wires.TryGetValue(p.Key.m_next, out IwPolyEdge next))
                {
                    p.Value.m_next = next;
                    next.m_prev = p.Value;
                }
            }
            m_nodeCounter = Math.Max(m_nodeCounter, source.m_nodeCounter);
            IDMappersRegenerate();
        }

        public IwPolyIDMapper<IwPolyEdge> EdgeIdMapper { get; } = new IwPolyIDMapper<IwPolyEdge>();
        public IwPolyIDMapper<IwPolyFace> FaceIdMapper { get; } = new IwPolyIDMapper<IwPolyFace>();
        public IwPolyBrepChangeLogger ChangeLogger { get; } = new IwPolyBrepChangeLogger();

        public double GetTolerance() => m_tolerance;

        // ---- queries ----

        public void GetPolyVertices(IwTArray<IwPolyVertex> vertices)
        {
            vertices.ReSet();
            foreach (IwPolyVertex v in m_vertices)
                vertices.Add(v);
        }

        public IwTArray<IwPolyVertex> GetPolyVertices()
        {
            IwTArray<IwPolyVertex> a = new IwTArray<IwPolyVertex>();
            GetPolyVertices(a);
            return a;
        }

        /// <summary>All half-edges, face and wire.</summary>
        public void GetPolyEdges(IwTArray<IwPolyEdge> edges)
        {
            edges.ReSet();
            foreach (IwPolyEdge e in m_edges)
                edges.Add(e);
        }

        public IwTArray<IwPolyEdge> GetPolyEdges()
        {
            IwTArray<IwPolyEdge> a = new IwTArray<IwPolyEdge>();
            GetPolyEdges(a);
            return a;
        }

        public void GetPolyFaces(IwTArray<IwPolyFace> faces)
        {
            faces.ReSet();
            foreach (IwPolyFace f in m_faces)
                faces.Add(f);
        }

        public IwTArray<IwPolyFace> GetPolyFaces()
        {
            IwTArray<IwPolyFace> a = new IwTArray<IwPolyFace>();
            GetPolyFaces(a);
            return a;
        }

        public IwPolyFace GetFirstPolyFace() => m_faces.Count > 0 ? m_faces[0] : null;

        /// <summary>The face half-edges that no other face shares.</summary>
        public void GetLaminaPolyEdges(IwTArray<IwPolyEdge> edges)
        {
            edges.ReSet();
            foreach (IwPolyEdge e in m_edges)
            {
                if (e.IsLamina())
                    edges.Add(e);
            }
        }

        /// <summary>The wire half-edges (those with no face).</summary>
        public void GetWirePolyEdges(IwTArray<IwPolyEdge> edges)
        {
            edges.ReSet();
            foreach (IwPolyEdge e in m_edges)
            {
                if (e.IsWire())
                    edges.Add(e);
            }
        }

        /// <summary>Resets box to the extent of the vertices.</summary>
        public void CalculateBoundingBox(ref IwExtent3d box)
        {
            box.Init();
            foreach (IwPolyVertex v in m_vertices)
                box.AddPoint3d(v.Point);
        }

        public IwTArray<int> CreateIDArray(IwTArray<IwPolyFace> faces)
        {
            IwTArray<int> ids = new IwTArray<int>(faces.Size);
            foreach (IwPolyFace f in faces)
                ids.Add(f.UniqueId);
            return ids;
        }

        /// <summary>faces plus every face within rings vertex-neighbourhood steps of them.</summary>
        public static IwTArray<IwPolyFace> RingExpandFaceGroup(IwPolyBrep brep, IwTArray<IwPolyFace> faces, int rings)
        {
            IwTArray<IwPolyFace> result = new IwTArray<IwPolyFace>();
            HashSet<IwPolyFace> seen = new HashSet<IwPolyFace>();
            List<IwPolyFace> front = new List<IwPolyFace>();
            foreach (IwPolyFace f in faces)
            {
                if (f != null && seen.Add(f))
                {
                    result.Add(f);
                    front.Add(f);
                }
            }
            for (int ring = 0; ring < rings && front.Count > 0; ring++)
            {
                List<IwPolyFace> next = new List<IwPolyFace>();
                foreach (IwPolyFace f in front)
                {
                    foreach (IwPolyEdge e in f.Loop())
                    {
                        foreach (IwPolyEdge s in e.m_start.m_starting)
                        {
                            if (s.m_face != null && seen.Add(s.m_face))
                            {
                                result.Add(s.m_face);
                                next.Add(s.m_face);
                            }
                        }
                    }
                }
                front = next;
            }
            return result;
        }

        /// <summary>
        /// Follows lamina edges end to start from startEdge (or the first of laminaEdges) and
        /// puts the chain into loop; it stops when it closes or cannot go on.
        /// </summary>
        public static void FindLaminaLoop(IwTArray<IwPolyEdge> laminaEdges, IwPolyEdge startEdge,
            IwTArray<IwPolyEdge> loop, bool reverse)
        {
            loop.ReSet();
            IwPolyEdge e = startEdge ?? (laminaEdges.Size > 0 ? laminaEdges[0] : null);
            while (e != null && !loop.DoesContainElement(e))
            {
                loop.Add(e);
                IwPolyEdge next = null;
                foreach (IwPolyEdge c in laminaEdges)
                {
                    if (c.m_start == e.m_end && !loop.DoesContainElement(c))
                    {
                        next = c;
                        break;
                    }
                }
                e = next;
            }
            if (reverse)
                loop.ReverseArray();
        }

        // ---- ids ----

        private void Note(IwPolyVertex v)
        {
            v.m_brep = this;
            v.m_nodeNumber = ++m_nodeCounter;
            m_vertices.Add(v);
            m_vertexIdMapper.Add(v);
        }

        public void IDMappersGenerateUniqueIDs() => IDMappersRegenerate();

        public void IDMappersGenerateUsingExistingUniqueIDs() => IDMappersRegenerate();

        /// <summary>Rebuilds the mappers; elements keep valid unique ids, the others get new ones.</summary>
        public void IDMappersRegenerate()
        {
            m_vertexIdMapper.Rebuild(m_vertices);
            EdgeIdMapper.Rebuild(m_edges);
            FaceIdMapper.Rebuild(m_faces);
        }

        /// <summary>Forgets every id; the next generation numbers the elements from 1.</summary>
        public void IDMappersClear()
        {
            foreach (IwPolyVertex v in m_vertices)
                v.UniqueId = -1;
            foreach (IwPolyEdge e in m_edges)
                e.UniqueId = -1;
            foreach (IwPolyFace f in m_faces)
                f.UniqueId = -1;
            m_vertexIdMapper.ObjectArray.ReSet();
            EdgeIdMapper.ObjectArray.ReSet();
            FaceIdMapper.ObjectArray.ReSet();
        }

        public IwPolyVertex IDMappersGetPolyVertex(int id) => m_vertexIdMapper.Get(id);
        public IwPolyEdge IDMappersGetPolyEdge(int id) => EdgeIdMapper.Get(id);
        public IwPolyFace IDMappersGetPolyFace(int id) => FaceIdMapper.Get(id);

        // ---- construction ----

        public void MakeStandalonePolyVertex(IwVector3d point, double tolerance, out IwPolyVertex vertex)
        {
            vertex = new IwPolyVertex(point, tolerance);
            Note(vertex);
        }

        public IwPolyShell CreateEmptyShell()
        {
            IwPolyShell shell = new IwPolyShell();
            m_shells.Add(shell);
            return shell;
        }

        private IwPolyEdge NewHalfEdge(IwPolyVertex a, IwPolyVertex b, IwPolyFace face)
        {
            IwPolyEdge e = new IwPolyEdge(m_tolerance) { m_brep = this, m_start = a, m_end = b, m_face = face };
            e.m_nodeNumber = ++m_nodeCounter;
            a.m_starting.Add(e);
            m_edges.Add(e);
            EdgeIdMapper.Add(e);
            return e;
        }

        /// <summary>Puts e into the radial cycle of the half-edges on the same two vertices.</summary>
        private static void Glue(IwPolyEdge e)
        {
            IwPolyEdge other = FindOnVertices(e.m_start, e.m_end, e) ?? FindOnVertices(e.m_end, e.m_start, e);
            if (other == null)
                return;
            e.m_radial = other.m_radial ?? other;
            other.m_radial = e;
        }

        private static IwPolyEdge FindOnVertices(IwPolyVertex a, IwPolyVertex b, IwPolyEdge except)
        {
            foreach (IwPolyEdge s in a.m_starting)
            {
                if (s != except && s.m_end == b)
                    return s;
            }
            return null;
        }

        private static void Unglue(IwPolyEdge e)
        {
            IwPolyEdge r = e.m_radial;
            if (r == null)
                return;
            if (r.m_radial == e)
            {
                r.m_radial = null;
            }
            else
            {
                IwPolyEdge p = r;
                while (p.m_radial != e)
                    p = p.m_radial;
                p.m_radial = r;
            }
            e.m_radial = null;
        }

        private void Adopt(IwPolyVertex v)
        {
            if (v.m_brep == null)
                Note(v);
        }

        /// <summary>A face on the vertices in order, glued to the edges already on them.</summary>
        internal IwPolyFace AddFace(IwPolyShell shell, IList<IwPolyVertex> vertices)
        {
            int n = vertices.Count;
            if (n < 3)
                return null;
            if (shell == null)
                shell = m_shells.Count > 0 ? m_shells[m_shells.Count - 1] : CreateEmptyShell();
            IwPolyFace face = new IwPolyFace(this, shell);
            IwPolyEdge[] loop = new IwPolyEdge[n];
            for (int i = 0; i < n; i++)
            {
                Adopt(vertices[i]);
                loop[i] = NewHalfEdge(vertices[i], vertices[(i + 1) % n], face);
            }
            for (int i = 0; i < n; i++)
            {
                loop[i].m_next = loop[(i + 1) % n];
                loop[i].m_prev = loop[(i + n - 1) % n];
                Glue(loop[i]);
            }
            face.m_first = loop[0];
            m_faces.Add(face);
            FaceIdMapper.Add(face);
            return face;
        }

        public void CreateNGonFromVertices(IwPolyShell shell, IwTArray<IwPolyVertex> vertices, ref IwPolyFace face)
        {
            face = AddFace(shell, new List<IwPolyVertex>(vertices));
        }

        public void CreateQuadPolyFromVertices(IwPolyShell shell, IwPolyVertex v1, IwPolyVertex v2, IwPolyVertex v3,
            IwPolyVertex v4, out IwPolyEdge e1, out IwPolyEdge e2, out IwPolyEdge e3, out IwPolyEdge e4)
        {
            IwPolyFace face = AddFace(shell ?? CreateEmptyShell(), new[] { v1, v2, v3, v4 });
            e1 = face.m_first;
            e2 = e1.m_next;
            e3 = e2.m_next;
            e4 = e3.m_next;
        }

        /// <summary>A face on the vertices (a new vertex at the point where one is null).</summary>
        public IwPolyFace CreateFaceAndGlueEdges(IwTArray<IwVector3d> points, IwTArray<IwPolyVertex> vertices,
            out IwTArray<IwPolyEdge> edges)
        {
            List<IwPolyVertex> loop = new List<IwPolyVertex>();
            for (int i = 0; i < Math.Max(points.Size, vertices.Size); i++)
            {
                IwPolyVertex v = i < vertices.Size ? vertices[i] : null;
                if (v == null)
                    MakeStandalonePolyVertex(points[i], m_tolerance, out v);
                loop.Add(v);
            }
            IwPolyFace face = AddFace(null, loop);
            edges = new IwTArray<IwPolyEdge>();
            if (face != null)
                face.GetPolyEdges(edges);
            return face;
        }

        /// <summary>The data holds no mesh here: nothing is built.</summary>
        public void MakeTopologyFromData(IwPolyBrepData data, IwTArray<IwAttribute> attributes) { }

        /// <summary>A box from the placement's origin to (dx, dy, dz) along its axes, faces outward.</summary>
        public static void CreateBox(double tolerance, double dx, double dy, double dz, IwAxis2Placement placement,
            out IwPolyBrep brep)
        {
            brep = new IwPolyBrep(tolerance);
            IwPolyVertex[] c = new IwPolyVertex[8];
            for (int i = 0; i < 8; i++)
            {
                IwVector3d p = new IwVector3d((i & 1) * dx, ((i >> 1) & 1) * dy, ((i >> 2) & 1) * dz);
                brep.MakeStandalonePolyVertex(placement != null ? placement.TransformPoint(p) : p, tolerance, out c[i]);
            }
            int[][] quads = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 },
                              new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            IwPolyShell shell = brep.CreateEmptyShell();
            foreach (int[] q in quads)
                brep.AddFace(shell, Array.ConvertAll(q, i => c[i]));
        }

        /// <summary>Adds a wire half-edge, reversed and without face, on each lamina edge.</summary>
        public void CreateWireEdgesOnLaminas()
        {
            List<IwPolyEdge> wires = new List<IwPolyEdge>();
            foreach (IwPolyEdge e in m_edges.ToArray())
            {
                if (e.IsLamina() && e.m_radial == null)
                {
                    IwPolyEdge w = NewHalfEdge(e.m_end, e.m_start, null);
                    Glue(w);
                    wires.Add(w);
                }
            }
            foreach (IwPolyEdge w in wires)
            {
                foreach (IwPolyEdge s in w.m_end.m_starting)
                {
                    if (s.m_face == null && s.m_prev == null)
                    {
                        w.m_next = s;
                        s.m_prev = w;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Merges the vertices closer than tolerance and glues the edges that then share their
        /// vertices. The counts are not computed by this stand-in (0).
        /// </summary>
        public void Sew(double tolerance, bool b1, bool b2, bool b3, out int count0, out int count1)
        {
            count0 = count1 = 0;
            List<IwPolyVertex> sorted = new List<IwPolyVertex>(m_vertices);
            sorted.Sort((a, b) => a.Point.x.CompareTo(b.Point.x));
            Dictionary<IwPolyVertex, IwPolyVertex> merged = new Dictionary<IwPolyVertex, IwPolyVertex>();
            for (int i = 0; i < sorted.Count; i++)
            {
                IwPolyVertex keep = sorted[i];
                if (merged.ContainsKey(keep))
                    continue;
                for (int j = i + 1; j < sorted.Count && sorted[j].Point.x - keep.Point.x <= tolerance; j++)
                {
                    IwPolyVertex v = sorted[j];
                    if (!merged.ContainsKey(v) && v.Point.DistanceBetween(keep.Point) <= tolerance)
                        merged[v] = keep;
                }
            }
            if (merged.Count == 0)
                return;
            foreach (IwPolyEdge e in m_edges)
            {
                if (merged.TryGetValue(e.m_start, out IwPolyVertex s))
                {
                    e.m_start = s;
                    s.m_starting.Add(e);
                }
                if (merged.TryGetValue(e.m_end, out IwPolyVertex t))
                    e.m_end = t;
            }
            foreach (IwPolyVertex v in merged.Keys)
            {
                v.m_starting.Clear();
                m_vertexIdMapper.Remove(v);
                v.m_brep = null;
            }
            m_vertices.RemoveAll(merged.ContainsKey);
            foreach (IwPolyEdge e in m_edges)
                e.m_radial = null;
            foreach (IwPolyEdge e in m_edges)
            {
                if (e.m_radial == null)
                    Glue(e);
            }
        }

        private IwPolyVertex CopyVertex(IwPolyVertex v, Dictionary<IwPolyVertex, IwPolyVertex> map, bool keepIds)
        {
            MakeStandalonePolyVertex(v.Point, v.GetTolerance(), out IwPolyVertex c);
            if (keepIds)
            {
                c.UniqueId = v.UniqueId;
                c.m_nodeNumber = v.m_nodeNumber;
            }
            c.UserIndex1 = v.UserIndex1;
            c.IsConstrainedToReference = v.IsConstrainedToReference;
            c.IsOnSymmetryPlane = v.IsOnSymmetryPlane;
            CopyAttributes(v, c);
            if (map != null)
                map[v] = c;
            return c;
        }

        /// <summary>Copies faces (with their vertices) into target; ids are kept when keepIds.</summary>
        private void CopyInto(IwPolyBrep target, IEnumerable<IwPolyFace> faces, Dictionary<IwPolyVertex, IwPolyVertex> vertexMap,
            Dictionary<IwPolyFace, IwPolyFace> faceMap, bool keepIds)
        {
            Dictionary<IwPolyVertex, IwPolyVertex> vmap = vertexMap ?? new Dictionary<IwPolyVertex, IwPolyVertex>();
            Dictionary<IwPolyShell, IwPolyShell> smap = new Dictionary<IwPolyShell, IwPolyShell>();
            foreach (IwPolyFace f in faces)
            {
                List<IwPolyEdge> loop = f.Loop();
                List<IwPolyVertex> verts = new List<IwPolyVertex>();
                foreach (IwPolyEdge e in loop)
                {
                    if (!vmap.TryGetValue(e.m_start, out IwPolyVertex v))
                        v = target.CopyVertex(e.m_start, vmap, keepIds);
                    verts.Add(v);
                }
                if (!smap.TryGetValue(f.m_shell, out IwPolyShell shell))
                    smap[f.m_shell] = shell = target.CreateEmptyShell();
                IwPolyFace c = target.AddFace(shell, verts);
                if (c == null)
                    continue;
                c.UserLong1 = f.UserLong1;
                c.MaterialID = f.MaterialID;
                c.IsVisible = f.IsVisible;
                CopyAttributes(f, c);
                IwPolyEdge ce = c.m_first;
                foreach (IwPolyEdge e in loop)
                {
                    CopyAttributes(e, ce);
                    if (keepIds)
                    {
                        ce.UniqueId = e.UniqueId;
                        ce.m_nodeNumber = e.m_nodeNumber;
                    }
                    ce = ce.m_next;
                }
                if (keepIds)
                    c.UniqueId = f.UniqueId;
                if (faceMap != null)
                    faceMap[f] = c;
            }
        }

        private static void CopyAttributes(IwAObject from, IwAObject to)
        {
            IwTArray<IwAttribute> attributes = new IwTArray<IwAttribute>();
            from.GetAttributes(attributes);
            foreach (IwAttribute a in attributes)
                to.AddAttribute(a);
        }

        private void RemoveFace(IwPolyFace face)
        {
            foreach (IwPolyEdge e in face.Loop())
                RemoveEdge(e);
            face.m_first = null;
            m_faces.Remove(face);
            FaceIdMapper.Remove(face);
        }

        private void RemoveEdge(IwPolyEdge e)
        {
            Unglue(e);
            e.m_start.m_starting.Remove(e);
            m_edges.Remove(e);
            EdgeIdMapper.Remove(e);
        }

        /// <summary>Moves the faces (with copies of their vertices) into target.</summary>
        public void MoveFaces(IwTArray<IwPolyFace> faces, IwPolyBrep target)
        {
            List<IwPolyFace> list = new List<IwPolyFace>();
            HashSet<IwPolyVertex> touched = new HashSet<IwPolyVertex>();
            foreach (IwPolyFace f in faces)
            {
                if (f != null && f.m_brep == this && !list.Contains(f))
                    list.Add(f);
            }
            if (target == this || list.Count == 0)
                return;
            CopyInto(target, list, null, null, false);
            target.IDMappersRegenerate();
            foreach (IwPolyFace f in list)
            {
                foreach (IwPolyEdge e in f.Loop())
                    touched.Add(e.m_start);
                RemoveFace(f);
            }
            foreach (IwPolyVertex v in touched)
            {
                if (v.m_starting.Count == 0)
                {
                    m_vertices.Remove(v);
                    m_vertexIdMapper.Remove(v);
                    v.m_brep = null;
                }
            }
        }

        /// <summary>Each point p becomes origin + sum over the axes of (scale * p) components.</summary>
        public void Transform(IwAxis2Placement placement, IwVector3d scale)
        {
            foreach (IwPolyVertex v in m_vertices)
            {
                IwVector3d p = v.Point;
                v.Point = placement.Origin + (scale.x * p.x) * placement.XAxis + (scale.y * p.y) * placement.YAxis
                          + (scale.z * p.z) * placement.ZAxis;
            }
        }

        /// <summary>Ear-clips the face in the plane of its normal; see IwPolyFace.TriangulateNonPlanar.</summary>
        internal void Triangulate(IwPolyFace face, IwTArray<IwPolyFace> newFaces)
        {
            List<IwPolyEdge> loop = face.Loop();
            int n = loop.Count;
            if (n <= 3)
                return;
            IwVector3d normal = face.GetNormal(true);
            List<int> ring = new List<int>();
            for (int i = 0; i < n; i++)
                ring.Add(i);
            List<int[]> tris = new List<int[]>();
            while (ring.Count > 3)
            {
                int m = ring.Count, ear = 0;
                for (int k = 0; k < m; k++)
                {
                    if (IsEar(loop, ring, k, normal))
                    {
                        ear = k;
                        break;
                    }
                }
                tris.Add(new[] { ring[(ear + m - 1) % m], ring[ear], ring[(ear + 1) % m] });
                ring.RemoveAt(ear);
            }
            tris.Add(ring.ToArray());

            // Boundary half-edges are kept; a new half-edge is made for each side of a diagonal.
            IwPolyShell shell = face.m_shell;
            for (int t = 0; t < tris.Count; t++)
            {
                IwPolyFace f = face;
                if (t > 0)
                {
                    f = new IwPolyFace(this, shell) { UserLong1 = face.UserLong1, MaterialID = face.MaterialID, IsVisible = face.IsVisible };
                    m_faces.Add(f);
                    FaceIdMapper.Add(f);
                    newFaces.Add(f);
                }
                IwPolyEdge[] es = new IwPolyEdge[3];
                for (int k = 0; k < 3; k++)
                {
                    int a = tris[t][k], b = tris[t][(k + 1) % 3];
                    if (b == (a + 1) % n)
                    {
                        es[k] = loop[a];
                        es[k].m_face = f;
                    }
                    else
                    {
                        es[k] = NewHalfEdge(loop[a].m_start, loop[b].m_start, f);
                        Glue(es[k]);
                    }
                }
                for (int k = 0; k < 3; k++)
                {
                    es[k].m_next = es[(k + 1) % 3];
                    es[k].m_prev = es[(k + 2) % 3];
                }
                f.m_first = es[0];
            }
        }

        private static bool IsEar(List<IwPolyEdge> loop, List<int> ring, int k, IwVector3d normal)
        {
            int m = ring.Count;
            IwVector3d a = loop[ring[(k + m - 1) % m]].StartPoint, b = loop[ring[k]].StartPoint,
                       c = loop[ring[(k + 1) % m]].StartPoint;
            if (((b - a) * (c - b)).Dot(normal) <= 0.0)
                return false;
            for (int j = 0; j < m; j++)
            {
                if (j == k || j == (k + m - 1) % m || j == (k + 1) % m)
                    continue;
                IwVector3d p = loop[ring[j]].StartPoint;
                if (((b - a) * (p - a)).Dot(normal) >= 0.0 && ((c - b) * (p - b)).Dot(normal) >= 0.0 &&
                    ((a - c) * (p - c)).Dot(normal) >= 0.0)
                    return false;
            }
            return true;
        }

        // ---- repair operations and the kernel's own file format: nothing is done by this stand-in ----

        public void CleanSolidMesh(double tolerance, int maxIterations, bool flag) { }
        public void RemoveCoPlanarEdges() { }
        public void RemoveInvisibleEdges() { }
        public void RemoveDegenerateFaces(double tolerance) { }

        public void ReadFromFile(string fileName, IwFileType fileType, bool flag) { }
        public void WriteToFile(string fileName, IwFileType fileType, bool flag, int precision) { }

        /// <summary>
        /// Reads an STL file: ASCII for IwFileType.ASCII, binary for IwFileType.EBA (80-byte header,
        /// triangle count, 50 bytes a triangle). Coinciding corners become one vertex. The other
        /// arguments are not used here.
        /// </summary>
        public static void ReadFromSTLFile(string fileName, out IwPolyBrep brep, IwFileType fileType, bool flag, int option)
        {
            List<IwVector3d> corners = new List<IwVector3d>();
            if (fileType == IwFileType.EBA)
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
                {
                    reader.ReadBytes(80);
                    uint count = reader.ReadUInt32();
                    for (uint t = 0; t < count; t++)
                    {
                        reader.ReadBytes(12);
                        for (int k = 0; k < 3; k++)
                            corners.Add(new IwVector3d(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
                        reader.ReadUInt16();
                    }
                }
            }
            else
            {
                foreach (string line in File.ReadLines(fileName))
                {
                    string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (w.Length == 4 && w[0] == "vertex")
                        corners.Add(WavefrontObjFile.Vector(w));
                }
            }
            List<IwVector3d> points = new List<IwVector3d>();
            Dictionary<IwVector3d, int> indices = new Dictionary<IwVector3d, int>();
            List<int[]> triangles = new List<int[]>();
            for (int c = 0; c + 2 < corners.Count; c += 3)
            {
                int[] triangle = new int[3];
                for (int k = 0; k < 3; k++)
                {
                    if (!indices.TryGetValue(corners[c + k], out triangle[k]))
                    {
                        triangle[k] = indices[corners[c + k]] = points.Count;
                        points.Add(corners[c + k]);
                    }
                }
                triangles.Add(triangle);
            }
            brep = FromPointsAndFaces(IwMath.EffectiveZero, points, triangles);
        }

        /// <summary>
        /// Reads an OBJ file's points and faces: one brep per group of faces (see WavefrontObjFile),
        /// whose name is added to names.
        /// </summary>
        public static void ReadManyFromWavefrontObjFile(string fileName, double tolerance, IwTArray<IwPolyBrep> breps,
            IwTArray<string> names)
        {
            WavefrontObjFile file = WavefrontObjFile.Read(fileName);
            foreach (WavefrontObjFile.Group group in file.Groups)
            {
                breps.Add(FromPointsAndFaces(tolerance, file.Points, group.Faces));
                names.Add(group.Name);
            }
        }

        /// <summary>A mesh of the faces (indices into points), each point used becoming one vertex.</summary>
        private static IwPolyBrep FromPointsAndFaces(double tolerance, List<IwVector3d> points, List<int[]> faces)
        {
            IwPolyBrep brep = new IwPolyBrep(tolerance);
            Dictionary<int, IwPolyVertex> vertices = new Dictionary<int, IwPolyVertex>();
            IwPolyShell shell = brep.CreateEmptyShell();
            foreach (int[] face in faces)
            {
                IwPolyVertex[] loop = new IwPolyVertex[face.Length];
                for (int k = 0; k < face.Length; k++)
                {
                    if (!vertices.TryGetValue(face[k], out loop[k]))
                    {
                        brep.MakeStandalonePolyVertex(points[face[k]], tolerance, out loop[k]);
                        vertices[face[k]] = loop[k];
                    }
                }
                brep.AddFace(shell, loop);
            }
            return brep;
        }
    }
}
