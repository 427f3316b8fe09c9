// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): IwAxis2Placement, a right-handed
// orthonormal frame (origin + X/Y/Z axes) with a per-axis scale.
using System;

namespace TeltaZo.IwGeometry
{
    /// <summary>
    /// Maps a local point p to Origin + p.x*Scale.x*XAxis + p.y*Scale.y*YAxis + p.z*Scale.z*ZAxis.
    /// a.TransformAxis2Placement(b) is "a, then b": it maps p to b.TransformPoint(a.TransformPoint(p)),
    /// when b's scale is uniform; with a non-uniform scale in b it only approximates that (as Invert()
    /// does), since a placement cannot hold the shear it would need.
    /// </summary>
    [Serializable]
    public class IwAxis2Placement
    {
        private IwVector3d m_origin;
        private IwVector3d m_xAxis;
        private IwVector3d m_yAxis;
        private IwVector3d m_zAxis;
        private IwVector3d m_scale;

        public IwAxis2Placement()
        {
            m_origin = IwVector3d.Zero;
            m_xAxis = IwVector3d.UnitX;
            m_yAxis = IwVector3d.UnitY;
            m_zAxis = IwVector3d.UnitZ;
            m_scale = new IwVector3d(1.0, 1.0, 1.0);
        }

        /// <summary>The identity placement (the flag is not needed by this stand-in).</summary>
        public IwAxis2Placement(bool initialize) : this() { }

        public IwAxis2Placement(IwVector3d origin) : this()
        {
            m_origin = origin;
        }

        /// <summary>Placement at origin whose Z axis is the given direction; X and Y are chosen.</summary>
        public IwAxis2Placement(IwVector3d origin, IwVector3d zAxis) : this()
        {
            zAxis.MakeUnitOrthoVectors(null, out IwVector3d z, out IwVector3d x, out IwVector3d y);
            m_origin = origin;
            m_xAxis = x;
            m_yAxis = y;
            m_zAxis = z;
        }

        public IwAxis2Placement(IwVector3d origin, IwVector3d xAxis, IwVector3d yAxis) : this()
        {
            SetCanonical(origin, xAxis, yAxis);
        }

        public IwAxis2Placement(IwVector3d origin, IwVector3d xAxis, IwVector3d yAxis, IwVector3d scale) : this(origin, xAxis, yAxis)
        {
            m_scale = scale;
        }

        public IwAxis2Placement(IwAxis2Placement other)
        {
            m_origin = other.m_origin;
            m_xAxis = other.m_xAxis;
            m_yAxis = other.m_yAxis;
            m_zAxis = other.m_zAxis;
            m_scale = other.m_scale;
        }

        /// <summary>A new identity placement each time.</summary>
        public static IwAxis2Placement Identity => new IwAxis2Placement();

        public IwVector3d Origin
        {
            get => m_origin;
            set => m_origin = value;
        }

        public IwVector3d XAxis => m_xAxis;
        public IwVector3d YAxis => m_yAxis;
        public IwVector3d ZAxis => m_zAxis;

        /// <summary>Per-axis scale, (1, 1, 1) when not scaling.</summary>
        public IwVector3d Scale
        {
            get => m_scale;
            set => m_scale = value;
        }

        public bool IsScaling => m_scale != new IwVector3d(1.0, 1.0, 1.0);

        public bool IsIdentity =>
            !IsScaling && m_origin == IwVector3d.Zero && m_xAxis == IwVector3d.UnitX &&
            m_yAxis == IwVector3d.UnitY && m_zAxis == IwVector3d.UnitZ;

        public IwVector3d GetOrigin() => m_origin;
        public IwVector3d GetXAxis() => m_xAxis;
        public IwVector3d GetYAxis() => m_yAxis;
        public IwVector3d GetZAxis() => m_zAxis;

        /// <summary>Sets origin and axes: X along xAxis, Y the part of yAxis normal to X, Z = X × Y.</summary>
        public void SetCanonical(IwVector3d origin, IwVector3d xAxis, IwVector3d yAxis)
        {
            xAxis.MakeUnitOrthoVectors(yAxis, out IwVector3d x, out IwVector3d y, out IwVector3d z);
            m_origin = origin;
            m_xAxis = x;
            m_yAxis = y;
            m_zAxis = z;
        }

        public void Translate(IwVector3d delta)
        {
            m_origin += delta;
        }

        public IwVector3d TransformVector(IwVector3d v) =>
            (v.x * m_scale.x) * m_xAxis + (v.y * m_scale.y) * m_yAxis + (v.z * m_scale.z) * m_zAxis;

        public IwVector3d TransformPoint(IwVector3d p) => m_origin + TransformVector(p);

