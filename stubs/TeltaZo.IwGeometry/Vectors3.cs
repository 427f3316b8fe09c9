// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): 3D vectors and points.
using System;

namespace TeltaZo.IwGeometry
{
    [Serializable]
    public struct IwVector3d : IEquatable<IwVector3d>
    {
        public double x;
        public double y;
        public double z;

        public IwVector3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public IwVector3d(double v) : this(v, v, v) { }

        public IwVector3d(IwVector3f v) : this(v.x, v.y, v.z) { }

        public IwVector3d(IwVector3d v) : this(v.x, v.y, v.z) { }

        public static IwVector3d Zero => new IwVector3d(0, 0, 0);
        public static IwVector3d UnitX => new IwVector3d(1, 0, 0);
        public static IwVector3d UnitY => new IwVector3d(0, 1, 0);
        public static IwVector3d UnitZ => new IwVector3d(0, 0, 1);

        public double this[int i]
        {
            get
            {
                switch (i)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (i)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        public void Set(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public double LengthSquared() => x * x + y * y + z * z;
        public double Length() => Math.Sqrt(LengthSquared());
        public double Dot(IwVector3d v) => x * v.x + y * v.y + z * v.z;
        public double DistanceBetweenSquared(IwVector3d v) => (this - v).LengthSquared();
        public double DistanceBetween(IwVector3d v) => (this - v).Length();
        public double GetMaxDimension() => Math.Max(Math.Abs(x), Math.Max(Math.Abs(y), Math.Abs(z)));
        public bool IsZeroVector() => LengthSquared() < IwMath.EffectiveZeroSquared;
        public bool IsUnitizedVector() => Math.Abs(LengthSquared() - 1.0) < IwMath.EffectiveZeroSquareRoot;

        public bool IsPerpendicularTo(IwVector3d v)
        {
            double l = Length() * v.Length();
            return l < IwMath.EffectiveZero || Math.Abs(Dot(v)) <= IwMath.EffectiveZeroSquareRoot * l;
        }

        public void Unitize()
        {
            double l = Length();
            if (l > 0.0)
            {
                x /= l;
                y /= l;
                z /= l;
            }
        }

        public void UnitizeIfNonZero()
        {
            if (!IsZeroVector())
                Unitize();
        }

        public void Negate()
        {
            x = -x;
            y = -y;
            z = -z;
        }

        public void CrossProduct(IwVector3d v, out IwVector3d result)
        {
            result = new IwVector3d(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);
        }

        public static void Subtract(ref IwVector3d a, ref IwVector3d b, out IwVector3d result)
        {
            result = new IwVector3d(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        /// <summary>Unsigned angle between this vector and v, 0..180.</summary>
        public double AngleBetweenInDegrees(IwVector3d v)
        {
            double l = Length() * v.Length();
            if (l <= 0.0)
                return 0.0;
            return IwMath.RadiansToDegrees(IwMath.ArcCosine(Dot(v) / l));
        }

        /// <summary>Signed angle (-180..180] from 'from' to 'to', counter-clockwise about this vector.</summary>
        public double CCWAngleBetweenInDegrees(IwVector3d from, IwVector3d to)
        {
            from.CrossProduct(to, out IwVector3d c);
            double angle = IwMath.RadiansToDegrees(Math.Atan2(c.Length(), from.Dot(to)));
            return c.Dot(this) < 0.0 ? -angle : angle;
        }

        /// <summary>Angle 0..360 from 'from' to 'to', counter-clockwise about this vector.</summary>
        public double CCWPositiveAngleBetweenInDegrees(IwVector3d from, IwVector3d to)
        {
            double a = CCWAngleBetweenInDegrees(from, to);
            return a < 0.0 ? a + 360.0 : a;
        }

        /// <summary>Component of this vector in the plane with the given normal.</summary>
        public IwVector3d ProjectToPlane(IwVector3d normal)
        {
            double nn = normal.LengthSquared();
            if (nn <= 0.0)
                return this;
            return this - (Dot(normal) / nn) * normal;
        }

        /// <summary>
        /// xAxis = this unitized; yAxis = the part of hint perpendicular to it (any perpendicular
        /// when hint is null or parallel); zAxis = xAxis × yAxis.
        /// </summary>
        public void MakeUnitOrthoVectors(IwVector3d? hint, out IwVector3d xAxis, out IwVector3d yAxis, out IwVector3d zAxis)
        {
            xAxis = this;
            xAxis.Unitize();
            yAxis = Zero;
            if (hint.HasValue)
            {
                yAxis = hint.Value.ProjectToPlane(xAxis);
            }
            if (yAxis.IsZeroVector())
            {
                IwVector3d seed = Math.Abs(xAxis.x) < 0.6 ? UnitX : (Math.Abs(xAxis.y) < 0.6 ? UnitY : UnitZ);
                yAxis = seed.ProjectToPlane(xAxis);
            }
            yAxis.Unitize();
            xAxis.CrossProduct(yAxis, out zAxis);
            zAxis.Unitize();
        }

        /// <summary>Debug drawing hook; this stand-in has no debug window.</summary>
        public void Draw() { }

        public static IwVector3d operator +(IwVector3d a, IwVector3d b) => new IwVector3d(a.x + b.x, a.y + b.y, a.z + b.z);
        public static IwVector3d operator -(IwVector3d a, IwVector3d b) => new IwVector3d(a.x - b.x, a.y - b.y, a.z - b.z);
        public static IwVector3d operator -(IwVector3d a) => new IwVector3d(-a.x, -a.y, -a.z);
        public static IwVector3d operator *(double s, IwVector3d a) => new IwVector3d(s * a.x, s * a.y, s * a.z);
        public static IwVector3d operator *(IwVector3d a, double s) => new IwVector3d(s * a.x, s * a.y, s * a.z);
        public static IwVector3d operator /(IwVector3d a, double s) => new IwVector3d(a.x / s, a.y / s, a.z / s);

        /// <summary>Cross product.</summary>
        public static IwVector3d operator *(IwVector3d a, IwVector3d b)
        {
            a.CrossProduct(b, out IwVector3d r);
            return r;
        }

        public static bool operator ==(IwVector3d a, IwVector3d b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(IwVector3d a, IwVector3d b) => !(a == b);
        public bool Equals(IwVector3d other) => this == other;
        public override bool Equals(object obj) => obj is IwVector3d v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() * 397) ^ (z.GetHashCode() * 7919);
        public override string ToString() => "(" + x + ", " + y + ", " + z + ")";

        public static implicit operator IwVector3f(IwVector3d v) => new IwVector3f((float)v.x, (float)v.y, (float)v.z);
    }

    [Serializable]
    public struct IwVector3f : IEquatable<IwVector3f>
    {
        public float x;
        public float y;
        public float z;

        public IwVector3f(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public IwVector3f(IwVector3d v) : this((float)v.x, (float)v.y, (float)v.z) { }

        public IwVector3d GetVector3d() => new IwVector3d(x, y, z);
        public double DistanceBetween(IwVector3f v) => GetVector3d().DistanceBetween(v.GetVector3d());
        public double GetMaxDimension() => Math.Max(Math.Abs(x), Math.Max(Math.Abs(y), Math.Abs(z)));

        public static IwVector3f operator +(IwVector3f a, IwVector3f b) => new IwVector3f(a.x + b.x, a.y + b.y, a.z + b.z);
        public static IwVector3f operator -(IwVector3f a, IwVector3f b) => new IwVector3f(a.x - b.x, a.y - b.y, a.z - b.z);

        public static bool operator ==(IwVector3f a, IwVector3f b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(IwVector3f a, IwVector3f b) => !(a == b);
        public bool Equals(IwVector3f other) => this == other;
        public override bool Equals(object obj) => obj is IwVector3f v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() * 397) ^ (z.GetHashCode() * 7919);
        public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
    }

    /// <summary>A 3D point; an IwVector3d converts to it.</summary>
    [Serializable]
    public struct IwPoint3d
    {
        public double x;
        public double y;
        public double z;

        public IwPoint3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator IwPoint3d(IwVector3d v) => new IwPoint3d(v.x, v.y, v.z);
    }
}
