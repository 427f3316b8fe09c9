// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): ranges and axis-aligned boxes
// (IwExtent1d, IwExtent2d, IwExtent3d).
using System;

namespace TeltaZo.IwGeometry
{
    /// <summary>An interval [Min, Max].</summary>
    [Serializable]
    public class IwExtent1d
    {
        public double Min { get; set; }
        public double Max { get; set; }

        public IwExtent1d() { }

        public IwExtent1d(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double GetMin() => Min;
        public double GetMax() => Max;
        public double GetLength() => Max - Min;
        public double ClampValue(double v) => Math.Max(Min, Math.Min(Max, v));

        /// <summary>The value at normalised parameter t (0 at Min, 1 at Max).</summary>
        public double Evaluate(double t) => Min + t * (Max - Min);

        /// <summary>The normalised parameter (0 at Min, 1 at Max) of value v.</summary>
        public double GetNormalizedParameter(double v)
        {
            double len = Max - Min;
            return len == 0.0 ? 0.0 : (v - Min) / len;
        }

        public void Inversion(double v, out double t)
        {
            t = GetNormalizedParameter(v);
        }
    }

    /// <summary>An axis-aligned 2D box; empty after Init (Min above Max).</summary>
    [Serializable]
    public class IwExtent2d
    {
        private IwVector2d m_min;
        private IwVector2d m_max;

        public IwExtent2d()
        {
            Init();
        }

        public IwExtent2d(IwVector2d point)
        {
            m_min = point;
            m_max = point;
        }

        public IwExtent2d(IwVector2d min, IwVector2d max)
        {
            m_min = min;
            m_max = max;
        }

        public IwVector2d Min => m_min;
        public IwVector2d Max => m_max;
        public IwVector2d GetMin() => m_min;
        public IwVector2d GetMax() => m_max;

        public bool IsEmpty => m_min.x > m_max.x || m_min.y > m_max.y;

        public void Init()
        {
            m_min = new IwVector2d(double.MaxValue, double.MaxValue);
            m_max = new IwVector2d(-double.MaxValue, -double.MaxValue);
        }

        public IwVector2d GetSize() => IsEmpty ? new IwVector2d(0, 0) : m_max - m_min;

        public IwVector2d Evaluate(double u, double v) =>
            new IwVector2d(m_min.x + u * (m_max.x - m_min.x), m_min.y + v * (m_max.y - m_min.y));

        public void AddPoint2d(IwVector2d p)
        {
            m_min = new IwVector2d(Math.Min(m_min.x, p.x), Math.Min(m_min.y, p.y));
            m_max = new IwVector2d(Math.Max(m_max.x, p.x), Math.Max(m_max.y, p.y));
        }

        public bool ContainsPoint2d(IwVector2d p) =>
            p.x >= m_min.x && p.x <= m_max.x && p.y >= m_min.y && p.y <= m_max.y;

        /// <summary>Grows each side by fraction times the box size along that axis.</summary>
        public void ExpandRelative(double fraction)
        {
            if (IsEmpty)
                return;
            IwVector2d d = fraction * GetSize();
            m_min -= d;
            m_max += d;
        }
    }

    /// <summary>An axis-aligned 3D box; empty after Init (Min above Max).</summary>
    [Serializable]
    public struct IwExtent3d
    {
        private IwVector3d m_min;
        private IwVector3d m_max;

        public IwExtent3d()
        {
            Init();
        }

        /// <summary>An empty box (the flag is not needed by this stand-in).</summary>
        public IwExtent3d(bool initialize) : this() { }

        public IwExtent3d(IwVector3d min, IwVector3d max)
        {
            m_min = min;
            m_max = max;
        }

        public IwVector3d Min => m_min;
        public IwVector3d Max => m_max;
        public IwVector3d GetMin() => m_min;
        public IwVector3d GetMax() => m_max;

        public bool IsEmpty => m_min.x > m_max.x || m_min.y > m_max.y || m_min.z > m_max.z;

        public void Init()
        {
            m_min = new IwVector3d(double.MaxValue);
            m_max = new IwVector3d(-double.MaxValue);
        }

        public IwVector3d GetSize() => IsEmpty ? IwVector3d.Zero : m_max - m_min;

