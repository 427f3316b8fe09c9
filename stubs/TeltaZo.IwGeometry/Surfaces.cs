// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): surfaces. Planes and cones keep their
// placement and dimensions and evaluate in closed form; a general B-spline surface has no data
// here, and iso-curve extraction is not done (it gives an empty curve).
using System;

namespace TeltaZo.IwGeometry
{
    [Serializable]
    public class IwSurface : IwAObject
    {
        protected IwExtent2d m_uvDomain = new IwExtent2d(new IwVector2d(0.0, 0.0), new IwVector2d(0.0, 0.0));

        /// <summary>The face (or compound face) that owns this surface, if any.</summary>
        public IwAObject Owner { get; set; }

        public IwAObject GetOwner() => Owner;

        public IwExtent2d GetNaturalUVDomain() => new IwExtent2d(m_uvDomain.Min, m_uvDomain.Max);

        public virtual void EvaluatePoint(IwVector2d uv, out IwVector3d point)
        {
            point = IwVector3d.Zero;
        }

        public virtual void EvaluateNormal(IwVector2d uv, bool unitize, bool flip, out IwVector3d normal)
        {
            normal = IwVector3d.Zero;
        }

        public virtual void Transform(IwAxis2Placement placement, IwVector3d scale) { }

        public void CreateIsoParametricCurve(IwSrfParamType direction, double parameter, double tolerance, out IwCurve curve)
        {
            curve = new IwBSplineCurve(3);
        }
    }

    [Serializable]
    public class IwBSplineSurface : IwSurface
    {
        public void GetKnots(IwSrfParamType direction, IwTArray<double> knots) => knots.ReSet();

        public void GetEdgeVerticesFromControlPolySurface(IwTArray<IwVector3d> points) => points.ReSet();
    }

    /// <summary>Plane: origin + u * XAxis + v * YAxis of its placement.</summary>
    [Serializable]
    public class IwBSPlane : IwBSplineSurface
    {
        private IwAxis2Placement m_position;

        public IwBSPlane(IwAxis2Placement position)
        {
            m_position = new IwAxis2Placement(position);
        }

        public IwBSPlane(IwBSPlane other)
        {
            m_position = new IwAxis2Placement(other.m_position);
            m_uvDomain = other.GetNaturalUVDomain();
            Owner = other.Owner;
        }

        public static void CreateCanonical(IwAxis2Placement position, out IwBSPlane plane)
        {
            plane = new IwBSPlane(position);
        }

        public IwAxis2Placement Position => new IwAxis2Placement(m_position);

        public void AdjustSTEPUVDomain(IwExtent2d domain)
        {
            m_uvDomain = new IwExtent2d(domain.Min, domain.Max);
        }

        public override void EvaluatePoint(IwVector2d uv, out IwVector3d point)
        {
            point = m_position.Origin + uv.x * m_position.XAxis + uv.y * m_position.YAxis;
        }

        public void EvaluatePointFast(IwVector2d uv, out IwVector3d point) => EvaluatePoint(uv, out point);

        public override void EvaluateNormal(IwVector2d uv, bool unitize, bool flip, out IwVector3d normal)
        {
            normal = flip ? -m_position.ZAxis : m_position.ZAxis;
        }

        public void ProjectPointToUVDomain(IwVector3d point, out IwVector2d uv)
        {
            IwVector3d d = point - m_position.Origin;
            uv = new IwVector2d(d.Dot(m_position.XAxis), d.Dot(m_position.YAxis));
        }

        public override void Transform(IwAxis2Placement placement, IwVector3d scale)
        {
            m_position = m_position.TransformAxis2Placement(placement);
        }

        public void DrawUV(int uLines, int vLines) { }
    }

    /// <summary>UV domain of a surface: u in [Min.x, Max.x], v in [Min.y, Max.y].</summary>
    [Serializable]
    public class IwUVDomain : IwExtent2d
    {
        public IwUVDomain(IwVector2d min, IwVector2d max) : base(min, max) { }
    }

    /// <summary>Cone around the placement's z axis: u is the angle in degrees, v the height along z;
    /// the radius runs linearly from BottomRadius at the domain's lowest v to TopRadius at its highest.
    /// Nothing here makes a cone.</summary>
    [Serializable]
    public class IwCone : IwSurface
    {
        private IwAxis2Placement m_placement = new IwAxis2Placement();

        public double BottomRadius { get; set; }
        public double TopRadius { get; set; }
        public double Height => m_uvDomain.Max.y - m_uvDomain.Min.y;

        public double GetTopRadius() => TopRadius;

        public void AdjustSTEPUVDomain(IwExtent2d domain)
        {
            m_uvDomain = new IwExtent2d(domain.Min, domain.Max);
        }

        public override void EvaluatePoint(IwVector2d uv, out IwVector3d point)
        {
            double a = IwMath.DegreesToRadians(uv.x);
            double h = Height;
            double r = h != 0.0 ? BottomRadius + (TopRadius - BottomRadius) * (uv.y - m_uvDomain.Min.y) / h : BottomRadius;
            point = m_placement.TransformPoint(new IwVector3d(r * Math.Cos(a), r * Math.Sin(a), uv.y));
        }

        public void DropPoint(IwVector3d point, out IwVector2d uv)
        {
            IwVector3d local = m_placement.InvertPoint3d(point);
            double a = IwMath.RadiansToDegrees(Math.Atan2(local.y, local.x));
            uv = new IwVector2d(a < 0.0 ? a + 360.0 : a, local.z);
        }

        public void GetCanonical(ref IwAxis2Placement placement, out double height, out double radius)
        {
            placement = new IwAxis2Placement(m_placement);
            height = Height;
            radius = BottomRadius;
        }

        public void Transform(IwAxis2Placement placement)
        {
            m_placement = m_placement.TransformAxis2Placement(placement);
        }

        public override void Transform(IwAxis2Placement placement, IwVector3d scale) => Transform(placement);
    }
}
