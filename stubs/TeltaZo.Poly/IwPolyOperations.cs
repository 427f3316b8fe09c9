// Stand-in for TeltaZo.Poly (outside polygon-mesh library): modelling helpers and enums. The
// grouping, move and attribute-copy helpers work on the mesh; the coincident merge does nothing.
using System;
using System.Collections.Generic;
using TeltaZo.IwGeometry;

namespace TeltaZo.Poly
{
    public enum Operation
    {
        Union,
        Intersection,
        Difference,
    }

    public enum IwPolyPointClassType
    {
        INSIDE,
        OUTSIDE,
        ON_POLYFACE,
    }

    public enum IwPolyEdgeGroupingType
    {
        NONE_BUT_VISIBILITY,
    }

    public enum IwPolyFaceGroupingType
    {
        NONE_BUT_VISIBILITY,
    }

    /// <summary>Boolean of two meshes by merging coincident faces. This stand-in changes neither mesh.</summary>
    public class IwPolyCoincidentMerge
    {
        public IwPolyCoincidentMerge(IwPolyBrep brepA, IwPolyBrep brepB, Operation operation, double tolerance) { }

        public void UpdateBooleanOperationAndTolerance(Operation operation, double tolerance) { }

        public void TestFunction() { }
    }

    public static class IwPolyModelingOperation
    {
        /// <summary>Gives each element of to the attributes of the element of from with the same id.</summary>
        public static void CopyAttributesUsingIDs(IwPolyBrep from, IwPolyBrep to, int level, bool flag)
        {
            foreach (IwPolyVertex v in to.m_vertices)
                Copy(from.IDMappersGetPolyVertex(v.UniqueId), v);
            foreach (IwPolyEdge e in to.m_edges)
                Copy(from.IDMappersGetPolyEdge(e.UniqueId), e);
            foreach (IwPolyFace f in to.m_faces)
                Copy(from.IDMappersGetPolyFace(f.UniqueId), f);
        }

        private static void Copy(IwAObject from, IwAObject to)
        {
            if (from == null)
                return;
            IwTArray<IwAttribute> attributes = new IwTArray<IwAttribute>();
            from.GetAttributes(attributes);
            foreach (IwAttribute a in attributes)
            {
                if (to.FindAttribute(a.AttributeID) == null)
                    to.AddAttribute(a);
            }
        }
    }

    public static class IwPolyModelerFunctions
    {
        /// <summary>The edges split into groups of edges connected through shared vertices.</summary>
        public static IwTGroups<IwPolyEdge> GetAdjacentEdgeGroups(IwTArray<IwPolyEdge> edges, IwPolyEdgeGroupingType type)
        {
            IwTGroups<IwPolyEdge> groups = new IwTGroups<IwPolyEdge>();
            Group(edges, e => new[] { e.StartVertex, e.EndVertex }, groups);
            return groups;
        }

        /// <summary>The faces split into groups of faces connected through shared edges.</summary>
        public static void GetAdjacentFaceGroups(IwTArray<IwPolyFace> faces, IwPolyFaceGroupingType type,
            IwTGroups<IwPolyFace> groups)
        {
            groups.ReSet();
            Group(faces, f =>
            {
                List<object> keys = new List<object>();
                foreach (IwPolyEdge e in f.Loop())
                    keys.Add(Key(e));
                return keys.ToArray();
            }, groups);
        }

        /// <summary>The same object for every half-edge of an edge (the oldest of its radial cycle).</summary>
        private static object Key(IwPolyEdge e)
        {
            IwPolyEdge key = e;
            for (IwPolyEdge r = e.Radial; r != null && r != e; r = r.Radial)
            {
                if (r.NodeNumber < key.NodeNumber)
                    key = r;
            }
            return key;
        }

        /// <summary>Connected groups of items, two items being connected when they share a key.</summary>
        private static void Group<T>(IwTArray<T> items, Func<T, object[]> keysOf, IwTGroups<T> groups)
        {
            List<T> list = new List<T>(items);
            bool[] done = new bool[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                if (done[i])
                    continue;
                groups.NewGroup();
                Queue<int> queue = new Queue<int>();
                HashSet<object> keys = new HashSet<object>();
                done[i] = true;
                queue.Enqueue(i);
                while (queue.Count > 0)
                {
                    int k = queue.Dequeue();
                    groups.AddObjectToCurrentGroup(list[k]);
                    keys.UnionWith(keysOf(list[k]));
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (!done[j] && keys.Overlaps(keysOf(list[j])))
                        {
                            done[j] = true;
                            queue.Enqueue(j);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For every edge of the grouped faces: the move of its start vertex, the average of the
        /// normals of the group's faces at that vertex times the first movement distance.
        /// </summary>
        public static void ComputeFaceGroupsVertexMoves(IwTGroups<IwPolyFace> groups, IwVertexMovementDescription description,
            Dictionary<IwPolyEdge, IwVector3d> edgeMoves, Dictionary<IwPolyVertex, IwVector3d> vertexMoves)
        {
            double distance = description != null ? description.FirstMovementDistance : 1.0;
            IwTArray<IwPolyFace> faces = new IwTArray<IwPolyFace>();
            for (int g = 0; g < groups.Size; g++)
            {
                groups.GetObjectsInGroup(g, faces);
                Dictionary<IwPolyVertex, IwVector3d> sums = new Dictionary<IwPolyVertex, IwVector3d>();
                foreach (IwPolyFace f in faces)
                {
                    IwVector3d n = f.GetNormal(true);
                    foreach (IwPolyEdge e in f.Loop())
                        sums[e.StartVertex] = (sums.TryGetValue(e.StartVertex, out IwVector3d s) ? s : IwVector3d.Zero) + n;
                }
                foreach (IwPolyFace f in faces)
                {
                    foreach (IwPolyEdge e in f.Loop())
                    {
                        IwVector3d m = sums[e.StartVertex];
                        m.UnitizeIfNonZero();
                        m = distance * m;
                        if (edgeMoves != null)
                            edgeMoves[e] = m;
                        if (vertexMoves != null)
                            vertexMoves[e.StartVertex] = m;
                    }
                }
            }
        }
    }
}
