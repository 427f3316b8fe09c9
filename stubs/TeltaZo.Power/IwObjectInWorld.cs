// Stand-in for TeltaZo.Power (outside scene-graph framework): a node placed in the world.
using System;
using TeltaZo.IwGeometry;

namespace TeltaZo.Power
{
    /// <summary>
    /// A node with a placement, a pivot, a scale and a bounding box in its own space.
    /// </summary>
    [Serializable]
    public class IwObjectInWorld : Node
    {
        private IwAxis2Placement m_placement = new IwAxis2Placement();
        private IwAxis2Placement m_pivotPlacement = new IwAxis2Placement();
        private IwVector3d m_scale = new IwVector3d(1.0, 1.0, 1.0);
        private IwExtent3d m_localBoundingBox = new IwExtent3d();

        public IwObjectInWorld(Node parent) : base(parent)
        {
        }

        /// <summary>Copies name, visibility, placement, pivot, scale and box; the copy joins the source's container.</summary>
        public IwObjectInWorld(IwObjectInWorld source, CopyConstructorFlags flags) : base(source.Parent)
        {
            Name = source.Name;
            IsVisible = source.IsVisible;
            m_placement = new IwAxis2Placement(source.m_placement);
            m_pivotPlacement = new IwAxis2Placement(source.m_pivotPlacement);
            m_scale = source.m_scale;
            OldNodeScale = source.OldNodeScale;
            m_localBoundingBox = source.m_localBoundingBox;
        }

        /// <summary>Where the node sits in the world.</summary>
        public virtual IwAxis2Placement NodePlacement
        {
            get { return m_placement; }
            set { m_placement = value; }
        }

        /// <summary>The point the node turns and scales about, in its own space.</summary>
        public IwAxis2Placement NodePivotPlacement
        {
            get { return m_pivotPlacement; }
            set { m_pivotPlacement = value; }
        }

        public IwVector3d NodeScale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }

        /// <summary>A scale kept aside while a transform is dragged.</summary>
        public IwVector3d OldNodeScale { get; set; }

        /// <summary>The bounding box in the node's own space.</summary>
        public virtual IwExtent3d LocalBoundingBox
        {
            get { return m_localBoundingBox; }
            set { m_localBoundingBox = value; }
        }

        /// <summary>A point of the node's own space in world space: scaled by NodeScale, then placed by NodePlacement.</summary>
        public IwVector3d PointInWorldSpace(IwVector3d point)
        {
            IwVector3d scaled = Scaled(point);
            return NodePlacement != null ? NodePlacement.TransformPoint(scaled) : scaled;
        }

        /// <summary>A direction of the node's own space in world space: scaled by NodeScale, then turned by NodePlacement.</summary>
        public IwVector3d VectorInWorldSpace(IwVector3d vector)
        {
            IwVector3d scaled = Scaled(vector);
            return NodePlacement != null ? NodePlacement.TransformVector(scaled) : scaled;
        }

        /// <summary>A world point in the node's own space (the inverse of PointInWorldSpace).</summary>
        public IwVector3d PointInNodeSpace(IwVector3d point)
        {
            return Unscaled(NodePlacement != null ? NodePlacement.InvertPoint3d(point) : point);
        }

        /// <summary>A world direction in the node's own space (the inverse of VectorInWorldSpace).</summary>
        public IwVector3d VectorInNodeSpace(IwVector3d vector)
        {
            IwAxis2Placement placement = NodePlacement;
            return Unscaled(placement != null ? placement.InvertPoint3d(placement.GetOrigin() + vector) : vector);
        }

        private IwVector3d Scaled(IwVector3d v)
        {
            IwVector3d scale = NodeScale;
            return new IwVector3d(v.x * scale.x, v.y * scale.y, v.z * scale.z);
        }

        private IwVector3d Unscaled(IwVector3d v)
        {
            IwVector3d scale = NodeScale;
            return new IwVector3d(
                scale.x != 0.0 ? v.x / scale.x : v.x,
                scale.y != 0.0 ? v.y / scale.y : v.y,
                scale.z != 0.0 ? v.z / scale.z : v.z);
        }

        /// <summary>A new box around the local box's corners taken to world space.</summary>
        public IwExtent3d WorldSpaceBoundingBox
        {
            get
            {
                IwExtent3d worldBox = new IwExtent3d();
                IwExtent3d localBox = LocalBoundingBox;
                if (localBox.IsEmpty)
                {
                    return worldBox;
                }
                IwVector3d[] corners = new IwVector3d[8];
                localBox.ComputeEightCorners(corners);
                foreach (IwVector3d corner in corners)
                {
                    worldBox.AddPoint3d(PointInWorldSpace(corner));
                }
                return worldBox;
            }
        }

        /// <summary>Brings the node's derived data up to date; a plain node has none.</summary>
        public virtual void UpdateNode()
        {
        }

        /// <summary>Recomputes the node's geometry; a plain node has none.</summary>
        public virtual void Evaluate()
        {
        }
    }
}