        public IwVector3d Center() => Evaluate(0.5, 0.5, 0.5);

        /// <summary>The point at normalised box coordinates (0 at Min, 1 at Max on each axis).</summary>
        public IwVector3d Evaluate(double u, double v, double w) =>
            new IwVector3d(m_min.x + u * (m_max.x - m_min.x), m_min.y + v * (m_max.y - m_min.y), m_min.z + w * (m_max.z - m_min.z));

        public void AddPoint3d(IwVector3d p)
        {
            m_min = new IwVector3d(Math.Min(m_min.x, p.x), Math.Min(m_min.y, p.y), Math.Min(m_min.z, p.z));
            m_max = new IwVector3d(Math.Max(m_max.x, p.x), Math.Max(m_max.y, p.y), Math.Max(m_max.z, p.z));
        }

        public void AddExtent3d(IwExtent3d other)
        {
            if (other.IsEmpty)
                return;
            AddPoint3d(other.m_min);
            AddPoint3d(other.m_max);
        }

        /// <summary>result = the box holding both this and other (result may be this).</summary>
        public void Union(IwExtent3d other, ref IwExtent3d result)
        {
            IwExtent3d u = new IwExtent3d(m_min, m_max);
            u.AddExtent3d(other);
            result.m_min = u.m_min;
            result.m_max = u.m_max;
        }

        /// <summary>True when other (non-empty) lies wholly inside this box.</summary>
        internal bool ContainsExtent(IwExtent3d other) =>
            !other.IsEmpty &&
            other.m_min.x >= m_min.x && other.m_min.y >= m_min.y && other.m_min.z >= m_min.z &&
            other.m_max.x <= m_max.x && other.m_max.y <= m_max.y && other.m_max.z <= m_max.z;

        /// <summary>Grows each side by distance.</summary>
        public void ExpandAbsolute(double distance)
        {
            if (IsEmpty)
                return;
            IwVector3d d = new IwVector3d(distance);
            m_min -= d;
            m_max += d;
        }

        /// <summary>Grows each side by fraction times the box diagonal.</summary>
        public void ExpandRelative(double fraction)
        {
            if (IsEmpty)
                return;
            ExpandAbsolute(fraction * GetSize().Length());
        }

        /// <summary>The sphere through the corners: centre and half the diagonal.</summary>
        public void ComputeSphereBound(out IwVector3d center, out double radius)
        {
            center = Center();
            radius = 0.5 * GetSize().Length();
        }

        /// <summary>Fills corners[0..7]; bit 0 of the index picks x, bit 1 y, bit 2 z (0 = Min, 1 = Max).</summary>
        public void ComputeEightCorners(IwVector3d[] corners)
        {
            for (int i = 0; i < 8; i++)
            {
                corners[i] = new IwVector3d((i & 1) == 0 ? m_min.x : m_max.x,
                                            (i & 2) == 0 ? m_min.y : m_max.y,
                                            (i & 4) == 0 ? m_min.z : m_max.z);
            }
        }

        /// <summary>
        /// Intersects the infinite line point + t*direction with the box (slab method). count is 0
        /// when it misses, otherwise 2 (1 when it only touches), with entry and exit parameters.
        /// </summary>
        public void IntersectLine(IwVector3d point, IwVector3d direction, out int count, out double tEnter, out double tExit)
        {
            count = 0;
            tEnter = 0.0;
            tExit = 0.0;
            if (IsEmpty)
                return;
            double t0 = double.NegativeInfinity;
            double t1 = double.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                double d = direction[i];
                double p = point[i];
                if (Math.Abs(d) < 1e-300)
                {
                    if (p < m_min[i] || p > m_max[i])
                        return;
                    continue;
                }
                double a = (m_min[i] - p) / d;
                double b = (m_max[i] - p) / d;
                if (a > b)
                {
                    double t = a; a = b; b = t;
                }
                t0 = Math.Max(t0, a);
                t1 = Math.Min(t1, b);
                if (t0 > t1)
                    return;
            }
            tEnter = t0;
            tExit = t1;
            count = t0 == t1 ? 1 : 2;
        }
    }
}
