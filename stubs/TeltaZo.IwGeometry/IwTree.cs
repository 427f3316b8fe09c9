// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): IwTree<T>, an octree of elements
// with bounding boxes, used to find elements near a point or a box.
using System;

namespace TeltaZo.IwGeometry
{
    /// <summary>
    /// A tree node: its box, the elements stored at this level (with their boxes) and either no
    /// children (a leaf) or eight octant children.
    /// </summary>
    public class IwTreeNode<T>
    {
        private const int MaxDepth = 16;
        private readonly IwTree<T> m_tree;
        private readonly int m_depth;

        internal IwTreeNode(IwTree<T> tree, IwTreeNode<T> parent, IwExtent3d extent, int depth)
        {
            m_tree = tree;
            Parent = parent;
            Extent = extent;
            m_depth = depth;
        }

        public IwExtent3d Extent { get; }
        public IwTreeNode<T> Parent { get; }
        /// <summary>Null for a leaf, otherwise the eight octants.</summary>
        public IwTreeNode<T>[] Children { get; private set; }
        public IwTArray<T> Elements { get; } = new IwTArray<T>();
        public IwTArray<IwExtent3d> ElementExtents { get; } = new IwTArray<IwExtent3d>();

        /// <summary>Stores the element in the deepest node under this one whose box holds it; returns that node.</summary>
        internal IwTreeNode<T> Insert(IwExtent3d extent, T element)
        {
            if (Children != null)
            {
                foreach (IwTreeNode<T> child in Children)
                {
                    if (child.Extent.ContainsExtent(extent))
                        return child.Insert(extent, element);
                }
            }
            Elements.Add(element);
            ElementExtents.Add(extent);
            if (Children == null && Elements.Size > m_tree.MaxElementsPerNode && m_depth < MaxDepth)
            {
                Split();
                foreach (IwTreeNode<T> child in Children)
                {
                    if (child.Extent.ContainsExtent(extent))
                        return child;
                }
            }
            return this;
        }

        // Creates the eight octants and moves down the elements that fit wholly in one of them.
        private void Split()
        {
            Children = new IwTreeNode<T>[8];
            IwVector3d min = Extent.Min;
            IwVector3d mid = Extent.Center();
            IwVector3d max = Extent.Max;
            for (int i = 0; i < 8; i++)
            {
                IwVector3d lo = new IwVector3d((i & 1) == 0 ? min.x : mid.x, (i & 2) == 0 ? min.y : mid.y, (i & 4) == 0 ? min.z : mid.z);
                IwVector3d hi = new IwVector3d((i & 1) == 0 ? mid.x : max.x, (i & 2) == 0 ? mid.y : max.y, (i & 4) == 0 ? mid.z : max.z);
                Children[i] = new IwTreeNode<T>(m_tree, this, new IwExtent3d(lo, hi), m_depth + 1);
            }
            T[] elements = Elements.CreateArrayCopy();
            IwExtent3d[] extents = ElementExtents.CreateArrayCopy();
            Elements.ReSet();
            ElementExtents.ReSet();
            for (int i = 0; i < elements.Length; i++)
            {
                IwTreeNode<T> target = null;
                foreach (IwTreeNode<T> child in Children)
                {
                    if (child.Extent.ContainsExtent(extents[i]))
                    {
                        target = child;
                        break;
                    }
                }
                if (target != null)
                {
                    target.Elements.Add(elements[i]);
                    target.ElementExtents.Add(extents[i]);
                }
                else
                {
                    Elements.Add(elements[i]);
                    ElementExtents.Add(extents[i]);
                }
            }
        }
    }

    public class IwTree<T> : IDisposable
    {
        /// <summary>An empty tree covering the given box (elements outside it stay at the root).</summary>
        public IwTree(IwExtent3d extent)
        {
            Root = new IwTreeNode<T>(this, null, new IwExtent3d(extent.Min, extent.Max), 0);
        }

        /// <summary>A one-element query tree: the element with the box point ± tolerance.</summary>
        public IwTree(IwVector3d point, double tolerance, T element)
        {
            IwVector3d d = new IwVector3d(tolerance);
            IwExtent3d box = new IwExtent3d(point - d, point + d);
            Root = new IwTreeNode<T>(this, null, box, 0);
            Root.Insert(box, element);
        }

        public IwTreeNode<T> Root { get; private set; }

        /// <summary>A leaf holding more elements than this is split into octants.</summary>
        public int MaxElementsPerNode { get; set; } = 16;

        public void AddToSpatialTree(IwExtent3d extent, T element)
        {
            IwTreeNode<T> node = null;
            AddToSpatialTree(extent, element, IwNodeGeometryType.IW_NGT_EXTENT_3D, ref node);
        }

        /// <summary>
        /// Adds the element with its box. node is a start hint (null: the root) and returns the
        /// node where the element was stored.
        /// </summary>
        public void AddToSpatialTree(IwExtent3d extent, T element, IwNodeGeometryType type, ref IwTreeNode<T> node)
        {
            IwTreeNode<T> start = node ?? Root;
            while (start.Parent != null && !start.Extent.ContainsExtent(extent))
                start = start.Parent;
            node = start.Insert(new IwExtent3d(extent.Min, extent.Max), element);
        }

        public void Dispose()
        {
            Root = new IwTreeNode<T>(this, null, Root.Extent, 0);
        }
    }
}