        /// <summary>World point to local coordinates (the inverse of TransformPoint).</summary>
        public IwVector3d InvertPoint3d(IwVector3d p)
        {
            IwVector3d d = p - m_origin;
            return new IwVector3d(d.Dot(m_xAxis) / m_scale.x, d.Dot(m_yAxis) / m_scale.y, d.Dot(m_zAxis) / m_scale.z);
        }

        /// <summary>The inverse placement (exact when the scale is uniform).</summary>
        public IwAxis2Placement Invert()
        {
            IwAxis2Placement r = new IwAxis2Placement();
            r.m_xAxis = new IwVector3d(m_xAxis.x, m_yAxis.x, m_zAxis.x);
            r.m_yAxis = new IwVector3d(m_xAxis.y, m_yAxis.y, m_zAxis.y);
            r.m_zAxis = new IwVector3d(m_xAxis.z, m_yAxis.z, m_zAxis.z);
            r.m_scale = new IwVector3d(1.0 / m_scale.x, 1.0 / m_scale.y, 1.0 / m_scale.z);
            r.m_origin = -r.TransformVector(m_origin);
            return r;
        }

        /// <summary>This placement followed by 'after' (this placement moved by 'after').</summary>
        public IwAxis2Placement TransformAxis2Placement(IwAxis2Placement after)
        {
            IwAxis2Placement r = new IwAxis2Placement();
            TransformAxis2Placement(after, ref r);
            return r;
        }

        public void TransformAxis2Placement(IwAxis2Placement after, ref IwAxis2Placement result)
        {
            IwVector3d origin = after.TransformPoint(m_origin);
            IwVector3d x = after.RotateVector(m_xAxis);
            IwVector3d y = after.RotateVector(m_yAxis);
            IwVector3d z = after.RotateVector(m_zAxis);
            IwVector3d s = new IwVector3d(m_scale.x * after.m_scale.x, m_scale.y * after.m_scale.y, m_scale.z * after.m_scale.z);
            if (result == null)
                result = new IwAxis2Placement();
            result.m_origin = origin;
            result.m_xAxis = x;
            result.m_yAxis = y;
            result.m_zAxis = z;
            result.m_scale = s;
        }

        /// <summary>
        /// Keeps this offset's relation to a placement when that placement moves from 'from' to 'to'.
        /// </summary>
        public IwAxis2Placement AdjustKinematic(IwAxis2Placement from, IwAxis2Placement to) =>
            TransformAxis2Placement(from.Invert()).TransformAxis2Placement(to);

        private IwVector3d RotateVector(IwVector3d v) => v.x * m_xAxis + v.y * m_yAxis + v.z * m_zAxis;

        /// <summary>Rotates the axes about a world direction through this placement's origin.</summary>
        public void RotateAboutAxisDegrees(double angleDegrees, IwVector3d axis)
        {
            RotateAboutAxisAtPointDegrees(angleDegrees, m_origin, axis);
        }

        /// <summary>Rotates the placement (origin and axes) about the line through point along axis.</summary>
        public void RotateAboutAxisAtPointDegrees(double angleDegrees, IwVector3d point, IwVector3d axis)
        {
            double a = IwMath.DegreesToRadians(angleDegrees);
            axis.Unitize();
            m_origin = point + RotateAbout(m_origin - point, axis, a);
            m_xAxis = RotateAbout(m_xAxis, axis, a);
            m_yAxis = RotateAbout(m_yAxis, axis, a);
            m_zAxis = RotateAbout(m_zAxis, axis, a);
        }

        // Rodrigues' rotation of v about the unit vector k by angle a (radians).
        private static IwVector3d RotateAbout(IwVector3d v, IwVector3d k, double a)
        {
            double c = Math.Cos(a);
            double s = Math.Sin(a);
            return c * v + s * (k * v) + ((1.0 - c) * k.Dot(v)) * k;
        }

        /// <summary>4x4 matrix for column vectors: columns are the scaled axes, column 3 the origin.</summary>
        public IwMatrix GetIwMatrix()
        {
            IwMatrix m = new IwMatrix(4, 4);
            IwVector3d x = m_scale.x * m_xAxis;
            IwVector3d y = m_scale.y * m_yAxis;
            IwVector3d z = m_scale.z * m_zAxis;
            for (int i = 0; i < 3; i++)
            {
                m[i, 0] = x[i];
                m[i, 1] = y[i];
                m[i, 2] = z[i];
                m[i, 3] = m_origin[i];
            }
            m[3, 3] = 1.0;
            return m;
        }

        /// <summary>Used by IwMatrix to build a placement from a matrix.</summary>
        internal void SetFrame(IwVector3d origin, IwVector3d x, IwVector3d y, IwVector3d z, IwVector3d scale)
        {
            m_origin = origin;
            m_xAxis = x;
            m_yAxis = y;
            m_zAxis = z;
            m_scale = scale;
        }
    }
}
